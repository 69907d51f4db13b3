using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.ComponentModel;

using static V.Forms.Teacher;
using V.Lang;

using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;

namespace V.Forms
{
	public class GListView : UserControl, IPerformAction
	{
		private Container			components;
		private DataTable			m_table;
		private GListViewHeader		m_header;
		private ToolTip				m_toolTip = new ToolTip();
		/// <summary>
		/// Items holds the visible lines in display order. SelectedItems holds indexes into Items.
		/// UpdateItems holds rows, or null, waiting to be regrouped.
		/// </summary>
		private ArrayList			m_items = new ArrayList();
		private ArrayList			m_selection = new ArrayList();
		private ArrayList			m_update = new ArrayList();
		private SelectionMode		m_selectionMode = SelectionMode.Clear;
		private bool				m_capture = false;
		private bool				m_keyPress = false;
		private bool				m_bDragDrop = true;
		private int					m_hotRow = -1;

        public event EventHandler HotRowChange;

        public void OnHotRowChange()
        {
            if (HotRowChange != null) HotRowChange(this, EventArgs.Empty);
        }

        public event EventHandler AcceptChanges;

        public void OnAcceptChanges()
        {
            if (AcceptChanges != null) AcceptChanges(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handlers receive the new DataRow as sender, not this control.
        /// </summary>
        public event EventHandler InitNewRecord;

        public void OnInitNewRecord(DataRow row)
        {
            if (InitNewRecord != null) InitNewRecord(row, EventArgs.Empty);
        }
        /// <summary>
        /// Handlers receive the DataRowView as sender, not this control.
        /// </summary>
        public event EventHandler RowDoubleClick;

        public void OnRowDoubleClick(DataRowView row)
        {
            if (RowDoubleClick != null) RowDoubleClick(row, EventArgs.Empty);
        }
        
        /// <summary>
        /// level is the nesting depth. position is the index in TableView where the row, or the
        /// group's run, starts. count is the number of view rows covered, 1 for a record. A null
        /// row marks a group line.
        /// </summary>
        internal class GListViewItem
		{
			public int				level = 0;
			public int				position = 0;
			public int				count = 1;
			public string			text = String.Empty;

			public DataRowView	row = null;
			public bool				expanded = false;

			public GListViewItem()
			{}

			public GListViewItem(int _level, int _position, int _count, string _text)
			{
				level = _level;
				position = _position;
				count = _count;
				text = _text;
			}

			public GListViewItem(int _level, int _position, DataRowView _row)
			{
				level = _level;
				position = _position;
				row = _row;
			}
		}

		protected enum SelectionMode {Add, Remove, Clear}

		public GListView()
		{
			InitializeComponent();

			// Opaque together with AllPaintingInWmPaint skips background erasing. OnPaint fills
			// its clip rectangle itself.
			SetStyle(ControlStyles.UserPaint|
				ControlStyles.Opaque|
				ControlStyles.SupportsTransparentBackColor|
				ControlStyles.AllPaintingInWmPaint|
				ControlStyles.DoubleBuffer, true);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null ){
				components.Dispose();
            }
            base.Dispose(disposing);
        }
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            // Runs after the base handler, so the reported offset is the new one. The offset is
            // passed as a positive value.
            if (m.Msg == 0x115) //0x115=WM_VSCROLL
            {
                teacherGlobal.OnFormScroll(this, 0, -AutoScrollPosition.Y);
            }
        }
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AllowDrop = true;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Name = "GListView";
			this.Click += new System.EventHandler(_Click);
			this.Resize += new System.EventHandler(_Resize);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(_DragEnter);
			this.DragOver += new System.Windows.Forms.DragEventHandler(_DragOver);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(_MouseUp);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(_KeyDown);
			this.DoubleClick += new System.EventHandler(_DoubleClick);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(_MouseMove);
			this.MouseLeave += new System.EventHandler(_MouseLeave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(_MouseDown);
			this.MouseWheel += new System.Windows.Forms.MouseEventHandler(_MouseWheel);

		}
		#endregion

		[Browsable(false)]
		public bool capture
		{
			// The stored flag is read only while the player is active. Otherwise the control's
			// real mouse capture is reported.
			get {return teacherGlobal.playerActive ? m_capture : Capture;}
			set {m_capture = value;}
		}

		[Browsable(false)]
		public bool bDragDrop
		{
			get {return m_bDragDrop;}
			set {m_bDragDrop = value;}
		}

