using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using static V.Forms.Teacher;

using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using DragEventArgs = System.Windows.Forms.DragEventArgs;

namespace V.Forms
{
	public class VGListView : UserControl, VIPerformAction
	{
		private Container			components;
		private DataTable			m_table;
		private List<VGListViewColumn>	m_columns;
		private VIDragDropDataStore	m_dropDataStore;
		private string				m_union;
		private ToolTip				m_toolTip = new ToolTip();
		/// <summary>
		/// Items holds the visible lines in display order. SelectedItems holds indexes into Items.
		/// updateItems holds rows, or null, waiting to be regrouped.
		/// </summary>
		private ArrayList			m_items = new ArrayList();
		private ArrayList			m_selection = new ArrayList();
		private ArrayList			m_update = new ArrayList();
		private SelectionMode		m_selectionMode = SelectionMode.Clear;
		private bool				m_capture = false;
		private bool				m_keyPress = false;
		private bool				m_bDragDrop = true;
		private int					m_hotRow = -1;
		private int					m_hotColumn = -1;

		/// <summary>
		/// Turns a row into the text a drag carries under DataFormats.Text, and that text back into
		/// the row. A teacher lesson records the text, so a replayed drag finds the same row.
		/// </summary>
		public interface VIDragDropDataStore
		{
			string DataRowToString(VGListView listView, DataRow row);
			DataRowView StringToDataRow(VGListView listView, string text);
		}

		/// <summary>
		/// One column of the list: id is the table ordinal it was created from, size its share of
		/// the width left of the group indents, bounds its place in list coordinates.
		/// </summary>
		public class VGListViewColumn
		{
			public int				id;
			public float			size;
			public Rectangle		bounds = Rectangle.Empty;
			public bool				visible = true;
			public bool				group;
			public bool				translate;
			public DataColumn		column;

			public VGListViewColumn(int _id, float _size, DataColumn _column)
			{
				id = _id;
				size = _size;
				column = _column;
			}

			public override string ToString()
			{
				return column != null ? Language.languageGlobal.GetExpresion("ci_" + column.ToString(), column.ToString()) : string.Empty;
			}
		}

		/// <summary>
		/// The data of a column drag between the header and the group bar.
		/// </summary>
		public class DragColumn
		{
			public object			sender;
			public VGListViewColumn	column;

			public DragColumn(object _sender, VGListViewColumn _column)
			{
				sender = _sender;
				column = _column;
			}
		}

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
        /// level is the nesting depth. position is the index in tableView where the row, or the
        /// group's run, starts. count is the number of view rows covered, 1 for a record and the
        /// run length for a folded union line. A null row marks a group line.
        /// </summary>
        internal class GListViewItem
		{
			public int				level = 0;
			public int				position = 0;
			public int				count = 1;
			public string			text = String.Empty;

			public DataRowView	row = null;
			public bool				expanded = false;
			public UnionState		union = UnionState.None;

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

		/// <summary>
		/// Start is the first record of a run sharing the union value; it folds the run into one
		/// line. Inner and End are the other records of the run, listed while it is open.
		/// </summary>
		internal enum UnionState {None, Start, Inner, End}

		public VGListView()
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
			this.Name = "VGListView";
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
		public bool useDragDrop
		{
			get {return m_bDragDrop;}
			set {m_bDragDrop = value;}
		}

		/// <summary>
		/// When set, a record drag also carries the store's text under DataFormats.Text, and a
		/// replayed drag looks its row up by the recorded text.
		/// </summary>
		[Browsable(false)]
		public VIDragDropDataStore dropDataStore
		{
			get {return m_dropDataStore;}
			set {m_dropDataStore = value;}
		}

		[Browsable(false)]
		public DataTable table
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
				InitColumns();
				Group();
			}
		}

		[Browsable(false)]
		public DataView tableView
		{
			get {return table == null ? null : table.DefaultView;}
		}

		/// <summary>
		/// The columns in display order, or null while there is no table or it has no columns.
		/// </summary>
		[Browsable(false)]
		public List<VGListViewColumn> columns
		{
			get {return m_columns;}
		}

