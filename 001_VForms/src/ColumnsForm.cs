/*
 * Shows a small tool window near the mouse that lists a header's non-group columns with check
 * boxes, so the user can show or hide them. Checking or unchecking an item sets that column's
 * visible flag, rescales the column sizes, recomputes their bounds and repaints both the header
 * and its list. The window closes as soon as it loses focus.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace V.Forms
{
	/// <summary>
	/// Summary description for ColumnsForm.
	/// </summary>
	internal class ColumnsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Wraps a column record so the list box shows its text while the check handler can still
		/// reach the record.
		/// </summary>
		protected class Item
		{
			public GListViewHeader.ColumnInfo columnInfo;
			public Item(GListViewHeader.ColumnInfo _columnInfo)
			{
				columnInfo = _columnInfo;
			}
			public override string ToString()
			{
				return columnInfo.ToString();
			}
		}
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		private System.Windows.Forms.CheckedListBox m_checkedListBox;
		private GListViewHeader m_header;

		public ColumnsForm(GListViewHeader header)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Text =  V.Lang.Language.languageGlobal.GetExpresion("columns", "columns");

			// The window is centred horizontally on the cursor and sits 50 pixels above it; this
			// only takes effect because StartPosition is Manual.
			Location = new Point(Cursor.Position.X - Width / 2, Cursor.Position.Y - 50);
			if (header.ColumnsInfo != null)
			{
				for (int i = 0; i < header.ColumnsInfo.Length; i++)
				{
					// Group columns are skipped, so list indices need not match ColumnsInfo
					// indices; the handler reaches the column through Item instead.
					if (!header.ColumnsInfo[i].group)
						m_checkedListBox.Items.Add(new Item(header.ColumnsInfo[i]), header.ColumnsInfo[i].visible);
				}
			}
			m_header = header;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_checkedListBox = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			// 
			// m_checkedListBox
			// 
			this.m_checkedListBox.CheckOnClick = true;
			this.m_checkedListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_checkedListBox.IntegralHeight = false;
			this.m_checkedListBox.Location = new System.Drawing.Point(0, 0);
			this.m_checkedListBox.Name = "m_checkedListBox";
			this.m_checkedListBox.Size = new System.Drawing.Size(154, 200);
			this.m_checkedListBox.TabIndex = 0;
			this.m_checkedListBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this._checkedListBox_MouseMove);
			this.m_checkedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this._checkedListBox_ItemCheck);
			// 
			// ColumnsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(154, 200);
			this.Controls.Add(this.m_checkedListBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ColumnsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "columns";
			this.Deactivate += new System.EventHandler(this._Deactivate);
			this.ResumeLayout(false);

		}
		#endregion

		private void _Deactivate(object sender, System.EventArgs e)
		{
			Close();
		}

		private void _checkedListBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Hovering selects the row under the pointer; off any item, IndexFromPoint returns -1,
			// which clears the selection.
			m_checkedListBox.SelectedIndex = m_checkedListBox.IndexFromPoint(e.X, e.Y);
		}

		private void _checkedListBox_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			try
			{
				if (m_header != null)
				{
					GListViewHeader.ColumnInfo info = (m_checkedListBox.Items[e.Index] as Item).columnInfo;
					// ItemCheck fires before the box changes, so the new state comes from
					// e.NewValue.
					info.visible = e.NewValue == CheckState.Checked;

					// Recalc column sizes
					m_header.RescaleColumns(0, (e.NewValue == CheckState.Checked) ? (1.0f - info.size) : 1.0f);
					// Bounds are recomputed only after the sizes are rescaled, and the repaints
					// come last so they draw the new layout.
					m_header.RecalcColumnBounds();
                    m_header.Invalidate();
                    m_header.List.Invalidate();
				}
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
		}
	}
}
