/*
 * Draws the header's grouped columns as a staircase of raised boxes and lets the user reorder them
 * by dragging. Box geometry comes only from vrect_Get, which walks the header's m_columnsInfo
 * array and places each entry whose group flag is set. Painting, hit testing and cursor placement
 * all reuse it. A mouse press starts a Move drag carrying a vc22_b.be. DragEnter marks the dragged
 * entry as grouped, DragOver shifts it through the array and DragLeave unmarks it. The hover and
 * drop-dock indexes are positions in m_columnsInfo, and listViewHeader must be set before painting
 * or mouse handling.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace V.Forms
{
    public class vc22_e : System.Windows.Forms.UserControl
    {
        // required designer variable
        private System.ComponentModel.Container components = null;

        // hlf_vars
        private System.Data.DataTable m_sheetTable = null; // table to access for header information, determined by sheet
        /// <summary>
        /// List view that the drop handler either recalculates or refills; it is read nowhere else
        /// in this control.
        /// </summary>
        private vc22_aa m_listView = null; // supplied by listView
        /// <summary>
        /// Header whose m_columnsInfo array holds the column order and the group, visible and
        /// display-name state that every method here reads or changes.
        /// </summary>
        private vc22_b m_listViewHeader = null; // supplied by listViewHeader
        /// <summary>
        /// Position in m_columnsInfo of the box under the mouse, -1 for none; read through
        /// columnsIndex_Mouse, which also bounds it.
        /// </summary>
        private int m_listViewIndexMouseOver = -1; // indicate mouseover
        /// <summary>
        /// Position in m_columnsInfo of the column being dragged over this control. DragEnter sets
        /// it, DragOver follows the column as it moves, and leave or drop reset it to -1. Painting
        /// highlights it like the hover box.
        /// </summary>
        private int m_listViewDropDockIndex = -1;

        // constructor
        public vc22_e()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Opaque together with AllPaintingInWmPaint means OnPaint fills the whole client area
            // itself and no separate background erase happens; double buffering keeps the frequent
            // repaints during a drag from flickering.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true); // the control paints itself, double buffered
            // Sizes the control once at construction; the header is still null here, so the height
            // comes out as three box heights, 57 pixels.
            vinit_Group_Resize(this, System.EventArgs.Empty);
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        // InitializeComponent
        private void InitializeComponent()
        {
            // GListViewGroup
            this.AllowDrop = true;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.Name = "GListViewGroup";
            this.Size = new System.Drawing.Size(150, 80);
            this.Resize += new System.EventHandler(vinit_Group_Resize);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(vinit_GGroup_DragEnter);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(vinit_Group_MouseUp);
            this.DragLeave += new System.EventHandler(vinit_Group_DragLeave);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(vinit_Group_DragDrop);
            this.DragOver += new System.Windows.Forms.DragEventHandler(vinit_Group_DragOver);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(vinit_Group_MouseMove);
            this.MouseLeave += new System.EventHandler(vinit_Group_MouseLeave);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(vinit_Group_MouseDown);
        }

        // sheet
        public System.Data.DataTable sheet
        {
            get
            {
                return m_sheetTable;
            }
            set
            {
                // Assigning the same table again skips the repaint.
                if (m_sheetTable == value)
                {
                    return;
                }
                m_sheetTable = value;
                Invalidate();
            }
        }
        // sheetsVisible
        public System.Data.DataView sheetsVisible
        {
            get
            {
                if (sheet == null)
                {
                    return null;
                }
                return sheet.DefaultView;
            }
        }

        // listView
        public vc22_aa listView
        {
            get
            {
                return m_listView;
            }
            set
            {
                if (m_listView == value)
                {
                    return;
                }
                m_listView = value;
            }
        }
        // listViewHeader
        public vc22_b listViewHeader
        {
            get
            {
                return m_listViewHeader;
            }
            set
            {
                if (m_listViewHeader == value)
                {
                    return;
                }
                m_listViewHeader = value;
            }
        }

        // rect_Height
        public int rect_Height
        {
            get
            {
                // Fixed box height in pixels. Half of it (9, by integer division) is both the
                // outer margin and the diagonal step between boxes, and the full 19 is added to
                // each measured text width as padding.
                return 19;
            }
        }

        // columnsIndex_Mouse
        public int columnsIndex_Mouse
        {
            get
            {
                // The stored position is bounded by the sheet's column count, not by the header
                // array, so without a sheet no box ever reports a hover.
                if ((sheet == null) || m_listViewIndexMouseOver <= -1 || m_listViewIndexMouseOver >= sheet.Columns.Count)
                {
                    return -1;
                }
                return m_listViewIndexMouseOver;
            }
            set
            {
                if (m_listViewIndexMouseOver == value)
                {
                    return;
                }
                // Repaints only the old and the new box. A position that is not a grouped column
                // gets Rectangle.Empty from vrect_Get.
                Invalidate(vrect_Get(m_listViewIndexMouseOver));
                m_listViewIndexMouseOver = value;
                Invalidate(vrect_Get(m_listViewIndexMouseOver));
            }
        }

        // OnPaint
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                e.Graphics.FillRectangle(System.Drawing.SystemBrushes.AppWorkspace, this.ClientRectangle);
                using (System.Drawing.Brush m_opBrush = new System.Drawing.SolidBrush(vc22_u.color_back_set1()))
                using (System.Drawing.Brush m_idBrush = new System.Drawing.SolidBrush(vc22_u.color_back_set2()))
                using (System.Drawing.Pen m_idPen = new System.Drawing.Pen(vc22_u.color_hilite()))
                using (System.Drawing.Brush m_textBrush = new System.Drawing.SolidBrush(this.ForeColor))
                using (System.Drawing.StringFormat sf = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap))
                {
                    sf.LineAlignment = System.Drawing.StringAlignment.Center;
                    sf.Alignment = System.Drawing.StringAlignment.Center;
                    sf.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
                    // Nothing but the background and frame is drawn when the header reports no
                    // grouped columns.
                    if (m_listViewHeader.columnGroupLength() > 0)
                    {
                        // Right edge and top of the previously drawn box. They stay 0 until the
                        // first grouped box is drawn, so no connector is drawn before it.
                        int xBegDrawLine = 0;
                        int yBegDrawLine = 0;
                        int scale = rect_Height;
                        for (int i = 0; i < m_listViewHeader.m_columnsInfo.Length; i++)
                        {
                            if (m_listViewHeader.m_columnsInfo[i].group)
                            {
                                Rectangle theRect = vrect_Get(i);
                                if (xBegDrawLine > 0)
                                {
                                    // The connector starts at the previous box's right edge, a
                                    // quarter box height (19/4 = 4 px) below its top. It runs
                                    // across to the middle of this box and then down to this box's
                                    // top edge.
                                    e.Graphics.DrawLine(System.Drawing.SystemPens.Control, xBegDrawLine, yBegDrawLine + scale / 4, theRect.Left + theRect.Width / 2, yBegDrawLine + scale / 4);
                                    e.Graphics.DrawLine(System.Drawing.SystemPens.Control, theRect.Left + theRect.Width / 2, yBegDrawLine + scale / 4, theRect.Left + theRect.Width / 2, theRect.Top);
                                }
                                // A box is filled and outlined while the mouse is over it or while
                                // it holds the column being dragged; every other box gets a raised
                                // 3D border.
                                if ((columnsIndex_Mouse == i) || (m_listViewDropDockIndex == i))
                                {
                                    e.Graphics.FillRectangle(m_opBrush, theRect);
                                    e.Graphics.DrawRectangle(m_idPen, theRect.X, theRect.Y, theRect.Width - 1, theRect.Height - 1);
                                }
                                else
                                {
                                    ControlPaint.DrawBorder3D(e.Graphics, theRect, Border3DStyle.RaisedInner, Border3DSide.All);
                                }
                                // The text is centred on one line and trimmed with an ellipsis
                                // when it is wider than the box.
                                e.Graphics.DrawString(m_listViewHeader.m_columnsInfo[i].displayName(), this.Font, m_textBrush, theRect, sf);
                                xBegDrawLine = theRect.Right;
                                yBegDrawLine = theRect.Top;
                            }
                        }
                    }
                }
                // The sunken frame is drawn last, over the boxes and connectors.
                ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, Border3DStyle.SunkenOuter, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
            }
            catch (System.Exception ex)
            {
                // Any exception during painting is written to standard error and not rethrown, so
                // the control simply shows whatever was drawn before the failure.
                Console.Error.WriteLine(ex);
            }
        }

        // vfnd_ByColumnID
        public int vfnd_ByColumnID(int id)
        {
            // Linear search for the array position whose entry carries the given id. It returns -1
            // when no entry matches or when there is no array.
            if (m_listViewHeader.m_columnsInfo != null)
            {
                for (int next = 0; next < m_listViewHeader.m_columnsInfo.Length; next++)
                {
                    if (m_listViewHeader.m_columnsInfo[next].id == id)
                    {
                        return next;
                    }
                }
            }
            return -1;
        }
        // vsub_ColumnDropMove
        protected int vsub_ColumnDropMove(int sourceIndex, int targetIndex)
        {
            // The first argument is a column id, not a position; vfnd_ByColumnID resolves it. The
            // entry is lifted out, the entries between its old and new position shift one step
            // toward the old one, and the entry is placed at targetIndex. Only one of the two
            // loops runs. Example: [A,B,C,D] moving A from 0 to 2 gives [B,C,A,D], and moving D
            // from 3 to 1 gives [A,D,B,C].
            if ((m_listViewHeader.m_columnsInfo != null) && (targetIndex > -1) && (targetIndex < m_listViewHeader.m_columnsInfo.Length))
            {
                int next = vfnd_ByColumnID(sourceIndex);
                int p = next;
                if (next > -1 && targetIndex != p)
                {
                    vc22_b.bd obj = m_listViewHeader.m_columnsInfo[p];
                    int t;
                    for (t = p; t < targetIndex; t++)
                    {
                        m_listViewHeader.m_columnsInfo[t] = m_listViewHeader.m_columnsInfo[t + 1];
                    }
                    int q;
                    for (q = p; q > targetIndex; q--)
                    {
                        m_listViewHeader.m_columnsInfo[q] = m_listViewHeader.m_columnsInfo[q - 1];
                    }
                    m_listViewHeader.m_columnsInfo[targetIndex] = obj;
                    Invalidate();
                    Rectangle renderRect = vrect_Get(targetIndex);
                    // Puts the pointer on the centre of the box that now holds the column. The
                    // next DragOver then hit-tests to the same position and leaves the order
                    // unchanged.
                    Cursor.Position = PointToScreen(new System.Drawing.Point(renderRect.Width / 2 + renderRect.X, renderRect.Height / 2 + renderRect.Y));
                }
            }
            // Returns the column's position after the move. A target of -1, or one outside the
            // array, leaves the array untouched and returns the current position.
            return vfnd_ByColumnID(sourceIndex);
        }
        // vrect_Get
        public Rectangle vrect_Get(int columnIndex)
        {
            if (m_listViewHeader.m_columnsInfo != null)
            {
                // A Graphics is created on every call only to measure text, so callers that loop
                // over columns measure all earlier names again for each box.
                using (System.Drawing.Graphics m_dcDeviceContext = this.CreateGraphics())
                {
                    int space = rect_Height;
                    // Layout starts at (9, 9) with height 19. Each grouped entry's width is its
                    // measured display name plus 19, truncated to an int. The next box moves right
                    // by 9 plus that width and down by 9. Example: two grouped names measuring 40
                    // and 60 give (9, 9, 59, 19) and then (77, 18, 79, 19).
                    System.Drawing.Rectangle renderRect = new System.Drawing.Rectangle(space / 2, space / 2, 0, space);
                    for (int i = 0; i < m_listViewHeader.m_columnsInfo.Length; i++)
                    {
                        if (m_listViewHeader.m_columnsInfo[i].group)
                        {
                            renderRect.Width = (int)m_dcDeviceContext.MeasureString(m_listViewHeader.m_columnsInfo[i].displayName(), this.Font).Width + space;
                            if (i == columnIndex)
                            {
                                return renderRect;
                            }
                            renderRect.X += space / 2 + renderRect.Width;
                            renderRect.Y += space / 2;
                        }
                    }
                }
            }
            // Empty when the position is not a grouped column, lies past the array, or there is no
            // array.
            return System.Drawing.Rectangle.Empty;
        }
        // vfnd_ByXY
        public int vfnd_ByXY(int x, int y)
        {
            if (m_listViewHeader.m_columnsInfo != null)
            {
                for (int i = 0; i < m_listViewHeader.m_columnsInfo.Length; i++)
                {
                    if (m_listViewHeader.m_columnsInfo[i].group)
                    {
                        Rectangle renderRect = vrect_Get(i);
                        // Only X is tested, with strict bounds; the y argument is not used. Each
                        // box starts 9 pixels after the previous one ends, so at most one box
                        // matches. Gaps and exact edges return -1. In the two-box example above, x
                        // = 70 falls in the gap between 68 and 77.
                        if ((renderRect.Left < x) && (x < renderRect.Right))
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }
        // vfnd_ByPoint
        public int vfnd_ByPoint(System.Drawing.Point location)
        {
            return vfnd_ByXY(location.X, location.Y);
        }

        // events
        // vinit_Group_Resize
        private void vinit_Group_Resize(object sender, System.EventArgs e)
        {
            // The height grows by half a box per grouped column from a base of one and a half
            // boxes. One grouped column gives 4*19/2 = 38 and two give 47. With no header or no
            // grouped columns the height is 57.
            int newHeight = (listViewHeader != null) && (listViewHeader.columnGroupLength() > 0) ? (listViewHeader.columnGroupLength() + 3) * rect_Height / 2 : rect_Height * 3;
            // Changing Height raises Resize again. That second pass finds the height already
            // correct, so the recursion ends after one level.
            if (this.Height != newHeight)
            {
                this.Height = newHeight;
            }
            this.Invalidate();
        }
        // vinit_Group_MouseDown
        private void vinit_Group_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The press is ignored whenever vc22_w.w().vds_kdd() returns true.
            if (vc22_w.w().vds_kdd())
            {
                return;
            }
            Invalidate(vrect_Get(columnsIndex_Mouse));
            if ((m_listViewHeader.m_columnsInfo != null) && ((columnsIndex_Mouse) > -1))
            {
                try
                {
                    // Confines the pointer to the union of this control and the header, in screen
                    // coordinates, for the length of the drag.
                    Cursor.Clip = System.Drawing.Rectangle.Union(new System.Drawing.Rectangle(PointToScreen(ClientRectangle.Location), ClientRectangle.Size), new System.Drawing.Rectangle(m_listViewHeader.PointToScreen(m_listViewHeader.ClientRectangle.Location), m_listViewHeader.ClientRectangle.Size));
                    // DoDragDrop blocks until the drag ends, so the clip is cleared only after a
                    // drop or cancel. The payload pairs this control with the hovered column
                    // entry.
                    DoDragDrop(new vc22_b.be(this, m_listViewHeader.m_columnsInfo[columnsIndex_Mouse]), DragDropEffects.Move);
                }
                catch (System.Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                Cursor.Clip = System.Drawing.Rectangle.Empty;
            }
        }
        // vinit_Group_MouseUp
        private void vinit_Group_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (vc22_w.w().vds_kdd())
            {
                return;
            }
            // Repaints the hovered box so it loses any pressed look.
            Invalidate(vrect_Get(columnsIndex_Mouse));
        }
        // vinit_Group_MouseMove
        private void vinit_Group_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Every move is forwarded to vc22_w before the hover is updated.
            vc22_w.w().vhlf_MouseEventMove(this, e);
            // While the mouse is captured the hover box stays as it was.
            if (!this.Capture)
            {
                columnsIndex_Mouse = vfnd_ByXY(e.X, e.Y);
            }
        }
        // vinit_Group_MouseLeave
        private void vinit_Group_MouseLeave(object sender, System.EventArgs e)
        {
            // On leaving, the highlight falls back to the dock position. A dragged column
            // therefore stays highlighted, and otherwise the hover becomes -1.
            columnsIndex_Mouse = m_listViewDropDockIndex;
        }
        // vinit_GGroup_DragEnter
        private void vinit_GGroup_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only vc22_b.be payloads are accepted; anything else gets no drop effect.
            if (e.Data.GetDataPresent(typeof(vc22_b.be)))
            {
                e.Effect = DragDropEffects.Move;
                // The assignment inside the condition stores, as the dock index, the current array
                // position of the payload's column, found by its id. It becomes -1 when the header
                // does not hold that id.
                if ((m_listViewDropDockIndex = vfnd_ByColumnID(((vc22_b.be)e.Data.GetData(typeof(vc22_b.be))).columnInfo.id)) > -1)
                {
                    // Entering turns the column into a grouped, hidden one at once, so the
                    // staircase gains its box before any drop. DragLeave reverses only the group
                    // flag.
                    m_listViewHeader.m_columnsInfo[m_listViewDropDockIndex].visible = false;
                    m_listViewHeader.m_columnsInfo[m_listViewDropDockIndex].group = true;
                    // Resizes for the extra box before its rectangle is taken.
                    vinit_Group_Resize(this, System.EventArgs.Empty);
                    System.Drawing.Rectangle renderRect = vrect_Get(m_listViewDropDockIndex);
                    Cursor.Clip = System.Drawing.Rectangle.Union(new System.Drawing.Rectangle(PointToScreen(ClientRectangle.Location), ClientRectangle.Size), new System.Drawing.Rectangle(m_listViewHeader.PointToScreen(m_listViewHeader.ClientRectangle.Location), m_listViewHeader.ClientRectangle.Size));
                    // Centres the pointer on the new box so the first DragOver hits it and does
                    // not move the column.
                    Cursor.Position = PointToScreen(new System.Drawing.Point(renderRect.Width / 2 + renderRect.X, renderRect.Height / 2 + renderRect.Y));
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
        // vinit_Group_DragOver
        private void vinit_Group_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            vc22_w.w().vhlf_MouseEventOver(this, e);
            // Screen coordinates are converted to client ones and the box under the pointer is
            // found. The dragged column is then moved there by id, and its returned position
            // becomes both the dock and the hover index. Without a dock index both become -1.
            columnsIndex_Mouse = m_listViewDropDockIndex = ((m_listViewHeader.m_columnsInfo != null) && (m_listViewDropDockIndex > -1)) ? vsub_ColumnDropMove(m_listViewHeader.m_columnsInfo[m_listViewDropDockIndex].id, vfnd_ByPoint(this.PointToClient(new System.Drawing.Point(e.X, e.Y)))) : -1;
        }
        // vinit_Group_DragLeave
        private void vinit_Group_DragLeave(object sender, System.EventArgs e)
        {
            if (m_listViewDropDockIndex > -1)
            {
                // Only the group flag is undone; visible stays false as DragEnter set it.
                m_listViewHeader.m_columnsInfo[m_listViewDropDockIndex].group = false;
                vinit_Group_Resize(this, System.EventArgs.Empty);
                // Keeps the pointer confined to this control and the header while the drag goes on
                // outside.
                Cursor.Clip = System.Drawing.Rectangle.Union(new System.Drawing.Rectangle(PointToScreen(ClientRectangle.Location), ClientRectangle.Size), new System.Drawing.Rectangle(m_listViewHeader.PointToScreen(m_listViewHeader.ClientRectangle.Location), m_listViewHeader.ClientRectangle.Size));
            }
            columnsIndex_Mouse = m_listViewDropDockIndex = -1;
        }
        // vinit_Group_DragDrop
        private void vinit_Group_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The drop ends docking, so no box stays highlighted as the dragged one.
            m_listViewDropDockIndex = -1;
            // A vc22_b.be whose sender is another control leads to nodesRecalculate. A payload
            // that started in this control, or none at all, leads to refilling the list view's
            // m_sheetView instead.
            if (e.Data.GetDataPresent(typeof(vc22_b.be)) && ((vc22_b.be)e.Data.GetData(typeof(vc22_b.be))).sender != this)
            {
                listView.nodesRecalculate();
            }
            else
            {
                try
                {
                    // Appends null and then each entry of columnsShown(), cast to DataRow, before
                    // repainting. A failed cast or call is written to standard error.
                    listView.m_sheetView.Add(null);
                    foreach (DataRow drow in listView.columnsShown())
                    {
                        listView.m_sheetView.Add(drow);
                    }
                    listView.Invalidate();
                }
                catch (System.Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }
    }
}
