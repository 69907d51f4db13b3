/*
 * A hand-drawn toggle button for a tool strip whose pressed state mirrors a boolean held by a
 * VIPropertyWraper under m_cid and m_id. A click inside userRect or the Return key flips m_pressed
 * through SwitchValue. UpdateValue(true, true) then writes that value to the wraper and reads it
 * back, so the button shows whatever the store returns. Mouse, drag and key input is reported to
 * Teacher.teacherGlobal with X shifted left by textRect.Right, and Perform replays such events
 * after shifting X back. VToolButtonControl overrides SwitchValue so that a click only ever sets
 * the state to pressed.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace V.Forms
{
    #region VCheckButtonControl
    public class VCheckButtonControl : VToolStripControl, Teacher.VIPerformAction
    {
        /// <summary>
        /// True between MouseEnter and MouseLeave; OnPaint uses it to pick the highlight text brush
        /// and the highlight overlay colour.
        /// </summary>
        protected bool m_over = false;
        /// <summary>
        /// Local copy of the stored boolean, drawn as a filled overlay; UpdateValue overwrites it
        /// with the value read back from the wraper.
        /// </summary>
        protected bool m_pressed = false;

        public VCheckButtonControl(UInt64 cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID, int group) : base(cid, id, wraper, type, dim, text, langID, postID, group) 
        {
            MouseMove += new MouseEventHandler(_MouseMove);
            MouseEnter += new EventHandler(_MouseEnter);
            MouseLeave += new EventHandler(_MouseLeave);
            MouseDown += new MouseEventHandler(_MouseDown);
            DragOver += new DragEventHandler(_DragOver);
            KeyDown += new KeyEventHandler(_KeyDown);
            GotFocus += new EventHandler(_GotFocus);
            LostFocus += new EventHandler(_LostFocus);

            // m_height is set before Size because the new size uses it.
            m_height = 23;

            Size = new Size(m_sizeXtext + m_sizeXvalue + m_sizeXuser, m_height);
            // Loads the initial state from the wraper without forcing an immediate paint.
            UpdateValue(false, false);
        }

        #region geometry
        public override Rectangle userRect
        {
            get
            {
                Rectangle ret = ClientRectangle;
                // Example: a 100x23 client area gives (5, 2, 90, 19). The text and overlay are
                // drawn here, and a click outside it only takes focus.
                ret.Inflate(-5, -2);
                return ret;
            }
        }
        #endregion geometry

        #region value
        /// <summary>
        /// Virtual so that VToolButtonControl can replace the toggle with always-pressed.
        /// </summary>
        protected virtual void SwitchValue()
        {
            m_pressed = !m_pressed;
        }
        /// <summary>
        /// With bSet true, m_pressed is pushed to the store and then read back; with bSet false,
        /// the stored value is pulled in. bRefresh adds Update() so the repaint happens at once
        /// instead of waiting for the message loop.
        /// </summary>
        public override void UpdateValue(bool bSet, bool bRefresh)
        {
            try
            {
                bool val = false;
                if (bSet)
                {
                    // OnUpdateUI sits in a finally block, so the rest of the UI is refreshed even
                    // when the store call throws.
                    try
                    {
                        // With no wraper, or an m_type other than 1, nothing is written and val
                        // stays false, so m_pressed ends up false after a set.
                        if (m_wraper != null && m_type == 1)
                        {
                            m_wraper.SetValueBool(m_cid, m_id, m_pressed);
                            m_wraper.GetValueBool(m_cid, m_id, out val);
                        }
                    }
                    finally { VToolStripRenderer.OnUpdateUI(); }
                }
                else
                {
                    if (m_wraper != null && m_type == 1)
                    {
                        m_wraper.GetValueBool(m_cid, m_id, out val);
                    }
                    // If the stored value already matches, it returns before Invalidate, so a
                    // reload that changes nothing causes no repaint.
                    if (m_pressed == val) return;
                }
                m_pressed = val;
                Invalidate();
                if (bRefresh) Update();
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }
        #endregion value

        protected override bool IsInputKey(Keys keyData)
        {
            // Only Return is claimed as an input key, so it reaches _KeyDown instead of being
            // handled as a dialog key. The base is not called, so every other key returns false.
            return keyData == Keys.Return;
        }

        #region paint
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                VToolStripRenderer.toolStripRenderer.DrawItemBackground(e.Graphics, ClientRectangle, Focused, m_over, false);

                Rectangle rectUser = userRect;

                using (StringFormat fmt = new StringFormat(StringFormatFlags.NoWrap))
                {
                    fmt.LineAlignment = StringAlignment.Center;
                    fmt.Alignment = StringAlignment.Center;
                    fmt.Trimming = StringTrimming.EllipsisCharacter;
                    // The text is centred both ways on a single line and trimmed with an ellipsis
                    // when it is too wide.
                    e.Graphics.DrawString(ToStringTranslated(), Font, m_over ? VToolStripRenderer.toolStripRenderer.highlightTextBrush : VToolStripRenderer.toolStripRenderer.menuItemTextBrush, rectUser, fmt);
                }

                // Alpha 64 turns the text colour into a translucent tint; the same colour is used
                // for the pressed fill and the frame.
                Color col = Color.FromArgb(64, m_over ? VToolStripRenderer.toolStripRenderer.highlightTextColor : VToolStripRenderer.toolStripRenderer.menuItemTextColor);
                if (m_pressed)
                {
                    using (Brush brush = new SolidBrush(col)) e.Graphics.FillRectangle(brush, rectUser);
                }
                // GDI+ DrawRectangle covers Width+1 by Height+1 pixels, so shrinking by one keeps
                // the right and bottom edges inside userRect.
                rectUser.Width -= 1; rectUser.Height -= 1;
                using (Pen pen = new Pen(col)) e.Graphics.DrawRectangle(pen, rectUser);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }
        #endregion paint

        #region interact
        /// <summary>
        /// A focus change needs a repaint because DrawItemBackground is given the Focused flag.
        /// </summary>
        void _LostFocus(object sender, EventArgs e)
        {
            Invalidate();
        }
        void _GotFocus(object sender, EventArgs e)
        {
            Invalidate();
        }
        void _MouseDown(object sender, MouseEventArgs e)
        {
            // While playerActive is set, real input is dropped and only events carrying
            // Teacher.MouseEventArgs go through.
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            // The reported X is relative to textRect.Right: with Right = 40, a click at X = 55 is
            // reported as 15, and Perform adds the 40 back. Y is passed unchanged.
            Teacher.teacherGlobal.OnMouseDown(this, new MouseEventArgs(e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));
            try
            {
                // Focus is taken on any click, even outside userRect, so the Return key can toggle
                // the button afterwards.
                if (!Focused) Focus();

                if (userRect.Contains(e.X, e.Y))
                {
                    SwitchValue();
                    UpdateValue(true, true);
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }
        void _MouseMove(object sender, MouseEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            Teacher.teacherGlobal.OnMouseMove(this, new MouseEventArgs(e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));
            // Puts back the default cursor, which Perform sets to No for a replayed DragOver.
            Cursor = Cursors.Default;
        }
        void _MouseEnter(object sender, EventArgs e)
        {
            try
            {
                if (e is Teacher.MouseEventArgs)
                {
                    Teacher.MouseEventArgs targ = e as Teacher.MouseEventArgs;
                    Point Loc = targ.Location;
                }
                else
                {
                    Point Loc = PointToClient(Cursor.Position);
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            // Set after the try block, so the hover highlight still appears if the position lookup
            // throws.
            m_over = true;
            Invalidate();
        }
        void _MouseLeave(object sender, EventArgs e)
        {
            m_over = false;
            Invalidate();
        }
        void _DragOver(object sender, DragEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;

            try
            {
                // DragEventArgs carry screen coordinates, so they are converted to client
                // coordinates and then shifted by textRect.Right, like the mouse events.
                Point Loc = PointToClient(new Point(e.X, e.Y));
                Teacher.teacherGlobal.OnDragOver(this, new DragEventArgs(e.Data, e.KeyState, Loc.X - textRect.Right, Loc.Y, e.AllowedEffect, e.Effect));
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }
        void _KeyDown(object sender, KeyEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs)) return;

            // The key is reported before it is handled. Only Return toggles, but any key that gets
            // this far writes m_pressed through UpdateValue(true, true).
            Teacher.teacherGlobal.OnKeyDown(this, e.KeyCode);
            try
            {
                if (e.KeyCode == Keys.Return) SwitchValue();
                UpdateValue(true, true);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }
        #endregion interact

        #region VIPerformAction
        /// <summary>
        /// Replay entry point. For Teacher mouse events, X gets textRect.Right added back and the
        /// real cursor is moved to that screen point. The handlers are then called with the Teacher
        /// args, so they pass the playerActive check.
        /// </summary>
        public void Perform(Teacher.ActionType actionType, EventArgs e)
        {
            if (e is Teacher.MouseEventArgs)
            {
                Teacher.MouseEventArgs arg = e as Teacher.MouseEventArgs;
                arg = new Teacher.MouseEventArgs(arg.Button, arg.Clicks, arg.X + textRect.Right, arg.Y, arg.Delta, arg.ctrl, arg.alt, arg.shift, arg.param);

                if (arg != null) Cursor.Position = PointToScreen(new Point((int)arg.X, (int)arg.Y));

                switch (actionType)
                {
                    case Teacher.ActionType.MouseDown: _MouseDown(this, arg); break;
                    case Teacher.ActionType.MouseMove: _MouseMove(this, arg); break;
                    // A replayed drag only shows the No cursor; nothing else happens.
                    case Teacher.ActionType.DragOver: Cursor = Cursors.No; break;
                }
            }
            if (e is KeyEventArgs)
            {
                switch (actionType)
                {
                    case Teacher.ActionType.KeyDown: _KeyDown(this, e as KeyEventArgs); break;
                }
            }
        }
        #endregion VIPerformAction
    }
    #endregion VCheckButtonControl

    #region VToolButtonControl
    /// <summary>
    /// Same control, but a click always writes true. The state shown after a click is whatever
    /// GetValueBool returns.
    /// </summary>
    public class VToolButtonControl : VCheckButtonControl
    {
        public VToolButtonControl(UInt64 cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID, int group)
            : base(cid, id, wraper, type, dim, text, langID, postID, group) 
        {
        }

        protected override void SwitchValue()
        {
            // Never cleared locally; only a value read back in UpdateValue can make m_pressed
            // false.
            m_pressed = true;
        }
    }
    #endregion VToolButtonControl
}
