/*
 * Draws a ruler strip that maps a range of values onto the control's width (horizontal) or height
 * (vertical), with ticks, labels, a unit box and an optional draggable marker. The range is set by
 * offset, the value at the left or top edge, and size, the value span across the whole length. The
 * four conversion methods turn values into pixels and back, and both painting and mouse handling
 * go through them. Dragging pans the offset or moves the marker, and the wheel zooms around the
 * pointer; these changes raise ChangeOffset, ChangeMarkerPos or ChangeSize. While the teacher
 * player is active, live input is ignored and only replayed Teacher event args get through.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace V.Forms
{
	public class VAxisControl : UserControl, Teacher.VIPerformAction
	{
		//プロパティ標準値
		protected bool m_horizontal = true;
		/// <summary>
		/// Value span covered by the full client length; the size setter and Scale keep it between
		/// c_minSize and c_maxSize.
		/// </summary>
		protected double m_size = 100;
		protected string m_unit = string.Empty;
		//定数
		protected const double c_minOffset = -1e+6;
		protected const double c_maxOffset = 1e+6;
		protected const double c_minSize = 1e-7;
		protected const double c_maxSize = 1e+6;
		protected const int c_markerSize = 9;
		//メンバ
		protected double m_offset;
		protected bool m_capture;
		protected bool m_flip;
		/// <summary>
		/// Last pointer position during a drag, stored again after each move so every move applies
		/// only the step since the previous one.
		/// </summary>
		protected int m_firstX;
		protected int m_firstY;
		/// <summary>
		/// Decided on mouse down: true when the press landed inside the marker box, so the drag
		/// moves the marker instead of panning.
		/// </summary>
		protected bool m_moveMarker;
		protected bool m_useMarker;
		protected double m_markerPos;
		private IContainer components;

		//生成系
		public VAxisControl()
		{
			InitializeComponent();
			// With Opaque set, the background is not erased, so OnPaint fills the clip area itself
			// before drawing.
			SetStyle(
				ControlStyles.UserPaint |
				ControlStyles.Opaque |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);
			AllowDrop = true;
		}

		public VAxisControl(bool horizontal, double offset, double size, string unit) : this()
		{
			m_horizontal = horizontal;
			m_offset = offset;
			m_size = size;
			m_unit = unit;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleMode = AutoScaleMode.None;
			Name = "VAxisControl";
			Size = new Size(350, 24);
			ResumeLayout(false);
		}

		//プロパティ
		[Browsable(false)]
		public bool capture { //デザイン時には使用しない．
			// During playback the flag set by the mouse handlers is reported; otherwise the
			// control's real mouse capture is used and the stored flag is ignored.
			get { return Teacher.teacherGlobal.playerActive ? m_capture : Capture; }
			set { m_capture = value; }
		}

		[Browsable(true)]
		public bool useMarker
		{
			get { return m_useMarker; }
			set
			{
				if (m_useMarker == value) return;
				m_useMarker = value;
				Invalidate();
			}
		}

		[Browsable(false)]
		public double markerPos
		{
			get { return m_markerPos; }
			set
			{
				if (m_markerPos == value) return;
				m_markerPos = value;
				Refresh();
			}
		}

		[Browsable(true)]
		public bool horizontal
		{
			get { return m_horizontal; }
			set { m_horizontal = value; }
		}

		[Browsable(false)]
		public string unit
		{
			get { return m_unit; }
			set
			{
				m_unit = value;
				Refresh();
			}
		}

		[Browsable(false)]
		public double size
		{
			get { return m_size; }
			set
			{
				// Clamped before comparing, so for example 0 is stored as 1e-7 and a value that
				// clamps to the current size changes nothing and raises no event.
				double d = Math.Min(Math.Max(value, c_minSize), c_maxSize);
				if (m_size == d) return;
				m_size = d;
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
				double d = Math.Min(Math.Max(value, c_minOffset), c_maxOffset);
				if (m_offset == d) return;
				m_offset = d;
				Refresh();
				OnChangeOffset();
			}
		}

		[Browsable(false)]
		public bool flip
		{
			get { return m_flip; }
			set
			{
				if (m_flip == value) return;
				m_flip = value;
				Invalidate();
			}
		}

		protected Rectangle markerRect
		{
			get
			{
				try
				{
					// A 9-pixel square starting 4 pixels before the marker's pixel, along the
					// bottom edge when horizontal or at x = 2 when vertical; the vertical axis
					// shows negated values, so -markerPos is converted.
					return horizontal ?
						new Rectangle((int)ValueToL(markerPos, ClientRectangle) - 4, Height - c_markerSize, c_markerSize, c_markerSize) :
						new Rectangle(2, (int)ValueToL(-markerPos, ClientRectangle) - 4, c_markerSize, c_markerSize);
				}
				catch (Exception ex) { Console.Error.WriteLine(ex); }
				return Rectangle.Empty;
			}
		}

		//関数
		public double ValueToDL(double d, Rectangle client)
		{
			// Pixel length of a value span, with no offset applied; the Math.Max keeps a
			// zero-sized client at 1 pixel.
			return d * Math.Max(horizontal ? client.Width : client.Height, 1) / size;
		}

		public double ValueToL(double d, Rectangle client)
		{
			// Example: width 350, left 0, size 100, offset 20: value 50 gives (50 - 20) * 3.5 =
			// 105.
			return (d - offset) * Math.Max(horizontal ? client.Width : client.Height, 1) / size + (horizontal ? client.Left : client.Top);
		}

		public double DLtoValue(double d, Rectangle client)
		{
			return d * size / Math.Max(horizontal ? client.Width : client.Height, 1);
		}

		public double LtoValue(double d, Rectangle client)
		{
			// Inverse of ValueToL: pixel 105 with the same settings gives 105 * 100 / 350 + 20 =
			// 50.
			return
				(d - (horizontal ? client.Left : client.Top)) * size / Math.Max(horizontal ? client.Width : client.Height, 1) + offset;
		}

		public void DrawInfo(Graphics gc, Rectangle client)
		{
			string s = unit;
			// A unit list separated by ';' is shown comma-separated when horizontal or one part
			// per line when vertical, so "a;b" becomes "a,b" or two lines.
			try { if (s != null && s.Length > 0) s = string.Join(horizontal ? "," : "\n", s.Split(';')); }
			catch (Exception ex) { Console.Error.WriteLine(ex); }
			// The box is the text width plus one line height wide and full height when horizontal,
			// or full width and text height plus one line height tall when vertical; it sits in
			// the top right corner.
			int w = horizontal ? (int)gc.MeasureString(s, Font).Width + (int)Font.GetHeight() : client.Width;
			int h = !horizontal ? (int)gc.MeasureString(s, Font).Height + (int)Font.GetHeight() : client.Height;
			Rectangle r = new Rectangle(client.Right - w, client.Top + (horizontal ? 2 : 0), w - (horizontal ? 0 : 2), h - (horizontal ? 2 : 0));
			gc.FillRectangle(VToolStripRenderer.toolStripRenderer.backBrush, r);
			VToolStripRenderer.toolStripRenderer.DrawButton(gc, r, ButtonState.Flat);
			using (StringFormat f = new StringFormat(StringFormatFlags.NoWrap))
			{
				f.Alignment = StringAlignment.Center;
				f.LineAlignment = StringAlignment.Center;
				gc.DrawString(s, Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, r, f);
			}
		}

		public void DrawAxes(Graphics gc, Rectangle client)
		{
			// Tick step is the smallest power of ten not below the value spanned by 5 pixels.
			// Example: width 350, size 100: 5 px = 1.43, log10 = 0.155, ceiling 1, grid 10.
			double grid = Math.Pow(10, Math.Ceiling(Math.Log10(DLtoValue(5, client))));
			// Both ends are rounded out to multiples of 10 * grid with one extra step, so the loop
			// starts on a major tick. Offset 0, size 100: vmin = -100 and vmax = 200.
			double vmin = (Math.Ceiling(LtoValue(horizontal ? client.Left : client.Top, client) / grid / 10) - 1) * grid * 10;
			double vmax = (Math.Ceiling(LtoValue(horizontal ? client.Right : client.Bottom, client) / grid / 10) + 1) * grid * 10;
			using (StringFormat f = new StringFormat(StringFormatFlags.NoWrap))
			{
				f.Alignment = horizontal ? StringAlignment.Near : StringAlignment.Far;
				f.LineAlignment = StringAlignment.Near;
				// Labels every 10th, 5th or 2nd tick, depending on tick spacing. Grid 10 at 3.5 px
				// per unit gives 35 px, 35 / 5 = 7, so every 2nd tick is labelled.
				int num = ValueToDL(grid, client) / 5 < 2.5 ? 10 : ValueToDL(grid, client) / 5 < 5 ? 5 : 2;
				// c counts ticks from vmin, which is a multiple of 10 * grid, so c % 10 == 0 falls
				// on major values; c is incremented only in the line drawing, after the label
				// test.
				for (double p = vmin, c = 0; p <= vmax; p += grid)
				{
					double t = ValueToL(p, client);
					if (c % num == 0)
					{
						// Horizontal labels show p and vertical labels show -p, so values grow
						// upward; flip negates both. Steps below 1 use three decimals.
						if (horizontal)
							gc.DrawString((flip ? -p : p).ToString(grid < 1 ? "f3" : "f0"), Font, VToolStripRenderer.toolStripRenderer.menuItemTextBrush, (float)t, client.Top + 6, f);
						else
							gc.DrawString((flip ? p : -p).ToString(grid < 1 ? "f3" : "f0"), Font, VToolStripRenderer.toolStripRenderer.menuItemTextBrush, client.Right - 4, (float)t, f);
					}
					if (horizontal)
						gc.DrawLine(VToolStripRenderer.toolStripRenderer.menuItemTextPen, (float)t, client.Top + 1, (float)t, client.Top + (c++ % 10 == 0 ? client.Height : 5));
					else
						gc.DrawLine(VToolStripRenderer.toolStripRenderer.menuItemTextPen, client.Right - 2, (float)t, client.Right - (c++ % 10 == 0 ? 10 : 5), (float)t);
				}
			}
			if (horizontal) gc.DrawLine(VToolStripRenderer.toolStripRenderer.menuItemTextPen, client.Left + 0, client.Top + 1, client.Right + 0, client.Top + 1);
			else gc.DrawLine(VToolStripRenderer.toolStripRenderer.menuItemTextPen, client.Right - 2, client.Top + 0, client.Right - 2, client.Bottom + 0);
		}

		//イベント
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			try
			{
				if (horizontal)
				{
					// Thickness is fixed at two font heights (horizontal) or five (vertical).
					// Setting it raises OnResize again, and the inequality test ends that second
					// pass.
					int h = (int)(Font.GetHeight() * 2);
					if (Height != h) Height = h;
				}
				else
				{
					int w = (int)(Font.GetHeight() * 5);
					if (Width != w) Width = w;
				}
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
			Refresh();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{

				e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.backBrush, e.ClipRectangle);
				e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.toolStripBkgBrush, e.ClipRectangle);

				DrawAxes(e.Graphics, ClientRectangle);

				if (useMarker)
				{
					// The marker arrow uses the same positions as markerRect, so the hit box and
					// the drawing stay aligned.
					if (horizontal) VToolStripRenderer.toolStripRenderer.DrawArrow(e.Graphics, VToolStripRenderer.toolStripRenderer.frameBrush, (int)ValueToL(markerPos, ClientRectangle) + 1, Height - c_markerSize, c_markerSize, false, false, true);
					else VToolStripRenderer.toolStripRenderer.DrawArrow(e.Graphics, VToolStripRenderer.toolStripRenderer.frameBrush, 2, (int)ValueToL(-markerPos, ClientRectangle), c_markerSize, true, false, false);
				}

				DrawInfo(e.Graphics, ClientRectangle);
				VToolStripRenderer.toolStripRenderer.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.SunkenOuter, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Accepted events are passed to the teacher recorder before the control handles them.
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Teacher.teacherGlobal.OnMouseDown(this, e);
			capture = true;
			m_firstX = e.X;
			m_firstY = e.Y;
			m_moveMarker = useMarker && markerRect.Contains(e.Location);
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Teacher.teacherGlobal.OnMouseUp(this, e);
			capture = false;
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Teacher.teacherGlobal.OnMouseMove(this, e);
			// Without capture, only the cursor changes: a resize cursor over the marker, otherwise
			// the pan cursor.
			if (!capture) Cursor = useMarker && markerRect.Contains(e.Location) ? (horizontal ? Cursors.SizeWE : Cursors.SizeNS) : VCoreWnd.cursorPan;
			else
			{
				try
				{
					if (m_moveMarker) //マーカー
					{
						// Horizontal adds the value moved by the pointer. Vertical subtracts it
						// because the marker is drawn at -markerPos. Size 100 over 350 px: a
						// 35-pixel drag changes markerPos by 10.
						markerPos -= LtoValue(horizontal ? m_firstX : e.Y, ClientRectangle) - LtoValue(horizontal ? e.X : m_firstY, ClientRectangle);
						OnChangeMarkerPos();
					}
					else //座標軸
					{
						// Moving the pointer right by 35 px at size 100 over 350 px lowers offset
						// by 10, so the scale follows the pointer.
						offset += LtoValue(horizontal ? m_firstX : m_firstY, ClientRectangle) - LtoValue(horizontal ? e.X : e.Y, ClientRectangle);
					}
					m_firstX = e.X;
					m_firstY = e.Y;
				}
				catch (Exception ex) { Console.Error.WriteLine(ex); }
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Teacher.teacherGlobal.OnMouseWheel(this, e);
			// Wheel down (negative delta) widens the range by 10%, wheel up narrows it, zooming
			// around the pointer.
			Scale(e.Delta < 0 ? 1.1 : 0.9, e.X, e.Y);
			base.OnMouseWheel(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			// Takes focus only while its form is the active one, so that wheel messages reach this
			// control.
			if (TopLevelControl == Form.ActiveForm && !Focused) Focus();
			base.OnMouseEnter(e);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
			try
			{
				// Drag coordinates arrive in screen space and are converted to client space before
				// being recorded.
				Point p = PointToClient(new Point(e.X, e.Y));
				Teacher.teacherGlobal.OnDragOver(this, new DragEventArgs(e.Data, e.KeyState, p.X, p.Y, e.AllowedEffect, e.Effect));
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
			base.OnDragOver(e);
		}

		/// <summary>
		/// Zooms while keeping the value under the centre point fixed. m_size is set directly, so
		/// a changed size is repainted and raises ChangeSize only once the offset is updated too.
		/// Example: width 350, size 100, offset 0, centre 175 gives value 50. Size 110 would put 55
		/// there, so offset becomes -5.
		/// </summary>
		public void Scale(double scale, double centerX, double centerY)
		{
			try
			{
				double p = LtoValue(horizontal ? centerX : centerY, ClientRectangle);
				double oldSize = m_size;
				m_size = Math.Min(Math.Max(m_size * scale, c_minSize), c_maxSize);
				offset += p - LtoValue(horizontal ? centerX : centerY, ClientRectangle);
				if (m_size != oldSize)
				{
					Refresh();
					OnChangeSize();
				}
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
		}

		//V.Teacher.VIPerformAction インタフェース関数//////////////////////////////
		public void Perform(Teacher.ActionType actionType, EventArgs e)
		{
			// Reset only restores the cursor. Mouse actions move the real cursor to the replayed
			// point and then run the same handlers as live input, while DragOver only sets the
			// drag cursor.
			if (actionType == Teacher.ActionType.Reset) { Cursor = Cursors.Default; return; }
			if (e is MouseEventArgs)
			{
				MouseEventArgs me = e as MouseEventArgs;
				if (me != null) Cursor.Position = PointToScreen(new Point(me.X, me.Y));
				switch (actionType)
				{
					case Teacher.ActionType.MouseDown: OnMouseDown(me); break;
					case Teacher.ActionType.MouseUp: OnMouseUp(me); break;
					case Teacher.ActionType.MouseMove: OnMouseMove(me); break;
					case Teacher.ActionType.MouseWheel: OnMouseWheel(me); break;
					case Teacher.ActionType.DragOver: Cursor = VCoreWnd.cursorDragCopy; break;
				}
			}
		}

		//イベントハンドラ
		public event EventHandler ChangeSize;
		/// <summary>
		/// Raised by the size setter and by Scale after the repaint.
		/// </summary>
		public void OnChangeSize()
		{
			if (ChangeSize != null) ChangeSize(this, EventArgs.Empty);
		}
		public event EventHandler ChangeOffset;
		public void OnChangeOffset()
		{
			if (ChangeOffset != null) ChangeOffset(this, EventArgs.Empty);
		}
		public event EventHandler ChangeMarkerPos;
		public void OnChangeMarkerPos()
		{
			if (ChangeMarkerPos != null) ChangeMarkerPos(this, EventArgs.Empty);
		}
	}
}
