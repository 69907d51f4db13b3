/*
 * Paints a GroupBox as a tab page whose caption strip, the band above the display area, is drawn
 * as a button with centred text. Hover is kept in `selected`, and the pressed state lives on the
 * parent VTabPanel. Real mouse and drag input is passed to `teacherGlobal` unless the player is
 * active. `Perform` replays recorded actions, and its Teacher event arguments get past that
 * filter.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using static V.Forms.Teacher;
namespace V.Forms {
    public class VTabPage : GroupBox, VIPerformAction {
        protected bool m_selected;

        public VTabPage() {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.Margin = new Padding(0);
            this.Padding = new Padding(0);
            this.AllowDrop = true;
        }

        [System.ComponentModel.Browsable(false)]
        public Rectangle captionRect {
            get {
                Rectangle newBounds = this.ClientRectangle;
                Rectangle dr = this.DisplayRectangle;
                // The caption fills the gap between the client top and the display rectangle top,
                // less one pixel, clamped at zero. For example, with client Y 0 and display Y 20,
                // the height is 19.
                newBounds.Height = Math.Max(dr.Y - this.ClientRectangle.Y - 1, 0);
                return newBounds;
            }
        }

        public override Rectangle DisplayRectangle {
            get {
                // The base offset is applied twice so the content starts below the caption while
                // the bottom edge stays put. For example, with base Y 16 and height 100, the
                // result has height 84 and Y 32, so the bottom remains at 116.
                Rectangle r = base.DisplayRectangle;
                r.Height = Math.Max(r.Height - r.Y, 0);
                r.Y += r.Y;
                return r;
            }
        }

        public override Size MinimumSize {
            // The getter always replaces the height with caption height plus one, so a height
            // passed to the setter is not what is read back.
            get { Size result = base.MinimumSize; result.Height = captionRect.Height + 1; return result; }
            set { base.MinimumSize = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool selected {
            get { return m_selected; }
            set {
                try {
                    // Returning on an unchanged value avoids repainting the caption on every mouse
                    // move.
                    if (m_selected == value) return;
                    m_selected = value;
                    Invalidate(captionRect);
                }
                catch (Exception x) { Console.Error.WriteLine(x); }
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool pressed {
            get {
                // The pressed page is stored as the parent panel's `pressedControl`, so at most
                // one page per panel reads true. Outside a VTabPanel it is always false.
                try { if (Parent is VTabPanel) return (Parent as VTabPanel).pressedControl == this; }
                catch (Exception x) { Console.Error.WriteLine(x); }
                return false;
            }
            set {
                try { if (Parent is VTabPanel) (Parent as VTabPanel).pressedControl = this; }
                catch (Exception x) { Console.Error.WriteLine(x); }
            }
        }

        #region EVENTS

        protected override void OnPaintBackground(PaintEventArgs pevent) {
            try { pevent.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.backBrush, pevent.ClipRectangle); VToolStripRenderer.toolStripRenderer.DrawLogo(pevent.Graphics, this); }
            catch (Exception x) { Console.Error.WriteLine(x); }
        }

        protected override void OnPaint(PaintEventArgs e) {
            try {
                Rectangle cr = captionRect;
                // The flags combine so that hover draws the button as Pushed and being the panel's
                // pressed page draws it as Checked.
                VToolStripRenderer.toolStripRenderer.DrawButton(e.Graphics, cr, System.Windows.Forms.ButtonState.Flat | (selected ? System.Windows.Forms.ButtonState.Pushed : 0) | (pressed ? System.Windows.Forms.ButtonState.Checked : 0));

                using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap)) {
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = StringAlignment.Center;
                    sf.Trimming = StringTrimming.EllipsisCharacter;
                    // This leaves two pixels of padding on each side, and the text is skipped once
                    // the rectangle has no width.
                    cr.Inflate(-2, 0);
                    if (cr.Width > 0)
                        e.Graphics.DrawString(Text, this.Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, cr, sf);
                }
            }
            catch (Exception x) { Console.Error.WriteLine(x); }
        }

        protected override void OnMouseEnter(EventArgs e) {
            // While the player is active, real enter and leave events are ignored; replay sets
            // `selected` through `Perform` instead.
            if (teacherGlobal.playerActive) return;
            try {
                // The assignment inside the condition updates hover, and `teacherGlobal` is told
                // only when the cursor is inside the caption.
                if (selected = captionRect.Contains(this.PointToClient(System.Windows.Forms.Cursor.Position)))
                    teacherGlobal.OnMouseEnter(this, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 0, 0, 0));
            } catch (Exception x) { Console.Error.WriteLine(x); }
        }

        protected override void OnMouseLeave(EventArgs e) {
            if (teacherGlobal.playerActive) return;
            try {
                if (selected)
                    teacherGlobal.OnMouseLeave(this, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 0, 0, 0));
            } catch (Exception x) { Console.Error.WriteLine(x); }
            // Hover is cleared even if the `teacherGlobal` call throws.
            selected = false;
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
            // During playback only Teacher.MouseEventArgs pass. `teacherGlobal` sees the event
            // before hover is recomputed.
            if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            teacherGlobal.OnMouseMove(this, e);
            selected = captionRect.Contains(e.X, e.Y);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
            if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            teacherGlobal.OnMouseUp(this, e);
            // Releasing over the caption makes this page the panel's pressed page.
            if (captionRect.Contains(e.X, e.Y)) pressed = true;
        }

        protected override void OnDragOver(System.Windows.Forms.DragEventArgs e) {
            if (teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
            try {
                // Drag coordinates arrive in screen space and are converted to client space before
                // reaching `teacherGlobal`.
                Point clientPoint = this.PointToClient(new Point(e.X, e.Y));
                teacherGlobal.OnDragOver(this, new System.Windows.Forms.DragEventArgs(e.Data, e.KeyState, clientPoint.X, clientPoint.Y, e.AllowedEffect, e.Effect));
            }
            catch (Exception x) { Console.Error.WriteLine(x); }
            base.OnDragOver(e);
        }
        #endregion
        
        #region VIPerformAction Members

        /// <summary>
        /// Reset clears hover and the cursor shape. Any other action is acted on only when `e` is a
        /// Teacher.MouseEventArgs.
        /// </summary>
        public void Perform(ActionType actionType, System.EventArgs e) {
            if (actionType == ActionType.Reset) {
                selected = false;
                Cursor = System.Windows.Forms.Cursors.Default;
                return;
            }
            if (e is Teacher.MouseEventArgs) {
                Teacher.MouseEventArgs args = e as Teacher.MouseEventArgs;
                switch (actionType) {
                    case ActionType.MouseMove:
                        // Because `args` is a Teacher event, `OnMouseMove` does not filter it out.
                        // Afterwards the real cursor is moved to the recorded client point in
                        // screen space.
                        OnMouseMove(args);
                        Cursor = Cursors.Default;
                        if (args != null)
                            System.Windows.Forms.Cursor.Position = PointToScreen(new System.Drawing.Point(args.X, args.Y));
                        break;
                    case ActionType.MouseUp:
                        OnMouseUp(args);
                        break;
                    case ActionType.MouseEnter:
                        selected = true;
                        break;
                    case ActionType.MouseLeave:
                        selected = false;
                        break;
                    case ActionType.DragOver:
                        // A replayed drag only shows the "No" cursor at the recorded point; no
                        // drag handling runs.
                        Cursor = Cursors.No;
                        if (args != null)
	                        System.Windows.Forms.Cursor.Position = PointToScreen(new System.Drawing.Point(args.X, args.Y));
                        break;
                }
            }
        }

        #endregion
    }

}
