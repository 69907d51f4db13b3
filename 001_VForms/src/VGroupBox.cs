/*
 * Draws a group box whose caption strip can hold several clickable tabs and can be dragged to
 * resize the box, and passes mouse and drag events to the global teacher object. Tab names live in
 * m_tabs; activeTab and Text keep the active name and base.Text in step, and changing tabs raises
 * ActiveTabChange. Layout asks GetPreferredSize, which returns preferredSize, so dragging the
 * caption changes that value and re-lays out the parent. During playback, real input is ignored
 * and Perform replays teacher events, or resets drag and tab state.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using static V.Forms.Teacher;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using DragEventArgs = System.Windows.Forms.DragEventArgs;

namespace V.Forms
{
    public class VGroupBox : GroupBox, VIPerformAction
    {
        public event System.EventHandler ActiveTabChange;

        public void OnActiveTabChange()
        {
            if(ActiveTabChange!=null)
            {
                ActiveTabChange(this, System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// m_offset is the Y of the last press or uncaptured move, m_hitCaption says whether the
        /// press landed on the caption, and m_capture stands in for capture during playback.
        /// </summary>
        protected Size m_preferredSize = new Size(25, 25); protected bool m_hitCaption; protected int m_offset;protected bool m_capture;
        
        protected List<string> m_tabs = new List<string>(); protected int m_activeTab = -1;

        public VGroupBox()
        { SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Margin = new Padding(0); Padding = new Padding(2); AllowDrop = true; }
        /// <summary>
        /// During playback this reports the stored flag rather than real mouse capture; the setter
        /// only stores the flag.
        /// </summary>
        public virtual bool capture {
            get { return !teacherGlobal.playerActive ? Capture : m_capture; }
            set { m_capture = value; }
        }
        public Size preferredSize { get { return m_preferredSize; }
            set { m_preferredSize = value; } }

        [Browsable(false)]
        public Rectangle captionRect {
            // The caption strip is the client area above the display rectangle, less one pixel and
            // never negative.
            get { Rectangle r = ClientRectangle; Rectangle d = DisplayRectangle; r.Height = System.Math.Max(d.Y - ClientRectangle.Y - 1, 0); return r; }
        }
        /// <summary>
        /// Keeps the box at least one pixel taller than its caption so the caption cannot be
        /// squeezed away.
        /// </summary>
        public override Size MinimumSize { get { Size m = base.MinimumSize; m.Height = captionRect.Height + 1; return m; } set { base.MinimumSize = value; } }
        public override Rectangle DisplayRectangle { get { Rectangle r = base.DisplayRectangle; r.Height = System.Math.Max(r.Height - 1, 0); return r; } }
        public override string Text { get { return base.Text; }
            set {
                base.Text = value;
            // Renames the active tab too, so the caption and the tab list show the same text.
            try { if (m_activeTab > -1 && m_activeTab < m_tabs.Count) m_tabs[m_activeTab] = value;
                Invalidate(captionRect, invalidateChildren: false); }
            catch (System.Exception e) { System.Console.Error.WriteLine(e); }
          } }
        public int activeTab { get { return m_activeTab; }
          set { if (m_activeTab != value)
                {
                    // An index out of range, such as -1, clears Text. ActiveTabChange is raised
                    // even if updating the text fails.
                    try { Text = (m_activeTab = value) > -1 && value < m_tabs.Count ? m_tabs[value] : string.Empty; 
                        Invalidate(captionRect, invalidateChildren: false); }
                    catch (System.Exception e) { System.Console.Error.WriteLine(e); }
                    OnActiveTabChange();
                }
           }
        }
        public void AddTab(string name) {
          try { m_tabs.Add(name); Invalidate(captionRect, invalidateChildren: false); }
          catch (System.Exception e) { System.Console.Error.WriteLine(e); }
        }
        public void ClearTabs() {
            // Resets the active index before Text is cleared, so the Text setter renames no tab.
            try { m_tabs.Clear(); m_activeTab = -1; Text = string.Empty; Invalidate(captionRect, invalidateChildren: false); }
            catch (System.Exception e) { System.Console.Error.WriteLine(e); }
        }

        public override Size GetPreferredSize(Size proposedSize) { return preferredSize; }
        protected override void OnPaintBackground(PaintEventArgs pevent) {
          try { pevent.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.backBrush,pevent.ClipRectangle);
              VToolStripRenderer.toolStripRenderer.DrawLogo(pevent.Graphics, this); }
          catch (System.Exception e) { System.Console.Error.WriteLine(e); }
        }
        protected override void OnPaint(PaintEventArgs e) {
          try { Rectangle r = ClientRectangle; r.Width -= 1; r.Height -= 2;
            e.Graphics.DrawRectangle(VToolStripRenderer.toolStripRenderer.groupBoxBorderPen, r);
            using (StringFormat fmt = new StringFormat(StringFormatFlags.NoWrap))
            {
              fmt.LineAlignment = StringAlignment.Center; fmt.Trimming = StringTrimming.EllipsisCharacter;
              // Splits the caption into equal slots, one per tab, or a single slot showing Text
              // when there are no tabs. For a 301-pixel caption and 3 tabs, each slot is 301/3 - 1
              // = 99 wide, at X 0, 100 and 200, and the last slot widens to 101 to reach the right
              // edge.
              int n = System.Math.Max(m_tabs.Count, 1); r = captionRect;
                r.Width = System.Math.Max(r.Width / n - 1, 0);
              for (int i = 0; i < n; i++) {
                if (i == n - 1) { r.Width = captionRect.Right - r.X; }
                // The active slot, or the single slot when there are no tabs, is filled and drawn
                // in the text brush. Other tab names are drawn in the background brush.
                if (r.Width > 0) { bool b = m_tabs.Count == 0 || activeTab == i;
                  if(b) e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.groupBoxBkgBrush, r);
                  r.Inflate(-2, 0); e.Graphics.DrawString(m_tabs.Count > 0 ? m_tabs[i] : Text, Font, b ? VToolStripRenderer.toolStripRenderer.groupBoxTextBrush : VToolStripRenderer.toolStripRenderer.groupBoxBkgBrush,r, fmt); r.Inflate(2, 0); }
                 r.X += r.Width + 1; }
             }
          } catch (System.Exception ex) { System.Console.Error.WriteLine(ex); }
        }
        protected override void OnMouseDown(MouseEventArgs e) {
          if(teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))return; teacherGlobal.OnMouseDown(this, e);
          // Records whether the press hit the caption and where it was, which the resize drag in
          // OnMouseMove uses.
          capture = true; Cursor = (m_hitCaption = captionRect.Contains(e.X, m_offset = e.Y)) ? Cursors.Hand : Cursors.Arrow;
        }
        protected override void OnMouseUp(MouseEventArgs e) {
          if(teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))return; teacherGlobal.OnMouseUp(this, e);
          capture = false;
          try { if (m_tabs.Count > 0) { Rectangle r = captionRect;
                   // Maps the release X to a tab; on a 300-pixel caption with 3 tabs, X 150 gives
                   // 150*3/300 = 1. The result is clamped to a valid index.
                   if (r.Contains(e.Location)) activeTab = System.Math.Min(System.Math.Max((e.X - r.X) * m_tabs.Count / r.Width, 0), m_tabs.Count - 1); }
          }
          catch (System.Exception ex) { System.Console.Error.WriteLine(ex); }
        }
        protected override void OnMouseMove(MouseEventArgs e) {
          if(teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))return; teacherGlobal.OnMouseMove(this, e);
          try {
            if (!capture) Cursor = captionRect.Contains(e.X, m_offset = e.Y) ? Cursors.Hand : Cursors.Arrow;
            else if (m_hitCaption && Parent != null) { preferredSize = new Size(preferredSize.Width, ClientRectangle.Bottom - e.Y + m_offset);
                Parent.PerformLayout(); Parent.Refresh(); }
          }
          catch (System.Exception ex) { System.Console.Error.WriteLine(ex); }
        }
        protected override void OnDragOver(DragEventArgs e) {
          // Drag coordinates arrive in screen space and are converted to client space before the
          // teacher records them.
          if(teacherGlobal.playerActive && !(e is Teacher.DragEventArgs))return; try { Point pt = PointToClient(new Point(e.X, e.Y));
            teacherGlobal.OnDragOver(this, new System.Windows.Forms.DragEventArgs(e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect)); }
          catch (System.Exception ex) { System.Console.Error.WriteLine(ex); }
          base.OnDragOver(e);
        }

        public void Perform(ActionType actionType, System.EventArgs e)
        {
            // Reset cancels any caption drag, restores the default cursor and selects the first
            // tab if there are any.
            if(actionType==ActionType.Reset)
			{
				capture = m_hitCaption = false; m_offset = 0; Cursor = Cursors.Default;

				if(m_tabs.Count>0)
				{
					activeTab = 0;
				}
			}
			else if(e is Teacher.MouseEventArgs)
			{
				Teacher.MouseEventArgs ea = e as Teacher.MouseEventArgs;
				if(ea!=null)
				{
					// Moves the real cursor to the replayed point before dispatching, so the
					// pointer follows the playback.
					Cursor.Position = PointToScreen(new Point(ea.X, ea.Y));
				}

				switch(actionType)
				{
				case ActionType.MouseDown:
					OnMouseDown(ea);
					break;
				case ActionType.MouseUp:
					OnMouseUp(ea);
					break;
				case ActionType.MouseMove:
					OnMouseMove(ea);
					break;
				case ActionType.DragOver:
					Cursor = Cursors.No;
					break;
				default:
					break;
				}
			}
        }
    }
}
