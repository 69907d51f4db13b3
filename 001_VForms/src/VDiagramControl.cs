/*
 * A diagram view that hands painting, resizing and mouse input to native tview_ functions in
 * VCoreAPI, and keeps two optional VAxisControl objects in step with the native viewport. Sync
 * runs both ways: UpdateAxis copies the native viewport into the axes with m_axisEventsEnabled
 * cleared, and axisControl_Change pushes axis edits back to the native view. The mouse, drag and
 * key handlers report to Teacher.teacherGlobal. While its player is active, they drop live input
 * unless the args are Teacher subclasses, which Perform feeds in on replay. markerX and markerY
 * hold the hover point passed to tview_Paint.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

namespace V.Forms
{
	public class VDiagramControl : UserControl, Teacher.VIPerformAction
	{
		#region Declarations

		public VDiagramControl()
		{
			InitializeComponent();
			// Opaque with UserPaint means the background is never erased, so tview_Paint must
			// cover the whole client area.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			AllowDrop = true;

			// The text width and height set how far marker invalidation reaches beyond the marker,
			// so the readout drawn beside it is repainted too.
			using(Graphics g = CreateGraphics())
				m_tsize = g.MeasureString("-0000000000.000; -0000000000.000", Font);
		}

		/// <summary>
		/// Maps to the global Cursor.Current rather than a per-control cursor. Any assignment,
		/// including the Cross set in InitializeComponent, changes the on-screen cursor
		/// immediately.
		/// </summary>
		public override Cursor Cursor
		{
			get { return Cursor.Current; }
			set { Cursor.Current = value; }
		}

		[Browsable(false)]
		public VAxisControl Xcontrol
		{
			get { return m_Xcontrol; }
			set
			{
				// Returning on the same instance avoids subscribing the handler twice.
				if(m_Xcontrol == value)
					return;

				// The old axis is unhooked before replacement so it stops driving the viewport.
				if(m_Xcontrol != null)
				{
					m_Xcontrol.ChangeOffset	-= new EventHandler(axisControl_Change);
					m_Xcontrol.ChangeSize	-= new EventHandler(axisControl_Change);
				}

				if((m_Xcontrol = value) != null)
				{
					m_Xcontrol.ChangeOffset	+= new EventHandler(axisControl_Change);
					m_Xcontrol.ChangeSize	+= new EventHandler(axisControl_Change);
				}

				// A newly attached axis starts at the current native viewport.
				UpdateAxis();
			}
		}

		[Browsable(false)]
		public VAxisControl Ycontrol
		{
			get { return m_Ycontrol; }
			set
			{
				if(m_Ycontrol == value)
					return;

				if(m_Ycontrol != null)
				{
					m_Ycontrol.ChangeOffset	-= new EventHandler(axisControl_Change);
					m_Ycontrol.ChangeSize	-= new EventHandler(axisControl_Change);
				}

				if((m_Ycontrol = value) != null)
				{
					m_Ycontrol.ChangeOffset	+= new EventHandler(axisControl_Change);
					m_Ycontrol.ChangeSize	+= new EventHandler(axisControl_Change);
				}

				UpdateAxis();
			}
		}

		#endregion
		#region Overrides

		internal void UpdateAxis()
		{
			try
			{
				// Cleared so that any change events raised by the setters below are ignored by
				// axisControl_Change instead of being written back. The finally block restores the
				// flag even when the native call throws.
				m_axisEventsEnabled = false;
				double x = 0, y = 0, w = 1, h = 1;

				VCoreAPI.tview_GetViewport(out x, out y, out w, out h);

				if(Xcontrol != null) { Xcontrol.offset = x; Xcontrol.size = w; }
				if(Ycontrol != null) { Ycontrol.offset = y; Ycontrol.size = h; }
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
			finally { m_axisEventsEnabled = true; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				// The HDC locks the Graphics until ReleaseHdc, which is why the release sits in
				// finally.
				IntPtr hdc = e.Graphics.GetHdc();
				try
				{
					if(hdc != IntPtr.Zero)
						VCoreAPI.tview_Paint(hdc, markerX, markerY, VToolStripRenderer.toolStripRenderer.infoBackColor.ToArgb(), VToolStripRenderer.toolStripRenderer.infoForeColor.ToArgb());
				}
				finally { e.Graphics.ReleaseHdc(hdc);}
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			try
			{
				VCoreAPI.tview_Resize(0, 0, Width, Height);
				VToolStripRenderer.OnUpdateUI();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// Replayed Teacher events carry their own modifier state. Live events read
		/// GetAsyncKeyState, whose 0x8000 bit means the key is down now. For example, Ctrl and
		/// Shift held gives ctrl | shift.
		/// </summary>
		protected VCoreAPI.MouseFlag MouseKeyState(System.Windows.Forms.MouseEventArgs e)
		{
			bool ctrl	= e is Teacher.MouseEventArgs? (e as Teacher.MouseEventArgs).ctrl: (VCoreAPI.Win32.GetAsyncKeyState((int)Keys.ControlKey) & 0x8000) != 0;
			bool alt	= e is Teacher.MouseEventArgs? (e as Teacher.MouseEventArgs).alt: (VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Menu) & 0x8000) != 0;
			bool shift	= e is Teacher.MouseEventArgs? (e as Teacher.MouseEventArgs).shift: (VCoreAPI.Win32.GetAsyncKeyState((int)Keys.ShiftKey) & 0x8000) != 0;

			return (ctrl? VCoreAPI.MouseFlag.ctrl: 0) | (alt? VCoreAPI.MouseFlag.alt: 0) | (shift? VCoreAPI.MouseFlag.shift: 0);
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			// During playback, real user input is dropped so it cannot disturb the replay.
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			Teacher.teacherGlobal.OnMouseDown(this, e);

			try
			{
				if(!Focused)
					Focus();

				// Button mask: left is 1, right is 2 and middle is 4, OR'd with the modifier
				// flags. For example, left with Ctrl gives 1 | ctrl.
				VCoreAPI.tview_MouseDown(this.Handle, e.X, e.Y, e.Delta, (((e.Button & MouseButtons.Left) != 0)? 1: 0) | (((e.Button & MouseButtons.Middle) != 0)? 4: 0) | (((e.Button & MouseButtons.Right) != 0)? 2: 0) | ((int)MouseKeyState(e)));

				VToolStripRenderer.OnUpdateUI();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			Teacher.teacherGlobal.OnMouseUp(this, e);

			try
			{
				VCoreAPI.tview_MouseUp(this.Handle, e.X, e.Y, e.Delta, (((e.Button & MouseButtons.Left) != 0)? 1: 0) | (((e.Button & MouseButtons.Middle) != 0)? 4: 0) | (((e.Button & MouseButtons.Right) != 0)? 2: 0) | ((int)MouseKeyState(e)));

				VToolStripRenderer.OnUpdateUI();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			Teacher.teacherGlobal.OnMouseMove(this, e);

			try
			{
				VCoreAPI.tview_MouseMove(this.Handle, e.X, e.Y, e.Delta, (((e.Button & MouseButtons.Left) != 0)? 1: 0) | (((e.Button & MouseButtons.Middle) != 0)? 4: 0) | (((e.Button & MouseButtons.Right) != 0)? 2: 0) | ((int)MouseKeyState(e)));

				// The marker follows the pointer only while no button is held, so during a drag it
				// stays at the last hover point.
				if((e.Button & (MouseButtons.Left|MouseButtons.Right|MouseButtons.Middle)) == 0)
				{
					markerX = e.X;
					markerY = e.Y;
				}

				VToolStripRenderer.OnUpdateUI();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// -1 means no marker. The setters still invalidate the old strips so the marker is
			// erased.
			markerX = -1;
			markerY = -1;
			base.OnMouseLeave(e);
		}

		protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			Teacher.teacherGlobal.OnMouseWheel(this, e);

			try
			{
				VCoreAPI.tview_MouseWheel(this.Handle, e.X, e.Y, e.Delta, (((e.Button & MouseButtons.Left) != 0)? 1: 0) | (((e.Button & MouseButtons.Middle) != 0)? 4: 0) | (((e.Button & MouseButtons.Right) != 0)? 2: 0) | ((int)MouseKeyState(e)));
		
				VToolStripRenderer.OnUpdateUI();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		protected override void OnDragOver(System.Windows.Forms.DragEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs))
				return;
			
			try
			{
				// DragEventArgs coordinates are screen-based, so they are converted to client
				// coordinates before being recorded. base.OnDragOver still runs if recording
				// throws.
				Point p = PointToClient(new Point(e.X, e.Y));
				Teacher.teacherGlobal.OnDragOver(this, new System.Windows.Forms.DragEventArgs(e.Data, e.KeyState, p.X, p.Y, e.AllowedEffect, e.Effect));
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
			base.OnDragOver(e);
		}

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs))
				return;

			// Keys are recorded and passed to the base class only; nothing is sent to the native
			// view.
			Teacher.teacherGlobal.OnKeyDown(this, e.KeyCode);
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs))
				return;

			Teacher.teacherGlobal.OnKeyUp(this, e.KeyCode);
			base.OnKeyUp(e);
		}

		protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			if(Teacher.teacherGlobal.playerActive && !(e is Teacher.KeyPressEventArgs))
				return;

			Teacher.teacherGlobal.OnKeyPress(this, e.KeyChar);
			base.OnKeyPress(e);
		}

		#endregion
		#region Declarations

		protected VAxisControl	m_Xcontrol;
		protected VAxisControl	m_Ycontrol;

		private System.ComponentModel.IContainer components = null;

		protected bool m_axisEventsEnabled	= true;
		protected int m_mx					= -1;
		protected int m_my					= -1;
		protected SizeF m_tsize				= SizeF.Empty;

		/// <summary>
		/// The setter invalidates the old strip, then the new one. Each strip runs 10 px left of
		/// the marker and 10 px plus the text width to the right: m_mx 100 with a 150 px text width
		/// gives 90 to 260.
		/// </summary>
		protected int markerX
		{
			get { return m_mx; }
			set
			{
				if(m_mx == value)
					return;

				Invalidate(Rectangle.FromLTRB(m_mx - 10, 0, m_mx + 10 + (int)m_tsize.Width, Height));
				m_mx = value;
				Invalidate(Rectangle.FromLTRB(m_mx - 10, 0, m_mx + 10 + (int)m_tsize.Width, Height));
			}
		}

		protected int markerY
		{
			get { return m_my; }
			set
			{
				if(m_my == value)
					return;

				Invalidate(Rectangle.FromLTRB(0, m_my - 10, Width, m_my + 10 + (int)m_tsize.Height));
				m_my = value;
				Invalidate(Rectangle.FromLTRB(0, m_my - 10, Width, m_my + 10 + (int)m_tsize.Height));
			}
		}
		
		#endregion
		#region Event Handlers

		/// <summary>
		/// Focus is taken on hover only when this control's form is the active one.
		/// </summary>
		private void _MouseEnter(object sender, System.EventArgs e)
		{
			if(TopLevelControl == Form.ActiveForm && !Focused)
				Focus();
		}

		private void axisControl_Change(object sender, EventArgs e)
		{
			try
			{
				// All four viewport values are needed, so nothing is pushed until both axes are
				// attached.
				if(m_axisEventsEnabled && Xcontrol != null && Ycontrol != null)
				{
					VCoreAPI.tview_SetViewport(Xcontrol.offset, Ycontrol.offset, Xcontrol.size, Ycontrol.size);
					VToolStripRenderer.OnUpdateUI();
				}
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}
		#endregion
		
		#region VIPerformAction

		/// <summary>
		/// Replay entry point. Reset restores the default cursor. Mouse actions move the real
		/// cursor to the event point before dispatching. The handlers accept the event during
		/// playback only if it is a Teacher.MouseEventArgs.
		/// </summary>
		public void Perform(Teacher.ActionType actionType, EventArgs e)
		{
			if(actionType == Teacher.ActionType.Reset)
			{
				Cursor = Cursors.Default;
				return;
			}

			if(e is MouseEventArgs)
			{
				MouseEventArgs me = e as MouseEventArgs;

				if(me != null)
					Cursor.Position = PointToScreen(new Point(me.X, me.Y));

				switch(actionType)
				{
					case Teacher.ActionType.MouseDown:
					OnMouseDown(me);
						break;

					case Teacher.ActionType.MouseUp:
						OnMouseUp(me);
						break;

					case Teacher.ActionType.MouseMove:
						OnMouseMove(me);
						break;

					case Teacher.ActionType.MouseWheel:
						OnMouseWheel(me);
						break;

					case Teacher.ActionType.DragOver:
						// A replayed drag only shows the copy cursor; no drag handler runs.
						Cursor = VCoreWnd.cursorDragCopy;

						break;
				}
			}

			if(e is KeyEventArgs)
				switch(actionType)
				{
					case Teacher.ActionType.KeyDown:
						OnKeyDown(e as KeyEventArgs);
						break;
				}

			if(e is KeyPressEventArgs)
				switch(actionType)
				{
					case Teacher.ActionType.KeyPress:
						OnKeyPress(e as KeyPressEventArgs);
						break;
					}
		}

		#endregion
										
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Setting Cursor here goes through the override and so changes the global cursor.
		/// </summary>
		private void InitializeComponent()
		{
			// VDiagramControl
			SuspendLayout();
			Cursor = Cursors.Cross;
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			Name = "VDiagramControl";
			Size = new System.Drawing.Size(200, 200);
			MouseEnter += new System.EventHandler(_MouseEnter);
			ResumeLayout(false);
		}
	}
}
