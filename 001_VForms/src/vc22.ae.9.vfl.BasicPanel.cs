/*
 * A popup form that lists a BasicGrid's non-group columns as checkboxes so the user can show or
 * hide each one. Checking an item sets the column's visible flag and passes new bounds to the
 * grid, then redraws it. The form closes as soon as it loses activation.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Layout;
using System.Xml.Serialization;

namespace V.Forms
{
	/// <summary>
	/// Columns
	/// </summary>
	internal class ColumnsForm : Form
	{
		// ------------------------------------------------------------------
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.CheckedListBox m_checkedListBox;
		private BasicGrid m_BasicGrid;
		// ------------------------------------------------------------------
		public ColumnsForm( BasicGrid _BasicGrid )
		{
			components = null;
			m_checkedListBox = null;
			m_BasicGrid      = null;

			InitializeComponent();
			Text = V.Lang.Translator.instance().translate( "columns", "columns" );
			// Opens centred horizontally on the pointer and 50 pixels above it.
			Location = new Point( Cursor.Position.X - Width / 2, Cursor.Position.Y - 50 );
			if ( _BasicGrid.get_columns() != null )
				for ( int n = 0; n < _BasicGrid.get_columns().Length; n++ )
					if ( !_BasicGrid.get_columns()[n].group )
						m_checkedListBox.Items.Add( new ColumnItem(_BasicGrid.get_columns()[n]), _BasicGrid.get_columns()[n].visible );
			// Set only after the list is filled, so the null check in the ItemCheck handler
			// ignores any check events raised while items are added.
			m_BasicGrid = _BasicGrid;
		}
		// ------------------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null) components.Dispose();
			base.Dispose( disposing );
		}
		// ------------------------------------------------------------------
		private void InitializeComponent()
		{
			m_checkedListBox = new System.Windows.Forms.CheckedListBox();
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
			this.m_checkedListBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.m_checkedListBox_MouseMove);
			this.m_checkedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.m_checkedListBox_ItemCheck);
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
			this.ResumeLayout(false);
		}
		// ------------------------------------------------------------------
		protected override void OnDeactivate( EventArgs e )
		{
			base.OnDeactivate( e );
			// Clicking anywhere else deactivates and closes the popup.
			Close();
		}
		// ------------------------------------------------------------------
		private void m_checkedListBox_MouseMove( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			// Highlights the item under the pointer; off any item IndexFromPoint finds no match
			// and the selection is cleared.
			m_checkedListBox.SelectedIndex = m_checkedListBox.IndexFromPoint( e.X, e.Y );
		}
		// ------------------------------------------------------------------
		private void m_checkedListBox_ItemCheck( object sender, System.Windows.Forms.ItemCheckEventArgs e )
		{
			try {
				if ( m_BasicGrid != null )
				{
					BasicGrid.ColumnInfo columnInfo = (m_checkedListBox.Items[e.Index] as ColumnItem).columnInfo;
					// ItemCheck fires before the box changes, so NewValue is the state being
					// applied. Showing passes 1 minus the column's size to setBounds, hiding
					// passes 1.
					columnInfo.visible = (e.NewValue == CheckState.Checked);
					m_BasicGrid.setBounds( 0, e.NewValue == CheckState.Checked ? 1.0f-columnInfo.size : 1.0f );
					m_BasicGrid.Update();
					m_BasicGrid.Invalidate();
					m_BasicGrid.get_leftbuttons().Invalidate();
				}
			}
			catch ( Exception x ) { System.Console.Error.WriteLine( x ); };
		}
		// ------------------------------------------------------------------
		protected class ColumnItem
		{
			public BasicGrid.ColumnInfo columnInfo = null;
			public ColumnItem(BasicGrid.ColumnInfo _columnInfo) { columnInfo = _columnInfo; }
			/// <summary>
			/// Supplies the column label as the list text.
			/// </summary>
			public override string ToString() { return columnInfo.get_label(); }
		}
		// ------------------------------------------------------------------
	}
}