		[Browsable(false)]
		public int groupCount
		{
			get
			{
				int ret = 0;
				if (columns != null)
					foreach (VGListViewColumn column in columns)
						if (column.group)
							ret++;
				return ret;
			}
		}

		[Browsable(false)]
		public int itemHeight
		{
			get {return 19;}
		}

		/// <summary>
		/// Same sign as VScrollPanel.scrollPosition: 0 at the top, negative when scrolled down.
		/// </summary>
		[Browsable(false)]
		public int scrollPosition
		{
			get {return AutoScrollPosition.Y;}
			set {AutoScrollPosition = new Point(0, -value);}
		}

		/// <summary>
		/// The column under the mouse in the header; its cells are highlighted in every row.
		/// </summary>
		[Browsable(false)]
		public int hotColumn
		{
			get {return columns != null && m_hotColumn > -1 && m_hotColumn < columns.Count ? m_hotColumn : -1;}
			set
			{
				if (m_hotColumn == value) return;
				InvalidateColumn(m_hotColumn);
				InvalidateColumn(m_hotColumn = value);
			}
		}

		[Browsable(false)]
		public int hotRow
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
		public ArrayList updateItems
		{
			get {return m_update;}
		}

		[Browsable(false)]
		public List<DataRow> selection
		{
			get
			{
				try
				{
					List<DataRow> rows = new List<DataRow>();
					// Only record rows are returned. Group rows and indexes outside Items are
					// skipped.
					foreach (int item in SelectedItems)
					{
						if (item > -1 && item < Items.Count && (Items[item] as GListViewItem).row != null)
						{
							rows.Add((Items[item] as GListViewItem).row.Row);
						}
					}
					return rows;
				}
				catch (Exception e){Console.Error.WriteLine(e);}
				return null;
			}
		}

