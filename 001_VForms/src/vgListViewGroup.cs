/*
 * Panel above a list view header that shows the grouping columns as a staircase of buttons. The
 * user can reorder, add or remove groups by drag and drop. It reaches the list view and its column
 * list through vgListViewHeader. GetColumnBounds lays out the buttons, and both painting and hit
 * tests use that layout. Mouse and drag handlers pass each event to Teacher.teacherGlobal. While
 * Teacher's player is active they ignore real input and accept only Teacher event types, which
 * Perform creates from recorded actions. m_hotColumn and m_dragColumn hold column indices and are
 * reset to -1 when a drag leaves or Perform resets.
 */
namespace V.Forms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class VGListViewGroup : Panel, Teacher.VIPerformAction
    {
        // protected members

        protected VGListViewHeader m_vgListViewHeader = null;
        /// <summary>
        /// Capture state that stands in for the real mouse capture while Teacher's player is
        /// active.
        /// </summary>
        protected bool m_capture = false;
        /// <summary>
        /// Index into columns of the highlighted button, or -1.
        /// </summary>
        protected int m_hotColumn = -1;
        /// <summary>
        /// Index of the column being dragged over this panel, or -1. Such a column is drawn pushed
        /// and marked as a group while it is here.
        /// </summary>
        protected int m_dragColumn = -1;

        // public interface

        public VGListViewGroup() : base()
        {
            SetStyle(ControlStyles.UserPaint
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);
            // Lets columns be dropped onto this panel.
            AllowDrop = true;
        }

        public bool capture
        {
            get
            {
                // During playback the stored flag is returned instead of the real mouse capture.
                // The setter only stores that flag and never changes Capture.
                if (Teacher.teacherGlobal.playerActive) return m_capture;
                else return Capture;
            }
            set
            {
                m_capture = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public VGListViewHeader vgListViewHeader
        {
            get
            {
                return m_vgListViewHeader;
            }
            set
            {
                if (m_vgListViewHeader == value) return;
                m_vgListViewHeader = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public VGListView vgListView
        {
            get
            {
                if (vgListViewHeader == null) return null;
                return vgListViewHeader.vgListView;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public System.Collections.Generic.List<VGListView.VGListViewColumn> columns
        {
            get
            {
                if (vgListView == null) return null;
                return vgListView.columns;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public int hotColumn
        {
            get
            {
                // A stored index outside the current column list reads as -1, so a shrunk or
                // missing list never gives back a stale index.
                if (
                    columns == null ||
                    m_hotColumn <= -1 ||
                    m_hotColumn >= columns.Count
                ) return -1;
                return m_hotColumn;
            }
            set
            {
                if (m_hotColumn == value) return;
                try
                {
                    // Invalidates the old and then the new button area so the highlight moves.
                    // GetColumnBounds gives Rectangle.Empty for -1 or a non-group index.
                    Invalidate(GetColumnBounds(m_hotColumn));
                    Invalidate(GetColumnBounds(m_hotColumn = value));
                }
                catch (Exception E)
                {
                    Console.Error.WriteLine(E);
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                // Fills the clip area with the back brush, then the logo, then the divider brush,
                // so the divider brush lies over the logo.
                e.Graphics.FillRectangle(
                    VToolStripRenderer.toolStripRenderer.backBrush,
                    e.ClipRectangle
                );
                VToolStripRenderer.toolStripRenderer.DrawLogo(e.Graphics, this);
                e.Graphics.FillRectangle(
                    VToolStripRenderer.toolStripRenderer.itemDividerBrush,
                    e.ClipRectangle
                );
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // With no groups, only the sunken border is drawn.
                if (columns != null && vgListView.groupCount > 0)
                {
                    using (StringFormat stringFormat
                        = new StringFormat(StringFormatFlags.NoWrap))
                    {
                        stringFormat.LineAlignment = StringAlignment.Center;
                        stringFormat.Alignment = StringAlignment.Center;
                        stringFormat.Trimming = StringTrimming.EllipsisCharacter;
                        // left and top keep the previous group button's right edge and top. left
                        // stays 0 before the first button, so the first button gets no connector.
                        int left = 0, top = 0, h = vgListView.itemHeight;
                        for (int i = 0; i < columns.Count; i++)
                        {
                            if (columns[i].group)
                            {
                                Rectangle bounds = GetColumnBounds(i);
                                if (left > 0)
                                {
                                    // The connector runs at a quarter item height below the
                                    // previous button's top, from that button's right edge to the
                                    // centre of this button. It then goes straight down to this
                                    // button's top.
                                    e.Graphics.DrawLine(
                                        VToolStripRenderer.toolStripRenderer.controlPen,
                                        left, top + h / 4,
                                        bounds.Left + bounds.Width / 2, top + h / 4
                                    );
                                    e.Graphics.DrawLine(
                                        VToolStripRenderer.toolStripRenderer.controlPen,
                                        bounds.Left + bounds.Width / 2, top + h / 4,
                                        bounds.Left + bounds.Width / 2, bounds.Top
                                    );
                                }
                                // The highlighted button and the dragged button are drawn pushed.
                                VToolStripRenderer.toolStripRenderer.DrawButton(e.Graphics, bounds,
                                    hotColumn == i || m_dragColumn == i ? ButtonState.Pushed : ButtonState.Normal);
                                if (bounds.Width > 0)
                                {
                                    e.Graphics.DrawString(columns[i].ToString(),
                                        Font, VToolStripRenderer.toolStripRenderer.controlTextBrush, bounds, stringFormat);
                                }
                                left = bounds.Right;
                                top = bounds.Top;
                            }
                        }
                    }
                }
                VToolStripRenderer.toolStripRenderer.DrawBorder3D(e.Graphics,
                    ClientRectangle, Border3DStyle.SunkenOuter,
                    Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            try
            {
                if (vgListView != null)
                {
                    // The height is (groupCount + 3) * itemHeight / 2. For example, 2 groups with
                    // itemHeight 20 give 50. Setting Height raises Resize again, and then the
                    // equality check stops. The Height++ calls in the drag handlers rely on this
                    // to recompute the height from groupCount.
                    int h = (vgListView.groupCount + 3) * vgListView.itemHeight / 2;
                    if (Height != h) Height = h;
                    vgListView.Invalidate();
                }
                Invalidate();
                if (vgListViewHeader != null)
                    vgListViewHeader.Invalidate();
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        /// <summary>
        /// Walks the group columns in order. Each button is as wide as its text plus one item
        /// height h. The first starts at (h/4, h/2), and each next one moves right by the previous
        /// width plus h/4 and down by h/2. For example, with h 20 and texts 40 and 60 wide, the
        /// buttons are (5, 10, 60, 20) and (70, 20, 80, 20). Returns Rectangle.Empty when the index
        /// is not a group column or on an exception. Each call creates a Graphics and measures the
        /// text again.
        /// </summary>
        public Rectangle GetColumnBounds(int column)
        {
            try
            {
                if (columns != null)
                {
                    using (Graphics graphics = CreateGraphics())
                    {
                        int h = vgListView.itemHeight;
                        Rectangle r = new Rectangle(h / 4, h / 2, 0, h);
                        for (int i = 0; i < columns.Count; i++)
                        {
                            if (columns[i].group)
                            {
                                r.Width = (int)graphics.MeasureString(
                                    columns[i].ToString(), Font).Width + h;
                                if (i == column)
                                    return r;
                                r.X += h / 4 + r.Width;
                                r.Y += h / 2;
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Moves the column with the given id to index column by shifting the columns in between by
        /// one. It returns the column's index afterwards, or -1. For example, moving index 1 to 3
        /// in [A, B, C, D] gives [A, C, D, B]. A target outside the list, such as a HitTest miss,
        /// moves nothing but still returns the column's current index.
        /// </summary>
        protected int SetColumnOrder(int id, int column)
        {
            try
            {
                if (columns != null && column > -1 && column < columns.Count)
                {
                    int old, i = old = vgListView.FindColumnByID(id);
                    if (old > -1 && column != old)
                    {
                        VGListView.VGListViewColumn tmp = columns[old];
                        for (; i < column; i ++) columns[i] = columns[i + 1];
                        for (; i > column; i --) columns[i] = columns[i - 1];
                        columns[column] = tmp;
                        Invalidate();
                        // Outside playback, the cursor follows the moved button's centre so it
                        // stays over the dragged column.
                        if (!Teacher.teacherGlobal.playerActive)
                        {
                            Rectangle bounds = GetColumnBounds(column);
                            Cursor.Position = PointToScreen(
                                new Point(bounds.Width / 2 + bounds.X, bounds.Height / 2 + bounds.Y));
                        }
                    }
                }
                if (vgListView != null) return vgListView.FindColumnByID(id);
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
            return -1;
        }

        /// <summary>
        /// Compares only x, strictly between each group button's left and right edges. A point on
        /// an edge or between buttons gives -1, and y is ignored.
        /// </summary>
        public int HitTest(Point pt)
        {
            try
            {
                if (columns != null)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (columns[i].group)
                        {
                            Rectangle bounds = GetColumnBounds(i);
                            if (bounds.Left < pt.X && pt.X < bounds.Right) return i;
                        }
                    }
                }
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
            return -1;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // During playback, real mouse input is dropped. Only Teacher.MouseEventArgs passed in
            // by Perform gets through, and the other handlers here follow the same rule.
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            Teacher.teacherGlobal.OnMouseDown(this, e);

            capture = true;
            try
            {
                Invalidate(GetColumnBounds(hotColumn));

                // Outside playback, pressing a highlighted group button starts dragging that
                // column. The cursor is confined to this panel plus the header during DoDragDrop
                // and is released afterwards, even if the drag throws.
                if (!Teacher.teacherGlobal.playerActive && hotColumn > -1)
                {
                    try
                    {
                        VGListView.DragColumn data = new VGListView.DragColumn(
                            this, columns[hotColumn]
                        );
                        // These arguments are built only to report the drag start and end to
                        // Teacher. The column id passed to Teacher is what Perform's DragStart
                        // parses to rebuild the dragged object.
                        DragEventArgs de = new DragEventArgs(
                            new DataObject(data), 0, e.X, e.Y,
                            DragDropEffects.Move, DragDropEffects.Move
                        );
                        Cursor.Clip = vgListViewHeader == null
                            ? RectangleToScreen(ClientRectangle) : Rectangle.Union(
                                 RectangleToScreen(ClientRectangle),
                                 vgListViewHeader.RectangleToScreen(vgListViewHeader.ClientRectangle)
                             );
                        Teacher.teacherGlobal.OnDragStart(this, de, data.column.id.ToString());
                        DoDragDrop(data, DragDropEffects.Move);
                        Teacher.teacherGlobal.OnDragEnd(this, de);
                    }
                    catch (Exception E)
                    {
                        Console.Error.WriteLine(E);
                    }
                    Cursor.Clip = Rectangle.Empty;
                }

            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            Teacher.teacherGlobal.OnMouseUp(this, e);

            try
            {
                Invalidate(GetColumnBounds(hotColumn));
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
            capture = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            Teacher.teacherGlobal.OnMouseMove(this, e);

            try
            {
                // While the button is held, the highlight stays on the button where the press
                // began.
                if (!capture) hotColumn = HitTest(e.Location);
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive) return;

            try
            {
                Teacher.teacherGlobal.OnMouseLeave(this, new MouseEventArgs(
                    MouseButtons.None, 0, 0, 0, 0));
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
            // Leaving the panel keeps a dragged column highlighted and otherwise clears the
            // highlight.
            hotColumn = m_dragColumn;
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
            try
            {
                Point pt = new Point(e.X, e.Y);
                // Real drag events carry screen coordinates, while Teacher drag events already
                // carry client coordinates.
                if (!(e is Teacher.DragEventArgs)) pt = PointToClient(pt);

                Teacher.teacherGlobal.OnDragEnter(this, new DragEventArgs(
                    e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect));

                if (
                    vgListView != null &&
                    e.Data.GetDataPresent(typeof(VGListView.DragColumn))
                ) {
                    e.Effect = DragDropEffects.Move;
                    // The dragged column is hidden from the list view and marked as a group right
                    // away, so it shows as a button while hovering. Height++ raises Resize, whose
                    // handler sets the height again. Outside playback the cursor is confined and
                    // moved to the new button's centre.
                    if (
                        (m_dragColumn = vgListView.FindColumnByID(
                        ((VGListView.DragColumn)e.Data.GetData(typeof(VGListView.DragColumn))).column.id
                    )) > -1) {
                        columns[m_dragColumn].visible = false;
                        columns[m_dragColumn].group = true;
                        Height++;

                        if (!Teacher.teacherGlobal.playerActive)
                        {
                            Rectangle bounds = GetColumnBounds(m_dragColumn);
                            Cursor.Clip = vgListViewHeader == null
                                ? RectangleToScreen(ClientRectangle) : Rectangle.Union(
                                     RectangleToScreen(ClientRectangle),
                                     vgListViewHeader.RectangleToScreen(vgListViewHeader.ClientRectangle)
                                 );
                            Cursor.Position = PointToScreen(
                                new Point(bounds.Width / 2 + bounds.X, bounds.Height / 2 + bounds.Y));
                        }
                    }
                }
                else
                    e.Effect = DragDropEffects.None;
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;

            try
            {
                Point pt = e is Teacher.DragEventArgs
                    ? new Point(((Teacher.DragEventArgs)e).X, ((Teacher.DragEventArgs)e).Y)
                    : PointToClient(Cursor.Position);

                Teacher.teacherGlobal.OnDragLeave(this, new DragEventArgs(
                    null, 0, pt.X, pt.Y, DragDropEffects.None, DragDropEffects.None));

                // Clears the group flag set on entering, so dragging a column out removes it from
                // the groups. Height++ again makes OnResize recompute the height.
                if (columns != null && m_dragColumn > -1)
                {
                    columns[m_dragColumn].group = false;
                    Height++;
                    if (!Teacher.teacherGlobal.playerActive)
                    {
                        Cursor.Clip = vgListViewHeader == null
                            ? RectangleToScreen(ClientRectangle) : Rectangle.Union(
                                RectangleToScreen(ClientRectangle),
                                vgListViewHeader.RectangleToScreen(vgListViewHeader.ClientRectangle)
                            );
                    }
                }
                hotColumn = m_dragColumn = -1;
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;

            try
            {
                Point pt = new Point(e.X, e.Y);
                if (!(e is Teacher.DragEventArgs)) pt = PointToClient(pt);
                
                Teacher.teacherGlobal.OnDragOver(this, new DragEventArgs(
                    e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect));

                // On each move, the dragged column is reordered to the button under the pointer,
                // and both hot and dragged indices follow its new position. A miss leaves the
                // order as it is, and with no tracked column both indices become -1.
                hotColumn = m_dragColumn = columns != null && m_dragColumn > -1
                    ? SetColumnOrder(columns[m_dragColumn].id, HitTest(pt)) : -1;
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;

            try
            {
                // Clears the drag state first, so it ends even when there is no list view.
                m_dragColumn = -1;
                if (vgListView == null) return;

                // A column coming from another control makes the list view regroup. Anything else,
                // including this panel's own column, queues a null entry and then every selected
                // row in updateItems and repaints the list view.
                if (
                    e.Data.GetDataPresent(typeof(VGListView.DragColumn)) &&
                    ((VGListView.DragColumn)e.Data.GetData(typeof(VGListView.DragColumn))).sender != this
                ) vgListView.Group();
                else
                {
                    vgListView.updateItems.Add(null);
                    foreach (System.Data.DataRow row in vgListView.selection)
                        vgListView.updateItems.Add(row);
                    vgListView.Invalidate();
                }
                Point pt = PointToClient(new Point(e.X, e.Y));
                Teacher.teacherGlobal.OnDragDrop(this, new DragEventArgs(
                    e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect));
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        /// <summary>
        /// Replays a recorded Teacher action. Reset clears capture, highlight, drag state and the
        /// cursor shape. Every other action needs Teacher.MouseEventArgs: MouseLeave only resets
        /// the highlight, and the rest move the real cursor to the recorded point. They then call
        /// the matching handler with Teacher event types, which the playback checks let through.
        /// </summary>
        public void Perform(Teacher.ActionType actionType, EventArgs e)
        {
            if (actionType == Teacher.ActionType.Reset)
            {
                capture = false;
                hotColumn = m_dragColumn = -1;
                Cursor = Cursors.Default;
                return;
            }

            Teacher.MouseEventArgs mouseEventArgs = e as Teacher.MouseEventArgs;
            if (mouseEventArgs == null) return;

            if (actionType == Teacher.ActionType.MouseLeave)
            {
                hotColumn = m_dragColumn;
                return;
            }

            Cursor.Position = PointToScreen(
                new Point(mouseEventArgs.X, mouseEventArgs.Y));

            switch (actionType)
            {
                case Teacher.ActionType.MouseDown:
                    OnMouseDown(mouseEventArgs);
                    break;
                case Teacher.ActionType.MouseUp:
                    OnMouseUp(mouseEventArgs);
                    break;
                case Teacher.ActionType.MouseMove:
                    OnMouseMove(mouseEventArgs);
                    break;
                case Teacher.ActionType.DragEnter:
                    // Replayed drag events carry Teacher's dragedObject, which DragStart sets and
                    // DragEnd clears.
                    OnDragEnter(new Teacher.DragEventArgs(
                        Teacher.teacherGlobal.dragedObject, 0, mouseEventArgs.X, mouseEventArgs.Y,
                        DragDropEffects.Move, DragDropEffects.Move));
                    break;
                case Teacher.ActionType.DragOver:
                    OnDragOver(new Teacher.DragEventArgs(
                        Teacher.teacherGlobal.dragedObject, 0, mouseEventArgs.X, mouseEventArgs.Y,
                        DragDropEffects.Move, DragDropEffects.Move));
                    break;
                case Teacher.ActionType.DragLeave:
                    OnDragLeave(new Teacher.DragEventArgs(
                        Teacher.teacherGlobal.dragedObject, 0, mouseEventArgs.X, mouseEventArgs.Y,
                        DragDropEffects.Move, DragDropEffects.Move));
                    break;
                case Teacher.ActionType.DragDrop:
                    OnDragDrop(new Teacher.DragEventArgs(
                        Teacher.teacherGlobal.dragedObject, 0, mouseEventArgs.X, mouseEventArgs.Y,
                        DragDropEffects.Move, DragDropEffects.Move));
                    break;
                case Teacher.ActionType.DragStart:
                    if (vgListView != null && mouseEventArgs != null)
                    {
                        // param holds the column id that OnMouseDown gave Teacher, and int.Parse
                        // throws when it is not numeric. An id with no matching column leaves
                        // dragedObject unchanged.
                        int column = vgListView.FindColumnByID(int.Parse(mouseEventArgs.param));
                        if (column > -1)
                            Teacher.teacherGlobal.dragedObject = new DataObject(
                                new VGListView.DragColumn(this, columns[column]));
                    }
                    break;
                case Teacher.ActionType.DragEnd:
                    Teacher.teacherGlobal.dragedObject = null;
                    capture = false;
                    break;
            }
        }
    }
}