		[Browsable(false)]
		public DataTable Table
		{
			get {return m_table;}
			set
			{
				if (m_table == value) return;
				if (m_table != null)
				{
					m_table.ColumnChanged -= new DataColumnChangeEventHandler(_table_ColumnChanged);
					m_table.DefaultView.ListChanged -= new ListChangedEventHandler(_table_DefaultView_ListChanged);
				}
				if ((m_table = value) != null)
				{
					m_table.ColumnChanged += new DataColumnChangeEventHandler(_table_ColumnChanged);
					m_table.DefaultView.ListChanged += new ListChangedEventHandler(_table_DefaultView_ListChanged);
				}
				Group();
			}
		}

		[Browsable(false)]
		public DataView TableView
		{
			get {return Table == null ? null : Table.DefaultView;}
		}

		[Browsable(false)]
		public GListViewHeader Header
		{
			get {return m_header;}
			set
			{
				if (m_header == value) return;
				if (m_header != null)
				{
					m_header.HotColumnChange -= new EventHandler(_header_HotColumnChange);
				}
				if ((m_header = value) != null)
				{
					m_header.HotColumnChange += new EventHandler(_header_HotColumnChange);
				}
			}
		}

		[Browsable(false)]
		public int RowHeight
		{
			get {return 19;}
		}

		[Browsable(false)]
		public int HotRow
		{
			get {return m_hotRow > -1 && m_hotRow < Items.Count ? m_hotRow : -1;}
			set
			{
				if (m_hotRow == value) return;
				Invalidate(m_hotRow);
				Invalidate(m_hotRow = value);
				OnHotRowChange();
			}
		}

		[Browsable(false)]
		public ArrayList Items
		{
			get {return m_items;}
		}

		[Browsable(false)]
		public ArrayList SelectedItems
		{
			get {return m_selection;}
		}

		[Browsable(false)]
		public ArrayList UpdateItems
		{
			get {return m_update;}
		}

		[Browsable(false)]
		public object[] Selection
		{
			get
			{
				try
				{
					ArrayList selection = new ArrayList();
					// Only record rows are returned. Group rows and indexes outside Items are
					// skipped.
					foreach (int item in SelectedItems)
					{
						if (item > -1 && item < Items.Count && (Items[item] as GListViewItem).row != null)
						{
							selection.Add((Items[item] as GListViewItem).row.Row);
						}
					}
					return selection.ToArray();
				}
				catch (Exception e){Console.Error.WriteLine(e);}
				return null;
			}
		}