		[Browsable(false)]
		public List<DataRow> hotSelection
		{
			get
			{
				// A hovered record row takes priority over the selection unless a mouse drag is in
				// progress. Returns null if reading the rows fails.
				try {return capture || hotRow <= -1 || hotRow >= Items.Count || (Items[hotRow] as GListViewItem).row == null ? selection : new List<DataRow>{(Items[hotRow] as GListViewItem).row.Row};}
				catch (Exception e){Console.Error.WriteLine(e);}
				return null;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
            try
            {
                // Queued row changes, and column changes made by the header and the group bar, are
                // applied on the next paint.
                UpdateGroup();
                RecalcColumnBounds();
                using (Brush brBackground = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(brBackground, e.ClipRectangle);
                }
                if (tableView == null) return;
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
                                                if (hotRow == firstRow || bItemSelected)
                                                {
                                                    e.Graphics.FillRectangle(hotRow == firstRow ? brHotFill : brSelectFill, rcBounds);
                                                    e.Graphics.DrawRectangle(hotRow == firstRow ? penHotDraw : penSelectDraw, rcBounds.X, rcBounds.Y, rcBounds.Width - 1, rcBounds.Height - 1);
                                                }
                                                if (columns != null)
                                                {
                                                    GListViewItem item = (GListViewItem)Items[firstRow];
                                                    if (item.row == null)
                                                    {
                                                        Rectangle cellBounds = new Rectangle(item.level * itemHeight, rcBounds.Y, rcBounds.Width - item.level * itemHeight, rcBounds.Height);
                                                        Rectangle glyphBounds = new Rectangle(cellBounds.X + 2, cellBounds.Y + 2, cellBounds.Height - 4, cellBounds.Height - 4);
                                                        if (hotRow != firstRow)
                                                        {
                                                            // The strip left of the group's indent is filled in
                                                            // the gutter color. The glyph column spans level *
                                                            // itemHeight to (level + 1) *
                                                            // itemHeight. _Click and _MouseMove hit-test
                                                            // against the same span.
                                                            e.Graphics.FillRectangle(SystemBrushes.ScrollBar, 0, cellBounds.Y, cellBounds.X, cellBounds.Height);
                                                            ControlPaint.DrawBorder3D(e.Graphics, cellBounds, Border3DStyle.RaisedInner, Border3DSide.All);
                                                        }
                                                        // Moves the label past the glyph column. This also
                                                        // trims the same width on the right.
                                                        cellBounds.Inflate(-itemHeight, 0);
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
                                                        // A folded union line shows the union value once,
                                                        // from the first visible column to the right edge.
                                                        bool bUnion = item.union == UnionState.Start && !item.expanded && m_union != null;
                                                        for (int i = 0, n = columns.Count; i < n; i++)
                                                        {
                                                            if (columns[i].visible)
                                                            {
                                                                if (bFirst)
                                                                {
                                                                    bFirst = false;
                                                                    if (hotRow != firstRow && !bItemSelected)
                                                                    {
                                                                        e.Graphics.FillRectangle(SystemBrushes.ScrollBar, 0, rcBounds.Y, columns[i].bounds.X, rcBounds.Height);
                                                                    }
                                                                    
                                                                }
                                                                Rectangle cellBounds = new Rectangle(columns[i].bounds.X, rcBounds.Y, bUnion ? Math.Max(rcBounds.Right - columns[i].bounds.X, 1) : columns[i].bounds.Width, rcBounds.Height);
                                                                if (hotColumn == i && !bUnion)
                                                                {
                                                                    e.Graphics.FillRectangle(brHotFill, cellBounds);
                                                                }
                                                                // Cells are read by column ordinal, so every column
                                                                // in columns must belong to this table.
                                                                object value = bUnion ? item.row[m_union] : item.row[columns[i].column.Ordinal];
                                                                if (value is DateTime)
                                                                    value = ((DateTime)value).ToShortDateString();
                                                                if (columns[i].translate && !bUnion)
                                                                    value = Language.languageGlobal.GetExpresion("rd_" + value.ToString().Trim(), value.ToString());
                                                                // Lines of a union keep the last itemHeight of the
                                                                // row free for the union glyph.
                                                                Rectangle textBounds = item.union == UnionState.None ? cellBounds : new Rectangle(cellBounds.X, cellBounds.Y, Math.Max(Math.Min(cellBounds.Right, rcBounds.Right - itemHeight) - cellBounds.X, 1), cellBounds.Height);
                                                                e.Graphics.DrawString(bUnion ? value.ToString() + " ..." : value.ToString(), Font, brForeground, textBounds, sf);
                                                                if (hotRow != firstRow && (hotColumn != i || bUnion) && !bItemSelected)
                                                                {
                                                                    e.Graphics.DrawRectangle(penGutter, cellBounds);
                                                                }
                                                                if (bUnion) break;
                                                            }
                                                        }
                                                        if (item.union != UnionState.None)
                                                        {
                                                            // The first line of a union carries the +/- glyph at
                                                            // the right edge; a line joins it to the open run's
                                                            // other records, ending at the End record.
                                                            Rectangle glyphBounds = new Rectangle(rcBounds.Right - itemHeight + 2, rcBounds.Y + 2, itemHeight - 4, itemHeight - 4);
                                                            int x = glyphBounds.Right + 1, y = glyphBounds.Y + glyphBounds.Height / 2;
                                                            if (item.union == UnionState.Start)
                                                            {
                                                                ControlPaint.DrawBorder3D(e.Graphics, glyphBounds, Border3DStyle.RaisedInner, Border3DSide.All);
                                                                sf.Alignment = StringAlignment.Center;
                                                                e.Graphics.DrawString(item.expanded ? "-" : "+", Font, brForeground, glyphBounds, sf);
                                                                sf.Alignment = StringAlignment.Near;
                                                            }
                                                            if (item.union != UnionState.Start || item.expanded)
                                                            {
                                                                e.Graphics.DrawLine(SystemPens.ControlDark, x, item.union == UnionState.Start ? y : rcBounds.Top, x, item.union == UnionState.End ? y : rcBounds.Bottom);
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
            // For example, with clip Y 0 scrolled by 95 px, the first row is 95 / 19 = 5. Mono
            // can pass a clip reaching above the control (Invalidate(-1) for no hot row), so the
            // result is kept at 0 or more.
            return Math.Max(((clipRectangle.IsEmpty ? 0 : clipRectangle.Y) - AutoScrollPosition.Y) / itemHeight, 0);
        }

        public int GetVisibleRowCount(Rectangle clipRectangle)
        {
            // Two extra rows cover the partly visible rows at the top and bottom. For example, a
            // height of 190 gives (38 + 190) / 19 = 12.
            return (itemHeight * 2 + (clipRectangle.IsEmpty ? ClientRectangle : clipRectangle).Height) / itemHeight;
        }

        public Rectangle GetRowBounds(int row)
        {
            return new Rectangle(
                0,
                row * itemHeight + AutoScrollPosition.Y,
                ClientSize.Width,
                itemHeight);
        }

        public int HitTest(int x, int y)
        {
            return (y - AutoScrollPosition.Y) / itemHeight;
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
                if (tableView != null)
                {
                    for (int i = 0; i < tableView.Count; i++)
                    {
                        if (tableView[i].Row == row)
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
                foreach (DataRow row in selection)
                {
                    row.Delete();
                }
                // A null entry only forces a regroup on UpdateGroup. It is added again on failure
                // so the list reflects whatever state the table is left in.
                updateItems.Add(null);
                UpdateGroup();
                try
                {
                    OnAcceptChanges();
                }
                catch (Exception exc)
                {
                    updateItems.Add(null);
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
                DataRowView newRow = tableView.AddNew();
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
                    updateItems.Add(newRow.Row);
                    UpdateGroup();
                }
                catch (Exception exc)
                {
                    // The row is queued in both branches, so it is shown and selected even when
                    // accepting the changes fails.
                    updateItems.Add(newRow.Row);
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
            AutoScrollPosition = new Point(0, Math.Max(Math.Min(oldScrollY, row * itemHeight), (row + 1) * itemHeight - Height));
        }

        /// <summary>
        /// The drag data of a record: the DataRowView itself and, when a drop data store is set,
        /// the store's text for the row under DataFormats.Text, which drop targets outside the list
        /// read.
        /// </summary>
        public DataObject CreateDragData(DataRowView row)
        {
            DataObject data = new DataObject(row);
            string text = dropDataStore != null ? dropDataStore.DataRowToString(this, row.Row) : null;
            if (!String.IsNullOrEmpty(text))
            {
                data.SetData(DataFormats.Text, text);
            }
            return data;
        }

        /// <summary>
        /// Returns the index in columns of the column with this id, or -1.
        /// </summary>
        public int FindColumnByID(int id)
        {
            if (columns != null)
                for (int i = 0; i < columns.Count; i++)
                    if (columns[i].id == id)
                        return i;
            return -1;
        }

        /// <summary>
        /// Returns the column showing dataColumn, or null.
        /// </summary>
        public VGListViewColumn FindColumn(DataColumn dataColumn)
        {
            if (columns != null)
                foreach (VGListViewColumn column in columns)
                    if (column.column == dataColumn)
                        return column;
            return null;
        }

        /// <summary>
        /// Builds one column per table column, in table order.
        /// </summary>
        protected void InitColumns()
        {
            // An empty or missing table yields null; otherwise every column starts visible with an
            // equal share, e.g. four columns get 0.25 each.
            m_columns = null;
            if (table != null && table.Columns.Count > 0)
            {
                m_columns = new List<VGListViewColumn>();
                for (int i = 0; i < table.Columns.Count; i++)
                    m_columns.Add(new VGListViewColumn(i, 1.0f / table.Columns.Count, table.Columns[i]));
            }
            RecalcColumnBounds();
        }

        public void RescaleColumns(int first, float size)
        {
            if (columns != null)
            {
                float fac = 0;
                for (int i = first; i < columns.Count; i++)
                    if (columns[i].visible)
                        fac += columns[i].size;
                // Sizes are multiplied by size/fac so the visible columns from first onward sum to
                // size; with no visible columns (fac 0) or a non-positive target nothing changes,
                // which avoids dividing by zero.
                if (fac != 0 && size > 0)
                    for (int i = first; i < columns.Count; i++)
                        if (columns[i].visible)
                            columns[i].size *= size / fac;
            }
        }

        public void RecalcColumnBounds()
        {
            if (columns != null)
            {
                // Sizes are renormalised first so the visible sizes sum to 1 before they are
                // turned into pixel widths.
                RescaleColumns(0, 1.0f);
                // Columns start after one itemHeight-wide slot per grouped column, so with two
                // grouped columns the first visible column begins at x = 38.
                Rectangle bounds = new Rectangle(groupCount * itemHeight, 0, 0, itemHeight);
                int last = columns.Count - 1;
                while (last >= 0 && !columns[last].visible) last--;
                for (int i = 0; i <= last; i++)
                    if (columns[i].visible)
                    {
                        // The last visible column takes all remaining width so integer truncation
                        // of the other columns never leaves a gap at the right edge.
                        bounds.Width = Math.Max(0, i == last ? ClientSize.Width - bounds.X : (int)(columns[i].size * (ClientSize.Width - groupCount * itemHeight)));
                        columns[i].bounds = bounds;
                        bounds.X += bounds.Width;
                    }
            }
        }

        public Rectangle GetColumnBounds(int column)
        {
            if (columns == null || column <= -1 || column >= columns.Count) return Rectangle.Empty;
            return columns[column].bounds;
        }

        /// <summary>
        /// Groups by the named columns, in column order, and hides them. A column taken out of
        /// grouping keeps its visibility. unionBy names the column whose equal non-empty values
        /// fold neighbouring records into one line; null, empty or an unknown name folds nothing.
        /// Names are compared case-sensitively and unknown names are ignored.
        /// </summary>
        public void GroupBy(string unionBy, params string[] names)
        {
            try
            {
                m_union = table != null && !String.IsNullOrEmpty(unionBy) && table.Columns.Contains(unionBy) ? unionBy : null;
                if (columns == null) return;
                foreach (VGListViewColumn column in columns)
                {
                    if (column.group = names != null && Array.IndexOf(names, column.column.ColumnName) > -1)
                        column.visible = false;
                }
                Group();
            }
            catch (Exception e) {Console.Error.WriteLine(e);}
        }

        /// <summary>
        /// Shows only the named columns. init first puts the columns back as InitColumns made them:
        /// table order, equal sizes, none grouped; translate flags are kept.
        /// </summary>
        public void ShowCollumns(bool init, params string[] names)
        {
            try
            {
                if (columns == null) return;
                if (init)
                {
                    columns.Sort(delegate(VGListViewColumn a, VGListViewColumn b) {return a.id.CompareTo(b.id);});
                    foreach (VGListViewColumn column in columns)
                    {
                        column.size = 1.0f / columns.Count;
                        column.group = false;
                    }
                }
                foreach (VGListViewColumn column in columns)
                    column.visible = names != null && Array.IndexOf(names, column.column.ColumnName) > -1;
                // The sort depends on the first visible column and on the grouping.
                Group();
            }
            catch (Exception e) {Console.Error.WriteLine(e);}
        }

        /// <summary>
        /// The cells of the named columns are shown through the language dictionary ("rd_" + value).
        /// All other columns are shown as they are.
        /// </summary>
        public void TranslateCollumns(params string[] names)
        {
            try
            {
                if (columns == null) return;
                foreach (VGListViewColumn column in columns)
                    column.translate = names != null && Array.IndexOf(names, column.column.ColumnName) > -1;
                Invalidate();
            }
            catch (Exception e) {Console.Error.WriteLine(e);}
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
			for (int j = columns.Count; i < j; i++)
			{
				// Finds which column groups at this level. n counts down once per grouping column
				// and drops below zero only at the level-th one, leaving i on it. For example,
				// with group columns at indexes 1 and 3, level 1 breaks with i = 3. If n never
				// drops below zero, the level is past the last grouping column and the range is
				// emitted as record rows.
				if (columns[i].group && --n < 0) break;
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
					object value = tableView[iBegin][columns[i].column.Ordinal];
					do
					{
						iEnd++;
					}
					while (iEnd < end && value.ToString() == tableView[iEnd][columns[i].column.Ordinal].ToString());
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
					// With a union column, neighbouring records holding the same non-empty union
					// value fold into one line whose count is the run length. An empty or null
					// value never joins a run.
					int k = j + 1;
					string value = m_union == null ? String.Empty : tableView[j][m_union].ToString();
					while (value.Length > 0 && k < end && value == tableView[k][m_union].ToString()) k++;
					list.Add(new GListViewItem(level, j, tableView[j]) {count = k - j, union = k - j > 1 ? UnionState.Start : UnionState.None});
					j = k - 1;
				}
			}
			return list;
		}

		public void Group()
		{
            try
            {
                if (tableView != null && columns != null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    String sortList = String.Empty;
                    // The sort is the grouping columns in column order, then the first visible
                    // non-grouping column to order records inside the lowest group. CreateGroup
                    // depends on this order.
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (columns[i].group)
                        {
                            sortList += (sortList.Length > 0 ? ", " : "") + columns[i].column.ToString();
                        }
                    }
                    for (int i = 0, n = columns.Count; i < n; i++)
                    {
                        if (!columns[i].group && columns[i].visible)
                        {
                            sortList += (sortList.Length > 0 ? ", " : "") + columns[i].column.ToString();
                            break;
                        }
                    }
                    tableView.Sort = sortList;
                    // SelectedItems holds indexes into Items. Those indexes mean nothing after
                    // Items is rebuilt, so the selection is cleared.
                    SelectedItems.Clear();
                    Items.Clear();
                    if (tableView.Count > 0)
                    {
                        CreateGroup(0, 0, tableView.Count, Items);
                    }
                    AutoScrollMinSize = new Size(0, Items.Count * itemHeight);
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
                if (item != null && (item.row == null || item.union == UnionState.Start))
                {
                    Cursor.Current = Cursors.WaitCursor;
                    if (bExpand)
                    {
                        if (item.expanded) return;
                        // Children are inserted right after the group row. Their positions are
                        // indexes into tableView, so the view's sort must not change while groups
                        // are open. A union line keeps its first record and lists the others
                        // below it, the last one marked End.
                        ArrayList children = new ArrayList();
                        if (item.row == null)
                            CreateGroup(item.level + 1, item.position, item.position + item.count, children);
                        else
                            for (int j = item.position + 1; j < item.position + item.count; j++)
                                children.Add(new GListViewItem(item.level, j, tableView[j]) {union = j < item.position + item.count - 1 ? UnionState.Inner : UnionState.End});
                        Items.InsertRange(row + 1, children);
                    }
                    else
                    {
                        if (!item.expanded) return;
                        int n = 0;
                        // Counts the following items nested deeper than this group, which are its
                        // subgroups and records. The count stops at the next item at the same or a
                        // shallower level. For a union it counts the Inner and End records that
                        // follow. These items are removed as one range.
                        for (int i = row + 1; i < Items.Count && (item.row != null ? (Items[i] as GListViewItem).union > UnionState.Start : item.level < (Items[i] as GListViewItem).level); i++)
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
                    AutoScrollMinSize = new Size(0, Items.Count * itemHeight);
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
                // A folded union below the last group level adds one more level.
                if (depth > groupCount + 1)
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
                    if (item.row != null && item.position == position)
                    {
                        return i;
                    }
                    if ((item.row == null || (item.union == UnionState.Start && !item.expanded)) && item.position <= position && position < (item.position + item.count))
                    {
                        Expand(i, true, false);
                        return EnsureVisible(position, depth + 1);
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
                if (updateItems.Count > 0)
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
                    // shown before, and the rows queued in updateItems, are then reopened one by
                    // one through EnsureVisible. Queued rows are also selected. A null entry
                    // matches no view row, so it only forces the regroup.
                    Group();
                    for (int i = 0; i < tableView.Count; i++)
                    {
                        if (((bSelect = updateItems.Contains(tableView[i].Row)) || rowsVisible.Contains(tableView[i])))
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
                                        scrollPos = Math.Max(Math.Min(scrollPos, newItem * itemHeight), (newItem + 1) * itemHeight - Height);
                                    }
                                    SelectedItems.Add(newItem);
                                }
                            }
                        }
                    }
                    AutoScrollMinSize = new Size(0, Items.Count * itemHeight);
                    AutoScrollPosition = new Point(0, scrollPos);
                    updateItems.Clear();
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
			RecalcColumnBounds();
			Invalidate();
		}

		/// <summary>
		/// True when x lies on the +/- glyph of a group line, the span from level * itemHeight to
		/// (level + 1) * itemHeight, or on the glyph of a union's first line, the last itemHeight
		/// of the row. OnPaint draws the glyphs there.
		/// </summary>
		private bool HitGlyph(GListViewItem item, int x)
		{
			return item != null && (item.row == null ? x > item.level * itemHeight && x < (item.level + 1) * itemHeight : item.union == UnionState.Start && x > ClientSize.Width - itemHeight);
		}

		private void _MouseDown(object sender, MouseEventArgs e)
		{
			// While the player is active, live input is ignored and only replayed Teacher events
			// are handled.
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			teacherGlobal.OnMouseDown(this, e);

			capture = true;
            int newItem = HitTest(e.X, e.Y);
			if (useDragDrop)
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
					// A press on a union's glyph does not start a drag; _Click opens the union.
					if (!teacherGlobal.playerActive && (e.Button & MouseButtons.Left) != 0 && !HitGlyph(item, e.X))
					{
						DataObject data = CreateDragData(item.row);
                        DragEventArgs arge = new DragEventArgs(data, 0, e.X, e.Y, DragDropEffects.Copy, DragDropEffects.Copy);
						// The store's text is recorded, so Perform's DragStart finds the same row
						// again.
						teacherGlobal.OnDragStart(this, arge, data.GetData(DataFormats.Text) as string ?? String.Empty);
						// DoDragDrop blocks until the drop ends, so OnDragEnd reports after the
						// drop. During playback no real drag starts, and Perform handles DragStart
						// instead.
						DoDragDrop(data, DragDropEffects.Copy);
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
					hotRow = newItem;
				}
				m_keyPress = false;
				GListViewItem item = (GListViewItem)(newItem > -1 && newItem < Items.Count ? Items[newItem] : null);
				Cursor = HitGlyph(item, e.X) ? Cursors.Hand : Cursors.Default;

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
					if (newItem > -1 && hotRow > -1)
					{
                        // The range runs from the hot row to the row under the pointer. In Clear
                        // mode the hot row stays fixed as the anchor and rows outside the range
                        // are dropped. In Add and Remove modes the hot row follows the pointer, so
                        // each move covers only the rows swept since the last one.
                        int firstRow = Math.Min(newItem, hotRow);
                        int lastRow = Math.Max(newItem, hotRow);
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
							hotRow = newItem;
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
			hotRow = -1;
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
            VGListViewColumn info = FindColumn(e.Column);
			// A change to a grouping column, or to the union column, regroups the row.
			if ((info != null && info.group) || e.Column.ColumnName == m_union)
			{
				updateItems.Add(e.Row);
			}
            // Each column change is committed at once. If that fails, all pending changes in the
            // table are rejected and the exception is passed on to the code that changed the
            // value.
            try {e.Row.EndEdit();}
			catch(Exception exc)
			{
				table.RejectChanges();
				throw exc;
			}
		}

		private void _table_DefaultView_ListChanged(object sender, ListChangedEventArgs e)
		{
			// Items is not rebuilt here. Only the scroll area and the painting are refreshed.
			AutoScrollMinSize = new Size(0, Items.Count * itemHeight);
			Invalidate();
		}

		/// <summary>
		/// Repaints the column's strip over the whole height of the list.
		/// </summary>
		private void InvalidateColumn(int column)
		{
			Rectangle bounds = GetColumnBounds(column);
			if (!bounds.IsEmpty)
			{
				Invalidate(new Rectangle(bounds.X, 0, bounds.Width, ClientSize.Height));
			}
		}

		private void _Click(object sender, EventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Point pt = e is Teacher.MouseEventArgs ? new Point(((Teacher.MouseEventArgs)e).X, ((Teacher.MouseEventArgs)e).Y) : PointToClient(Cursor.Position);
            int newItem = HitTest(pt);
			GListViewItem item = (GListViewItem)(newItem > -1 && newItem < Items.Count ? Items[newItem] : null);
			// Only a click on a glyph toggles the group or the union.
			if (HitGlyph(item, pt.X))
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
				if (item.row == null && pt.X > item.level * itemHeight)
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
				int newRow = SelectedItems.Count > 0 ? (int)SelectedItems[0] : hotRow;
				int oldScrollY = -AutoScrollPosition.Y;
				if (e.KeyCode == Keys.Down)
				{
					newRow = Math.Min(Math.Max(newRow + 1, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.Up)
				{
					newRow = Math.Min(Math.Max(newRow - 1, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.Right)
				{
					// Right opens the group and steps onto its first child. Left steps up first
					// and then collapses the row it lands on. Expand ignores record rows.
					Expand(newRow, true, true);
					newRow = Math.Min(Math.Max(newRow + 1, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.Left)
				{
					newRow = Math.Min(Math.Max(newRow - 1, 0), Items.Count - 1);
					m_keyPress = true;
					Expand(newRow, false, true);
				}
				if (e.KeyCode == Keys.Home)
				{
					newRow = 0;
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.End)
				{
					newRow = Items.Count - 1;
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.PageDown)
				{
					// Moves by the visible row count minus the two spare rows. For example, a
					// height of 190 gives 12 - 2 = 10 rows.
					newRow = Math.Min(Math.Max(newRow + GetVisibleRowCount(Rectangle.Empty) - 2, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.PageUp)
				{
					newRow = Math.Min(Math.Max(newRow - GetVisibleRowCount(Rectangle.Empty) + 2, 0), Items.Count - 1);
					m_keyPress = true;
				}
				if (m_keyPress)
				{
					Deselect();
					Select(newRow, true);
					ScrollTo(hotRow = newRow, oldScrollY);
					OnHotRowChange();
				}
			}
			catch (Exception err) {Console.Error.WriteLine(err);}
		}

		public void Perform(ActionType actionType, EventArgs e)
		{
			if (actionType == ActionType.Reset)
			{
				capture = false;
				hotRow = -1;
				Cursor = Cursors.Default;
				return;
			}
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
					// The recorded text names the row, so the same row is dragged and shown
					// selected even when the list is grouped or scrolled otherwise than while
					// recording. Without a store or a match, the row under the pointer is used.
					DataRowView dragRow = dropDataStore != null ? dropDataStore.StringToDataRow(this, me is Teacher.MouseEventArgs ? ((Teacher.MouseEventArgs)me).param : null) : null;
					if (dragRow != null && !selection.Contains(dragRow.Row))
					{
						Deselect();
						Select(dragRow.Row);
					}
                    int newItem = HitTest(me.X, me.Y);
					GListViewItem item = (GListViewItem)(newItem > -1 && newItem < Items.Count ? Items[newItem] : null);
					if (dragRow == null && item != null)
					{
						dragRow = item.row;
					}
					if (dragRow != null)
					{
						teacherGlobal.dragedObject = CreateDragData(dragRow);
					}
					break;
					case ActionType.DragOver:
					Cursor = VCoreWnd.cursorDragCopy;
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
