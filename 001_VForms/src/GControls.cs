      /*
       * Two owner-drawn WinForms controls. GListViewGroup draws a strip of group-by boxes, one for
       * each entry of the attached header's ColumnsInfo whose group flag is set, laid out as a
       * descending staircase. A column dragged in from the header joins the strip, dragging inside
       * the strip reorders it, and a drop asks the attached list to regroup or refresh.
       * AxisControl draws a ruler for one horizontal or vertical axis, maps values to pixels
       * through offset and size, pans on drag, zooms on the wheel, and raises ChangeOffset and
       * ChangeSize. Both forward mouse input to Teacher.teacherGlobal; AxisControl also accepts
       * Teacher actions through Perform.
       */
      using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using System.ComponentModel.Design.Serialization;
	
namespace V.Forms
{
	/// <summary>
	/// Group by
	/// </summary>
	public class GListViewGroup : UserControl
	{
		private System.ComponentModel.Container components = null;


		public GListViewGroup()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		
			// The control paints its whole surface in OnPaint, skips background erasing and
			// double-buffers to avoid flicker.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		
			// Header is still null here, so this sets the initial height to RowHeight*3 = 57.
			_Resize(this, EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
			this.AllowDrop = true;
			this.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.Name = "GListViewGroup";
			this.Size = new System.Drawing.Size(150, 80);
			this.Resize += new System.EventHandler(this._Resize);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this._DragEnter);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this._MouseUp);
			this.DragLeave += new System.EventHandler(this._DragLeave);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this._DragDrop);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this._DragOver);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this._MouseMove);
			this.MouseLeave += new System.EventHandler(this._MouseLeave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this._MouseDown);
		}
		#endregion
	
		private System.Data.DataTable m_table;

		[Browsable(false)]
		public System.Data.DataTable Table
		{
			get { return m_table; }
			set
			{
				// Assigning the same reference is a no-op and causes no repaint.
				if(m_table == value)
					return;

				m_table = value;

				Invalidate();
			}
		}
	
		[Browsable(false)]
		public System.Data.DataView TableView
		{
			get { return Table == null ? null : Table.DefaultView; }
		}
		
		private GListView m_list = null;
		
		[Browsable(false)]
		public GListView List
		{
			get { return m_list; }
			set
			{
				if(m_list == value)
					return;
				
				m_list = value;
			}
		}
		
		private GListViewHeader m_header = null;

		[Browsable(false)]
		public GListViewHeader Header
		{
			get { return m_header; }
			set
			{
				if(m_header == value)
					return;
				
				m_header = value;
			}
		}

		[Browsable(false)]
		public int RowHeight
		{
			// Fixed 19 px. It sets each box's height, the staircase step (RowHeight/2 = 9) and the
			// control's height.
			get { return 19; }
		}

		private int m_hotColumn = -1;

		[Browsable(false)]
		public int HotColumn
		{
			// Reports -1 unless a Table is set and the stored index lies in [0,
			// Table.Columns.Count), so without a Table no box is drawn highlighted.
			get
			{ return Table == null || m_hotColumn <= -1 || m_hotColumn >= Table.Columns.Count ? -1 : m_hotColumn; }
			set
			{
				if(m_hotColumn == value)
					return;
			
				// Repaints the box that loses the highlight (from the raw stored index), then the
				// box that gains it.
				Invalidate(GetColumnBounds(m_hotColumn));

				Invalidate(GetColumnBounds(m_hotColumn = value));
			}
		}
			
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				e.Graphics.FillRectangle(SystemBrushes.AppWorkspace, ClientRectangle);
				
				using(Brush hotLightFill = new SolidBrush(ControlColors.hotLightFill))
				using(Brush selectedFill = new SolidBrush(ControlColors.selectedFill))
				using(Pen hotLightDraw = new Pen(ControlColors.hotLightDraw))
				using(Brush text = new SolidBrush(ForeColor))
				using(StringFormat sf = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap))
				{
					sf.LineAlignment = System.Drawing.StringAlignment.Center;
					sf.Alignment = System.Drawing.StringAlignment.Center;
					sf.Trimming = StringTrimming.EllipsisCharacter;
					
					// OnPaint, GetColumnBounds and the hit tests read Header without a null check,
					// so Header must be assigned before the control paints; only _Resize tolerates
					// a null Header.
					if(Header.GroupCount > 0)
					{
						// x and y hold the previous box's right edge and top; they stay 0 until
						// the first group box, so that box gets no connector.
						int x = 0, y = 0, t = RowHeight;
						
						for(int i = 0; i < Header.ColumnsInfo.Length; ++i)
						{
							if(Header.ColumnsInfo[i].group)
							{
								Rectangle rc = GetColumnBounds(i);
								
								// Connector: a horizontal line a quarter row below the previous
								// box's top, running to this box's centre, then down to this box's
								// top. For example, a first box at (9,9) of width w gives a line
								// at y=13 from x=9+w to the second box's centre.
								if(x > 0)
								{
									e.Graphics.DrawLine(SystemPens.Control, x, y + t/4, rc.Left + rc.Width/2, y + t/4);
									e.Graphics.DrawLine(SystemPens.Control, rc.Left + rc.Width/2, y + t/4, rc.Left + rc.Width/2, rc.Top);
								}

								// The dragged column stays highlighted even when the pointer is
								// not over it.
								if(HotColumn == i || m_dragColumn == i)
								{
									e.Graphics.FillRectangle(hotLightFill, rc);
									e.Graphics.DrawRectangle(hotLightDraw, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
								}
								else
									ControlPaint.DrawBorder3D(e.Graphics, rc, Border3DStyle.RaisedInner, Border3DSide.All);

								e.Graphics.DrawString(Header.ColumnsInfo[i].ToString(), Font, text, rc, sf);
								
								x = rc.Right;
								y = rc.Top;
							}
						}
					}
				}

				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.SunkenOuter, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// Linear search that returns the first index whose id matches; -1 when there is no match
		/// or no ColumnsInfo.
		/// </summary>
		public int FindColumnByID(int id)
		{
			if(Header.ColumnsInfo != null)
			{
				for(int i = 0; i < Header.ColumnsInfo.Length; ++i)
				{
					if(Header.ColumnsInfo[i].id == id)
						return i;
				}
			}

			return -1;
		}
		
		/// <summary>
		/// Moves the entry with this id to index column by shifting the entries between, and only
		/// one of the two loops runs. For example, moving index 1 to 3 shifts entries 2 and 3 down
		/// to 1 and 2, then stores the saved entry at 3. An out-of-range column, such as -1 from a
		/// miss in HitTest, leaves the order unchanged. Returns the id's index after the move.
		/// </summary>
		protected int SetColumnOrder(int id, int column)
		{
			if(Header.ColumnsInfo != null && column > -1 && column < Header.ColumnsInfo.Length)
			{
				int id_index = FindColumnByID(id);
				
				int drag_index = id_index;
				
				if(id_index > -1 && column != drag_index)
				{
					GListViewHeader.ColumnInfo save = Header.ColumnsInfo[drag_index];
				
					for(int i = drag_index; i < column; ++i)
					{
						Header.ColumnsInfo[i] = Header.ColumnsInfo[i + 1];
					}
					
					for(int i = drag_index; i > column; --i)
					{
						Header.ColumnsInfo[i] = Header.ColumnsInfo[i - 1];
					}

					Header.ColumnsInfo[column] = save;
					
					Invalidate();
					
					Rectangle rc = GetColumnBounds(column);
					// Puts the pointer on the centre of the moved box, so the drag keeps following
					// the box.
					Cursor.Position = PointToScreen(new Point(rc.Width/2 + rc.X, rc.Height/2 + rc.Y));
				}
			}
			
			return FindColumnByID(id);
		}
		
		/// <summary>
		/// Lays out boxes with the first one at (9,9), 19 px high and as wide as its text plus 19.
		/// Each later group box steps right by its predecessor's width plus 9 and down by 9.
		/// Non-group entries take no space. Returns Rectangle.Empty for a non-group or out-of-range
		/// column.
		/// </summary>
		public Rectangle GetColumnBounds(int column)
		{
			if(Header.ColumnsInfo != null)
			{

				using (Graphics gc = this.CreateGraphics())
				{
					int dx = RowHeight;
					
					Rectangle rc = new Rectangle(dx/2, dx/2, 0, dx);
					
					for(int i = 0; i < Header.ColumnsInfo.Length; ++i)
					{
						if(Header.ColumnsInfo[i].group)
						{
							rc.Width = (int)gc.MeasureString(Header.ColumnsInfo[i].ToString(), Font).Width + dx;
							
							if(i == column)
								return rc;
							else
							{
								rc.X += dx/2 + rc.Width;
								rc.Y += dx/2;
							}
						}
					}
				}
			}

			return Rectangle.Empty;
		}

		/// <summary>
		/// Tests only x: the staircase places boxes strictly left to right, so x alone identifies
		/// one. The edges are exclusive and y is ignored.
		/// </summary>
		public int HitTest(int x, int y)
		{
			if(Header.ColumnsInfo != null)
			{
				for(int i = 0; i < Header.ColumnsInfo.Length; ++i)
				{
					if(Header.ColumnsInfo[i].group)
					{
						Rectangle rc = GetColumnBounds(i);
						
						if(rc.Left < x && x < rc.Right)
							return i;
					}
				}
			}
			
			return -1;
		}
		
		public int HitTest(Point pt)
		{
			return HitTest(pt.X, pt.Y);
		}
		
		private void _Resize(object sender, System.EventArgs e)
		{
			// Grows with the group count. For example, 2 groups give (2+3)*19/2 = 47 px, and the
			// second box ends at 18+19 = 37. With no groups the height is 57.
			int dy = Header != null && Header.GroupCount > 0 ? ((Header.GroupCount + 3)*RowHeight)/2 : RowHeight*3;
			
			if(Height != dy)
				Height = dy;
			
			Invalidate();
		}
		
		private void _MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.active)
				return;

			Invalidate(GetColumnBounds(HotColumn));

			if(Header.ColumnsInfo != null && HotColumn > -1)
			{
				try
				{
					// Confines the pointer to this strip and the header during the drag.
					// DoDragDrop blocks until the drag ends, and the clip is then released on the
					// next statement.
					Cursor.Clip = Rectangle.Union(new Rectangle(PointToScreen(ClientRectangle.Location), ClientRectangle.Size), new Rectangle(Header.PointToScreen(Header.ClientRectangle.Location), Header.ClientRectangle.Size));
				
					// The payload carries this control as sender; _DragDrop uses that to tell a
					// reorder inside the strip from a column newly brought in.
					DoDragDrop(new GListViewHeader.DragColumnInfo(this, Header.ColumnsInfo[HotColumn]), DragDropEffects.Move);
				}
				catch(Exception ex) { Console.Error.WriteLine(ex); }

				Cursor.Clip = Rectangle.Empty;
			}
		}

		private void _MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.active)
				return;

			Invalidate(GetColumnBounds(HotColumn));
		}
		
		private void _MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Teacher.teacherGlobal.OnMouseMove(this, e);

			// While the mouse is captured, the highlight stays where it is.
			if(!Capture)
				HotColumn = HitTest(e.X, e.Y);
		}
		
		private void _MouseLeave(object sender, EventArgs e)
		{
			// Keeps the dragged column highlighted; otherwise clears the highlight to -1.
			HotColumn = m_dragColumn;
		}
		
		/// <summary>
		/// Index in Header.ColumnsInfo of the column being dragged over this control, or -1.
		/// </summary>
		private int m_dragColumn = -1;
		
		private void _DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only DragColumnInfo payloads are accepted; anything else gets DragDropEffects.None.
			if(e.Data.GetDataPresent(typeof(GListViewHeader.DragColumnInfo)))
			{
				e.Effect = DragDropEffects.Move;
				
				if((m_dragColumn = FindColumnByID(((GListViewHeader.DragColumnInfo)(e.Data.GetData(typeof(GListViewHeader.DragColumnInfo)))).columnInfo.id)) > -1)
				{
					// The entering column is hidden from the header and shown in the strip at
					// once. The strip then grows, the clip is widened to the new size, and the
					// pointer is centred on the new box.
					Header.ColumnsInfo[m_dragColumn].visible = false;
					
					Header.ColumnsInfo[m_dragColumn].group = true;
					
					_Resize(this, EventArgs.Empty);
					
					Rectangle rc = GetColumnBounds(m_dragColumn);
					Cursor.Clip = Rectangle.Union(new Rectangle(PointToScreen(ClientRectangle.Location), ClientRectangle.Size), new Rectangle(Header.PointToScreen(Header.ClientRectangle.Location), Header.ClientRectangle.Size));
					Cursor.Position = PointToScreen(new Point(rc.Width/2 + rc.X, rc.Height/2 + rc.Y));
					
					return;
				}
			}
			else
				e.Effect = DragDropEffects.None;
		}
		
		private void _DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			Teacher.teacherGlobal.OnDragOver(this, e);
			
			// On each move, the dragged column is reordered to the box under the pointer and its
			// new index is tracked. The event's coordinates are screen-based, so they are
			// converted first.
			HotColumn = m_dragColumn = Header.ColumnsInfo != null && m_dragColumn > -1 ? SetColumnOrder(Header.ColumnsInfo[m_dragColumn].id, HitTest(PointToClient(new Point(e.X,e.Y)))) : -1;
		}
		
		private void _DragLeave(object sender, System.EventArgs e)
		{
			if(m_dragColumn > -1)
			{
				// Drops the column from the strip and shrinks the strip, then recomputes the clip
				// for the smaller size.
				Header.ColumnsInfo[m_dragColumn].group = false;

				_Resize(this, EventArgs.Empty);

				Cursor.Clip = Rectangle.Union(new Rectangle(PointToScreen(ClientRectangle.Location), ClientRectangle.Size), new Rectangle(Header.PointToScreen(Header.ClientRectangle.Location), Header.ClientRectangle.Size));
			}

			HotColumn = m_dragColumn = -1;
		}
		
		private void _DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			m_dragColumn = -1;

			// A drop from another sender, such as the header, asks the list to regroup. A drop of
			// this strip's own drag adds null followed by every selected row to List.UpdateItems,
			// then repaints the list.
			if(e.Data.GetDataPresent(typeof(GListViewHeader.DragColumnInfo)) && ((GListViewHeader.DragColumnInfo)(e.Data.GetData(typeof(GListViewHeader.DragColumnInfo)))).sender != this)
				List.Group();
			else
			{
				try
				{
					List.UpdateItems.Add(null);
					
					foreach(DataRow row in List.Selection)
					{
						List.UpdateItems.Add(row);
					}
					
					List.Invalidate();
				}
				catch(Exception ex) { Console.Error.WriteLine(ex); }
			}
		}
	}
	
	/// <summary>
	/// Coordinates system axis
	/// </summary>
	public class AxisControl : System.Windows.Forms.UserControl, Teacher.IPerformAction
	{
		/// <summary>
		/// Limits for offset and size. The size floor also keeps divisions by size away from zero.
		/// </summary>
		protected const double c_minOffset = -1000000.0;
		protected const double c_maxOffset = 1000000.0;

		protected const double c_minSize = 0.0000001;
		protected const double c_maxSize = 1000000.0;

		#region EventArgs
		public event EventHandler ChangeSize;
		public void OnChangeSize()
		{
			if(ChangeSize != null)
				ChangeSize(this, EventArgs.Empty);
		}
		
		public event EventHandler ChangeOffset;
		public void OnChangeOffset()
		{
			if(ChangeOffset != null)
				ChangeOffset(this, EventArgs.Empty);
		}
		#endregion

		private System.ComponentModel.Container components = null;

		private bool m_bHorizontal = true;
		
		/// <summary>
		/// Chooses width and left, or height and top, in every conversion and drawing routine.
		/// Setting it neither resizes nor repaints.
		/// </summary>
		[Browsable(true)]
		public bool horizontal
		{
			get { return m_bHorizontal; }
			set
			{
				m_bHorizontal = value;
			}
		}

		/// <summary>
		/// Span of values mapped across the client's length along the axis.
		/// </summary>
		private double m_size = 100.0;

		private string m_unit = string.Empty;
		
		[Browsable(false)]
		public string unit
		{
			get { return m_unit; }
			set { m_unit = value; Refresh(); }
		}

		/// <summary>
		/// Value shown at the client's left edge, or top edge when vertical.
		/// </summary>
		private double m_offset = 0;
		
		private bool m_capture = false;
		
		[Browsable(false)]
		public bool capture
		{
			// When the Teacher player is not active, this reports the control's real mouse
			// capture; otherwise it reports the flag that the mouse handlers set.
			get { return !Teacher.teacherGlobal.playerActive ? Capture : m_capture; }
			set { m_capture = value; }
		}
		
		[Browsable(false)]
		public double size
		{
			get { return m_size; }
			set
			{
				// The value is clamped before comparing; an unchanged result returns without a
				// repaint or an event. Refresh repaints synchronously before ChangeSize is raised.
				double val = Math.Min(Math.Max(value, c_minSize), c_maxSize);

				if(m_size == val)
					return;
				
				m_size = val;

				Refresh();

				OnChangeSize();
			}
		}

		[Browsable(false)]
		public double offset
		{
			get { return m_offset; }
			set
			{
				double val = Math.Min(Math.Max(value, c_minOffset), c_maxOffset);

				if(m_offset == val)
					return;
				
				m_offset = val;

				Refresh();
				
				OnChangeOffset();
			}
		}
	
		private Point m_pointFirst = new Point();

		public AxisControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		
			MouseWheel += new MouseEventHandler(_MouseWheel);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
			// AxisControl
			// 
			this.Name = "AxisControl";
			this.Size = new System.Drawing.Size(360, 88);
			this.Resize += new System.EventHandler(this._Resize);
			this.MouseEnter += new System.EventHandler(this._MouseEnter);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this._MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this._MouseDown);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this._MouseUp);
		}
		#endregion
	
		/// <summary>
		/// Pixel and value conversions; the Max(...,1) guards a collapsed client. For example, with
		/// width 360, left 0, size 100 and offset 0: ValueToL(50) = 50*360/100 = 180, and
		/// LtoValue(180) = 50.
		/// </summary>
		public double ValueToDL(double d, Rectangle client)
		{
			return d * Math.Max(horizontal ? client.Width : client.Height, 1) / size;
		}
		
		public double ValueToL(double d, Rectangle client)
		{
			return (d - offset) * Math.Max(horizontal ? client.Width : client.Height, 1) / size + (horizontal ? client.Left : client.Top);
		}
		
		public double DLtoValue(double d, Rectangle client)
		{
			return d * size / Math.Max(horizontal ? client.Width : client.Height, 1);
		}
		
		public double LtoValue(double d, Rectangle client)
		{
			return (d - (horizontal ? client.Left : client.Top)) * size / Math.Max(horizontal ? client.Width : client.Height, 1) + offset;
		}
		
		public void DrawInfo(Graphics gc, Rectangle client)
		{
			// The unit box sits at the far end of the axis. When horizontal it is as wide as the
			// text plus one font height and spans the height; when vertical it spans the width and
			// is as tall as the text plus one font height.
			int w = horizontal ? (int)gc.MeasureString(unit, Font).Width + (int)Font.GetHeight() : client.Width - 2;
			int h = !horizontal ? (int)gc.MeasureString(unit, Font).Height + (int)Font.GetHeight() : client.Height - 2;
			
			Rectangle rc = new Rectangle(client.Right - w - 1, client.Top + 1, w - 1, h - 1);
			
			gc.FillRectangle(SystemBrushes.Control, rc);
			// Dark bottom and right edges with light top and left edges make the box look raised.
			gc.DrawLine(SystemPens.ControlDark, rc.Right, rc.Top, rc.Right, rc.Bottom);
			gc.DrawLine(SystemPens.ControlDark, rc.Right, rc.Bottom, rc.Left, rc.Bottom);
			gc.DrawLine(SystemPens.ControlLightLight, rc.Left, rc.Top, rc.Right, rc.Top);
			gc.DrawLine(SystemPens.ControlLightLight, rc.Left, rc.Top, rc.Left, rc.Bottom);
			
			using(StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
			{
				sf.Alignment = System.Drawing.StringAlignment.Center;
				sf.LineAlignment = System.Drawing.StringAlignment.Center;

				gc.DrawString(unit, Font, SystemBrushes.ControlText, rc, sf);
			}
		}
		
		public void DrawAxes(Graphics gc, Rectangle client)
		{
			// t is the smallest power of ten that spans at least 5 px. For example, width 360 and
			// size 100 give 5*100/360 ≈ 1.39, so t = 10.
			double t = Math.Pow(10, Math.Ceiling(Math.Log10(DLtoValue(5, client))));
			
			// Bounds are widened to whole multiples of 10t past both ends. With offset 0 in the
			// example above, first = -100 and last = 200; ticks outside the client are clipped.
			double first = (Math.Ceiling(LtoValue(horizontal ? client.Left : client.Top, client) / t / 10) - 1)*t*10;
			double last = (Math.Ceiling(LtoValue(horizontal ? client.Right : client.Bottom, client) / t / 10) + 1)*t*10;
			
			using (Pen penGray1 = new Pen(ForeColor, 0))
			using (Brush brush = new SolidBrush(ForeColor))
			using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
			{
				sf.Alignment = horizontal ? System.Drawing.StringAlignment.Near : System.Drawing.StringAlignment.Far;
				sf.LineAlignment = System.Drawing.StringAlignment.Near;
				
				// Label every j-th tick depending on tick spacing. In the example, ValueToDL(10) =
				// 36, and 36/5 = 7.2 gives j = 2. Because first is a multiple of 10t, labels land
				// on multiples of j*t and long ticks on multiples of 10t.
				int j = ValueToDL(t, client) / 5 < 2.5 ? 10 : ValueToDL(t, client) / 5 < 5 ? 5 : 2;
				int c = 0;
				
				for(double v = first; v <= last; v += t)
				{
					double p = ValueToL(v, client);
					
					if(c % j == 0)
					{
						if(horizontal)
							gc.DrawString(v.ToString(t < 1 ? "f3" : "f0"), Font, brush, (float)p, client.Top + 6, sf);
						else
							gc.DrawString((-v).ToString(t < 1 ? "f3" : "f0"), Font, brush, client.Right - 4, (float)p, sf);
					}
					
					if(horizontal)
						gc.DrawLine(penGray1, (float)p, client.Top + 1, (float)p, client.Top + (c++ % 10 == 0 ? client.Height : 5));
					else
						gc.DrawLine(penGray1, client.Right - 2, (float)p, client.Right - (c++ % 10 == 0 ? 10 : 5), (float)p);
				}
			}
			
			using (Pen penGray1 = new Pen(ForeColor, 0))
			{
				if(horizontal)
					gc.DrawLine(penGray1, client.Left, client.Top + 1, client.Right, client.Top + 1);
				else
					gc.DrawLine(penGray1, client.Right - 2, client.Top, client.Right - 2, client.Bottom);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				// Order matters: background, ticks, border, then the unit box drawn over the far
				// end of the ruler.
				using(Brush bkgnd = new SolidBrush(BackColor))
				{
					e.Graphics.FillRectangle(bkgnd, e.ClipRectangle);
				}
				
				DrawAxes(e.Graphics, ClientRectangle);
			
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.SunkenOuter, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
				
				DrawInfo(e.Graphics, ClientRectangle);
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// Zooms about a point: the value under centerX/centerY is read before the size change and
		/// the offset is shifted by the difference, so that value stays under the pointer. When the
		/// size changes, the axis is repainted and ChangeSize is raised after the offset is updated.
		/// </summary>
		public void Scale(double scale, double centerX, double centerY)
		{
			try
			{
				double vc = LtoValue(horizontal ? centerX : centerY, ClientRectangle);
				double oldSize = m_size;
			
				// m_size is set directly so that nothing repaints before the offset is corrected.
				// For example, with width 360, size 100 and offset 0, zooming by 0.9 at x=180: vc
				// = 50, the size becomes 90, LtoValue gives 45, and the offset becomes 5.
				m_size = Math.Min(Math.Max(m_size*scale, c_minSize), c_maxSize);

				offset += (vc - LtoValue(horizontal ? centerX : centerY, ClientRectangle));

				if(m_size != oldSize)
				{
					Refresh();
					OnChangeSize();
				}
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}
	
		private void _Resize(object sender, System.EventArgs e)
		{
			try
			{
				// Thickness follows the font: twice the font height when horizontal, five times
				// when vertical. Setting it raises Resize again, but the size then matches and the
				// cycle stops.
				if(horizontal)
				{
					int height = (int)((Font.GetHeight())*2);
				
					if(Height != height)
						Height = height;
				}
				else
				{
					int width = (int)((Font.GetHeight())*5);
				
					if(Width != width)
						Width = width;
				}
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
						
			Refresh();
		}
		
		private void _MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// While the Teacher player is active, only Teacher.MouseEventArgs pass, so live input
			// cannot disturb playback.
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			Teacher.teacherGlobal.OnMouseDown(this, e);
			
			capture = true;
			m_pointFirst.X = e.X;
			m_pointFirst.Y = e.Y;
		}

		private void _MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			Teacher.teacherGlobal.OnMouseUp(this, e);
			
			capture = false;
		}

		private void _MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			Teacher.teacherGlobal.OnMouseMove(this, e);
			
			if(!capture)
			{
				Cursor = DiagramControl.cursorPan;
				
				return;
			}

			try
			{
				// Shifts offset by the value distance the pointer moved, so the ruler follows the
				// drag. Dragging right by 36 px at width 360 and size 100 lowers offset by 10.
				offset += (LtoValue(horizontal ? m_pointFirst.X : m_pointFirst.Y, ClientRectangle) - LtoValue(horizontal ? e.X : e.Y, ClientRectangle));
				
				// The start point advances on each move, so every shift is incremental.
				m_pointFirst.X = e.X;
				m_pointFirst.Y = e.Y;
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}
		
		private void _MouseWheel(object sender, MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			Teacher.teacherGlobal.OnMouseWheel(this, e);

			// A negative Delta zooms out by 10%; anything else zooms in. The zoom is centred on
			// the pointer.
			Scale(e.Delta < 0 ? 1.1 : 0.9, e.X, e.Y); 
		}
	
		private void _MouseEnter(object sender, System.EventArgs e)
		{
			// Focus is needed for wheel input and is taken only when this control's form is the
			// active one.
			if(TopLevelControl == Form.ActiveForm)
				Focus();
		}

		public void Perform(Teacher.ActionType actionType, EventArgs e)
		{
			if(e is MouseEventArgs)
			{
				MouseEventArgs ex = e as MouseEventArgs;
				
				switch(actionType)
				{
				case Teacher.ActionType.MouseDown: _MouseDown(this, ex); break;
				case Teacher.ActionType.MouseUp: _MouseUp(this, ex); break;
				case Teacher.ActionType.MouseMove: _MouseMove(this, ex); break;
				// OnMouseWheel raises the MouseWheel event, which reaches _MouseWheel through the
				// handler added in the constructor.
				case Teacher.ActionType.MouseWheel: OnMouseWheel(ex); break;
				}

				if(ex != null)
					Cursor.Position = PointToScreen(new Point(ex.X, ex.Y));
			}
		}
	}
}
