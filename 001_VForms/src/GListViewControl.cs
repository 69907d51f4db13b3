/*
 * Combines a group bar, a column header and a row list into one control, links the three to each
 * other and to a single DataTable, and re-raises the list's events as its own. Column layout,
 * expanded items and selection are written to an XML file named by StateFile and read back from
 * it. Assigning Table hands the table to all three children and then calls LoadState. Dispose
 * clears any row filter, regroups and calls SaveState before it unhooks events and breaks the
 * links between children. Each column operation first resets one flag on every column, then sets
 * it on columns whose names match.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;

namespace V.Forms
{
    public class GListViewControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Forwards to the inner list; reads false and ignores writes while that list is null.
        /// </summary>
        [Browsable(false)]
        public bool bDragDrop
        {
            get 
            {
                if(m_gListView == null)
                    return false;
                return m_gListView.bDragDrop;
            }
            set 
            {
                if(m_gListView != null)
                    m_gListView.bDragDrop = value;
            }
        }

        /// <summary>
        /// An empty path turns persistence off: LoadState and SaveState both check Length &gt; 0
        /// and do nothing.
        /// </summary>
        private string m_stateFile = "";
        [Browsable(false)]
        public string StateFile { get { return m_stateFile; } set { m_stateFile = value; } }

        #region xml coding
        /// <summary>
        /// The shape written to and read from the state file. Its getters read live data from the
        /// static control when serializing. The column setter writes straight into the header's
        /// ColumnsInfo while deserializing, but the Expanded and Selected setters only store arrays
        /// for LoadState to apply after it regroups.
        /// </summary>
        public class GListViewState
        {
            public class ColumnState
            {
                private int m_id = -1;
                [XmlAttribute("id")]
                    public int id { set { m_id = value; } get{ return m_id; } }
                
                private bool m_visible = false;
                [XmlAttribute("visible")]
                    public bool visible { set { m_visible = value; } get { return m_visible; } }
                
                private bool m_group = false;
                [XmlAttribute("group")]
                    public bool group { set { m_group = value; } get { return m_group; } }
                
                private float m_size = 0;
                [XmlAttribute("size")]
                    public float size { set { m_size = value; } get { return m_size; } }
                
                public ColumnState() {}
                public ColumnState(int _id, bool _visible, bool _group, float _size)
                {
                    m_id = _id; m_visible = _visible; m_group = _group; m_size = _size;
                }
            }
            /// <summary>
            /// One static field for all instances, so it must point at the right control just
            /// before each Serialize or Deserialize call; LoadState and SaveState set it first.
            /// </summary>
            internal static GListViewControl control = null;
            [XmlElement("ColumnState")]
            public ColumnState[] XMLColumnState
            {
                get 
                {
                    ColumnState[] states = null;
                    try
                    {
                        ArrayList list = new ArrayList();
                        // A null ColumnsInfo yields an empty array; any exception is logged and
                        // null is returned, so no ColumnState elements are written.
                        if(control.m_gListViewHeader.ColumnsInfo != null)
                            foreach(GListViewHeader.ColumnInfo column in control.m_gListViewHeader.ColumnsInfo)
                              list.Add(new ColumnState(column.id, column.visible, column.group, column.size));
                        states = (ColumnState[])list.ToArray(typeof(ColumnState));
                    }catch(Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    return states;
                }
                set
                {
                    try
                    {
                        // Entries are matched to columns by position, and the loop stops at the
                        // shorter array. For example, a file with 5 states and a header with 3
                        // columns applies only the first 3.
                        if(value != null && control.m_gListViewHeader.ColumnsInfo != null)
                            for(int i=0; i<value.Length && i<control.m_gListViewHeader.ColumnsInfo.Length; i++)
                            {
                                // An id outside 0..Length-1 leaves the column's current id and
                                // DataColumn binding alone. Its visible, group and size values
                                // below are still applied.
                                if(value[i].id > -1 && value[i].id < control.m_gListViewHeader.ColumnsInfo.Length)
                                {
                                    control.m_gListViewHeader.ColumnsInfo[i].id = value[i].id;
                                    control.m_gListViewHeader.ColumnsInfo[i].column = control.m_gListViewHeader.Table.Columns[value[i].id];
                                }
                                control.m_gListViewHeader.ColumnsInfo[i].visible = value[i].visible;
                                control.m_gListViewHeader.ColumnsInfo[i].group = value[i].group;
                                control.m_gListViewHeader.ColumnsInfo[i].size = value[i].size;
                            }
                    }catch(Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }
                }
            }
            [XmlElement("Expanded")]
            public int[] XMLExpanded
            {
                get
                {
                    try
                    {
                        ArrayList expandedArray = new ArrayList();
                        // Stores positions in the current item list, not row keys. They only point
                        // at the same items if LoadState rebuilds the same grouped layout before
                        // expanding them.
                        for(int i=0; i<control.m_gListView.Items.Count; i++)
                        {
                            GListView.GListViewItem item = (GListView.GListViewItem)control.m_gListView.Items[i];
                            if(item.expanded)
                                expandedArray.Add(i);
                        }
                        return (int[])expandedArray.ToArray(typeof(int));
                    }catch(Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    return null;
                }
                set
                {
                    expandedRows = value;
                }
            }
            /// <summary>
            /// Filled only during deserialization; the XMLExpanded getter never reads it.
            /// </summary>
            public int[] expandedRows;
            [XmlElement("Selected")]
            public int[] XMLSelected
            {
                get
                {
                    try
                    {
                        // ArrayList.ToArray(typeof(int)) throws if any element is not an int. The
                        // exception is logged and null is returned, so no Selected elements are
                        // written.
                        return (int[])control.m_gListView.SelectedItems.ToArray(typeof(int));
                    }catch(Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    return null;
                }
                set
                {
                    selectedRows = value;
                }
            }
            /// <summary>
            /// Filled only during deserialization and consumed by LoadState.
            /// </summary>
            public int[] selectedRows;
        }
        #endregion

        #region child controls
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Panel panel1;
        private GListViewGroup m_gListViewGroup;
        private GListView m_gListView;
        private GListViewHeader m_gListViewHeader;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Order matters here. The filter is cleared and the list regrouped before SaveState,
            // so the saved item positions describe the unfiltered layout. Saving must also come
            // before the Header and List links are cleared, because the state getters read through
            // them.
            if( disposing )
            {
                if(TableView != null && TableView.RowFilter != null && TableView.RowFilter.Length > 0)
                {
                    TableView.RowFilter = "";
                    UpdateGroup();
                }
                SaveState();
                
                m_gListView.AcceptChanges -= new EventHandler(_gListView_AcceptChanges);
                m_gListView.InitNewRecord -= new EventHandler(_gListView_InitNewRecord);
                m_gListView.HotRowChange -= new EventHandler(_gListView_HotRowChange);
                m_gListView.RowDoubleClick -= new EventHandler(_gListView_RowDoubleClick);

                m_gListViewGroup.List = null;
                m_gListViewHeader.List = null;
                m_gListViewGroup.Header = null;
                m_gListView.Header = null;
                m_gListViewHeader.Group = null;
                // Goes through the Table setter, which passes null to the children and calls
                // LoadState once more.
                Table = null;

                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// The group bar docks at the top, and the panel fills the rest. Inside the panel the
        /// header docks at the top and the list fills the space below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_gListViewGroup = new V.Forms.GListViewGroup();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_gListView = new V.Forms.GListView();
            this.m_gListViewHeader = new V.Forms.GListViewHeader();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_gListViewGroup
            // 
            this.m_gListViewGroup.AllowDrop = true;
            this.m_gListViewGroup.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_gListViewGroup.Header = null;
            this.m_gListViewGroup.HotColumn = -1;
            this.m_gListViewGroup.List = null;
            this.m_gListViewGroup.Location = new System.Drawing.Point(0, 0);
            this.m_gListViewGroup.Name = "m_gListViewGroup";
            this.m_gListViewGroup.Size = new System.Drawing.Size(150, 57);
            this.m_gListViewGroup.TabIndex = 0;
            this.m_gListViewGroup.Table = null;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_gListView);
            this.panel1.Controls.Add(this.m_gListViewHeader);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 57);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(150, 93);
            this.panel1.TabIndex = 1;
            // 
            // m_gListView
            // 
            this.m_gListView.AutoScroll = true;
            this.m_gListView.BackColor = System.Drawing.SystemColors.Window;
            this.m_gListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_gListView.Header = null;
            this.m_gListView.HotRow = -1;
            this.m_gListView.Location = new System.Drawing.Point(0, 19);
            this.m_gListView.Name = "m_gListView";
            this.m_gListView.Size = new System.Drawing.Size(150, 74);
            this.m_gListView.TabIndex = 1;
            this.m_gListView.Table = null;
            // 
            // m_gListViewHeader
            // 
            this.m_gListViewHeader.AllowDrop = true;
            this.m_gListViewHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_gListViewHeader.Group = null;
            this.m_gListViewHeader.HotColumn = -1;
            this.m_gListViewHeader.List = null;
            this.m_gListViewHeader.Location = new System.Drawing.Point(0, 0);
            this.m_gListViewHeader.Name = "m_gListViewHeader";
            this.m_gListViewHeader.Size = new System.Drawing.Size(150, 19);
            this.m_gListViewHeader.TabIndex = 0;
            this.m_gListViewHeader.Table = null;
            // 
            // GListViewControl
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.m_gListViewGroup);
            this.Name = "GListViewControl";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        
        [Browsable(false)]
        public DataTable Table { get { return m_table; } 
            set
            {
                // Assigning the same table again returns here, so the children are not reset and
                // state is not reloaded.
                if(m_table == value)
					return;

                // CurrentRows keeps unchanged, added and modified rows in the default view and
                // drops deleted ones.
                if((m_table = value) != null)
                    m_table.DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
				m_gListView.Table = m_gListViewGroup.Table = m_gListViewHeader.Table = m_table;
				// Runs for a null table too; only the StateFile checks inside LoadState stop it.
				LoadState();
            }
        }
        /// <summary>
        /// Null until a table is assigned.
        /// </summary>
        [Browsable(false)]
        public DataView TableView { get { return (Table == null) ? null : Table.DefaultView; }}
        [Browsable(false)]
        public object[] Seletion { get { return m_gListView.Selection; } }
        [Browsable(false)]
        public object[] HotSeletion { get { return m_gListView.HotSelection; } }

		[Browsable(false)]
		public GListView listView { get { return m_gListView; }}
        private DataTable m_table = null;


		/// <summary>
		/// The children must be linked both ways before any Table is assigned, because the list,
		/// header and group bar use each other's references.
		/// </summary>
		public GListViewControl()
		{ 
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
			m_gListViewHeader.Group = m_gListViewGroup;
			m_gListView.Header = m_gListViewHeader;
			m_gListViewGroup.Header = m_gListViewHeader;
			m_gListViewHeader.List = m_gListView;
			m_gListViewGroup.List = m_gListView;

            m_gListView.HotRowChange += new EventHandler(_gListView_HotRowChange);
            m_gListView.InitNewRecord += new EventHandler(_gListView_InitNewRecord);
            m_gListView.AcceptChanges += new EventHandler(_gListView_AcceptChanges);
            m_gListView.RowDoubleClick += new EventHandler(_gListView_RowDoubleClick);
		}
        public void LoadState()
        {
            try
            {
                // Without an existing file nothing happens, not even a regroup.
                if(StateFile.Length > 0 && File.Exists(StateFile))
                {
                    GListViewState.control = this;
                    // ColumnState is passed as an extra known type for the nested array.
                    XmlSerializer s = new XmlSerializer(typeof(GListViewState), new System.Type[]{typeof(GListViewState.ColumnState)});
                    TextReader r = new StreamReader(StateFile, Encoding.UTF8);
                    GListViewState state = null;
                    try
                    {
                        // On a parse error, state stays null and is logged, but the grouping below
                        // still runs.
                        state = (GListViewState)s.Deserialize(r);
                    }catch(Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }finally
                    {
                        r.Close();
                    }

                    // Same resize-then-Group sequence that GroupBy uses.
                    m_gListViewGroup.Height += 1;
                    m_gListViewHeader.Height += 1;
                    // Grouping must come first, because the saved expanded and selected values are
                    // positions in the grouped item list.
                    m_gListView.Group();
                    if(state != null)
                    {
                        if(state.expandedRows != null)
                            foreach(int row in state.expandedRows)
                                m_gListView.Expand(row, true, true);
                        if(state.selectedRows != null)
                            foreach(int row in state.selectedRows)
                                m_gListView.Select(row, true);
                    }
                    Invalidate(true);
                    // Raised once the restored selection is in place.
                    OnHotRowChange();
                }
            }catch(Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
        public void SaveState()
        {
            try
            {
                if(StateFile.Length > 0)
                {
                    GListViewState.control = this;
                    XmlSerializer s = new XmlSerializer(typeof(GListViewState), new System.Type[]{typeof(GListViewState.ColumnState)});
                    // Passing false overwrites any existing file.
                    TextWriter w = new StreamWriter(StateFile, false, Encoding.UTF8);
                    try
                    {
                        // An empty instance is enough: every value is pulled from the static
                        // control through the getters while serializing.
                        s.Serialize(w, new GListViewState());
                    }catch(Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }finally
                    {
                        w.Close();
                    }

                }
            }catch(Exception ex)
            {
                Console.Error.WriteLine(ex);
            }

        }
        public void DeleteSelected()
        {
            m_gListView.DeleteSelected();
        }
        public void NewRecord()
        {
            m_gListView.NewRecord();
        }
        public void UpdateGroup()
        {
            try
            {
                // Queues a null entry followed by every selected row before UpdateGroup runs. Any
                // exception, such as a null Selection, is logged rather than thrown.
                m_gListView.UpdateItems.Add(null);
                foreach(DataRow row in m_gListView.Selection)
                    m_gListView.UpdateItems.Add(row);
                m_gListView.UpdateGroup();
            }catch(Exception ex){Console.Error.WriteLine(ex);}
        }
        public void Group()
        {
            m_gListView.Group();
        }
        public void SelectRow(DataRow row)
        {
            m_gListView.Select(row);
        }
        /// <summary>
        /// Every column is hidden first, so columns not named here stay hidden, and a null or empty
        /// argument list hides them all. Names are compared with culture-aware, case-sensitive
        /// CompareTo. Unknown names are ignored.
        /// </summary>
        public void ShowCollumns(params string[] columns)
        {
            try
            {
                foreach(GListViewHeader.ColumnInfo ci in m_gListViewHeader.ColumnsInfo)
                    ci.visible = false;
                if(columns != null)
                    foreach(string text in columns)
                        foreach(GListViewHeader.ColumnInfo ci in m_gListViewHeader.ColumnsInfo)
                            if(ci.column.ColumnName.CompareTo(text) == 0)
                            {
                                ci.visible = true;
                            }
                Invalidate(true);
            }catch(Exception ex){Console.Error.WriteLine(ex);}
        }
        /// <summary>
        /// Previous grouping is cleared for all columns, and each newly grouped column is also
        /// hidden. Columns that are no longer grouped keep whatever visibility they had. A null
        /// ColumnsInfo throws into the catch and is only logged.
        /// </summary>
        public void GroupBy(params string[] columns)
        {
            try
            {
                foreach(GListViewHeader.ColumnInfo ci in m_gListViewHeader.ColumnsInfo)
                    ci.group = false;
                if(columns != null)
                    foreach(string text in columns)
                        foreach(GListViewHeader.ColumnInfo ci in m_gListViewHeader.ColumnsInfo)
                            if(ci.column.ColumnName.CompareTo(text) == 0)
                            {
                                ci.group = true;
                                ci.visible = false;
                            }
                m_gListViewGroup.Height += 1;
                m_gListViewHeader.Height += 1;
                m_gListView.Group();
                Invalidate(true);
                OnHotRowChange();
            }catch(Exception ex){Console.Error.WriteLine(ex);}
        }
		/// <summary>
		/// Same clear-then-match pattern as ShowCollumns, applied to the translate flag.
		/// </summary>
		public void TranslateCollumns(params string[] columns)
		{
			try
			{
				foreach(GListViewHeader.ColumnInfo ci in m_gListViewHeader.ColumnsInfo)
					ci.translate = false;
				if(columns != null)
					foreach(string text in columns)
						foreach(GListViewHeader.ColumnInfo ci in m_gListViewHeader.ColumnsInfo)
							if(ci.column.ColumnName.CompareTo(text) == 0)
							{
								ci.translate = true;
							}
				Invalidate(true);
			}catch(Exception ex){Console.Error.WriteLine(ex);}
		}
        /// <summary>
        /// Raised after the list's hot row changes, and also after LoadState and GroupBy.
        /// </summary>
        public event EventHandler HotRowChange;
        public void OnHotRowChange()
        {
            if(HotRowChange != null)
                HotRowChange(this, EventArgs.Empty);
        }
        public event EventHandler AcceptChanges;
        public void OnAcceptChanges()
        {
            if(AcceptChanges != null)
                AcceptChanges(this, EventArgs.Empty);
        }
        public event EventHandler InitNewRecord;
        /// <summary>
        /// The new row is passed as the sender, so handlers must cast sender to DataRow.
        /// </summary>
        public void OnInitNewRecord(DataRow row)
        {
            if(InitNewRecord != null)
                InitNewRecord(row, EventArgs.Empty);
        }
        public event EventHandler RowDoubleClick;
        /// <summary>
        /// Passes on the sender the list supplied instead of this control.
        /// </summary>
        public void OnRowDoubleClick(object sender)
        {
            if(RowDoubleClick != null)
                RowDoubleClick(sender, EventArgs.Empty);
        }
        private void _gListView_HotRowChange(object sender, EventArgs e)
        {
            OnHotRowChange();
        }
        private void _gListView_InitNewRecord(object sender, EventArgs e)
        {
            // A sender that is not a DataRow reaches handlers as null.
            OnInitNewRecord(sender as DataRow);
        }
        private void _gListView_AcceptChanges(object sender, EventArgs e)
        {
            OnAcceptChanges();
        }
        private void _gListView_RowDoubleClick(object sender, EventArgs e)
        {
            OnRowDoubleClick(sender);
        }
	}
}