		[Browsable(false)]
		public object[] HotSelection
		{
			get
			{
				// A hovered record row takes priority over the selection unless a mouse drag is in
				// progress. Returns null if reading the rows fails.
				try {return capture || HotRow <= -1 || HotRow >= Items.Count || (Items[HotRow] as GListViewItem).row == null ? Selection : new object[]{(Items[HotRow] as GListViewItem).row.Row};}
				catch (Exception e){Console.Error.WriteLine(e);}
				return null;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
            try
            {
                // Queued row changes are applied on the next paint.
                UpdateGroup();
                using (Brush brBackground = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(brBackground, e.ClipRectangle);
                }
                if (TableView == null) return;
                {
                    Pen penGutter = SystemPens.FromSystemColor(SystemColors.ScrollBar);
                    using (Brush brHotFill = new SolidBrush(ControlColors.hotLightFill))
                    {
                        using (Pen penHotDraw = new Pen(ControlColors.hotLightDraw))
                        {
                            using (Brush brSelectFill = new SolidBrush(ControlColors.selectedFill))
                            {
                                using (Pen penSelectDraw = new Pen(ControlColors.selectedDraw))
                                {
                                    using (Brush brForeground = new SolidBrush(ForeColor))
                                    {
                                        using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
                                        {
                                            sf.Alignment = StringAlignment.Near;
                                            sf.LineAlignment = StringAlignment.Center;
                                            sf.Trimming = StringTrimming.EllipsisCharacter;
                                            int firstRow = GetFirstVisibleRow(e.ClipRectangle);
                                            Rectangle rcBounds = GetRowBounds(firstRow);
                                            // Adding 1 to the last valid offset, the loop draws
                                            // visibleRows + 1 rows and stops at the last item.
                                            // When Items is empty the count is negative and
                                            // nothing is drawn.
                                            int visibleRows = Math.Min(GetVisibleRowCount(e.ClipRectangle), Items.Count - firstRow - 1);
                                            while (visibleRows >= 0)
                                            {
                                                bool bItemSelected = m_selection.Contains(firstRow);
                                                if (HotRow == firstRow || bItemSelected)
                                                {
                                                    e.Graphics.FillRectangle(HotRow == firstRow ? brHotFill : brSelectFill, rcBounds);
                                                    e.Graphics.DrawRectangle(HotRow == firstRow ? penHotDraw : penSelectDraw, rcBounds.X, rcBounds.Y, rcBounds.Width - 1, rcBounds.Height - 1);
                                                }
                                                if (Header.ColumnsInfo != null)
                                                {
                                                    GListViewItem item = (GListViewItem)Items[firstRow];
                                                    if (item.row == null)
                                                    {
                                                        Rectangle cellBounds = new Rectangle(item.level * Header.RowHeight, rcBounds.Y, rcBounds.Width - item.level * Header.RowHeight, rcBounds.Height);
                                                        Rectangle glyphBounds = new Rectangle(cellBounds.X + 2, cellBounds.Y + 2, cellBounds.Height - 4, cellBounds.Height - 4);
                                                        if (HotRow != firstRow)
                                                        {
                                                            // The strip left of the group's indent is filled in
                                                            // the gutter color. The glyph column spans level *
                                                            // Header.RowHeight to (level + 1) *
                                                            // Header.RowHeight. _Click and _MouseMove hit-test
                                                            // against the same span.
                                                            e.Graphics.FillRectangle(SystemBrushes.ScrollBar, 0, cellBounds.Y, cellBounds.X, cellBounds.Height);
                                                            ControlPaint.DrawBorder3D(e.Graphics, cellBounds, Border3DStyle.RaisedInner, Border3DSide.All);
                                                        }
                                                        // Moves the label past the glyph column. This also
                                                        // trims the same width on the right.
                                                        cellBounds.Inflate(-Header.RowHeight, 0);
                                                        ControlPaint.DrawBorder3D(e.Graphics, glyphBounds, Border3DStyle.RaisedInner, Border3DSide.All);
                                                        sf.Alignment = StringAlignment.Center;
                                                        e.Graphics.DrawString(item.expanded ? "-" : "+", Font, brForeground, glyphBounds, sf);
                                                        // The StringFormat is shared by all rows drawn in
                                                        // this pass, so its alignment is put back.
                                                        sf.Alignment = StringAlignment.Near;
                                                        e.Graphics.DrawString(Language.languageGlobal.GetExpresion("rd_" + item.text.Trim(), item.text), Font, brForeground, cellBounds, sf);
                                                    }
                                                    else
                                                    {
                                                        bool bFirst = true;
                                                        for (int i = 0, n = Header.ColumnsInfo.Length; i < n; i++)
                                                        {
                                                            if (Header.ColumnsInfo[i].visible)
                                                            {
                                                                if (bFirst)
                                                                {
                                                                    bFirst = false;
                                                                    if (HotRow != firstRow && !bItemSelected)
                                                                    {
                                                                        e.Graphics.FillRectangle(SystemBrushes.ScrollBar, 0, rcBounds.Y, Header.ColumnsInfo[i].bounds.X, rcBounds.Height);
                                                                    }
                                                                    
                                                                }
                                                                Rectangle cellBounds = new Rectangle(Header.ColumnsInfo[i].bounds.X, rcBounds.Y, Header.ColumnsInfo[i].bounds.Width, rcBounds.Height);
                                                                if (Header.HotColumn == i)
                                                                {
                                                                    e.Graphics.FillRectangle(brHotFill, cellBounds);
                                                                }
                                                                // Cells are read by column ordinal, so every column
                                                                // in ColumnsInfo must belong to this table.
                                                                object value = item.row[Header.ColumnsInfo[i].column.Ordinal];
                                                                if (value is DateTime)
                                                                    value = ((DateTime)value).ToShortDateString();
                                                                if (Header.ColumnsInfo[i].translate)
                                                                    value = Language.languageGlobal.GetExpresion("rd_" + value.ToString().Trim(), value.ToString());
                                                                e.Graphics.DrawString(value.ToString(), Font, brForeground, cellBounds, sf);
                                                                if (HotRow != firstRow && Header.HotColumn != i && !bItemSelected)
                                                                {
                                                                    e.Graphics.DrawRectangle(penGutter, cellBounds);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                visibleRows--;
                                                firstRow++;
                                                rcBounds.Y += rcBounds.Height;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
				}
			}
            catch (Exception err)
            {
                Console.Error.WriteLine(err);
            }
		}

        public int GetFirstVisibleRow(Rectangle clipRectangle)
        {
            // AutoScrollPosition.Y is zero or negative, so subtracting it adds the scroll offset.
            // For example, with clip Y 0 scrolled by 95 px, the first row is 95 / 19 = 5.
            return ((clipRectangle.IsEmpty ? 0 : clipRectangle.Y) - AutoScrollPosition.Y) / RowHeight;
        }

        public int GetVisibleRowCount(Rectangle clipRectangle)
        {
            // Two extra rows cover the partly visible rows at the top and bottom. For example, a
            // height of 190 gives (38 + 190) / 19 = 12.
            return (RowHeight * 2 + (clipRectangle.IsEmpty ? ClientRectangle : clipRectangle).Height) / RowHeight;
        }

        public Rectangle GetRowBounds(int row)
        {
            return new Rectangle(
                0,
                row * RowHeight + AutoScrollPosition.Y,
                ClientSize.Width,
                RowHeight);
        }

        public int HitTest(int x, int y)
        {
            return (y - AutoScrollPosition.Y) / RowHeight;
        }

        public int HitTest(Point pt)
        {
            return HitTest(pt.X, pt.Y);
        }

        public void Invalidate(int row)
        {
            Invalidate(Rectangle.Inflate(GetRowBounds(row), 1, 1));
        }

        /// <summary>
        /// Only record rows can be selected. Returns true only when the selection changed, and
        /// callers use that to decide on repainting and HotRowChange.
        /// </summary>
        public bool Select(int row, bool bSelect)
        {
            if (bSelect)
            {
                if (row > -1 && row < Items.Count && (Items[row] as GListViewItem).row != null && !SelectedItems.Contains(row))
                {
                    SelectedItems.Add(row);
                    Invalidate(row);
                    return true;
                }
            }
            else
            {
                if (SelectedItems.Contains(row))
                {
                    SelectedItems.Remove(row);
                    Invalidate(row);
                    return true;
                }
            }
            return false;
        }

        public void Select(DataRow row)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (TableView != null)
                {
                    for (int i = 0; i < TableView.Count; i++)
                    {
                        if (TableView[i].Row == row)
                        {
                            int newItem = EnsureVisible(i, 0);
                            Select(newItem, true);
                            ScrollTo(newItem, 0);
                            Invalidate();
                            OnHotRowChange();
                            return;
                        }
                    }
                }
            }
            catch (Exception e) {Console.Error.WriteLine(e);}
            finally {Cursor.Current = Cursors.Default;}
        }

        public void Deselect()
        {
            foreach (int item in SelectedItems)
            {
                Invalidate(item);
            }
            SelectedItems.Clear();
        }

        public void DeleteSelected()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The selected rows are collected before any deletion, because deleting changes
                // the view and the item indexes.
                foreach (DataRow row in Selection)
                {
                    row.Delete();
                }
                // A null entry only forces a regroup on UpdateGroup. It is added again on failure
                // so the list reflects whatever state the table is left in.
                UpdateItems.Add(null);
                UpdateGroup();
                try
                {
                    OnAcceptChanges();
                }
                catch (Exception exc)
                {
                    UpdateItems.Add(null);
                    UpdateGroup();
                    MessageBox.Show(exc.Message, Application.ProductName);
                }
            }
            catch (Exception e) {Console.Error.WriteLine(e);}
            finally {Cursor.Current = Cursors.Default;}
        }

        public void NewRecord()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The new row stays detached until EndEdit. Because of that, _table_ColumnChanged
                // ignores the values set by InitNewRecord handlers.
                DataRowView newRow = TableView.AddNew();
                try
                {
                    OnInitNewRecord(newRow.Row);
                    newRow.EndEdit();
                }
                catch (Exception exc)
                {
                    newRow.CancelEdit();
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show(exc.Message, Application.ProductName);
                    return;
                }
                try
                {
                    OnAcceptChanges();
                    UpdateItems.Add(newRow.Row);
                    UpdateGroup();
                }
                catch (Exception exc)
                {
                    // The row is queued in both branches, so it is shown and selected even when
                    // accepting the changes fails.
                    UpdateItems.Add(newRow.Row);
                    UpdateGroup();
                    MessageBox.Show(exc.Message, Application.ProductName);
                }
            }
            catch (Exception e) {Console.Error.WriteLine(e);}
            finally {Cursor.Current = Cursors.Default;}
        }

        public void ScrollTo(int row, int oldScrollY)
        {
            // AutoScrollPosition is set with a positive offset and read back negative. The row is
            // kept between the old offset and the point where it just fits at the bottom. For
            // example, with height 190, row 20 from offset 0 gives max(min(0, 380), 399 - 190) =
            // 209. Row 2 from offset 100 gives 38, putting the row at the top.
            AutoScrollPosition = new Point(0, Math.Max(Math.Min(oldScrollY, row * RowHeight), (row + 1) * RowHeight - Height));
        }

		protected override bool IsInputKey(Keys keyData)
		{
			// Every key, including the arrows and Tab, goes to KeyDown instead of focus
			// navigation.
			return true;
		}

		protected ArrayList CreateGroup(int level, int begin, int end, ArrayList list)
		{
			int n = level;
			int i = 0;
			for (int j = Header.ColumnsInfo.Length; i < j; i++)
			{
				// Finds which column groups at this level. n counts down once per grouping column
				// and drops below zero only at the level-th one, leaving i on it. For example,
				// with group columns at indexes 1 and 3, level 1 breaks with i = 3. If n never
				// drops below zero, the level is past the last grouping column and the range is
				// emitted as record rows.
				if (Header.ColumnsInfo[i].group && --n < 0) break;
			}
			if (n < 0)
			{
				// Splits the view range [begin, end) into runs of equal values. This only forms
				// one group per value because Group sorts the view by the grouping columns first.
				// For example, values A, A, B over 0..3 give a group at position 0 with count 2
				// and a group at position 2 with count 1.
				int iBegin = begin;
				int iEnd = begin;
				do
				{
					object value = TableView[iBegin][Header.ColumnsInfo[i].column.Ordinal];
					do
					{
						iEnd++;
					}
					while (iEnd < end && value.ToString() == TableView[iEnd][Header.ColumnsInfo[i].column.Ordinal].ToString());
					// Values are compared by their full text. Only the label is cut down to the
					// short date, so rows from the same day with different times form separate
					// groups under the same label.
					if (value is DateTime)
						value = ((DateTime)value).ToShortDateString();
					if (iBegin != iEnd)
					{
						list.Add(new GListViewItem(level, iBegin, iEnd - iBegin, value.ToString()));
					}
				}
				while ((iBegin = iEnd) < end);
			}
			else
			{
				for (int j = begin; j < end; j++)
				{
					list.Add(new GListViewItem(level, j, TableView[j]));
				}
			}
			return list;
		}

		public void Group()
		{
            try
            {
                if (TableView != null && Header != null && Header.ColumnsInfo != null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    String sortList = String.Empty;
                    // The sort is the grouping columns in column order, then the first visible
                    // non-grouping column to order records inside the lowest group. CreateGroup
                    // depends on this order.
                    for (int i = 0; i < Header.ColumnsInfo.Length; i++)
                    {
                        if (Header.ColumnsInfo[i].group)
                        {
                            sortList += (sortList.Length > 0 ? ", " : "") + Header.ColumnsInfo[i].column.ToString();
                        }
                    }
                    for (int i = 0, n = Header.ColumnsInfo.Length; i < n; i++)
                    {
                        if (!Header.ColumnsInfo[i].group && Header.ColumnsInfo[i].visible)
                        {
                            sortList += (sortList.Length > 0 ? ", " : "") + Header.ColumnsInfo[i].column.ToString();
                            break;
                        }
                    }
                    TableView.Sort = sortList;
                    // SelectedItems holds indexes into Items. Those indexes mean nothing after
                    // Items is rebuilt, so the selection is cleared.
                    SelectedItems.Clear();
                    Items.Clear();
                    if (TableView.Count > 0)
                    {
                        CreateGroup(0, 0, TableView.Count, Items);
                    }
                    AutoScrollMinSize = new Size(0, Items.Count * RowHeight);
                    Invalidate();
                    OnHotRowChange();
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err);
            }
		}

		public void Expand(int row, bool bExpand, bool bClearSelection)
		{
            try
            {
                GListViewItem item = (GListViewItem)(row > -1 && row < Items.Count ? Items[row] : null);
                if (item != null && item.row == null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    if (bExpand)
                    {
                        if (item.expanded) return;
                        // Children are inserted right after the group row. Their positions are
                        // indexes into TableView, so the view's sort must not change while groups
                        // are open.
                        Items.InsertRange(row + 1, CreateGroup(item.level + 1, item.position, item.position + item.count, new ArrayList()));
                    }
                    else
                    {
                        if (!item.expanded) return;
                        int n = 0;
                        // Counts the following items nested deeper than this group, which are its
                        // subgroups and records. The count stops at the next item at the same or a
                        // shallower level. These items are removed as one range.
                        for (int i = row + 1; i < Items.Count && (item.row != null || item.level < (Items[i] as GListViewItem).level); i++)
                        {
                            n++;
                        }
                        if (n > 0)
                            Items.RemoveRange(row + 1, n);
                    }
                    item.expanded = bExpand;
                    if (bClearSelection)
                    {
                        SelectedItems.Clear();
                    }
                    AutoScrollMinSize = new Size(0, Items.Count * RowHeight);
                    Invalidate();
                    OnHotRowChange();
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (Exception e) {Console.Error.WriteLine(e);}
        }

		protected int EnsureVisible(int position, int depth)
		{
            try
            {
                if (depth > Header.GroupCount)
                {
                    return -1;
                }
                // Scans from the end. Children follow their group, so a visible record row or the
                // innermost already-open group holding the position is met before its ancestors.
                // Each recursive call opens one more level, and depth bounds the recursion. The
                // result is an index into Items, or -1 when the position is not reached.
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    GListViewItem item = Items[i] as GListViewItem;
                    if (item.row != null)
                    {
                        if (item.position == position)
                        {
                            return i;
                        }
                    }
                    else
                    {
                        if (item.position <= position && position < (item.position + item.count))
                        {
                            Expand(i, true, false);
                            return EnsureVisible(position, depth + 1);
                        }
                    }
                }
            }
            catch (Exception e) {Console.Error.WriteLine(e);}
            return -1;
        }

		public void UpdateGroup()
		{
            try
            {
                if (UpdateItems.Count > 0)
                {
                    bool bSelect = false;
                    int scrollPos = -AutoScrollPosition.Y;
                    ArrayList rowsVisible = new ArrayList();
                    foreach (GListViewItem item in Items)
                    {
                        if (item.row != null)
                        {
                            rowsVisible.Add(item.row);
                        }
                    }
                    // Regrouping rebuilds Items with every group collapsed. The rows that were
                    // shown before, and the rows queued in UpdateItems, are then reopened one by
                    // one through EnsureVisible. Queued rows are also selected. A null entry
                    // matches no view row, so it only forces the regroup.
                    Group();
                    for (int i = 0; i < TableView.Count; i++)
                    {
                        if (((bSelect = UpdateItems.Contains(TableView[i].Row)) || rowsVisible.Contains(TableView[i])))
                        {
                            int newItem = EnsureVisible(i, 0);
                            if (newItem > -1)
                            {
                                if (bSelect)
                                {
                                    if (SelectedItems.Count == 0)
                                    {
                                        // The scroll position is adjusted only for the first
                                        // selected row, so that row stays in view. The same clamp
                                        // as ScrollTo is used.
                                        scrollPos = Math.Max(Math.Min(scrollPos, newItem * RowHeight), (newItem + 1) * RowHeight - Height);
                                    }
                                    SelectedItems.Add(newItem);
                                }
                            }
                        }
                    }
                    AutoScrollMinSize = new Size(0, Items.Count * RowHeight);
                    AutoScrollPosition = new Point(0, scrollPos);
                    UpdateItems.Clear();
                    Invalidate();
                    OnHotRowChange();
                }
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err);
            }
        }

		private void _Resize(object sender, System.EventArgs e)
		{
			Invalidate();
		}

		private void _MouseDown(object sender, MouseEventArgs e)
		{
			// While the player is active, live input is ignored and only replayed Teacher events
			// are handled.
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			teacherGlobal.OnMouseDown(this, e);

			capture = true;
            int newItem = HitTest(e.X, e.Y);
			if (bDragDrop)
			{
				for (int iSelect = 0; iSelect < SelectedItems.Count; iSelect++)
				{
                    // Select removes the entry from SelectedItems, so the index is stepped back to
                    // avoid skipping the next one.
                    Select((int)SelectedItems[iSelect--], false);
				}
				GListViewItem item = (GListViewItem)(newItem > -1 && newItem < Items.Count ? Items[newItem] : null);
				if (item != null && item.row != null)
				{
					Select(newItem, true);
					if (!teacherGlobal.playerActive && (e.Button & MouseButtons.Left) != 0)
					{
                        Point arg = PointToScreen(new System.Drawing.Point(e.X, e.Y));
                        DragEventArgs arge = new DragEventArgs(new DataObject(item.row), 0, arg.X, arg.Y, DragDropEffects.Copy, DragDropEffects.Copy);
						teacherGlobal.OnDragStart(this, arge);
						// DoDragDrop blocks until the drop ends, so OnDragEnd reports after the
						// drop. During playback no real drag starts, and Perform handles DragStart
						// instead.
						DoDragDrop(item.row, DragDropEffects.Copy);
						teacherGlobal.OnDragEnd(this, arge);
					}
				}
			}
			else
			{
				// Ctrl or the right button toggles, removing when the pressed row is already
				// selected and adding otherwise. A plain press replaces the selection.
				m_selectionMode = ((ModifierKeys & Keys.Control) != 0 || (e.Button & MouseButtons.Right) != 0) ? (newItem > -1 && newItem < Items.Count && SelectedItems.Contains(newItem) ? SelectionMode.Remove : SelectionMode.Add) : SelectionMode.Clear;
				// capture is already set, so this applies the range selection for the pressed row.
				_MouseMove(sender, e);
			}
			m_toolTip.SetToolTip(this, null);
		}

		private void _MouseUp(object sender, MouseEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			teacherGlobal.OnMouseUp(this, e);

			_MouseMove(sender, e);
			capture = false;
		}

		private void _MouseMove(object sender, MouseEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			teacherGlobal.OnMouseMove(this, e);

			if (!capture)
			{
                int newItem = HitTest(e.X, e.Y);
				// After keyboard navigation, the first mouse move leaves the hot row alone. The
				// flag is spent by that move.
				if (!m_keyPress)
				{
					HotRow = newItem;
				}
				m_keyPress = false;
				GListViewItem item = (GListViewItem)(newItem > -1 && newItem < Items.Count ? Items[newItem] : null);
				Cursor = item != null && item.row == null && e.X > item.level * Header.RowHeight && e.X < ((item.level + 1) * Header.RowHeight) ? Cursors.Hand : Cursors.Default;

				if (item != null && item.row != null && item.row.Row != null)
				{
					string toolTip = item.row.Row.ToString();
					m_toolTip.InitialDelay = 0;
					if (m_toolTip.GetToolTip(this) != toolTip)
					{
						m_toolTip.SetToolTip(this, toolTip);
						return;
					}
				}
				else
				{
					m_toolTip.SetToolTip(this, null);
					return;
				}
			}
			else
			{
				try
				{
					bool bInvalidate = false;
                    int newItem = HitTest(e.X, e.Y);
					if (newItem > -1 && HotRow > -1)
					{
                        // The range runs from the hot row to the row under the pointer. In Clear
                        // mode the hot row stays fixed as the anchor and rows outside the range
                        // are dropped. In Add and Remove modes the hot row follows the pointer, so
                        // each move covers only the rows swept since the last one.
                        int firstRow = Math.Min(newItem, HotRow);
                        int lastRow = Math.Max(newItem, HotRow);
						if (m_selectionMode == SelectionMode.Clear)
						{
							for (int i = 0; i < SelectedItems.Count; i++)
							{
								if ((int)SelectedItems[i] < firstRow || (int)SelectedItems[i] > lastRow)
								{
									bInvalidate |= Select((int)SelectedItems[i--], false);
								}
							}
						}
						else
						{
							HotRow = newItem;
						}
                        for (int i = firstRow; i <= lastRow; i++)
						{
							bInvalidate |= Select(i, m_selectionMode != SelectionMode.Remove);
						}
					}
					if (bInvalidate)
					{
						OnHotRowChange();
					}
				}
				catch (Exception ex) {Console.Error.WriteLine(ex);}
			}
		}

		private void _MouseWheel(object sender, MouseEventArgs e)
		{
			teacherGlobal.OnMouseWheel(this, e);
		}
	
		private void _MouseLeave(object sender, EventArgs e)
		{
			// While the recording layer is active, the hot row is kept when the pointer leaves.
			if (teacherGlobal.active) return;
			HotRow = -1;
		}

		private void _DragEnter(object sender, DragEventArgs e)
		{
			// Only DataRowView data is accepted, which is what this control drags.
			e.Effect = e.Data.GetDataPresent(typeof(DataRowView)) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		private void _DragOver(object sender, DragEventArgs e)
		{
			teacherGlobal.OnDragOver(this, e);
		}

		private void _table_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			// Changes to detached rows, such as a row still being built by AddNew, are skipped.
			if ((e.Row.RowState & DataRowState.Detached) == DataRowState.Detached) return;
            GListViewHeader.ColumnInfo info = Header.FindColumnInfo(e.Column);
			if (info != null && info.group)
			{
				UpdateItems.Add(e.Row);
			}
            // Each column change is committed at once. If that fails, all pending changes in the
            // table are rejected and the exception is passed on to the code that changed the
            // value.
            try {e.Row.EndEdit();}
			catch(Exception exc)
			{
				Table.RejectChanges();
				throw exc;
			}
		}

		private void _table_DefaultView_ListChanged(object sender, ListChangedEventArgs e)
		{
			// Items is not rebuilt here. Only the scroll area and the painting are refreshed.
			AutoScrollMinSize = new Size(0, Items.Count * RowHeight);
			Invalidate();
		}

		private void _header_HotColumnChange(object sender, EventArgs e)
		{
			if (Header.ColumnsInfo != null && Header.HotColumn > -1)
			{
				Invalidate(new Rectangle(Header.ColumnsInfo[Header.HotColumn].bounds.X, 0, Header.ColumnsInfo[Header.HotColumn].bounds.Width, ClientSize.Height));
			}
		}

		private void _Click(object sender, EventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Point pt = e is Teacher.MouseEventArgs ? new Point(((Teacher.MouseEventArgs)e).X, ((Teacher.MouseEventArgs)e).Y) : PointToClient(Cursor.Position);
            int newItem = HitTest(pt);
			GListViewItem item = (GListViewItem)(newItem > -1 && newItem < Items.Count ? Items[newItem] : null);
			// Only a click inside the glyph column toggles the group.
			if (item != null && item.row == null && pt.X > item.level * Header.RowHeight && pt.X < ((item.level + 1) * Header.RowHeight))
			{
				Expand(newItem, !item.expanded, true);
			}
		}

		private void _DoubleClick(object sender, EventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Point pt = e is Teacher.MouseEventArgs ? new Point(((Teacher.MouseEventArgs)e).X, ((Teacher.MouseEventArgs)e).Y) : PointToClient(Cursor.Position);
            int newItem = HitTest(pt);
			GListViewItem item = (GListViewItem)(newItem > -1 && newItem < Items.Count ? Items[newItem] : null);
            teacherGlobal.OnDblClick(this, new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
			if (item != null)
			{
				// A double-click anywhere right of the indent toggles the group.
				if (item.row == null && pt.X > item.level * Header.RowHeight)
				{
					Expand(newItem, !item.expanded, true);
				}
				if (item.row != null)
				{
					OnRowDoubleClick(item.row);
				}
			}
		}
	
		private void _KeyDown(object sender, KeyEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs)) return;
			teacherGlobal.OnKeyDown(this, e.KeyCode);

			try
			{
				if (Items.Count == 0) return;
				// Navigation starts from the first selected item, or from the hot row when nothing
				// is selected. From -1, Down gives 0. Every move is clamped to 0..Items.Count - 1.
				int hotRow = SelectedItems.Count > 0 ? (int)SelectedItems[0] : HotRow;
				int oldScrollY = -AutoScrollPosition.Y;
				if (e.KeyCode == Keys.Down)
				{
					hotRow = Math.Min(Math.Max(hotRow + 1, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.Up)
				{
					hotRow = Math.Min(Math.Max(hotRow - 1, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.Right)
				{
					// Right opens the group and steps onto its first child. Left steps up first
					// and then collapses the row it lands on. Expand ignores record rows.
					Expand(hotRow, true, true);
					hotRow = Math.Min(Math.Max(hotRow + 1, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.Left)
				{
					hotRow = Math.Min(Math.Max(hotRow - 1, 0), Items.Count - 1);
					m_keyPress = true;
					Expand(hotRow, false, true);
				}
				if (e.KeyCode == Keys.Home)
				{
					hotRow = 0;
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.End)
				{
					hotRow = Items.Count - 1;
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.PageDown)
				{
					// Moves by the visible row count minus the two spare rows. For example, a
					// height of 190 gives 12 - 2 = 10 rows.
					hotRow = Math.Min(Math.Max(hotRow + GetVisibleRowCount(Rectangle.Empty) - 2, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.PageUp)
				{
					hotRow = Math.Min(Math.Max(hotRow - GetVisibleRowCount(Rectangle.Empty) + 2, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (m_keyPress)
				{
					Deselect();
					Select(hotRow, true);
					ScrollTo(HotRow = hotRow, oldScrollY);
					OnHotRowChange();
				}
			}
			catch (Exception err) {Console.Error.WriteLine(err);}
		}

		public void Perform(ActionType actionType, EventArgs e)
		{
			if (e is FormEventArgs)
			{
				FormEventArgs f = e as FormEventArgs;
				switch (actionType)
				{
					case ActionType.FormScroll:
					// The second ';'-separated field is used as the vertical offset. A missing
					// field or a non-number throws out of Perform.
					AutoScrollPosition = new Point(0, Int32.Parse(f.param.Split(";".ToCharArray())[1]));
					break;
				}
			}
			if (e is MouseEventArgs)
			{
				MouseEventArgs me = e as MouseEventArgs;
				switch (actionType)
				{
					case ActionType.MouseDown:
					Focus();
					_MouseDown(this, me);
					// The click handling is run as part of the replayed press.
					_Click(this, me);
					break;
					case ActionType.MouseUp:
					_MouseUp(this, me);
					break;
					case ActionType.MouseMove:
					_MouseMove(this, me);
					break;
					case ActionType.MouseWheel:
					OnMouseWheel(me);
					break;
					case ActionType.DblClick:
					_DoubleClick(this, me);
					break;
					case ActionType.DragStart:
                    int newItem = HitTest(me.X, me.Y);
					GListViewItem item = (GListViewItem)(newItem > -1 && newItem < Items.Count ? Items[newItem] : null);
					if (item != null && item.row != null)
					{
						teacherGlobal.dragedObject = new DataObject(item.row);
					}
					break;
					case ActionType.DragOver:
					Cursor = DiagramControl.cursorDragCopy;
					break;
					case ActionType.DragEnd:
					teacherGlobal.dragedObject = null;
					capture = false;
					// Returns so the pointer is not moved at the end of a replayed drag.
					return;
				}
				if (me != null)
				{
					// Moves the real pointer to the recorded point so the replay is visible.
					Cursor.Position = PointToScreen(new Point(me.X, me.Y));
				}
			}
			if (e is KeyEventArgs)
			{
				switch (actionType)
				{
					case ActionType.KeyDown:
					_KeyDown(this, e as KeyEventArgs);
					break;
				}
			}
		}
	}
}
