/*
 * Keeps a fixed-size toolbar panel sized from the font and paints it as a flat button with lines
 * along its top and right edges, using the shared toolbar renderer. Mouse-move and drag-over
 * events are reported to the global Teacher, and while its player is active only Teacher's own
 * event types get through. Perform replays such events by moving the real cursor and setting the
 * cursor shape.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace V.Forms
{
	public class VAxesInfoControl : UserControl, Teacher.VIPerformAction
	{
		private IContainer components;

		public VAxesInfoControl ()
		{
			InitializeComponent ();
			this.AllowDrop = true;
		}

		protected override void OnResize (EventArgs e)
		{
			base.OnResize (e);
			try {
				// Height is pinned to twice the font height and width to five times it, so a
				// 12-pixel font gives 24 by 60. The inequality checks stop the resize that each
				// assignment raises from recursing without end.
				int height = (int)(this.Font.GetHeight () * 2);
				int width = (int)(this.Font.GetHeight () * 5);
				if (Height != height)
					Height = height;
				if (Width != width)
					Width = width;
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		protected override void OnPaintBackground (PaintEventArgs e)
		{
			try {
				e.Graphics.FillRectangle (VToolStripRenderer.toolStripRenderer.backBrush, e.ClipRectangle);
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			try {
				Rectangle rect = this.ClientRectangle;
				// For the 62 by 24 default, rect becomes (0, 2, 60, 22). The top line is drawn one
				// pixel above it, and the right line runs down its right edge.
				rect.Y+= 2;
				rect.Height-= 2;
				rect.Width-= 2;
				VToolStripRenderer.toolStripRenderer.DrawButton (e.Graphics, rect, ButtonState.Flat);
				e.Graphics.DrawLine (VToolStripRenderer.toolStripRenderer.menuItemTextPen, rect.Right + 1, rect.Top - 1, rect.Left, rect.Top - 1);
				e.Graphics.DrawLine (VToolStripRenderer.toolStripRenderer.menuItemTextPen, rect.Right, rect.Top - 2, rect.Right, rect.Bottom);
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		protected override void OnMouseMove (MouseEventArgs e)
		{
			// Check if not repeated
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			// Invoke
			Teacher.teacherGlobal.OnMouseMove (this, e);

			// Process events
			this.Cursor = Cursors.Default;
			base.OnMouseMove (e);
		}

		protected override void OnDragOver (DragEventArgs e)
		{
			// Check if not repeated
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs))
				return;

			// Invoke
			try {
				// DragEventArgs carries screen coordinates, so they are converted to client
				// coordinates before being handed to Teacher.
				Point p = this.PointToClient (new Point (e.X, e.Y));
				Teacher.teacherGlobal.OnDragOver (this, new DragEventArgs (e.Data, e.KeyState, p.X, p.Y, e.AllowedEffect, e.Effect));
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}

			// Process events
			base.OnDragOver (e);
		}

		public void Perform (Teacher.ActionType actionType, System.EventArgs e)
		{
			if (actionType == Teacher.ActionType.Reset) {
				this.Cursor = Cursors.Default;
				return;
			}
			// Replayed positions are client-relative, so the real cursor is moved to the matching
			// screen point before the action is applied.
			if (e is MouseEventArgs) {
				MouseEventArgs me = e as MouseEventArgs;
				if (me != null)
					Cursor.Position = this.PointToScreen (new Point (me.X, me.Y));
				switch (actionType) {
				case Teacher.ActionType.MouseMove :
					this.OnMouseMove (me);
					break;
				case Teacher.ActionType.DragOver :
					this.Cursor = VCoreWnd.cursorDragCopy;
					break;
				}
			}
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose ();
			base.Dispose (disposing);
		}

		private void InitializeComponent ()
		{
			this.SuspendLayout ();
			// 
			// VAxesInfoControl
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.Name = "VAxesInfoControl";
			this.Size = new Size (62, 24);
			this.ResumeLayout (false);
		}
	}
}
