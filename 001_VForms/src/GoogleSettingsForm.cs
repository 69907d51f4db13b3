/*
 * A fixed-size dialog for editing an API key, which the caller passes to the constructor and reads
 * back through apiKey after the dialog closes. The OK button, also reached with Enter as
 * AcceptButton, copies the text box into m_apiKey. Cancel or Escape leave m_apiKey at the
 * constructor's value, so apiKey then returns the old key. Two other buttons start Internet
 * Explorer on fixed web pages. Colours come from the shared VToolStripRenderer and are applied
 * only after InitializeComponent has created the controls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace V.Forms
{
	public class GoogleSettingsForm : System.Windows.Forms.Form
	{
		#region Declarations

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label m_label;
		private System.Windows.Forms.TextBox m_textBox;
		private System.Windows.Forms.Button m_btnHelp;
		private System.Windows.Forms.Button m_btnKey;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.GroupBox m_groupBox;

		#endregion
		#region Declarations

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_label = new System.Windows.Forms.Label();
			this.m_textBox = new System.Windows.Forms.TextBox();
			this.m_btnHelp = new System.Windows.Forms.Button();
			this.m_btnKey = new System.Windows.Forms.Button();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_groupBox = new System.Windows.Forms.GroupBox();
			this.m_groupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_label
			// 
			this.m_label.AutoSize = true;
			this.m_label.Location = new System.Drawing.Point(6, 22);
			this.m_label.Name = "m_label";
			this.m_label.Size = new System.Drawing.Size(47, 13);
			this.m_label.TabIndex = 0;
			this.m_label.Text = "API key:";
			// 
			// m_textBox
			// 
			this.m_textBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_textBox.Location = new System.Drawing.Point(59, 19);
			this.m_textBox.Name = "m_textBox";
			this.m_textBox.Size = new System.Drawing.Size(253, 20);
			this.m_textBox.TabIndex = 1;
			// 
			// m_btnHelp
			// 
			this.m_btnHelp.FlatAppearance.BorderSize = 0;
			this.m_btnHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_btnHelp.Location = new System.Drawing.Point(13, 71);
			this.m_btnHelp.Name = "m_btnHelp";
			this.m_btnHelp.Size = new System.Drawing.Size(75, 23);
			this.m_btnHelp.TabIndex = 2;
			this.m_btnHelp.Text = "Help";
			this.m_btnHelp.UseVisualStyleBackColor = true;
			this.m_btnHelp.Click += new System.EventHandler(this._btnHelp_Click);
			// 
			// m_btnKey
			// 
			this.m_btnKey.FlatAppearance.BorderSize = 0;
			this.m_btnKey.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_btnKey.Location = new System.Drawing.Point(94, 71);
			this.m_btnKey.Name = "m_btnKey";
			this.m_btnKey.Size = new System.Drawing.Size(75, 23);
			this.m_btnKey.TabIndex = 3;
			this.m_btnKey.Text = "Get API key";
			this.m_btnKey.UseVisualStyleBackColor = true;
			this.m_btnKey.Click += new System.EventHandler(this._btnKey_Click);
			// 
			// m_btnOK
			// 
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.FlatAppearance.BorderSize = 0;
			this.m_btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_btnOK.Location = new System.Drawing.Point(175, 71);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 4;
			this.m_btnOK.Text = "OK";
			this.m_btnOK.UseVisualStyleBackColor = true;
			this.m_btnOK.Click += new System.EventHandler(this._btnOK_Click);
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.FlatAppearance.BorderSize = 0;
			this.m_btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_btnCancel.Location = new System.Drawing.Point(256, 71);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 5;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			// 
			// m_groupBox
			// 
			this.m_groupBox.Controls.Add(this.m_textBox);
			this.m_groupBox.Controls.Add(this.m_label);
			this.m_groupBox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_groupBox.Location = new System.Drawing.Point(13, 13);
			this.m_groupBox.Name = "m_groupBox";
			this.m_groupBox.Size = new System.Drawing.Size(318, 52);
			this.m_groupBox.TabIndex = 6;
			this.m_groupBox.TabStop = false;
			// 
			// GoogleSettingsForm
			// 
			this.AcceptButton = this.m_btnOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(344, 106);
			this.Controls.Add(this.m_groupBox);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_btnKey);
			this.Controls.Add(this.m_btnHelp);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GoogleSettingsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Google Settings";
			this.m_groupBox.ResumeLayout(false);
			this.m_groupBox.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		protected string m_apiKey = "";

		public GoogleSettingsForm(string key)
		{
			InitializeComponent();

			try
			{
				// Both the box and the field get the passed key, so a cancelled dialog still
				// reports that key rather than an empty string. If a renderer colour read throws,
				// the remaining colours keep their designer defaults.
				m_textBox.Text = m_apiKey = key;
				BackColor = VToolStripRenderer.toolStripRenderer.backColor;

				m_btnCancel.FlatAppearance.MouseOverBackColor	= VToolStripRenderer.toolStripRenderer.buttonLightColor;
				m_btnOK.FlatAppearance.MouseOverBackColor		= VToolStripRenderer.toolStripRenderer.buttonLightColor;
				m_btnHelp.FlatAppearance.MouseOverBackColor		= VToolStripRenderer.toolStripRenderer.buttonLightColor;
				m_btnKey.FlatAppearance.MouseOverBackColor		= VToolStripRenderer.toolStripRenderer.buttonLightColor;

				m_label.BackColor	= System.Drawing.Color.Transparent;
				m_label.ForeColor	= VToolStripRenderer.toolStripRenderer.windowTextColor;

				m_textBox.BackColor	= VToolStripRenderer.toolStripRenderer.textBoxColor;
				m_textBox.ForeColor	= VToolStripRenderer.toolStripRenderer.windowTextColor;
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}
		
		public string apiKey
		{
			get { return m_apiKey; }
		}

		private void _btnHelp_Click(object sender, System.EventArgs e)
		{
			try
			{
				Process.Start("IExplore.exe", "http://www.product-help.example/help/v4/gapikey.avi");
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _btnKey_Click(object sender, System.EventArgs e)
		{
			try
			{
				Process.Start("IExplore.exe", "https://console.developers.google.com");
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// This is the only place that takes the edited text. It runs before the dialog
				// closes because the button's DialogResult closes the form after Click.
				m_apiKey = m_textBox.Text;
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}
	}
}
