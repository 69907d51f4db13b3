using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace V.Forms
{
	/// <summary>
	/// Summary description for GListViewHeader.
	/// </summary>
	public class GListViewHeader : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ToolTip m_toolTip = new ToolTip();
		// Members
		private System.Data.DataTable m_table;
		private GListView m_list;
		private GListViewGroup m_group;
		private GListViewHeader.ColumnInfo[] m_columnsInfo;
		/// <summary>
		/// Class that defines DataColumn attributes.
		/// </summary>
		public class ColumnInfo
		{
			public int id;
			public float size;
			public Rectangle bounds = Rectangle.Empty;
			public bool visible = true;
			public bool group;
			public bool translate;
			public System.Data.DataColumn column;
			/// <summary>
			/// Create a ColumnInfo object.
			/// </summary>
			/// <param name="_id">Column identifier.</param>
			/// <param name="_size">Column relative size taking GridViewHeader.size width as the total width.</param>
			/// <param name="_column">System.Data.DataColumn assigned to this column.</param>
			public ColumnInfo(int _id, float _size, System.Data.DataColumn _column)
			{
				id = _id;
				size = _size;
				column = _column;
			}
			/// <summary>
			/// Gets a string representation of the ColumnInfo object.
			/// </summary>
			/// <returns>A string representation of the ColumnInfo object.</returns>
			public override string ToString()
			{
				if(column != null)
					return V.Lang.Language.languageGlobal.GetExpresion("ci_" + column.ToString(),column.ToString());
				return string.Empty;
			}
		}

		public class DragColumnInfo
		{
			public object sender;
			public GListViewHeader.ColumnInfo columnInfo;
			public DragColumnInfo(object _sender, GListViewHeader.ColumnInfo _columnInfo)
			{
				sender = _sender;
				columnInfo = _columnInfo;
			}
		}
		private bool m_resizeColumn;
		private int m_hotColumn = -1;
		private int m_dragColumn = -1;


		public GListViewHeader()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.SetStyle( ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this._Resize(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			// 
			// GListViewHeader
			// 
			this.AllowDrop = true;
			this.Name = "GListViewHeader";
			this.Size = new System.Drawing.Size(150, 32);
			this.Resize += new EventHandler(this._Resize);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this._DragEnter);
			this.MouseUp += new MouseEventHandler(this._MouseUp);
			this.DragLeave += new EventHandler(this._DragLeave);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this._DragDrop);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this._DragOver);
			this.MouseMove += new MouseEventHandler(this._MouseMove);
			this.MouseLeave += new EventHandler(this._MouseLeave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this._MouseDown);
		}
		#endregion

		/// <summary>
		/// DataTable assigned to this GridViewHeader.
		/// </summary>
		/// <value>DataTable assigned to this GridViewHeader.</value>
		[System.ComponentModel.Browsable(false)]
		public System.Data.DataTable Table
		{
			get { return m_table; }
			set
			{
				if(m_table == value) return;
				m_table = value;
				InitColumnsInfo();
				this.Invalidate();
			}
		}
		/// <summary>
		/// DataView of the DataTable assigned to this GridViewHeader.
		/// </summary>
		/// <value>DataView of the DataTable assigned to this GridViewHeader.</value>
		[System.ComponentModel.Browsable(false)]
		public System.Data.DataView TableView
		{
			get
			{
				if(Table == null)
					return null;
				return Table.DefaultView;
			}
		}
		/// <summary>
		/// GListView that this GListViewHeader is assigned to.
		/// </summary>
		/// <value>GListView that this GListViewHeader is assigned to.</value>
		[System.ComponentModel.Browsable(false)]
		public GListView List
		{
			get { return m_list; }
			set
			{
				if(m_list == value) return;
				if(m_list != null)
					m_list.Resize -= new EventHandler(this._Resize);
				if((m_list = value) != null)
					m_list.Resize += new EventHandler(this._Resize);
			}
		}
		/// <summary>
		/// GListViewGrouper that this GListViewHeader is assigned to.
		/// </summary>
		/// <value>GListViewGrouper that this GListViewHeader is assigned to.</value>
		[System.ComponentModel.Browsable(false)]
		public GListViewGroup Group
		{
			get { return m_group; }
			set
			{
				if(m_group == value) return;
				m_group = value;
			}
		}
		/// <summary>
		/// An array of GListViewHeader.ColumnInfo describing the columns of this GListViewHeader.
		/// </summary>
		/// <value>An array of GListViewHeader.ColumnInfo describing the columns of this GListViewHeader.</value>
		[System.ComponentModel.Browsable(false)]
		public GListViewHeader.ColumnInfo[] ColumnsInfo
		{
			get { return m_columnsInfo; }
		}
		/// <summary>
		/// Read-only property that returns the height of the GListViewHeader. The height said property has is the height it wants.
		/// </summary>
		/// <value>The height of the GListViewHeader.</value>
		[System.ComponentModel.Browsable(false)]
		public int RowHeight
		{
			get { return 19; }
		}
		/// <summary>
		/// The Column over wich mouse is currently hovering on.
		/// </summary>
		/// <value>The Column over wich mouse is currently hovering on.</value>
		[System.ComponentModel.Browsable(false)]
		public int HotColumn
		{
			get
			{
				// Returns -1 whenever the stored index is out of range for the current table, for
				// example after Table is replaced with fewer columns.
				if(Table == null || m_hotColumn <= -1 || m_hotColumn >= Table.Columns.Count) return -1;
				return m_hotColumn;
			}
			set
			{
				if(m_hotColumn == value) return;
				// Both the old and the new hot column are invalidated so the highlight is removed
				// from one and drawn on the other; the event is raised after each change.
				this.Invalidate(GetColumnBounds(m_hotColumn));
				OnHotColumnChange();
				this.Invalidate(GetColumnBounds(m_hotColumn = value));
				OnHotColumnChange();
			}
		}
		/// <summary>
		/// Returns the number of grouped columns this header has.
		/// </summary>
		/// <value>The number of grouped columns this header has.</value>
		[System.ComponentModel.Browsable(false)]
		public int GroupCount
		{
			get
			{
				int ret = 0;
				if(ColumnsInfo != null)
					for(int i = 0; i < ColumnsInfo.Length;i++)
					if(ColumnsInfo[i].group)
						ret ++;
				return ret;
			}
		}
		#region Events definitions
		public event EventHandler HotColumnChange;
		public void OnHotColumnChange()
		{
			if(HotColumnChange != null)
				HotColumnChange(this, EventArgs.Empty);
		}
		#endregion
		/// <summary>
		/// Overridden (internal) painting method.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, System.Windows.Forms.Border3DStyle.RaisedInner, System.Windows.Forms.Border3DSide.All);
				if(ColumnsInfo != null)
				{
					using(Brush hotLightFillBrush = new SolidBrush(ControlColors.hotLightFill), selectedFillBrush = new SolidBrush(ControlColors.selectedFill))
					using(Pen hotLightDrawPen = new Pen(ControlColors.hotLightDraw))
					using(Brush tb = new SolidBrush(this.ForeColor))
					using(StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
					{
						sf.Alignment = StringAlignment.Near;
						sf.LineAlignment = StringAlignment.Center;
						sf.Trimming = StringTrimming.EllipsisCharacter;
						System.Drawing.Rectangle brect;
						int right = ClientRectangle.Right, left = ClientRectangle.Left;
						for(int column = 0; column < ColumnsInfo.Length; column ++)
						if(ColumnsInfo[column].visible)
						{
							brect = GetColumnBounds(column);
							// right ends as the leftmost visible column edge and left as the
							// rightmost one, so the uncovered strips on either side are drawn as
							// plain raised borders below.
							right = System.Math.Min(right, brect.Left);
							left = System.Math.Max(left, brect.Right);
							if(HotColumn == column || m_dragColumn == column)
							{
								e.Graphics.FillRectangle(Capture ? selectedFillBrush : hotLightFillBrush, brect);
								e.Graphics.DrawRectangle(hotLightDrawPen, brect.X, brect.Y, brect.Width - 1, brect.Height - 1);
							}
							else
								ControlPaint.DrawBorder3D(e.Graphics, brect, System.Windows.Forms.Border3DStyle.RaisedInner, System.Windows.Forms.Border3DSide.All);
							e.Graphics.DrawString(ColumnsInfo[column].ToString(), Font, tb, brect, sf);
						}
						if(right != 0)
							ControlPaint.DrawBorder3D(e.Graphics, 0, 0, right, ClientSize.Height, System.Windows.Forms.Border3DStyle.RaisedInner, System.Windows.Forms.Border3DSide.All);
						if(left != ClientSize.Width)
							ControlPaint.DrawBorder3D(e.Graphics, left, 0, ClientSize.Width - left, ClientSize.Height, System.Windows.Forms.Border3DStyle.RaisedInner, System.Windows.Forms.Border3DSide.All);
					}
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		/// <summary>
		/// Given the column id, this method searches throughout the ColumnsInfo array of ColumnInfo
		/// for the position column info is located.
		/// </summary>
		/// <param name="id">ColumnInfo element ID.</param>
		/// <returns>The index in the ColumnsInfo array where the ColumnInfo element is located.</returns>
		public int FindColumnByID(int id)
		{
			if(ColumnsInfo != null)
				for(int i = 0; i < ColumnsInfo.Length; i++)
					if(ColumnsInfo[i].id == id)
						return i;
			return -1;
		}
		/// <summary>
		/// Returns the ColumnInfo corresponding to a specific DataColumn. Null id dataColumn has no match in ColumnsInfo.
		/// </summary>
		/// <param name="dataColumn">DataColumn to be matched against.</param>
		/// <returns>Returns the ColumnInfo corresponding to a specific DataColumn.</returns>
		public GListViewHeader.ColumnInfo FindColumnInfo(System.Data.DataColumn dataColumn)
		{
			if(ColumnsInfo != null)
				foreach(GListViewHeader.ColumnInfo ci in ColumnsInfo)
					if(ci.column == dataColumn)
						return ci;
			return null;
		}
		/// <summary>
		/// It initializes the ColumnsInfo array and resizes the GListViewHeader so the Columns fit.
		/// </summary>
		protected void InitColumnsInfo()
		{
			// An empty or missing table yields a null array; otherwise every column starts visible
			// with an equal share, e.g. four columns get 0.25 each.
			if((m_columnsInfo = (Table != null && Table.Columns.Count > 0) ? new GListViewHeader.ColumnInfo[Table.Columns.Count] : null) != null)
				for(int i = 0; i < m_columnsInfo.Length;i++)
					m_columnsInfo[i] = new GListViewHeader.ColumnInfo(i, 1.0f/m_columnsInfo.Length, Table.Columns[i]);
			RecalcColumnBounds();
		}
		public void RescaleColumns(int first, float size)
		{
			if(ColumnsInfo != null)
			{
				float fac = 0;
				for(int i = first; i < ColumnsInfo.Length;i++)
				if(ColumnsInfo[i].visible)
					fac += ColumnsInfo[i].size;
				// Sizes are multiplied by size/fac so the visible columns from first onward sum to
				// size; with no visible columns (fac 0) or a non-positive target nothing changes,
				// which avoids dividing by zero.
				if(fac != 0 && size > 0)
					for(int i = first; i < ColumnsInfo.Length;i++)
						if(ColumnsInfo[i].visible)
							ColumnsInfo[i].size *= size/fac;
			}
		}
		public int SetColumnOrder(int id, int column)
		{
			if(ColumnsInfo != null)
			if(column > -1 && column < ColumnsInfo.Length)
			{
				int i = FindColumnByID(id), j = i;
				if(i > -1 && column != j)
				{
					GListViewHeader.ColumnInfo save = ColumnsInfo[j];
					// Only one of these two loops runs: the first shifts entries left when moving
					// right, the second shifts them right when moving left, so the moved entry
					// lands at column without losing any other.
					for(i = j; i < column; i++)
						ColumnsInfo[i] = ColumnsInfo[i + 1];
					for(i = j; i > column; i--)
						ColumnsInfo[i] = ColumnsInfo[i - 1];
					ColumnsInfo[column] = save;
					// Bounds must be recomputed before reading the new bounds below, otherwise the
					// cursor would be placed at the column's old position.
					this._Resize(this, System.EventArgs.Empty);
					// The cursor is moved to the centre of the moved column so that the next
					// drag-over hit test lands on the same column instead of immediately swapping
					// it back.
					System.Windows.Forms.Cursor.Position = PointToScreen(new Point(ColumnsInfo[column].bounds.Width / 2 + ColumnsInfo[column].bounds.X, ColumnsInfo[column].bounds.Height / 2 + ColumnsInfo[column].bounds.Y));
					List.Invalidate();
				}
			}
			// Returns the column's current index whether or not it moved, or -1 if the id is not
			// found.
			return FindColumnByID(id);
		}
		public void RecalcColumnBounds()
		{
			if(ColumnsInfo != null)
			{
				// Sizes are renormalised first so the visible sizes sum to 1 before they are
				// turned into pixel widths.
				RescaleColumns(0, 1.0f);
				// Columns start after one RowHeight-wide slot per grouped column, so with two
				// grouped columns the first visible column begins at x = 38.
				System.Drawing.Rectangle brect = new Rectangle(GroupCount * RowHeight, 0, 0, ClientSize.Height);
				int last = ColumnsInfo.Length - 1;
				while(last >= 0 && !ColumnsInfo[last].visible) last --;
				for(int i = 0; i <= last; i ++)
				if(ColumnsInfo[i].visible)
				{
					// The last visible column takes all remaining width so integer truncation of
					// the other columns never leaves a gap at the right edge; e.g. list width 300,
					// no groups, three equal columns give 100, 100, then 300 - 200 = 100, and with
					// widths truncated to 99 the last one absorbs the difference.
					brect.Width = System.Math.Max(0, i == last ? List.ClientSize.Width - brect.X : (int)(ColumnsInfo[i].size * (List.ClientSize.Width - GroupCount * RowHeight)));
					ColumnsInfo[i].bounds = brect;
					brect.X += brect.Width;
				}
			}
		}
		public System.Drawing.Rectangle GetColumnBounds(int column)
		{
			if(ColumnsInfo == null || column <= -1 || column >= ColumnsInfo.Length) return Rectangle.Empty;
			return ColumnsInfo[column].bounds;
		}
		public void ResizeColumn(int column, int width)
		{
			if(ColumnsInfo == null) return;
			// Precondition: column must be a valid index; it is not range checked here.
			GListViewHeader.ColumnInfo ci = ColumnsInfo[column];
			int max = List.ClientSize.Width - GroupCount * RowHeight, i;
			// The width is clamped to 0..available width and stored as a fraction of that width;
			// the divisor is at least 1 so an empty list cannot divide by zero. E.g. width 150 of
			// 300 available gives 0.5.
			ci.size = System.Math.Max(System.Math.Min(width, max), 0)/(float)System.Math.Max(List.ClientSize.Width - GroupCount * RowHeight, 1);
			float csum = 0;
			for(i = 0; i <= column; i ++)
			if(ColumnsInfo[i].visible)
				csum += ColumnsInfo[i].size;
			// Columns after the resized one share what remains of 1, keeping the total at 1; if
			// the columns up to this one already exceed 1, the target is not positive and
			// RescaleColumns leaves them unchanged.
			RescaleColumns(column + 1, 1 - csum);
			_Resize(this, System.EventArgs.Empty);
			List.Invalidate();
		}
		public int HitTest(int x, int y)
		{
			if(ColumnsInfo != null)
			for(int i = 0; i < ColumnsInfo.Length; i ++)
			if(ColumnsInfo[i].visible)
			if(GetColumnBounds(i).Contains(x, y))
				return i;
			return -1;
		}
		public int HitTest(System.Drawing.Point pt)
		{
			return HitTest(pt.X, pt.Y);
		}
		private void _Resize(object sender, System.EventArgs e)
		{
			// The header always forces its own height to RowHeight, whatever size is requested.
			if(Height != RowHeight)
				Height = RowHeight;
			RecalcColumnBounds();
			Refresh();
		}
		private void _MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.active) return;
			// If exclusive right button action is required.
			Invalidate(GetColumnBounds(HotColumn));
			if((e.Button & System.Windows.Forms.MouseButtons.Right) != 0)
			{
				try
				{
					new ColumnsForm(this).Show();
				}
				catch(Exception exc)
				{
					Console.Error.WriteLine(exc);
				}
			}
			else
				if(HotColumn > -1)
				{
					// A press within 4 pixels of the column's right edge starts a resize instead
					// of a drag; the same margin selects the split cursor in _MouseMove.
					if(e.X + 4> GetColumnBounds(HotColumn).Right)
						m_resizeColumn = true;
					else
						if(ColumnsInfo != null)
						{
							try
							{
								// The cursor is confined to this header plus the group area while
								// dragging, and the clip is always cleared afterwards even if the
								// drag throws.
								System.Windows.Forms.Cursor.Clip = Rectangle.Union(new Rectangle(PointToScreen(ClientRectangle.Location), ClientRectangle.Size), new Rectangle(Group.PointToScreen(Group.ClientRectangle.Location), Group.ClientRectangle.Size));
								DoDragDrop(new GListViewHeader.DragColumnInfo(this, ColumnsInfo[HotColumn]), System.Windows.Forms.DragDropEffects.Move);
							}
							catch(Exception exc)
							{
								Console.Error.WriteLine(exc);
							}
							System.Windows.Forms.Cursor.Clip = Rectangle.Empty;
						}
				}
		}
		private void _MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.active) return;
			m_resizeColumn = false;
			Invalidate(GetColumnBounds(HotColumn));
		}
		private void _MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Teacher.teacherGlobal.OnMouseMove(this, e);
			if(!Capture)
			{
				this.Cursor = (HotColumn = HitTest(e.X, e.Y)) > -1 && e.X + 4 > GetColumnBounds(HotColumn).Right ? Cursors.VSplit : Cursors.Default;
				string str;
				if(ColumnsInfo != null && HotColumn > -1)
				{
					str = ColumnsInfo[HotColumn].ToString();
					m_toolTip.InitialDelay = 0;
					using(Graphics g = CreateGraphics())
					{
						// The tooltip is shown only when the title is wider than its column, that
						// is when the title is drawn trimmed with an ellipsis.
						str = GetColumnBounds(HotColumn).Width < (int)g.MeasureString(str, Font).Width ? str : null;
						if(m_toolTip.GetToolTip(this) != str)
							m_toolTip.SetToolTip(this, str);
					}
				}
				else
				{
					m_toolTip.SetToolTip(this, null);
					return;
				}
			}
			else
			{
				if(ColumnsInfo != null && HotColumn > -1 && m_resizeColumn)
					ResizeColumn(HotColumn, System.Math.Min(e.X, List.ClientSize.Width) - ColumnsInfo[HotColumn].bounds.X);
				m_toolTip.SetToolTip(this, null);
			}
		}
		private void _MouseLeave(object sender, System.EventArgs e)
		{
			HotColumn = m_dragColumn;
		}
		private void _DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(e.Data.GetDataPresent(typeof(GListViewHeader.DragColumnInfo)))
			{
				e.Effect = System.Windows.Forms.DragDropEffects.Move;
				if((m_dragColumn = FindColumnByID(((GListViewHeader.DragColumnInfo)e.Data.GetData(typeof(GListViewHeader.DragColumnInfo))).columnInfo.id)) > -1)
				{
					// The dragged column may have been hidden or grouped; the other columns are
					// shrunk to 1 minus its size so the total stays 1 once it becomes visible
					// again.
					RescaleColumns(0, 1 - ColumnsInfo[m_dragColumn].size);
					ColumnsInfo[m_dragColumn].visible = true;
					ColumnsInfo[m_dragColumn].group = false;
					_Resize(this, System.EventArgs.Empty);
					Rectangle brect = GetColumnBounds(m_dragColumn);
					System.Windows.Forms.Cursor.Position = PointToScreen(new Point(brect.Width / 2 + brect.X, brect.Height / 2 + brect.Y));
					List.Invalidate();
				}
			}
			else e.Effect = System.Windows.Forms.DragDropEffects.None;
		}
		private void _DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			Teacher.teacherGlobal.OnDragOver(this, e);
			// HitTest returns -1 outside a visible column, and SetColumnOrder then leaves the
			// order unchanged and still returns the current index.
			HotColumn = m_dragColumn = (ColumnsInfo != null && m_dragColumn > -1) ? SetColumnOrder(ColumnsInfo[m_dragColumn].id, HitTest(PointToClient(new Point(e.X, e.Y)))) : -1;
		}
		private void _DragLeave(object sender, System.EventArgs e)
		{
			if(m_dragColumn > -1)
			{
				// Leaving the header during a drag hides the column again and gives its space back
				// to the others.
				ColumnsInfo[m_dragColumn].visible = false;
				RescaleColumns(0, 1f);
				_Resize(this, System.EventArgs.Empty);
				List.Invalidate();
			}
			HotColumn = m_dragColumn = - 1;
		}
		private void _DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			m_dragColumn = -1;
			// Grouping only happens when the column came from another control, a drop from this
			// header itself just ends the reorder.
			if(e.Data.GetDataPresent(typeof(GListViewHeader.DragColumnInfo)) && ((GListViewHeader.DragColumnInfo)e.Data.GetData(typeof(GListViewHeader.DragColumnInfo))).sender != this)
				List.Group();
		}
	}

	/// <summary>
	/// Summary description for PrintDiagramDocument.
	/// </summary>
	public class PrintDiagramDocument : System.Drawing.Printing.PrintDocument
	{
		DiagramControl m_diagramControl;
		public PrintDiagramDocument(DiagramControl diagramControl)
		{
			if((m_diagramControl = diagramControl) == null)
				throw new System.ArgumentNullException("diagramControl", "diagramControl argument in PrintDiagramDocument constructor is null");
			this.DefaultPageSettings = PreviewForm.pageSettings;
		}
		protected override void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			try
			{
				float headerHeight = e.Graphics.MeasureString("0", m_diagramControl.Font).Height;
				int subHeaderHeight = (int)(headerHeight * 2);
				int footerHeight = (int)(headerHeight * 2);
				// All margins are multiples of the font's line height, so with a 14-pixel line the
				// y axis is 70 pixels wide and the header strip 28 pixels.
				int yAxisWidth = (int)(headerHeight*5);
				int subFooterHeight = (int)(headerHeight*2);
				// Each valid selected diagram adds one legend line of 1.2 line heights to the
				// footer, so the plot area shrinks as more are listed.
				if(m_diagramControl.selectedDiagrams != null && m_diagramControl.selectedDiagrams.Length > 0)
					foreach(int i in m_diagramControl.selectedDiagrams)
					if(i > -1 && i < m_diagramControl.diagrams.diagramCount)
						footerHeight += (int)(headerHeight*1.2);

				Rectangle realBounds = new Rectangle(e.MarginBounds.Left + yAxisWidth, e.MarginBounds.Top + subHeaderHeight, e.MarginBounds.Width - yAxisWidth, e.MarginBounds.Height - subFooterHeight - footerHeight - subHeaderHeight), realBoundsX = new Rectangle(e.MarginBounds.Left + yAxisWidth, realBounds.Bottom, e.MarginBounds.Width - yAxisWidth, subFooterHeight), realBoundsY = new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top + subHeaderHeight, yAxisWidth, e.MarginBounds.Height - subFooterHeight - footerHeight - subHeaderHeight);

				e.Graphics.Clip = new Region(realBoundsX);
				m_diagramControl.Xcontrol.DrawAxes(e.Graphics, realBoundsX);
				m_diagramControl.Xcontrol.DrawInfo(e.Graphics, realBoundsX);
				
				e.Graphics.Clip = new Region(realBoundsY);
				m_diagramControl.Ycontrol.DrawAxes(e.Graphics, realBoundsY);
				m_diagramControl.Ycontrol.DrawInfo(e.Graphics, realBoundsY);
				
				e.Graphics.Clip = new Region(realBounds);
				m_diagramControl.Draw(e.Graphics, realBounds);

				// Draw Header
				
				int hyy;
				hyy = realBoundsX.Bottom + (int)(headerHeight);
				e.Graphics.Clip = new Region(e.MarginBounds);

				e.Graphics.DrawString(string.Format(V.Lang.Language.languageGlobal.GetFormat("license", "{0} license: {1}"), System.Windows.Forms.Application.ProductName, m_diagramControl.diagrams.license), m_diagramControl.Font, Brushes.Black, e.MarginBounds.Left, e.MarginBounds.Top);

				// Draw footer
				if(m_diagramControl.selectedDiagrams != null && m_diagramControl.selectedDiagrams.Length > 0)
					foreach(int i in m_diagramControl.selectedDiagrams)
					if(i > -1 && i < m_diagramControl.diagrams.diagramCount)
					{
						// Selecting a diagram as active is what makes path and diagramColor below
						// refer to it; this leaves the last listed diagram active after printing.
						m_diagramControl.diagrams.activeDiagram = i;
						string str = string.Empty;
						foreach(string s in m_diagramControl.diagrams.path)
							str += str.Length > 0 ? " - " + s : s;
						Brush brush = new SolidBrush(m_diagramControl.diagrams.diagramColor);
						try
						{
							e.Graphics.DrawString(str, m_diagramControl.Font, brush, realBounds.Left, hyy);
						}
						finally
						{
							if(brush != null)
								brush.Dispose();
						}
						hyy += (int)(headerHeight*1.2);
					}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			// The chart always fits on one page.
			e.HasMorePages = false;
		}
	}

	public class ControlColors
	{
		public static System.Drawing.Color backgroundFill
		{
			get
			{
				Color c = SystemColors.Window;
				// Each channel is a 220:35 weighted blend out of 255; e.g. white 255 and grey 240
				// give (255*220 + 240*35)/255 = 252.
				return Color.FromArgb((c.R * 220 + SystemColors.Control.R * 35)/255, (SystemColors.Window.G * 220 + SystemColors.Control.G * 35)/255, (SystemColors.Window.B * 220 + SystemColors.Control.B * 35)/255);
			}
		}
		public static System.Drawing.Color hotLightFill
		{
			get
			{
				Color c = SystemColors.Highlight;
				// Mostly window colour with a little highlight colour; the draw colour below uses
				// the opposite weights for a stronger outline.
				return Color.FromArgb((c.R * 55 + SystemColors.Window.R * 200)/255, (SystemColors.Highlight.G * 55 + SystemColors.Window.G * 200)/255, (SystemColors.Highlight.B * 55 + SystemColors.Window.B * 200)/255);
			}
		}
		public static System.Drawing.Color hotLightDraw
		{
			get
			{
				Color c = SystemColors.Highlight;
				return Color.FromArgb((c.R * 200 + SystemColors.Window.R * 55)/255, (SystemColors.Highlight.G * 200 + SystemColors.Window.G * 55)/255, (SystemColors.Highlight.B * 200 + SystemColors.Window.B * 55)/255);
			}
		}
		public static System.Drawing.Color selectedFill
		{
			get
			{
				Color c = SystemColors.Control;
				return Color.FromArgb((c.R * 180 + SystemColors.Window.R * 75)/255, (SystemColors.Control.G * 180 + SystemColors.Window.G * 75)/255, (SystemColors.Control.B * 180 + SystemColors.Window.B * 75)/255);
			}
		}
		public static System.Drawing.Color selectedDraw
		{
			get
			{
				Color c = SystemColors.ControlDark;
				return Color.FromArgb((c.R * 180 + SystemColors.Window.R * 75)/255, (SystemColors.ControlDark.G * 180 + SystemColors.Window.G * 75)/255, (SystemColors.ControlDark.B * 180 + SystemColors.Window.B * 75)/255);
			}
		}
	}
}
