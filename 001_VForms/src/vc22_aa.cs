/*
 * Draws a scrollable, grouped list of a DataTable's rows and keeps the selection, focus, expansion
 * and drag state for it. pick sorts the table's default view by the band's group columns, and
 * buildItems turns the sorted rows into a flat list of header, row and union lines in items;
 * expand and getPosition insert or remove lines as groups open and close. OnPaint lays the lines
 * out at a fixed 19-pixel height, while the mouse and key handlers map pixel positions to line
 * indices and change select and focusedItem. Edits go through update: refresh regroups, reopens
 * and reselects the rows put there, and every paint runs refresh first. Input is relayed to
 * vc22_w.Instance, and process replays actions from it through the same handlers.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

namespace V.Forms
{
    /// <summary>
    /// List control that implements vc22_w.ae; process is the method through which actions are
    /// replayed into it.
    /// </summary>
    public class vc22_aa : System.Windows.Forms.UserControl, vc22_w.ae
    {
        #region declarations

        /// <summary>
        /// How a drag with a button held changes select: Add and Remove apply the range between
        /// focusedItem and the pointer, while Clear first drops selected indices outside that
        /// range.
        /// </summary>
        protected enum SelectionMode
        {
            Add = 0,
            Remove = 1,
            Clear = 2
        }

        /// <summary>
        /// A row's place in a run of adjacent rows that share a non-empty value in the _union
        /// column. Start is the first row of a run of two or more. Inner and End are the rows shown
        /// under it when it is expanded. None is a row outside any run.
        /// </summary>
        internal enum UnionState
        {
            None = 0,
            Start = 1,
            Inner = 2,
            End = 3
        }

        /// <summary>
        /// One line of the list. A header line has row null, position set to the view index of its
        /// group's first row, count set to the group size and text set to the group value. A row
        /// line has row set and position set to its view index. level is the grouping depth, used
        /// for indentation and for finding a header's children.
        /// </summary>
        internal class stItem
        {
            #region fields

            public int level = 0;
            public int position = 0;
            /// <summary>
            /// Defaults to 1, so a plain row line spans only itself; for headers and union heads it
            /// is the run length.
            /// </summary>
            public int count = 1;
            public DataRowView row = null;
            /// <summary>
            /// For headers and union heads, whether their child lines currently follow them in
            /// items.
            /// </summary>
            public bool expanded = false;
            public string text = string.Empty;
            public UnionState unionState = UnionState.None;

            #endregion

            #region constructors

            public stItem()
            {
            }

            public stItem(int level
            , int position
            , int count
            , string text)
            {
                this.level = level;
                this.position = position;
                this.count = count;
                this.text = text;
            }

            public stItem(int level
            , int position
            , DataRowView row)
            {
                this.level = level;
                this.position = position;
                this.row = row;
            }

            public stItem(int level
            , int position
            , DataRowView row
            , UnionState unionState)
            {
                this.level = level;
                this.position = position;
                this.row = row;
                this.unionState = unionState;
            }

            /// <summary>
            /// Used for union runs: a count of two or more marks the row as Start, so a run of one
            /// stays an ordinary row. Example: count 3 gives Start and count 1 gives None.
            /// </summary>
            public stItem(int level
            , int position
            , int count
            , DataRowView row)
            {
                this.level = level;
                this.position = position;
                this.count = count;
                this.row = row;
                this.unionState = (count > 1 ? UnionState.Start : UnionState.None);
            }

            #endregion constructors
        }

        private System.ComponentModel.Container components = null;
        private ToolTip tooltip = new ToolTip();
        /// <summary>
        /// Table being shown; it is set through bond, which hooks its change events.
        /// </summary>
        private DataTable goo = null;
        /// <summary>
        /// Column layout; this control reads lead (columns with visible, group, translate, bounds
        /// and column), labl (indent per level), highlightItem and maxLevel from it.
        /// </summary>
        private vc22_b _ban = null;

        /// <summary>
        /// Lines in display order; line i is drawn at y = i * uStep before scrolling.
        /// </summary>
        private ArrayList _items = new ArrayList();
        /// <summary>
        /// Boxed int indices into items, not rows; pick clears it because the indices no longer
        /// match once items is rebuilt.
        /// </summary>
        private ArrayList _select = new ArrayList();
        /// <summary>
        /// Rows waiting for refresh, which reselects and scrolls to each DataRow listed; a null
        /// entry only makes refresh run.
        /// </summary>
        private ArrayList _update = new ArrayList();

        /// <summary>
        /// Drag-selection mode chosen on mouse down when remb is false.
        /// </summary>
        private SelectionMode sm = SelectionMode.Clear;
        /// <summary>
        /// Tracking flag that trak reads when vc22_w reports synced mode; otherwise trak reads
        /// mouse capture.
        /// </summary>
        private bool drag = false;
        /// <summary>
        /// Backs remb: true gives single-row click selection with drag and drop, false gives range
        /// selection.
        /// </summary>
        private bool celled = true;
        /// <summary>
        /// Set by key navigation so that the next non-tracking mouse move does not overwrite
        /// focusedItem with the line under the pointer; that move clears it again.
        /// </summary>
        private bool pntUp = false;
        /// <summary>
        /// Line under the pointer or keyboard focus; it may hold an out-of-range value, which
        /// focusedItem reports as -1.
        /// </summary>
        private int _focusedItem = -1;
        /// <summary>
        /// Column name whose equal adjacent values merge rows into union runs; null turns merging
        /// off.
        /// </summary>
        private string _union = null;

        #endregion declarations


        #region events

        private EventHandler _dataChanged;

        public event EventHandler DataChanged
        {
            add
            {
                this._dataChanged += value;
            }
            remove
            {
                this._dataChanged -= value;
            }
        }

        public void raiseDataChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot lead to a null invocation.
            EventHandler tempDelegate = this._dataChanged;
            if (tempDelegate != null)
            {
                tempDelegate(this, EventArgs.Empty);
            }
        }

        private EventHandler _selectionChanged;

        public event EventHandler SelectionChanged
        {
            add
            {
                this._selectionChanged += value;
            }
            remove
            {
                this._selectionChanged -= value;
            }
        }

        public void raiseSelectionChanged()
        {
            EventHandler tempDelegate = this._selectionChanged;
            if (tempDelegate != null)
            {
                tempDelegate(this, EventArgs.Empty);
            }
        }

        private EventHandler _rowCreated;

        public event EventHandler RowCreated
        {
            add
            {
                this._rowCreated += value;
            }
            remove
            {
                this._rowCreated -= value;
            }
        }

        /// <summary>
        /// RowCreated handlers receive the new DataRow as sender, not this control, so they can
        /// fill its values before insert commits it.
        /// </summary>
        public void raiseRowCreated(DataRow row)
        {
            EventHandler tempDelegate = this._rowCreated;
            if (tempDelegate != null)
            {
                tempDelegate(row, EventArgs.Empty);
            }
        }

        private EventHandler _rowActivated;

        public event EventHandler RowActivated
        {
            add
            {
                this._rowActivated += value;
            }
            remove
            {
                this._rowActivated -= value;
            }
        }

        /// <summary>
        /// RowActivated handlers receive the activated DataRowView as sender.
        /// </summary>
        public void raiseRowActivated(DataRowView row)
        {
            EventHandler tempDelegate = this._rowActivated;
            if (tempDelegate != null)
            {
                tempDelegate(row, EventArgs.Empty);
            }
        }

        #endregion events


        #region constructors

        public vc22_aa()
        {
            InitializeComponent();
            // User paint with double buffering and Opaque: the system does not erase the
            // background, so OnPaint fills the clip rectangle itself before drawing the lines.
            this.SetStyle(
				ControlStyles.AllPaintingInWmPaint
				| ControlStyles.UserPaint
				| ControlStyles.DoubleBuffer
				| ControlStyles.Opaque
				| ControlStyles.SupportsTransparentBackColor
				, true);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// The base handling runs first so that AutoScrollPosition already holds the new offset,
        /// which a vertical scroll then reports to vc22_w.Instance.pos as a positive pixel count.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            int WM_VSCROLL = 0x0115;
            if (m.Msg == WM_VSCROLL)
            {
                vc22_w.Instance.pos(this, 0, -AutoScrollPosition.Y);
            }
		}
        #endregion constructors

        #region initializing

        /// <summary>
        /// AutoScroll lets AutoScrollMinSize, set elsewhere to items.Count * uStep, drive the
        /// vertical scroll bar. Each input handler is wired here; process can also call the mouse
        /// and key handlers directly.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // vc22_aa
            // 
            this.AllowDrop = true;
            this.AutoScroll = true;
            this.BackColor = SystemColors.Window;
            this.Name = "GListView";
            this.Click += new System.EventHandler(this.onClickHandler);
            this.Resize += new System.EventHandler(this.onResizeHandler);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.onDragEnterHandler);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.onDragOverHandler);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.onMouseUpHandler);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.onKeyDownHandler);
            this.DoubleClick += new System.EventHandler(this.onDoubleClickHandler);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.onMouseMoveHandler);
            this.MouseLeave += new System.EventHandler(this.onMouseLeaveHandler);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.onMouseDownHandler);
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.onMouseWheelHandler);
        }

		#endregion

		#region properties

        /// <summary>
        /// True while a mouse button is held over the list. In synced mode the drag field answers,
        /// since the handlers then run from process; otherwise Capture is read, so outside synced
        /// mode the setter does not affect the getter.
        /// </summary>
        public bool trak
        {
            get
            {
                if (vc22_w.Instance.isSynced())
                {
                    return drag;
                }
                return this.Capture;
            }
            set
            {
                this.drag = value;
            }
        }


        public bool remb
        {
            get
            {
                return celled;
            }
            set
            {
                this.celled = value;
            }
        }


        /// <summary>
        /// Sets the union column; it takes effect only on the next pick, because the lines are
        /// built from it there.
        /// </summary>
        public string titl
        {
            get
            {
                return _union;
            }
            set
            {
                this._union = value;
            }
        }


        /// <summary>
        /// Reassigning the same table does nothing. Otherwise the old table's handlers are removed
        /// before the new table's are added, so the control listens to one table at a time, and
        /// pick rebuilds the lines.
        /// </summary>
        public DataTable bond
        {
            get
            {
                return goo;
            }
            set
            {
                if (this.goo == value)
                {
                    return;
                }
                if (this.goo != null)
                {
                    this.goo.ColumnChanged -= new DataColumnChangeEventHandler(this.onTableColumnChangedHandler);
                    this.goo.DefaultView.ListChanged -= new ListChangedEventHandler(this.onListChangedHandler);
                }
                this.goo = value;
                if (this.goo != null)
                {
                    this.goo.ColumnChanged += new DataColumnChangeEventHandler(this.onTableColumnChangedHandler);
                    this.goo.DefaultView.ListChanged += new ListChangedEventHandler(this.onListChangedHandler);
                }
                this.pick();
            }
        }


        /// <summary>
        /// Sorting and indexing run on the table's DefaultView, so the Sort that pick sets also
        /// applies to any other user of that shared view.
        /// </summary>
        public DataView tabView
        {
            get
            {
                if (this.bond == null)
                {
                    return null;
                }
				return this.bond.DefaultView;
			}
		}


        /// <summary>
        /// Only the Changed handler is rewired; assigning a band does not call pick, so the lines
        /// stay as they were built until pick runs again.
        /// </summary>
        public vc22_b band
        {
            get
            {
                return _ban;
            }
            set
            {
                if (this._ban == value)
                {
                    return;
                }
                if (this._ban != null)
                {
                    this._ban.Changed -= new EventHandler(this.onBandChangedHandler);
                }
                this._ban = value;
                if (this._ban != null)
                {
                    this._ban.Changed += new EventHandler(this.onBandChangedHandler);
                }
            }
        }


        /// <summary>
        /// Fixed line height in pixels; each pixel-to-index conversion and the scroll size use it.
        /// </summary>
        public int uStep
        {
            get
            {
		        return 19;
			}
		}


        public int focusedItem
        {
            get
            {
                // Out-of-range values, including ones left after items shrank, read as -1.
                if (this._focusedItem > -1
                    && this._focusedItem < this.items.Count)
                {
                    return this._focusedItem;
                }
                return -1;
            }
			set
			{
                if (this._focusedItem == value)
                {
                    return;
                }
                // Both the old and the new line are repainted, and SelectionChanged is raised even
                // though select is not touched.
                this.invalidateByPosition(this._focusedItem);
                this.invalidateByPosition(this._focusedItem = value);
                this.raiseSelectionChanged();
			}
		}


        public ArrayList items
        {
            get
            {
                return this._items;
			}
		}


        public ArrayList select
        {
            get
            {
                return this._select;
            }
		}


        public ArrayList update
        {
            get
            {
                return this._update;
			}
		}


        public object[] rows
        {
            get
            {
                ArrayList temp = new ArrayList();
                try
                {
                    foreach (int i in this.select)
                    {
                        if (i > -1
                            && i < this.items.Count
                            && ((this.items[i] as stItem).row != null))
                        {
                            temp.Add((this.items[i] as stItem).row.Row);
                        }
                    }
                    return temp.ToArray();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                return null;
            }
        }


        /// <summary>
        /// While tracking, or when the focused line is missing or a header, this is the selection;
        /// otherwise it is only the focused line's row. A row under the pointer therefore wins over
        /// the selection when no button is held.
        /// </summary>
        public object[] reserved
        {
            get
            {
                try
                {
                    return this.trak || this.focusedItem < 0 || this.focusedItem >= this.items.Count || (this.items[this.focusedItem] as stItem).row == null
                    ? this.rows
                    : new object[] { (this.items[this.focusedItem] as stItem).row.Row };
                }
                catch (Exception error)
                {
                    Console.Error.WriteLine(error);
                }
                return null;
            }
        }

        #endregion properties

        #region methods

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // Pending update rows are regrouped before anything is drawn.
                this.refresh();
                using (Brush backBrush = new SolidBrush(this.BackColor))
                {
                    e.Graphics.FillRectangle(backBrush, e.ClipRectangle);
                }
                if (this.tabView == null)
                { return; }
                Pen pen = SystemPens.FromSystemColor(SystemColors.ScrollBar);
                using (Brush focusBrush = new SolidBrush(vc22_u.Front))
                using (Pen focusPen = new Pen(vc22_u.BorderFront))
                using (Brush selectBrush = new SolidBrush(vc22_u.Back))
                using (Pen selectPen = new Pen(vc22_u.BorderBack))
                using (Brush textBrush = new SolidBrush(this.ForeColor))
                using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
                {
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center;
                    format.Trimming = StringTrimming.EllipsisCharacter;

                    //indexing
                    int index = this.getItemIndex(e.ClipRectangle);
                    // Drawing starts at the first line touching the clip rectangle, and itemRect
                    // steps down by uStep on each pass.
                    Rectangle itemRect = this.getItemRect(index);
                    for (int remaining = Math.Min(this.getItemCount(e.ClipRectangle), this.items.Count - index - 1);
                        remaining >= 0; remaining--)
                    {
                        // Focus wins over selection: the focused line uses the focus colours even
                        // when it is also selected.
                        bool selected = this.select.Contains(index);
                        // draw selected rect
                        if (this.focusedItem == index || selected)
                        {
                            e.Graphics.FillRectangle((this.focusedItem == index ? focusBrush : selectBrush), itemRect);
                            e.Graphics.DrawRectangle((this.focusedItem == index ? focusPen : selectPen)
                                , itemRect.X
                                , itemRect.Y
                                , itemRect.Width - 1
                                , itemRect.Height - 1);
                        }

                        // Line content is drawn only when the band has a column list; otherwise
                        // only the selection and focus boxes appear.
                        if (this.band.lead != null)
                        {
                            stItem branch = (stItem)this.items[index];

                            // # branch
                            if (branch.row == null)
                            {
                                // compute coordinates
                                Rectangle buraiRect = new Rectangle(branch.level * this.band.labl, itemRect.Y, itemRect.Width - (branch.level * this.band.labl), itemRect.Height);
                                // buraiRect starts at the header's indent, level * labl; iconRect
                                // is a square inset 2 pixels from its top-left corner, with sides
                                // of the line height minus 4.
                                Rectangle iconRect = new Rectangle(buraiRect.X + 2, buraiRect.Y + 2, buraiRect.Height - 4, buraiRect.Height - 4);
                                // draw flank
                                if (this.focusedItem != index)
                                {
                                    // The flank fills the indent left of the header with the
                                    // scrollbar colour; it is skipped on the focused line so the
                                    // focus fill shows through.
                                    e.Graphics.FillRectangle(SystemBrushes.ScrollBar, 0, buraiRect.Y, buraiRect.X, buraiRect.Height);
                                    ControlPaint.DrawBorder3D(e.Graphics, buraiRect, Border3DStyle.RaisedInner, Border3DSide.All);
                                }
                                // Shrinks the text box by labl on both sides so the label starts
                                // clear of the expander square.
                                buraiRect.Inflate(-this.band.labl, 0);
                                ControlPaint.DrawBorder3D(e.Graphics, iconRect, Border3DStyle.RaisedInner, Border3DSide.All);
                                // draw mark
                                format.Alignment = StringAlignment.Center;
                                e.Graphics.DrawString(branch.expanded ? "-" : "+", this.Font, textBrush, iconRect, format);
                                // draw category
                                format.Alignment = StringAlignment.Near;
                                // The label is looked up with the key "rd_" plus the trimmed group
                                // value, with the raw value passed as the second argument.
                                e.Graphics.DrawString(V.Lang.vc22_b.Instance.get("rd_"
                                    + branch.text.Trim(), branch.text), this.Font, textBrush, buraiRect, format);
                            }
                            else
                            // # items
                            {
                                // first marks the first visible column, whose left edge bounds the
                                // flank drawn for row lines.
                                bool first = true;
                                for (int i = 0; i < this.band.lead.Length; i++)
                                {
                                    if (this.band.lead[i].visible)
                                    {
                                        // draw flank
                                        if (first)
                                        {
                                            if (this.focusedItem != index
                                                && !selected)
                                            {
                                                e.Graphics.FillRectangle(SystemBrushes.ScrollBar, 0, itemRect.Y, this.band.lead[i].bounds.X, itemRect.Height);
                                            }
                                            first = false;
                                        }
                                        // compute coordinate
                                        bool isUnion = this._union != null
                                            && branch.unionState == UnionState.Start
                                            && !branch.expanded;
                                        // A cell takes its x and width from the band column and
                                        // its y and height from the line.
                                        Rectangle bandRect = new Rectangle(this.band.lead[i].bounds.X
                                                    , itemRect.Y
                                                    , this.band.lead[i].bounds.Width
                                                    , itemRect.Height);
                                        // A collapsed union head draws one cell from this column's
                                        // left edge to the right edge of the line, at least 1
                                        // pixel wide, and leaves the column loop after it.
                                        if (isUnion)
                                        { bandRect.Width = Math.Max(itemRect.Right - bandRect.Left, 1); }
                                        //draw highlight
                                        if (!isUnion && this.band.highlightItem == i)
                                        { e.Graphics.FillRectangle(focusBrush, bandRect); }
                                        // get value
                                        object value = (isUnion ? branch.row[this._union] : branch.row[this.band.lead[i].column.Ordinal]);
                                        // Dates show in short date form; a collapsed union head
                                        // shows the _union column's value instead of this cell's
                                        // value.
                                        if (value is DateTime) { value = ((DateTime)value).ToShortDateString(); }
                                        // Translated columns use the same "rd_" key lookup as
                                        // header labels; union heads skip it.
                                        if (!isUnion && this.band.lead[i].translate)
                                        { value = V.Lang.vc22_b.Instance.get("rd_" + value.ToString().Trim(), value.ToString()); }
                                        // draw
                                        int cellWidth = bandRect.Width;
                                        // Any union line narrows the text box so it stops before
                                        // the one-line-high square at the right end; the full
                                        // cellWidth is restored afterwards for the grid lines.
                                        if (branch.unionState != UnionState.None)
                                        { bandRect.Width = Math.Max(Math.Min(bandRect.Right, (itemRect.Right - itemRect.Height)) - bandRect.Left, 1); }
                                        format.Alignment = StringAlignment.Near;
                                        e.Graphics.DrawString(isUnion ? value.ToString() + " ..." : value.ToString(), this.Font, textBrush, bandRect, format);
                                        bandRect.Width = cellWidth;
                                        // draw lines
                                        if (this.focusedItem != index
                                            && (isUnion || this.band.highlightItem != i)
                                            && !selected)
                                            e.Graphics.DrawRectangle(pen, bandRect);
                                        // collapsed union spans the remaining cells
                                        if (isUnion)
                                        { break; }
                                    }
                                }
                                // ## union control
                                if (branch.unionState != UnionState.None)
                                {
                                    // compute coordinates
                                    Rectangle arrowRect = new Rectangle(itemRect.Right - itemRect.Height, itemRect.Top + 2, itemRect.Height - 4, itemRect.Height - 4);
                                    // renderRight is the y of the square's middle, where the
                                    // connector lines turn.
                                    int renderRight = arrowRect.Top + arrowRect.Height / 2;
                                    // draw first union
                                    if (branch.unionState == UnionState.Start)
                                    {
                                        // The head draws a flat box with + or -. When it is
                                        // expanded, a connector runs from the box's right edge
                                        // down to the bottom of the line; Inner lines continue it,
                                        // and End closes it from the top down to the middle.
                                        ControlPaint.DrawCheckBox(e.Graphics, arrowRect, ButtonState.Flat);
                                        format.Alignment = StringAlignment.Center;
                                        e.Graphics.DrawString(branch.expanded ? "-" : "+", this.Font, textBrush, arrowRect, format);
                                        if (branch.expanded)
                                        {
                                            e.Graphics.DrawLine(SystemPens.ControlDark, arrowRect.Right - 1, renderRight, arrowRect.Right + 1, renderRight);
                                            e.Graphics.DrawLine(SystemPens.ControlDark, arrowRect.Right + 1, renderRight, arrowRect.Right + 1, itemRect.Bottom);
                                        }
                                    }
                                    // draw inner and end union
                                    if (branch.unionState == UnionState.Inner)
                                    {
                                        e.Graphics.DrawLine(SystemPens.ControlDark, arrowRect.Right + 1, itemRect.Top, arrowRect.Right + 1, itemRect.Bottom);
                                    }
                                    if (branch.unionState == UnionState.End)
                                    {
                                        e.Graphics.DrawLine(SystemPens.ControlDark, arrowRect.Right - 1, renderRight, arrowRect.Right + 1, renderRight);
                                        e.Graphics.DrawLine(SystemPens.ControlDark, arrowRect.Right + 1, renderRight, arrowRect.Right + 1, itemRect.Top);
                                    }
                                }
                            }
                        }

                        // The next line is drawn one uStep lower.
                        index++;
                        itemRect.Offset(0, itemRect.Height);
                    }
                }
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
            }
        }

        /// <summary>
        /// AutoScrollPosition.Y is zero or negative, so subtracting it adds the scrolled distance.
        /// Example: scrolled down 95 pixels, a clip starting at y 0 gives (0 + 95) / 19 = 5. An
        /// empty rectangle counts as y 0.
        /// </summary>
        public int getItemIndex(Rectangle rect)
        {
            return (((rect.IsEmpty ? 0 : rect.Y) - this.AutoScrollPosition.Y) / uStep);
        }

        /// <summary>
        /// Lines that fit in the height, plus two to cover partly visible lines at both ends; an
        /// empty rectangle means the client area. Example: height 100 gives (38 + 100) / 19 = 7.
        /// </summary>
        public int getItemCount(Rectangle rect)
        { return (uStep * 2 + (rect.IsEmpty ? this.ClientRectangle : rect).Height) / uStep; }

        /// <summary>
        /// Full client width, shifted by the scroll offset; the rectangle may lie outside the
        /// client area.
        /// </summary>
        public Rectangle getItemRect(int index)
        { return new Rectangle(0, index * uStep + this.AutoScrollPosition.Y, this.ClientSize.Width, uStep); }

        /// <summary>
        /// x is ignored. Integer division truncates toward zero, so with no scroll a y from -18 to
        /// -1 gives 0, not -1.
        /// </summary>
        public int getItemIndex(int x
			, int y)
		{
			return ((y - this.AutoScrollPosition.Y) / uStep);
		}

        public int getItemIndex(Point point)
        { 
            return getItemIndex(point.X, point.Y); 
        }

        /// <summary>
        /// Inflated by one pixel so that the border drawn on the line's edges is repainted too.
        /// </summary>
        public void invalidateByPosition(int index)
        {
            this.Invalidate(Rectangle.Inflate(this.getItemRect(index), 1, 1));
        }

        /// <summary>
        /// Returns true only if select changed. Adding requires an in-range row line that is not
        /// yet selected, so headers are never selected; removing accepts any index present.
        /// </summary>
        public bool selectByPosition(int index
            , bool selected)
        {
            if (selected)
            {
                if ((index > -1)
                    && (index < this.items.Count)
                    && ((this.items[index] as stItem).row != null)
                    && !this.select.Contains(index))
                {
                    this.select.Add(index);
                    this.invalidateByPosition(index);
                    return true;
                }
            }
            else if (this.select.Contains(index))
            {
                this.select.Remove(index);
                this.invalidateByPosition(index);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Scans the view for the DataRow. getPosition opens every header and union on the way,
        /// then the line is added to the current selection, not replacing it, and scrolled into
        /// view. If the row is not in the view, nothing changes.
        /// </summary>
        public void highlight(DataRow row)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (this.tabView != null)
                {
                    for (int i = 0; i < this.tabView.Count; i++)
                    {
                        if (this.tabView[i].Row == row)
                        {
                            int pos = getPosition(i, 0);
                            selectByPosition(pos, true);

                            // With offset 0 the view scrolls to the top unless the line would then
                            // be hidden, in which case the line is aligned to the bottom.
                            this.AutoScrollPositionToPosition(pos, 0);
                            Invalidate();
                            raiseSelectionChanged();
                            return;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Repaints each selected line before clearing it; no SelectionChanged is raised, so
        /// callers raise it.
        /// </summary>
        public void uncheck()
        {
            foreach (int i in this.select)
            {
                invalidateByPosition(i);
            }
            this.select.Clear();
        }


        public void delete()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // delete rows
                foreach (DataRow item in this.rows)
                {
                    // rows is evaluated once into an array, so deleting rows while looping does
                    // not disturb the enumeration.
                    item.Delete();
                }
                // A null entry matches no row but makes update non-empty, which is the only case
                // in which refresh rebuilds.
                this.update.Add(null);
                // refresh
                refresh();

                try
                {
                    this.raiseDataChanged();
                }
                catch (Exception ex)
                {
                    // If a DataChanged handler throws, the list is rebuilt again and the message
                    // is shown instead of the exception being passed out.
                    update.Add(null);
                    refresh();

                    MessageBox.Show(ex.Message, Application.ProductName);
                }
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }


        public void insert()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // AddNew starts a new row on the sorted view; the row stays in edit until EndEdit
                // below.
                DataRowView currentView = this.tabView.AddNew();

                try
                {
                    // edit new row
                    this.raiseRowCreated(currentView.Row);

                    // RowCreated handlers fill the row first, and EndEdit then commits it into the
                    // view; a throw from either cancels the new row and leaves the method.
                    currentView.EndEdit();
                }
                catch (Exception ex)
                {
                    // edit cancel
                    currentView.CancelEdit();
                    {
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show(ex.Message, Application.ProductName);
                        return;
                    }
                }

                try
                {
                    // The row is put in update on both paths, so refresh regroups, selects and
                    // scrolls to it whether or not a DataChanged handler threw.
                    this.raiseDataChanged();

                    // mark for update
                    this.update.Add(currentView.Row);
                    // refresh
                    refresh();
                }
                catch (Exception ex)
                {
                    // refresh
                    this.update.Add(currentView.Row);
                    refresh();
                    MessageBox.Show(ex.Message, Application.ProductName);

                }
            }
            catch (Exception error)
            { 
                Console.Error.WriteLine(error); 
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }


        /// <summary>
        /// offset is the preferred scroll position in pixels, clamped so that line index is fully
        /// visible: not below the line's bottom minus Height and not above its top. Example with
        /// Height 190: index 20 and offset 0 give max(min(0, 380), 399 - 190) = 209; index 5 and
        /// offset 50 give max(min(50, 95), 114 - 190) = 50.
        /// </summary>
        public void AutoScrollPositionToPosition(int index
            , int offset)
        {
            this.AutoScrollPosition = new System.Drawing.Point(0
                , Math.Max(
                Math.Min(offset, index * uStep)
                , (index + 1) * uStep - Height));
        }


        /// <summary>
        /// Claiming every key keeps the arrows, Home, End and paging keys from moving focus to
        /// another control, so they reach onKeyDownHandler.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }


        /// <summary>
        /// Appends lines for view rows start to end - 1 at the given level and returns the list. It
        /// relies on pick's sort, which puts rows with equal group values next to each other. If
        /// the band has a group column for this level, one header is added per run of equal values;
        /// otherwise each row gets a line, or rows merge into union runs when _union is set.
        /// </summary>
        protected ArrayList buildItems(int level
            , int start
            , int end
            , ArrayList list)
        {
            // find the grouping column for this level
            int remaining = level;
            int column = 0;
            // remaining drops by one at each group column, and the loop stops at the group column
            // that takes it below zero, which is group column number level counting from 0.
            // Example: group flags [true, false, true] with level 1 stop at column 2; level 2 runs
            // off the end with remaining 0, so rows are listed.
            while (column < this.band.lead.Length)
            {
                if (this.band.lead[column].group && ((remaining = remaining - 1) < 0))
                {
                    break;
                }
                column++;
            }
            if (remaining < 0)
            {
                int first = start;
                int next = start;
                do
                {
                    // Runs are compared by string form, so values that print the same are grouped
                    // together.
                    object value = this.tabView[first][this.band.lead[column].column.Ordinal];
                    do {
                        next++;
                    }
                    while (
                        (next < end) && 
                        (value.ToString() == this.tabView[next][this.band.lead[column].column.Ordinal].ToString()
                        ));
                    // Header text for dates is the short date form, though the run was compared by
                    // the full string.
                    if (value is DateTime)
                    { value = ((DateTime)value).ToShortDateString(); }
                    // Example: values A, A, B over rows 0 to 2 give the headers (level, 0, 2, "A")
                    // and (level, 2, 1, "B").
                    if (first != next)
                    {
                        list.Add(new stItem(level, first, next - first, value.ToString()));
                    }
                    first = next;
                }
                while (next < end);
            }
            else
                if (this._union == null)
                {
                    // Without a union column each row becomes its own line with UnionState None.
                    for (int j = start; j < end; j++)
                    {
                        list.Add(new stItem(level, j, this.tabView[j]));
                    }
                }
                else
                {
                    int first = start;
                    int next = start;
                    do
                    {
                        System.Object value = this.tabView[first][this._union];
                        System.Object nextValue = null;
                        // Empty strings, which include DBNull's string form, become null so that
                        // they never start or join a run.
                        if (value != null && value.ToString().Length < 1)
                            value = null;

                        do {
                            next++;
                            if (next < end)
                            {
                                System.Object current = this.tabView[next][_union];
                                nextValue = current;
                                if (current != null && nextValue.ToString().Length < 1)
                                    nextValue = null;
                            }
                        }
                        // Rows merge only while both values are non-null and Equal. Example: union
                        // values x, x, empty, empty give a Start line at position 0 with count 2,
                        // followed by two separate None lines.
                        while (
                            (next < end) && 
                            (value != null) && 
                            (nextValue != null) && 
                            value.Equals(nextValue)
                        );
                        if (first != next)
                        {
                            list.Add(new stItem(level, first, next - first, this.tabView[first]));
                        }
                        first = next;
                    }
                    while (next < end);
                }
            return list;
        }


        /// <summary>
        /// Rebuilds from scratch: it sorts the view, clears select and items, builds the top-level
        /// lines, sizes the scroll area, repaints and raises SelectionChanged. Afterwards every
        /// group and union is collapsed, and refresh reopens the ones it needs. Nothing happens
        /// until the view, the band and its column list all exist.
        /// </summary>
        public void pick()
        {
            try
            {
                if ((this.tabView != null
                    && this.band != null
                    && this.band.lead != null))
                {

                    Cursor.Current = Cursors.WaitCursor;
                    string text = string.Empty;
                    // The sort string lists each group column in band order, then the first
                    // visible non-group column as a tie-break, joined with ", ". Example: group
                    // column A and visible columns B and C give "A, B".
                    for (int i = 0; i < this.band.lead.Length; i++)
                    {
                        if (this.band.lead[i].group)
                        {
                            text = text + (((text.Length > 0) ? ", " : "")
                                + this.band.lead[i].column.ToString());
                        }
                    }
                    //
                    for (int j = 0; j < this.band.lead.Length; j++)
                    {
                        if ((!this.band.lead[j].group)
                            && this.band.lead[j].visible)
                        {
                            text = text + (((text.Length > 0) ? ", " : "")
                                + this.band.lead[j].column.ToString());
                            break;
                        }
                    }                    

                    this.tabView.Sort = text;
                    this.select.Clear();
                    this.items.Clear();

                    // An empty view leaves items empty; buildItems reads its first row before
                    // testing the end, so it needs at least one row.
                    if (this.tabView.Count > 0)
                    {
                        this.buildItems(0, 0, this.tabView.Count, this.items);
                    }
                    //
                    this.AutoScrollMinSize = new Size(0
                        , this.items.Count * uStep);
                    //
                    this.Invalidate();
                    // The selection was cleared above, so listeners are told.
                    this.raiseSelectionChanged();
                    //
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
            }
        }


        /// <summary>
        /// Opens or closes the header or union head at line index. Out-of-range indices, row lines
        /// that are not union heads, and calls that would not change expanded return without
        /// change. When clearSelection is false, select is kept, but indices after index then point
        /// at different lines.
        /// </summary>
        public void expand(int index
            , bool expanded
            , bool clearSelection)
        {
            try
            {
                stItem item = (index > -1
                    && index < this.items.Count
                    ? this.items[index] as stItem : null);
                if (item == null
                    || (item.row != null
                    && item.unionState != UnionState.Start))
                {
                    return;
                }
                Cursor.Current = Cursors.WaitCursor;
                if (expanded)
                {
                    if (item.expanded)
                    {
                        return;
                    }
                    if (item.row == null)
                    {
                        // Opening a header builds its children at level + 1 over the same view
                        // range and inserts them directly after it.
                        this.items.InsertRange(index + 1, this.buildItems(item.level + 1
                            , item.position
                            , item.position + item.count
                            , new ArrayList()));
                    }
                    else //union
                    {
                        // Opening a union adds its other rows at the same level, Inner for each
                        // but the last and End for the last. Example: a head at position 4 with
                        // count 3 adds position 5 as Inner and position 6 as End.
                        ArrayList temp = new ArrayList();
                        for (int j = item.position + 1
                            ; j < item.position + item.count
                            ; j++)
                        {
                            temp.Add(new stItem(item.level
                                , j
                                , this.tabView[j] // add row
                                , (j < item.position + item.count - 1
                                    ? UnionState.Inner : UnionState.End)));
                        }
                        this.items.InsertRange(index + 1, temp);
                    }
                }
                else
                {
                    if (!item.expanded)
                    {
                        return;
                    }
                    int count = 0;
                    if (item.row == null)
                    {
                        // Closing a header removes the following lines while they are deeper than
                        // it, which takes nested children and their own expansions with them.
                        for (int l = index + 1
                            ; l < this.items.Count
                            && ((item.row != null || item.level < (this.items[l] as stItem).level))
                            ; l++)
                        {
                            count++;
                        }
                    }
                    else //union
                    {
                        // Closing a union removes the Inner and End lines that directly follow it.
                        for (int k = index + 1
                            ; k < this.items.Count
                            && ((item.row != null
                            && ((this.items[k] as stItem).unionState == UnionState.Inner
                            || (this.items[k] as stItem).unionState == UnionState.End))); k++)
                        {
                            count++;
                        }
                    }
                    if (count > 0)
                    {
                        this.items.RemoveRange(index + 1, count);
                    }
                }
                // The flag changes only after items has been changed, so the early returns above
                // leave it as it was.
                item.expanded = expanded;
                //
                if (clearSelection)
                { this.select.Clear(); }
                //
                this.AutoScrollMinSize = new Size(0, this.items.Count * uStep);
                this.Invalidate();
                this.raiseSelectionChanged();
                Cursor.Current = Cursors.Default;
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
            }
        }

        protected int getPosition(int position
            , int level)
        {
            try
            {
                // level bounds the recursion: once it passes band.maxLevel() the search gives up
                // with -1.
                if (level > this.band.maxLevel())
                {
                    return -1;
                }
                for (int i = this.items.Count - 1; i >= 0; i--)
                {
                    stItem item = this.items[i] as stItem;
                    if (item.row != null)
                    {
                        if (item.position != position)
                        {
                            // A union head that is already expanded is skipped here, because its
                            // Inner and End lines are found on their own.
                            if (item.unionState == UnionState.Start
                                && !item.expanded
                                && item.position < position
                                && position < item.position + item.count)
                            {
                                this.expand(i, true, false);
                                return this.getPosition(position, level);
                            }
                            continue;
                        }
                        return i;
                    }
                    if ((item.position <= position)
                        && (position < item.position + item.count))
                    {
                        this.expand(i, true, false);
                        return this.getPosition(position, level + 1);
                    }
                }
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
            }
            return -1;
        }

        /// <summary>
        /// Does work only when update is non-empty. It records the scroll offset and the rows now
        /// on screen, then rebuilds with pick, which collapses everything and clears select. It
        /// then walks the new view order: rows that were shown are reopened through getPosition,
        /// and rows in update are also selected.
        /// </summary>
        public void refresh()
        {
            try
            {
                if (this.update.Count > 0)
                {
                    bool isUpdated = false;
                    // The offset is kept as a positive pixel count because pick does not keep it.
                    int scroll = -this.AutoScrollPosition.Y;
                    ArrayList temp = new ArrayList();
                    foreach (stItem item in this.items)
                    {
                        if (item.row != null)
                        {
                            temp.Add(item.row);
                        }
                    }
                    this.pick();
                    for (int i = 0; i < this.tabView.Count; i++)
                    {
                        // isUpdated is the left operand of ||, so it is set on every pass even
                        // when the row also appears in temp.
                        if ((isUpdated = this.update.Contains(this.tabView[i].Row)) || temp.Contains(this.tabView[i]))
                        {
                            int position = this.getPosition(i, 0);
                            if (position > -1)
                            {
                                if (isUpdated)
                                {
                                    // Only the first selected row moves the scroll, with the same
                                    // clamp as AutoScrollPositionToPosition. Example: Height 190,
                                    // position 20 and scroll 0 give max(min(0, 380), 399 - 190) =
                                    // 209.
                                    if (this.select.Count == 0)
                                    {
                                        scroll = Math.Max(Math.Min(scroll, position * uStep)
                                            , (position + 1) * uStep - Height);
                                    }
                                    this.select.Add(position);
                                }
                            }
                        }
                    }
                    // The scroll size is set before the position, so the stored offset is clamped
                    // against the new range rather than the old one.
                    this.AutoScrollMinSize = new Size(0, this.items.Count * uStep);
                    this.AutoScrollPosition = new Point(0, scroll);

                    // Clearing last means pending rows, including a null entry, are used only
                    // once.
                    this.update.Clear();

                    this.Invalidate();
                    this.raiseSelectionChanged();
                }

            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
            }
        }

        #endregion methods

        #region handlers

        private void onResizeHandler(object sender, EventArgs e)
        {
            // Line widths follow ClientSize, so the whole control is repainted.
            this.Invalidate();
        }

        private void onMouseDownHandler(object sender, MouseEventArgs e)
        {
            // In synced mode only events of type vc22_w.stMouse are handled; any other event
            // returns before anything changes.
            if (vc22_w.Instance.isSynced() && !(e is vc22_w.stMouse))
            {
                return;
            }
            // The press is relayed before it is handled here.
            vc22_w.Instance.mouseDown(this, e);
            this.trak = true;

            int item = this.getItemIndex(e.X, e.Y);

            if (this.remb)
            {
                // Deselects every line; after each removal i-- steps back, so the entry that moved
                // into the same slot is not skipped.
                for (int i = 0; i < this.select.Count; i++) this.selectByPosition((int)this.select[i--], false);

                stItem view = (item > -1
                    && item < this.items.Count
                    ? this.items[item] as stItem : null);
                if (view != null && view.row != null)
                {
                    this.selectByPosition(item, true);

                    Point pointToScreen;
                    DragEventArgs dragArgs;

                    // A press on the square at the right end of a Start line, within uStep of the
                    // edge, starts no drag, which leaves onClickHandler free to toggle the union.
                    if (view.unionState != UnionState.Start
                        || (e.X < (ClientSize.Width - this.uStep)))
                    {
                        if (!vc22_w.Instance.isSynced()
                            && (e.Button & MouseButtons.Left) != 0)
                        {
                            pointToScreen = this.PointToScreen(new Point(e.X, e.Y));
                            dragArgs = new DragEventArgs(new DataObject(view.row), 0, pointToScreen.X, pointToScreen.Y, DragDropEffects.Copy, DragDropEffects.Copy);
                            string svText = string.Empty;
                            try {
                                // The drag text is "category;model" when the row's category,
                                // trimmed and in any case, is multibody, and the row's id
                                // otherwise; the DragStart case in process parses the same two
                                // forms to find the row again. If a column is missing, the error
                                // is logged and the text stays empty.
                                svText = (((view.row.Row["category"]).ToString().Trim().ToLower().CompareTo("multibody") == 0) ? view.row.Row["category"].ToString() + ";" + view.row.Row["model"].ToString() : (view.row.Row["id"]).ToString());
                            } catch (Exception error) { Console.Error.WriteLine(error); }
                            vc22_w.Instance.dragStart(this, dragArgs, svText);
                            // DoDragDrop does not return until the drag and drop operation ends,
                            // so dragEnd is reported after the whole drag.
                            base.DoDragDrop(view.row, DragDropEffects.Copy);
                            vc22_w.Instance.dragEnd(this, dragArgs);
                        }
                    }
                }
            }
            else
            {
                // CTRL / right button
                if ((ModifierKeys & Keys.Control) != 0 
                    || (e.Button & MouseButtons.Right)!= 0)
                {
                    // With Ctrl or the right button, pressing on a selected line removes lines and
                    // pressing elsewhere adds them.
                    if (item > -1 && item < this.items.Count 
                        && select.Contains(item))
                    { this.sm = SelectionMode.Remove; }
                    else
                    { this.sm = SelectionMode.Add; }
                }
                else
                {
                    this.sm = SelectionMode.Clear;
                }
                // Running the move handler now, with trak already true, applies the first range at
                // once. Hovering has left focusedItem on the pressed line, so that range is this
                // line alone, and in Clear mode everything else is deselected.
                this.onMouseMoveHandler(sender, e);
            }

            // The tooltip is hidden while the button is down.
            this.tooltip.SetToolTip(this, null);
        }


        private void onMouseUpHandler(object sender, MouseEventArgs e)
        {
            if (vc22_w.Instance.isSynced() && !(e is vc22_w.stMouse))
            {
                return;
            }
            vc22_w.Instance.mouseUp(this, e);
            // The final move is handled while trak is still true, so the release point joins the
            // range; tracking ends only after that.
            this.onMouseMoveHandler(sender, e);
            this.trak = false;
        }


        private void onMouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (vc22_w.Instance.isSynced() && !(e is vc22_w.stMouse))
            {
                return;
            }
            vc22_w.Instance.mouseMove(this, e);

            if (!this.trak)
            {
                int item = this.getItemIndex(e.X, e.Y);
                // A key navigation just before this move keeps its focus line.
                if (!this.pntUp)
                {
                    this.focusedItem = item;
                }
                this.pntUp = false;

                //set cursor shape

                stItem view = (item > -1 && item < this.items.Count
                    ? this.items[item] as stItem : null);

                // The hand cursor shows over a header's expander column, from level * labl to
                // (level + 1) * labl, and over the right uStep pixels of a union head; these are
                // the areas where onClickHandler toggles.
                this.Cursor = ((view != null
                      && ((view.row == null
                        && e.X > view.level * this.band.labl
                        && e.X < (view.level + 1) * this.band.labl)
                       || (view.row != null
                        && view.unionState == UnionState.Start
                        && e.X > ClientSize.Width - this.uStep)))
                       ? Cursors.Hand
                       : Cursors.Default);

                if (view != null
                    && view.row != null
                    && view.row.Row != null)
                {
                    // The text is the DataRow's ToString; the tooltip is set again only when the
                    // text differs, so moving within one line does not restart it.
                    string svText = (view.row.Row).ToString();

                    this.tooltip.InitialDelay = 0;
                    if (this.tooltip.GetToolTip(this) != svText)
                    {
                        this.tooltip.SetToolTip(this, svText);
                    }
                }
                else
                {
                    this.tooltip.SetToolTip(this, null);
                }
            }
            else
            {
                try
                {
                    //set index
                    int item = this.getItemIndex(e.X, e.Y);

                    bool flag = false;

                    // A range needs a valid anchor in focusedItem and a non-negative line under
                    // the pointer.
                    if (item > -1 && this.focusedItem > -1)
                    {
                        int min = Math.Min(item, this.focusedItem);
                        int max = Math.Max(item, this.focusedItem);

                        // Clear keeps only the range from the anchor to the pointer and drops
                        // earlier selections outside it, with i-- as in onMouseDownHandler.
                        // Example: anchor 3 and pointer 6 select 3 to 6; moving back to 4 drops 5
                        // and 6.
                        if (this.sm == SelectionMode.Clear)
                        {
                            for (int i = 0; i < this.select.Count; i++)
                            {
                                if ((((int)this.select[i]) < min)
                                    || (((int)this.select[i]) > max))
                                {
                                    flag |= this.selectByPosition((int)this.select[i--], false);
                                }
                            }
                        }
                        else
                        {
                            // Add and Remove move the anchor to the pointer, so each move applies
                            // only to the lines between the previous and the current pointer
                            // position.
                            this.focusedItem = item;
                        }
                        //
                        for (int j = min; j <= max; j++)
                        {
                            // selectByPosition skips header lines and out-of-range lines, so the
                            // range can hold gaps.
                            flag |= this.selectByPosition(j, this.sm != SelectionMode.Remove);
                        }
                    }
                    // Listeners are told only when select actually changed.
                    if (flag)
                    {
                        this.raiseSelectionChanged();
                    }
                }
                catch (Exception error)
                {
                    Console.Error.WriteLine(error);
                }
            }
        }

        private void onMouseLeaveHandler(object sender, EventArgs e)
        {
            if (vc22_w.Instance.MP())
            {
                return;
            }
            // Hover focus is cleared unless vc22_w.Instance.MP() returns true.
            this.focusedItem = -1;
        }

        private void onDragEnterHandler(object sender, DragEventArgs e)
        {
            // Only DataRowView data is accepted, as a copy.
            e.Effect = e.Data.GetDataPresent(typeof(DataRowView)) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void onDragOverHandler(object sender, DragEventArgs e)
        {
            vc22_w.Instance.dragOver(this, e);
        }

        private void onTableColumnChangedHandler(object sender, DataColumnChangeEventArgs e)
        {
            // Detached rows are ignored.
            if ((e.Row.RowState & DataRowState.Detached) == DataRowState.Detached)
            {
                return;
            }
            
            // A change to a grouping column can move the row into another group, so the row is put
            // in update for the next refresh to regroup and select it.
            vc22_b.bd item = this.band.getItem(e.Column);
            if (item != null && item.group)
            {
                this.update.Add(e.Row);
            }
            
            try
            {
                // EndEdit commits the change; if that throws, every pending change in the whole
                // table is rejected and the exception is passed on.
                e.Row.EndEdit();
            }
            catch (Exception error)
            {
                this.bond.RejectChanges();
                throw(error);
            }
        }

        private void onListChangedHandler(object sender, ListChangedEventArgs e)
        {
            // Only the scroll size and the paint are updated; items is not rebuilt here, so lines
            // keep their old positions until pick or refresh runs.
            this.AutoScrollMinSize = new System.Drawing.Size(0, (this.items.Count * uStep));
            this.Invalidate();
        }


        private void onBandChangedHandler(object sender, EventArgs e)
        {
            if (band != null && band.lead != null && band.highlightItem > -1)
            {
                // Repaints the full-height strip of the highlighted column only.
                this.Invalidate(new Rectangle(band.lead[band.highlightItem].bounds.X, 0, band.lead[band.highlightItem].bounds.Width, this.ClientSize.Height));
            }
        }

        private void onDoubleClickHandler(object sender, EventArgs e)
        {
            if (vc22_w.Instance.isSynced() && !(e is vc22_w.stMouse))
            {
                return;
            }
            // A replayed stMouse carries its own client point; any other event uses the cursor
            // position converted to client coordinates.
            Point point = (e is vc22_w.stMouse)
                ? new Point(((vc22_w.stMouse)e).X, ((vc22_w.stMouse)e).Y)
                : this.PointToClient(Cursor.Position);
            
            int index = this.getItemIndex(point);
            stItem view = (index > -1
                && index < this.items.Count
                ? this.items[index] as stItem : null);

            // The double click is relayed with no button and the resolved point.
            vc22_w.Instance.doubleClick(this, new MouseEventArgs(MouseButtons.None
                , 0
                , point.X
                , point.Y
                , 0));

            if (view != null)
            {
                // A double click anywhere right of a header's indent toggles it, which is a wider
                // area than the single-click expander column.
                if (view.row == null 
                        && point.X > view.level * this.band.labl)
                {
                    this.expand(index, !view.expanded, true);
                }

                if (view.row != null)
                {
                    // On a row line the double click raises RowActivated with that row instead.
                    this.raiseRowActivated(view.row);
                }
            }
        }

        private void onClickHandler(object sender, EventArgs e)
        {
            if (vc22_w.Instance.isSynced() && !(e is vc22_w.stMouse))
            {
                return;
            }
            Point point = (e is vc22_w.stMouse)
                ? new Point(((vc22_w.stMouse)e).X, ((vc22_w.stMouse)e).Y)
                : this.PointToClient(Cursor.Position);

            int index = this.getItemIndex(point);
            stItem view = (index > -1
                && index < this.items.Count 
                ? this.items[index] as stItem : null);

            if (view != null)
            {
                // Toggles only in the same areas where onMouseMoveHandler shows the hand cursor.
                if ((view.row == null
                        && point.X > view.level * this.band.labl
                        && point.X < (view.level + 1) * this.band.labl)
                    || (view.row != null
                        && view.unionState == UnionState.Start
                        && point.X > ClientSize.Width - this.uStep))
                {
                    this.expand(index,
                        !view.expanded,
                        true);
                }
            }
        }

        private void onKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (vc22_w.Instance.isSynced() && !(e is vc22_w.stKey))
            {
                return;
            }
            vc22_w.Instance.key(this, e.KeyCode);
            //
            try
            {
                if (this.items.Count == 0)
                {
                    return;
                }
                // Navigation starts from the first entry in select, or else from focusedItem,
                // which may be -1.
                int focus = select.Count > 0 ? (int)this.select[0] : this.focusedItem;
                // The current scroll offset is the preferred position, so the view moves only as
                // far as needed to show the new focus.
                int max = -AutoScrollPosition.Y;

                if (e.KeyCode == Keys.Down)
                { 
                    // Clamped to the list. Example: focus -1 with Down gives 0.
                    focus = Math.Min(Math.Max(focus + 1, 0), items.Count - 1); 
                    this.pntUp = true; 
                }
                if (e.KeyCode == Keys.Up)
                { 
                    focus = Math.Min(Math.Max(focus - 1, 0), items.Count - 1); 
                    this.pntUp = true; 
                }
                if (e.KeyCode == Keys.Right)
                {
                    // Right opens the focused line, then steps onto the line after it, which is
                    // its first child when it opened.
                    expand(focus, true, true); 
                    focus = Math.Min(Math.Max(focus + 1, 0), items.Count - 1); 
                    this.pntUp = true; 
                }
                if (e.KeyCode == Keys.Left)
                { 
                    // Left steps up first, then closes the line it lands on.
                    focus = Math.Min(Math.Max(focus - 1, 0), items.Count - 1); 
                    this.pntUp = true;
                    expand(focus, false , true); 
                }
                if (e.KeyCode == Keys.Home)
                { 
                    focus = 0; 
                    this.pntUp = true; 
                }
                if (e.KeyCode == Keys.End)
                { 
                    focus = items.Count - 1; 
                    this.pntUp = true; 
                }
                if (e.KeyCode == Keys.PageDown)
                { 
                    // A page is the visible line count: getItemCount adds two lines, so two are
                    // subtracted. Example: client height 190 gives (38 + 190) / 19 - 2 = 10.
                    focus = Math.Min(Math.Max(focus + this.getItemCount(Rectangle.Empty) - 2, 0), items.Count - 1);
                    this.pntUp = true;
                }
                if (e.KeyCode == Keys.PageUp)
                {
                    focus = Math.Min(Math.Max(focus - this.getItemCount(Rectangle.Empty) + 2, 0), items.Count - 1);
                    this.pntUp = true;
                }

                // Only the keys above set pntUp, so other keys change nothing. The selection
                // becomes just the new focus line; on a header only the focus moves, since a
                // header cannot be selected.
                if (this.pntUp)
                {
                    this.uncheck();
                    this.selectByPosition(focus, true);

                    this.focusedItem = focus;
                    this.AutoScrollPositionToPosition(focus, max);

                    this.raiseSelectionChanged();
                }
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
            }
        }

        #endregion

        #region synchronization

        /// <summary>
        /// Replays an action on this control through the same handlers as local input; in synced
        /// mode those handlers accept only vc22_w.stMouse and stKey events.
        /// </summary>
        public void process(vc22_w.ActionType action
            , EventArgs args)
        {
            if (args is vc22_w.stPos)
            {
                vc22_w.stPos pos = (args as vc22_w.stPos);
                switch (action)
                {
                    case vc22_w.ActionType.FormScroll:
                        // FormScroll reads the scroll offset from the second ';'-separated field
                        // of pos.param.
                        this.AutoScrollPosition = new Point(0, int.Parse(pos.param.Split(new char[] { ';' })[1]));
                        break;
                }
            }

            if (args is MouseEventArgs)
            {
                MouseEventArgs mouseArgs = args as MouseEventArgs;
                switch (action)
                {
                    case vc22_w.ActionType.MouseDown:
                        // A replayed press takes focus, then runs the press handler and the click
                        // handler from the same point.
                        if (!this.Focused) { this.Focus(); }
                        this.onMouseDownHandler(this, mouseArgs);
                        this.onClickHandler(this, mouseArgs);
                        break;
                    case vc22_w.ActionType.MouseUp:
                        this.onMouseUpHandler(this, mouseArgs);
                        break;
                    case vc22_w.ActionType.MouseMove:
                        this.onMouseMoveHandler(this, mouseArgs);
                        break;
                    case vc22_w.ActionType.MouseWheel:
                        this.OnMouseWheel(mouseArgs);
                        break;
                    case vc22_w.ActionType.DblClick:
                        this.onDoubleClickHandler(this, mouseArgs);
                        break;
                    case vc22_w.ActionType.DragStart:
                        bool isDragActive = false;
                        try
                        {
                            // The param holds the drag text built in onMouseDownHandler: two
                            // fields are matched against category and model, one field against id.
                            // The first matching row of the view goes to dragStart.
                            String s = ((vc22_w.stMouse)mouseArgs).param;
                            if (this.tabView != null && s != null && s.Length > 0)
                            {
                                string[] toks = s.Split(new char[] { ';' });
                                for (int i = 0; i < this.tabView.Count; i++)
                                    if (
                                        (toks.Length > 1 
                                            ? toks[0] == this.tabView[i].Row["category"].ToString() && toks[1] == this.tabView[i].Row["model"].ToString()
                                            : s == this.tabView[i].Row["id"].ToString()
                                        )
                                    )
                                    {
                                        vc22_w.Instance.dragStart(new DataObject(this.tabView[i]));
                                        isDragActive = true;
                                        break;
                                    }
                            }
                        }
                        catch (Exception error)
                        {
                            Console.Error.WriteLine(error);
                        }

                        // If no row matched, the row line under the replayed point is used.
                        if (!isDragActive)
                        {
                            int index = this.getItemIndex(mouseArgs.X, mouseArgs.Y);
                            stItem view = (index > -1
                                && index < this.items.Count
                                ? this.items[index] as stItem : null);
                            if (view != null && view.row != null)
                            {
                                //move row for D&D
                                vc22_w.Instance.dragStart(new DataObject(view.row));
                            }
                        }
                        break;
                    case vc22_w.ActionType.DragOver:
                        this.Cursor = vc22_d.cursorDragCopy;
                        break;
                    case vc22_w.ActionType.DragEnd:
                        // DragEnd clears the drag with null, stops tracking and returns before the
                        // cursor is moved.
                        vc22_w.Instance.dragStart(null);
                        this.trak = false;
                        return;
                }
                if (mouseArgs != null)
                {
                    // The other mouse actions move the real cursor to the replayed point on
                    // screen.
                    Cursor.Position = this.PointToScreen(new Point(mouseArgs.X, mouseArgs.Y));
                }
            }

            if (args is KeyEventArgs)
            {
                switch (action)
                {
                    case vc22_w.ActionType.KeyDown:
                        // Key actions go through onKeyDownHandler, which accepts stKey events
                        // while synced.
                        this.onKeyDownHandler(this, args as KeyEventArgs);
                        break;
                }
            }
        }

        private void onMouseWheelHandler(object sender, MouseEventArgs e)
        {
		    // Only relays the wheel to vc22_w; the base control does the scrolling itself.
		    vc22_w.Instance.wheel(this, e); 
		}

        #endregion
    }
}
