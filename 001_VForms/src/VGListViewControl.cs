/*
 * Wraps a VGListView, a VGListViewHeader and a VGListViewGroup bar into one user control. The
 * group bar is docked at the top, and the header sits above the list inside a panel that fills the
 * rest. The constructor cross-links the three parts and subscribes to the list's four events,
 * re-raising each from this control so callers subscribe here rather than on the inner list.
 * Public members forward to the inner list, check for a null list, and log any exception to
 * standard error instead of letting it escape. Dispose undoes the subscriptions and cross-links
 * made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Data.Common;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using static V.Forms.Teacher;

namespace V.Forms
{
	public class VGListViewControl : UserControl
	{
		#region Design
        private System.ComponentModel.IContainer components;
		private VGListViewGroup vgListViewGroup;
		private System.Windows.Forms.Panel panel;
		private V.Forms.VGListView vgListView;
		private VGListViewHeader vgListViewHeader;

		/// <summary>
		/// Unhooks the four handlers added in the constructor and clears the links between group,
		/// header and list, then releases designer components. Setting table to null also clears
		/// the inner list's table through the property below. A failure while unlinking is logged
		/// and does not stop components or the base class from being disposed.
		/// </summary>
		protected override void Dispose( bool disposing ) 
		{
			if( disposing ) 
			{
				try
				{
					vgListView.AcceptChanges -= new EventHandler(_vgListView_AcceptChanges);
					vgListView.InitNewRecord -= new EventHandler(_vgListView_InitNewRecord);
					vgListView.HotRowChange -= new EventHandler(_vgListView_HotRowChange);
          vgListView.RowDoubleClick -= new EventHandler(_vgListView_RowDoubleClick);

					vgListViewGroup.vgListViewHeader = null;
					vgListViewHeader.vgListViewGroup = null;
					vgListViewHeader.vgListView = null;

					table = null;
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}

				if (components != null)
				{
					components.Dispose();
				}
      }
      base.Dispose( disposing );
    }
		
		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.vgListViewGroup = new V.Forms.VGListViewGroup();
			this.panel = new System.Windows.Forms.Panel();
			this.vgListView = new V.Forms.VGListView();
			this.vgListViewHeader = new V.Forms.VGListViewHeader();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// vgListViewGroup
			// 
			this.vgListViewGroup.AllowDrop = true;
			this.vgListViewGroup.Dock = System.Windows.Forms.DockStyle.Top;
			this.vgListViewGroup.Location = new System.Drawing.Point(0, 0);
			this.vgListViewGroup.Name = "vgListViewGroup";
			this.vgListViewGroup.Size = new System.Drawing.Size(150, 38);
			this.vgListViewGroup.TabIndex = 0;
			// 
			// panel
			// 
			this.panel.Controls.Add(this.vgListView);
			this.panel.Controls.Add(this.vgListViewHeader);
			this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel.Location = new System.Drawing.Point(0, 38);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(150, 293);
			this.panel.TabIndex = 1;
			// 
			// vgListView
			// 
			this.vgListView.AllowDrop = true;
			this.vgListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vgListView.hotColumn = -1;
			this.vgListView.hotRow = -1;
			this.vgListView.Location = new System.Drawing.Point(0, 19);
			this.vgListView.Name = "vgListView";
			this.vgListView.scrollPosition = 0;
			this.vgListView.Size = new System.Drawing.Size(150, 274);
			this.vgListView.TabIndex = 1;
			this.vgListView.table = null;
			this.vgListView.useDragDrop = true;
			// 
			// vgListViewHeader
			// 
			this.vgListViewHeader.AllowDrop = true;
			this.vgListViewHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.vgListViewHeader.hotColumn = -1;
			this.vgListViewHeader.Location = new System.Drawing.Point(0, 0);
			this.vgListViewHeader.Name = "vgListViewHeader";
			this.vgListViewHeader.Size = new System.Drawing.Size(150, 19);
			this.vgListViewHeader.TabIndex = 0;
			this.vgListViewHeader.vgListView = null;
			this.vgListViewHeader.vgListViewGroup = null;
			// 
			// VGListViewControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.panel);
			this.Controls.Add(this.vgListViewGroup);
			this.Name = "VGListViewControl";
			this.Size = new System.Drawing.Size(150, 331);
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		#endregion Design

		#region External events
		public event EventHandler HotRowChange;
		public void OnHotRowChange()
		{
			if (HotRowChange != null)
			{
				HotRowChange(this, EventArgs.Empty);
			}
		}

		public event EventHandler AcceptChanges;
		public void OnAcceptChanges()
		{
			if (AcceptChanges != null)
			{
				AcceptChanges(this, EventArgs.Empty);
			}
		}

		public event EventHandler InitNewRecord;
		/// <summary>
		/// Raises InitNewRecord with the new DataRow as the sender, so handlers must cast sender to
		/// DataRow; the EventArgs carry nothing.
		/// </summary>
		public void OnInitNewRecord(DataRow row)
		{
			if (InitNewRecord != null)
			{
				InitNewRecord(row, EventArgs.Empty);
			}
		}
	
    public event EventHandler RowDoubleClick;
    /// <summary>
    /// Passes on the sender received from the inner list, not this control.
    /// </summary>
    public void OnRowDoubleClick(object sender)
    {
      if (RowDoubleClick != null)
      {
        RowDoubleClick(sender, EventArgs.Empty);
      }
    }
		#endregion External events

		public VGListViewControl()
		{
			InitializeComponent();
			
			// Runs after InitializeComponent, which leaves the header's list and group references
			// null; the header needs both and the group needs the header.
			try
			{
				vgListViewHeader.vgListView = vgListView;
				vgListViewHeader.vgListViewGroup = vgListViewGroup;
				vgListViewGroup.vgListViewHeader = vgListViewHeader;
				vgListView.HotRowChange += new EventHandler(_vgListView_HotRowChange);
				vgListView.InitNewRecord += new EventHandler(_vgListView_InitNewRecord);
				vgListView.AcceptChanges += new EventHandler(_vgListView_AcceptChanges);
        vgListView.RowDoubleClick += new EventHandler(_vgListView_RowDoubleClick);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		[Browsable(false)]
		public bool useDragDrop
		{
			// Reads as false, and ignores writes, when no inner list exists.
			get { return vgListView != null ? vgListView.useDragDrop : false; }
			set { if (vgListView != null) vgListView.useDragDrop = value; }
		}

		[Browsable(false)]
		public DataTable table
		{
			get { return vgListView != null ? vgListView.table : null; }
			set { if (vgListView != null) vgListView.table = value; }
		}

		[Browsable(false)]
		public DataView tableView
		{
			// Null when no table is assigned; otherwise the table's DefaultView, so sorting or
			// filtering through it changes the table's one default view.
			get { return table != null ? table.DefaultView : null; }
		}

		[Browsable(false)]
		public List<DataRow> seletion
		{
			get { return vgListView != null ? vgListView.selection : null; }
		}

		[Browsable(false)]
		public List<DataRow> hotSeletion
		{
			get { return vgListView != null ? vgListView.hotSelection : null; }
		}

		[Browsable(false)]
		public VGListView list
		{
			get { return vgListView; }
		}

		[Browsable(false)]
		public VGListViewHeader header
		{
			get { return vgListViewHeader; }
		}

		[Browsable(false)]
		public VGListViewGroup group
		{
			get { return vgListViewGroup; }
		}

		[Browsable(false)]
		public VCheckedListBox columnsList
		{
			// Reaches through the header to its columns form; null if either the header or that
			// form is absent.
			get { return vgListViewHeader != null ? (vgListViewHeader.columnsForm != null ? vgListViewHeader.columnsForm.listBox : null) : null; }
		}

		public void DeleteSelected()
		{
			try
			{
				if (vgListView != null)
				{
					vgListView.DeleteSelected();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void NewRecord()
		{
			try
			{
				if (vgListView != null)
				{
					vgListView.NewRecord();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
	
		public void UpdateGroup()
		{
			try
			{
				if (vgListView != null)
				{
					// Queues a null entry followed by every currently selected row into the list's
					// updateItems, then asks the list to apply them; with no selection only the
					// null entry is queued.
					vgListView.updateItems.Add(null);
					
					foreach (DataRow row in vgListView.selection)
					{
						vgListView.updateItems.Add(row);
					}

					vgListView.UpdateGroup();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void Group()
		{
			try
			{
				if (vgListView != null)
				{
					vgListView.Group();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void SelectRow(DataRow row)
		{
			try
			{
				if (vgListView != null)
				{
					vgListView.Select(row);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void GroupBy(string unionBy, params string[] columns)
		{
			try
			{
				if (vgListView != null)
				{
					vgListView.GroupBy(unionBy, columns);
				}
				if (vgListViewGroup != null)
				{
					// Each call grows the group bar by one pixel (two calls turn a 38-pixel bar
					// into 40 pixels), and Invalidate(true) then repaints this control and all its
					// children.
					vgListViewGroup.Height += 1;
				}

				Invalidate(true);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void ShowCollumns(bool init, params string[] columns)
		{
			try
			{
				if (vgListView != null)
				{
					vgListView.ShowCollumns(init, columns);
				}
				if (vgListViewGroup != null)
				{
					vgListViewGroup.Height += 1;
				}

				Invalidate(true);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void TranslateCollumns(params string[] columns)
		{
			try
			{
				if (vgListView != null)
				{
					// Unlike GroupBy and ShowCollumns, this leaves the group bar height unchanged
					// and only repaints.
					vgListView.TranslateCollumns(columns);
				}

				Invalidate(true);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
    
		void _vgListView_HotRowChange(object sender, EventArgs e)
		{
			OnHotRowChange();
		}

    void _vgListView_InitNewRecord(object sender, EventArgs e)
    {
			// A sender that is not a DataRow reaches handlers as null.
			OnInitNewRecord(sender as DataRow);
    }

    void _vgListView_AcceptChanges(object sender, EventArgs e)
    {
			OnAcceptChanges();
    }

    void _vgListView_RowDoubleClick(object sender, EventArgs e)
    {
      OnRowDoubleClick(sender);
    }
	}
}
