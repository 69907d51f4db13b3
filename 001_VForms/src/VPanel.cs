using System;
using System.Drawing;
using System.Windows.Forms;

namespace V.Forms
{
    /// <summary>
    /// Stacks its children from the bottom up at their preferred heights; the topmost child fills
    /// what is left. Dragging a VGroupBox caption changes its preferred height and relays out.
    /// </summary>
    public class VPanel : Panel
    {
        protected override void OnLayout(LayoutEventArgs e)
        {
            Rectangle r = DisplayRectangle;
            int bottom = r.Bottom, first = 0;
            while (first < Controls.Count && !Controls[first].Visible) first++;
            for (int i = Controls.Count - 1; i >= first; i--)
            {
                Control c = Controls[i];
                if (!c.Visible) continue;
                int h = i == first ? bottom - r.Top : Math.Min(c.GetPreferredSize(r.Size).Height, bottom - r.Top - c.MinimumSize.Height);
                h = Math.Max(h, c.MinimumSize.Height);
                c.SetBounds(r.Left, bottom - h, r.Width, h);
                bottom -= h;
            }
        }
    }
}
