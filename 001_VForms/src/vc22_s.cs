/*
 * A dialog that shows a web page from the data's StartUrl above a property grid editing the data's
 * Settings object, with a startup checkbox and OK/Cancel buttons. The caller passes an
 * IInitFormData to the constructor. The checkbox writes ShowAtStartup back on each change, while
 * Apply runs only when the form closes with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;
using lang;

namespace V.Forms
{
	public class vc22_s : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel m_panel1;
		private System.Windows.Forms.PropertyGrid m_propertyGrid;
		private System.Windows.Forms.Panel m_panel2;
		private System.Windows.Forms.CheckBox m_checkBox;
		private V.Forms.vc22_a m_btnCancel;
		private V.Forms.vc22_a m_btnOK;
		private AxSHDocVw.vc22_b m_axWebBrowser;
		private V.Forms.vc22_s.IInitFormData m_data = null;

		public vc22_s(V.Forms.vc22_s.IInitFormData data)
		{
			InitializeComponent();

			try 
			{
				// m_data must be assigned before the checkbox is set below, because setting
				// Checked can raise CheckedChanged, whose handler reads m_data.
				this.m_propertyGrid.SelectedObject = (this.m_data = data).Settings;
				this.m_propertyGrid.LineColor = V.vc22_u.b();

				this.m_checkBox.Text    = this.m_data.CheckBoxText;
				this.m_checkBox.Checked = this.m_data.ShowAtStartup;

				// Navigate2 takes every argument by ref as object, so each one needs a local; the
				// null ones are passed as unset.
				Object epostSource	= this.m_data.StartUrl;
				Object flags		= null;
				Object targetState	= null;
				Object postData		= null;
				Object headerInfo   = null;

				this.m_axWebBrowser.Navigate2(ref epostSource,
					ref flags,
					ref targetState,
					ref postData,
					ref headerInfo);
			}
			catch (Exception exc)
			{
				// A setup failure is only logged to standard error, and the form still opens with
				// whatever was filled in before it.
				Console.Error.WriteLine(exc);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(vc22_s));
			this.m_panel1 = new System.Windows.Forms.Panel();
			this.m_propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.m_panel2 = new System.Windows.Forms.Panel();
			this.m_checkBox = new System.Windows.Forms.CheckBox();
			this.m_btnCancel = new V.Forms.vc22_a();
			this.m_btnOK = new V.Forms.vc22_a();
			this.m_axWebBrowser = new AxSHDocVw.vc22_b();
			this.m_panel1.SuspendLayout();
			this.m_panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_axWebBrowser)).BeginInit();
			this.SuspendLayout();
			// 
			// m_panel1
			// 
			this.m_panel1.Controls.Add(this.m_propertyGrid);
			this.m_panel1.Controls.Add(this.m_panel2);
			this.m_panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_panel1.Location = new System.Drawing.Point(0, 403);
			this.m_panel1.Name = "m_panel1";
			this.m_panel1.Size = new System.Drawing.Size(622, 160);
			this.m_panel1.TabIndex = 0;
			// 
			// m_propertyGrid
			// 
			this.m_propertyGrid.CommandsVisibleIfAvailable = true;
			this.m_propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_propertyGrid.HelpVisible = false;
			this.m_propertyGrid.LargeButtons = false;
			this.m_propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.m_propertyGrid.Location = new System.Drawing.Point(0, 0);
			this.m_propertyGrid.Name = "m_propertyGrid";
			this.m_propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			this.m_propertyGrid.Size = new System.Drawing.Size(622, 120);
			this.m_propertyGrid.TabIndex = 1;
			this.m_propertyGrid.Text = "propertyGrid";
			this.m_propertyGrid.ToolbarVisible = false;
			this.m_propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.m_propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// m_panel2
			// 
			this.m_panel2.Controls.Add(this.m_checkBox);
			this.m_panel2.Controls.Add(this.m_btnCancel);
			this.m_panel2.Controls.Add(this.m_btnOK);
			this.m_panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_panel2.Location = new System.Drawing.Point(0, 120);
			this.m_panel2.Name = "m_panel2";
			this.m_panel2.Size = new System.Drawing.Size(622, 40);
			this.m_panel2.TabIndex = 0;
			// 
			// m_checkBox
			// 
			this.m_checkBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_checkBox.Checked = true;
			this.m_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_checkBox.Location = new System.Drawing.Point(8, 8);
			this.m_checkBox.Name = "m_checkBox";
			this.m_checkBox.Size = new System.Drawing.Size(440, 24);
			this.m_checkBox.TabIndex = 2;
			this.m_checkBox.Text = "show at startup";
			this.m_checkBox.CheckedChanged += new System.EventHandler(this.m_checkBox_CheckedChanged);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.AllowDrop = true;
			this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnCancel.Default = false;
			this.m_btnCancel.DesignMode = false;
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.DrawBorder = true;
			this.m_btnCancel.DrawDefault = false;
			this.m_btnCancel.DrawFlat = false;
			this.m_btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_btnCancel.Image = null;
			this.m_btnCancel.Location = new System.Drawing.Point(534, 8);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.TabIndex = 1;
			this.m_btnCancel.Text = "Cancel";
			// 
			// m_btnOK
			// 
			this.m_btnOK.AllowDrop = true;
			this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnOK.Default = false;
			this.m_btnOK.DesignMode = false;
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.DrawBorder = true;
			this.m_btnOK.DrawDefault = false;
			this.m_btnOK.DrawFlat = false;
			this.m_btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_btnOK.Image = null;
			this.m_btnOK.Location = new System.Drawing.Point(454, 8);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.TabIndex = 0;
			this.m_btnOK.Text = "OK";
			// 
			// m_axWebBrowser
			// 
			this.m_axWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_axWebBrowser.Enabled = true;
			this.m_axWebBrowser.Location = new System.Drawing.Point(0, 0);
			this.m_axWebBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("m_axWebBrowser.OcxState")));
			this.m_axWebBrowser.Size = new System.Drawing.Size(622, 403);
			this.m_axWebBrowser.TabIndex = 2;
			// 
			// OlpInitForm
			// 
			this.AcceptButton = this.m_btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(622, 563);
			this.Controls.Add(this.m_axWebBrowser);
			this.Controls.Add(this.m_panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(300, 300);
			this.Name = "OlpInitForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "One License Project";
			this.m_panel1.ResumeLayout(false);
			this.m_panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_axWebBrowser)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				if (this.DialogResult == System.Windows.Forms.DialogResult.OK)
				{
					this.m_data.Apply();
				}
			}
			catch (Exception z)
			{
				// Cancelling keeps the dialog open after Apply fails, so the settings can be
				// corrected and OK pressed again.
				e.Cancel = true;

				MessageBox.Show(z.Message,
					System.Windows.Forms.Application.ProductName,
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
			}

			base.OnClosing(e);
		}

		private void m_checkBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.m_data.ShowAtStartup = this.m_checkBox.Checked;
		}

		public interface IInitFormData
		{
			object Settings { get; }

			string StartUrl { get; }

			string CheckBoxText { get; }

			bool ShowAtStartup { get; set; }

			void Apply();

			void Update(int value);

			void Complete(bool value);
		}
	}
}
