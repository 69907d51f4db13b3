using System;
using System.Drawing;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;

namespace V.Forms
{
	/// <summary>
	/// The column titles of a VGListView. The columns themselves live in the list; the header
	/// shows, resizes and reorders them, drags them to and from the group bar and opens the
	/// VGListViewColumnsForm on a right click.
	/// </summary>
	public class VGListViewHeader : System.Windows.Forms.UserControl, Teacher.VIPerformAction
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ToolTip m_toolTip = new ToolTip();
		// Members
		private VGListView m_list;
		private VGListViewGroup m_group;
		private VGListViewColumnsForm m_columnsForm;
		private bool m_resizeColumn;
		private bool m_capture;
		private int m_hotColumn = -1;
		private int m_dragColumn = -1;


		public VGListViewHeader()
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
			// VGListViewHeader
			// 
			this.AllowDrop = true;
			this.Name = "VGListViewHeader";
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
		/// During playback the real mouse capture does not reflect the recorded gesture, so the
		/// stored flag is used instead.
		/// </summary>
		protected bool capture
		{
			get { return Teacher.teacherGlobal.playerActive ? m_capture : Capture; }
			set { m_capture = value; }
		}
		/// <summary>
		/// VGListView that this VGListViewHeader is assigned to.
		/// </summary>
		/// <value>VGListView that this VGListViewHeader is assigned to.</value>
		[System.ComponentModel.Browsable(false)]
		public VGListView vgListView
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
		/// VGListViewGroup that this VGListViewHeader is assigned to.
		/// </summary>
		/// <value>VGListViewGroup that this VGListViewHeader is assigned to.</value>
		[System.ComponentModel.Browsable(false)]
		public VGListViewGroup vgListViewGroup
		{
			get { return m_group; }
			set
			{
				if(m_group == value) return;
				m_group = value;
			}
		}
		/// <summary>
		/// The columns of the list, or null without a list or table.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public List<VGListView.VGListViewColumn> columns
		{
			get { return vgListView != null ? vgListView.columns : null; }
		}
		/// <summary>
		/// The columns form opened by the last right click, or null once it has been closed.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public VGListViewColumnsForm columnsForm
		{
			get { return m_columnsForm != null && !m_columnsForm.IsDisposed ? m_columnsForm : null; }
		}
		/// <summary>
		/// Read-only property that returns the height of the VGListViewHeader. The height said property has is the height it wants.
		/// </summary>
		/// <value>The height of the VGListViewHeader.</value>
		[System.ComponentModel.Browsable(false)]
		public int RowHeight
		{
			get { return vgListView != null ? vgListView.itemHeight : 19; }
		}
		/// <summary>
		/// The Column over wich mouse is currently hovering on. The list highlights the same column.
		/// </summary>
		/// <value>The Column over wich mouse is currently hovering on.</value>
		[System.ComponentModel.Browsable(false)]
		public int hotColumn
		{
			get
			{
				// Returns -1 whenever the stored index is out of range for the current columns, for
				// example after the table is replaced with fewer columns.
				if(columns == null || m_hotColumn <= -1 || m_hotColumn >= columns.Count) return -1;
				return m_hotColumn;
			}
			set
			{
				if(m_hotColumn == value) return;
				// Both the old and the new hot column are invalidated so the highlight is removed
				// from one and drawn on the other.
				this.Invalidate(GetColumnBounds(m_hotColumn));
				this.Invalidate(GetColumnBounds(m_hotColumn = value));
				if(vgListView != null)
					vgListView.hotColumn = value;
			}
		}
		/// <summary>
		/// Overridden (internal) painting method.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, System.Windows.Forms.Border3DStyle.RaisedInner, System.Windows.Forms.Border3DSide.All);
				if(columns != null)
				{
					// The group bar changes the grouping without telling the header, so the
					// bounds are brought up to date before they are drawn.
					vgListView.RecalcColumnBounds();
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
						for(int column = 0; column < columns.Count; column ++)
						if(columns[column].visible)
						{
							brect = GetColumnBounds(column);
							// right ends as the leftmost visible column edge and left as the
							// rightmost one, so the uncovered strips on either side are drawn as
							// plain raised borders below.
							right = System.Math.Min(right, brect.Left);
							left = System.Math.Max(left, brect.Right);
							if(hotColumn == column || m_dragColumn == column)
							{
								e.Graphics.FillRectangle(capture ? selectedFillBrush : hotLightFillBrush, brect);
								e.Graphics.DrawRectangle(hotLightDrawPen, brect.X, brect.Y, brect.Width - 1, brect.Height - 1);
							}
							else
								ControlPaint.DrawBorder3D(e.Graphics, brect, System.Windows.Forms.Border3DStyle.RaisedInner, System.Windows.Forms.Border3DSide.All);
							e.Graphics.DrawString(columns[column].ToString(), Font, tb, brect, sf);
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
		public int SetColumnOrder(int id, int column)
		{
			if(columns != null)
			if(column > -1 && column < columns.Count)
			{
				int i = vgListView.FindColumnByID(id), j = i;
				if(i > -1 && column != j)
				{
					VGListView.VGListViewColumn save = columns[j];
					// Only one of these two loops runs: the first shifts entries left when moving
					// right, the second shifts them right when moving left, so the moved entry
					// lands at column without losing any other.
					for(i = j; i < column; i++)
						columns[i] = columns[i + 1];
					for(i = j; i > column; i--)
						columns[i] = columns[i - 1];
					columns[column] = save;
					// Bounds must be recomputed before reading the new bounds below, otherwise the
					// cursor would be placed at the column's old position.
					this._Resize(this, System.EventArgs.Empty);
					// The cursor is moved to the centre of the moved column so that the next
					// drag-over hit test lands on the same column instead of immediately swapping
					// it back. A replay keeps the recorded pointer.
					if(!Teacher.teacherGlobal.playerActive)
						System.Windows.Forms.Cursor.Position = PointToScreen(new Point(columns[column].bounds.Width / 2 + columns[column].bounds.X, columns[column].bounds.Height / 2 + columns[column].bounds.Y));
					vgListView.Invalidate();
				}
			}
			// Returns the column's current index whether or not it moved, or -1 if the id is not
			// found.
			return vgListView != null ? vgListView.FindColumnByID(id) : -1;
		}
		public System.Drawing.Rectangle GetColumnBounds(int column)
		{
			return vgListView != null ? vgListView.GetColumnBounds(column) : Rectangle.Empty;
		}
		public void ResizeColumn(int column, int width)
		{
			if(columns == null) return;
			// Precondition: column must be a valid index; it is not range checked here.
			VGListView.VGListViewColumn ci = columns[column];
			int max = vgListView.ClientSize.Width - vgListView.groupCount * RowHeight, i;
			// The width is clamped to 0..available width and stored as a fraction of that width;
			// the divisor is at least 1 so an empty list cannot divide by zero. E.g. width 150 of
			// 300 available gives 0.5.
			ci.size = System.Math.Max(System.Math.Min(width, max), 0)/(float)System.Math.Max(max, 1);
			float csum = 0;
			for(i = 0; i <= column; i ++)
			if(columns[i].visible)
				csum += columns[i].size;
			// Columns after the resized one share what remains of 1, keeping the total at 1; if
			// the columns up to this one already exceed 1, the target is not positive and
			// RescaleColumns leaves them unchanged.
			vgListView.RescaleColumns(column + 1, 1 - csum);
			_Resize(this, System.EventArgs.Empty);
			vgListView.Invalidate();
		}
		public int HitTest(int x, int y)
		{
			if(columns != null)
			for(int i = 0; i < columns.Count; i ++)
			if(columns[i].visible)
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
			if(vgListView != null)
				vgListView.RecalcColumnBounds();
			Refresh();
		}
		/// <summary>
		/// Drag events carry screen coordinates; replayed Teacher events already carry client
		/// coordinates.
		/// </summary>
		private Point DragPoint(System.Windows.Forms.DragEventArgs e)
		{
			return e is Teacher.DragEventArgs ? new Point(e.X, e.Y) : PointToClient(new Point(e.X, e.Y));
		}
		private void _MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// While playback is running only replayed Teacher events get through.
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Teacher.teacherGlobal.OnMouseDown(this, e);
			capture = true;
			// If exclusive right button action is required.
			Invalidate(GetColumnBounds(hotColumn));
			if((e.Button & System.Windows.Forms.MouseButtons.Right) != 0)
			{
				try
				{
					(m_columnsForm = new VGListViewColumnsForm(this)).Show();
				}
				catch(Exception exc)
				{
					Console.Error.WriteLine(exc);
				}
			}
			else
				if(hotColumn > -1)
				{
					// A press within 4 pixels of the column's right edge starts a resize instead
					// of a drag; the same margin selects the split cursor in _MouseMove.
					if(e.X + 4> GetColumnBounds(hotColumn).Right)
						m_resizeColumn = true;
					else
						if(columns != null && !Teacher.teacherGlobal.playerActive)
						{
							try
							{
								// The cursor is confined to this header plus the group area while
								// dragging, and the clip is always cleared afterwards even if the
								// drag throws.
								VGListView.DragColumn data = new VGListView.DragColumn(this, columns[hotColumn]);
								System.Windows.Forms.DragEventArgs de = new System.Windows.Forms.DragEventArgs(new DataObject(data), 0, e.X, e.Y, DragDropEffects.Move, DragDropEffects.Move);
								System.Windows.Forms.Cursor.Clip = vgListViewGroup == null ? RectangleToScreen(ClientRectangle) : Rectangle.Union(RectangleToScreen(ClientRectangle), vgListViewGroup.RectangleToScreen(vgListViewGroup.ClientRectangle));
								// The column id is recorded; Perform's DragStart rebuilds the
								// dragged column from it.
								Teacher.teacherGlobal.OnDragStart(this, de, data.column.id.ToString());
								DoDragDrop(data, System.Windows.Forms.DragDropEffects.Move);
								Teacher.teacherGlobal.OnDragEnd(this, de);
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
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Teacher.teacherGlobal.OnMouseUp(this, e);
			m_resizeColumn = false;
			Invalidate(GetColumnBounds(hotColumn));
			capture = false;
		}
		private void _MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Teacher.teacherGlobal.OnMouseMove(this, e);
			if(!capture)
			{
				this.Cursor = (hotColumn = HitTest(e.X, e.Y)) > -1 && e.X + 4 > GetColumnBounds(hotColumn).Right ? Cursors.VSplit : Cursors.Default;
				string str;
				if(columns != null && hotColumn > -1)
				{
					str = columns[hotColumn].ToString();
					m_toolTip.InitialDelay = 0;
					using(Graphics g = CreateGraphics())
					{
						// The tooltip is shown only when the title is wider than its column, that
						// is when the title is drawn trimmed with an ellipsis.
						str = GetColumnBounds(hotColumn).Width < (int)g.MeasureString(str, Font).Width ? str : null;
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
				if(columns != null && hotColumn > -1 && m_resizeColumn)
					ResizeColumn(hotColumn, System.Math.Min(e.X, vgListView.ClientSize.Width) - columns[hotColumn].bounds.X);
				m_toolTip.SetToolTip(this, null);
			}
		}
		private void _MouseLeave(object sender, System.EventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Teacher.teacherGlobal.OnMouseLeave(this, new System.Windows.Forms.MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
			hotColumn = m_dragColumn;
		}
		private void _DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
			Point pt = DragPoint(e);
			Teacher.teacherGlobal.OnDragEnter(this, new System.Windows.Forms.DragEventArgs(e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect));
			if(columns != null && e.Data.GetDataPresent(typeof(VGListView.DragColumn)))
			{
				e.Effect = System.Windows.Forms.DragDropEffects.Move;
				if((m_dragColumn = vgListView.FindColumnByID(((VGListView.DragColumn)e.Data.GetData(typeof(VGListView.DragColumn))).column.id)) > -1)
				{
					// The dragged column may have been hidden or grouped; the other columns are
					// shrunk to 1 minus its size so the total stays 1 once it becomes visible
					// again.
					vgListView.RescaleColumns(0, 1 - columns[m_dragColumn].size);
					columns[m_dragColumn].visible = true;
					columns[m_dragColumn].group = false;
					_Resize(this, System.EventArgs.Empty);
					Rectangle brect = GetColumnBounds(m_dragColumn);
					if(!Teacher.teacherGlobal.playerActive)
						System.Windows.Forms.Cursor.Position = PointToScreen(new Point(brect.Width / 2 + brect.X, brect.Height / 2 + brect.Y));
					vgListView.Invalidate();
				}
			}
			else e.Effect = System.Windows.Forms.DragDropEffects.None;
		}
		private void _DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
			Point pt = DragPoint(e);
			Teacher.teacherGlobal.OnDragOver(this, new System.Windows.Forms.DragEventArgs(e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect));
			// HitTest returns -1 outside a visible column, and SetColumnOrder then leaves the
			// order unchanged and still returns the current index.
			hotColumn = m_dragColumn = (columns != null && m_dragColumn > -1) ? SetColumnOrder(columns[m_dragColumn].id, HitTest(pt)) : -1;
		}
		private void _DragLeave(object sender, System.EventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
			// A live leave has no coordinates of its own, so the cursor position is recorded.
			Point pt = e is Teacher.DragEventArgs ? new Point(((Teacher.DragEventArgs)e).X, ((Teacher.DragEventArgs)e).Y) : PointToClient(System.Windows.Forms.Cursor.Position);
			Teacher.teacherGlobal.OnDragLeave(this, new System.Windows.Forms.DragEventArgs(null, 0, pt.X, pt.Y, DragDropEffects.None, DragDropEffects.None));
			if(columns != null && m_dragColumn > -1)
			{
				// Leaving the header during a drag hides the column again and gives its space back
				// to the others.
				columns[m_dragColumn].visible = false;
				vgListView.RescaleColumns(0, 1f);
				_Resize(this, System.EventArgs.Empty);
				vgListView.Invalidate();
			}
			hotColumn = m_dragColumn = - 1;
		}
		private void _DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
			m_dragColumn = -1;
			// Grouping only happens when the column came from another control, a drop from this
			// header itself just ends the reorder.
			if(vgListView != null && e.Data.GetDataPresent(typeof(VGListView.DragColumn)) && ((VGListView.DragColumn)e.Data.GetData(typeof(VGListView.DragColumn))).sender != this)
				vgListView.Group();
			Point pt = DragPoint(e);
			Teacher.teacherGlobal.OnDragDrop(this, new System.Windows.Forms.DragEventArgs(e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect));
		}
		public void Perform(Teacher.ActionType actionType, EventArgs e)
		{
			if(actionType == Teacher.ActionType.Reset)
			{
				capture = m_resizeColumn = false;
				hotColumn = m_dragColumn = -1;
				Cursor = Cursors.Default;
				return;
			}
			Teacher.MouseEventArgs me = e as Teacher.MouseEventArgs;
			if(me == null) return;
			if(actionType == Teacher.ActionType.MouseLeave)
			{
				_MouseLeave(this, me);
				return;
			}
			// Moves the real cursor to the recorded point so the lesson shows where the action
			// happens.
			System.Windows.Forms.Cursor.Position = PointToScreen(new Point(me.X, me.Y));
			Teacher.DragEventArgs de = new Teacher.DragEventArgs(Teacher.teacherGlobal.dragedObject, 0, me.X, me.Y, DragDropEffects.Move, DragDropEffects.Move);
			switch(actionType)
			{
				case Teacher.ActionType.MouseDown:
					_MouseDown(this, me);
					break;
				case Teacher.ActionType.MouseUp:
					_MouseUp(this, me);
					break;
				case Teacher.ActionType.MouseMove:
					_MouseMove(this, me);
					break;
				case Teacher.ActionType.DragEnter:
					if(de.Data != null) _DragEnter(this, de);
					break;
				case Teacher.ActionType.DragOver:
					if(de.Data != null) _DragOver(this, de);
					break;
				case Teacher.ActionType.DragLeave:
					_DragLeave(this, de);
					break;
				case Teacher.ActionType.DragDrop:
					if(de.Data != null) _DragDrop(this, de);
					break;
				case Teacher.ActionType.DragStart:
					// param holds the column id written at drag start.
					int column = vgListView != null ? vgListView.FindColumnByID(int.Parse(me.param)) : -1;
					if(column > -1)
						Teacher.teacherGlobal.dragedObject = new DataObject(new VGListView.DragColumn(this, columns[column]));
					break;
				case Teacher.ActionType.DragEnd:
					Teacher.teacherGlobal.dragedObject = null;
					capture = false;
					break;
			}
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
