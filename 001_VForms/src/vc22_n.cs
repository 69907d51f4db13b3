/*
 * Combines a group strip (vc22_e), a column header (vc22_b) and a list view (vc22_aa) into one
 * control. It cross-links them after construction and re-raises the list view's four events as its
 * own. Assigning sheet hands the table to all three children and then applies a layout saved under
 * fileName; disposing writes the layout back. Persistence goes through the nested class bb, whose
 * serialized properties read and fill the live header and list state via the static m_kgView, so
 * load and save set that field first. The column* methods rewrite header flags by column name and
 * repaint.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace V.Forms
{
    public class vc22_n : System.Windows.Forms.UserControl
    {
        // summaries
        public class bb
        {
            /// <summary>
            /// Static link to the control whose state the next serialization reads or fills. It is
            /// shared by all instances, so it holds whichever control last called load or save.
            /// </summary>
            internal static V.Forms.vc22_n m_kgView;

            // rows
            [System.Xml.Serialization.XmlIgnoreAttribute]
            public int[] expandedRows = null;
            // selected rows
            [System.Xml.Serialization.XmlIgnoreAttribute]
            public int[] selectedRows = null;

            // columnsInfo
            [System.Xml.Serialization.XmlElementAttribute("ColumnState")]
            public V.Forms.vc22_n.bb.bc[] XMLColumnState
            {
                get
                {
                    // Writes one bc per header entry in the current array order, so element order
                    // records column order along with id, visible, group and size. Any exception
                    // is logged and null is returned.
                    try
                    {
                        ArrayList value = new ArrayList();
                        if (m_kgView.m_gListViewHeader.m_columnsInfo != null)
                        {
                            foreach (V.Forms.vc22_b.bd columnInfo in m_kgView.m_gListViewHeader.m_columnsInfo)
                            {
                                value.Add(new V.Forms.vc22_n.bb.bc(columnInfo.id, columnInfo.visible, columnInfo.group, columnInfo.size));
                            }
                        }
                        return (V.Forms.vc22_n.bb.bc[])value.ToArray(typeof(V.Forms.vc22_n.bb.bc));
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    return null;
                }
                set
                {
                    try
                    {
                        // Entries are applied by position, up to the shorter of the saved and the
                        // current array. Deserializing therefore changes the header directly and
                        // does not wait for load() to run.
                        if ((value != null) && (m_kgView.m_gListViewHeader.m_columnsInfo != null))
                        {
                            for (int i = 0; (i < value.Length) && (i < m_kgView.m_gListViewHeader.m_columnsInfo.Length); i++)
                            {
                                // An id from 0 to length-1 rebinds this position to the saved id
                                // and to the sheet column with that index, which restores the
                                // saved order. Example: saved ids 2, 0, 1 put sheet column 2
                                // first. An out-of-range id keeps the current column but still
                                // takes the saved flags and size below.
                                if (((value[i].id > -1) && (value[i].id < m_kgView.m_gListViewHeader.m_columnsInfo.Length)))
                                {
                                    m_kgView.m_gListViewHeader.m_columnsInfo[i].id = value[i].id;
                                    m_kgView.m_gListViewHeader.m_columnsInfo[i].column = m_kgView.m_gListViewHeader.m_sheet.Columns[value[i].id];
                                }
                                m_kgView.m_gListViewHeader.m_columnsInfo[i].visible = value[i].visible;
                                m_kgView.m_gListViewHeader.m_columnsInfo[i].group = value[i].group;
                                m_kgView.m_gListViewHeader.m_columnsInfo[i].size = value[i].size;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }
                }
            }
            // indexes
            [System.Xml.Serialization.XmlElementAttribute("Expanded")]
            public int[] XMLExpanded
            {
                get
                {
                    try
                    {
                        ArrayList value = new ArrayList();
                        // Records the position of each expanded list item. Example: five items
                        // with items 1 and 3 expanded give [1, 3].
                        for (int i = 0; i < m_kgView.m_gListView.items.Count; i++)
                        {
                            if (((V.Forms.vc22_aa.ba)m_kgView.m_gListView.items[i]).expanded)
                            {
                                value.Add(i);
                            }
                        }
                        return (int[])value.ToArray(typeof(int));
                    }
                    catch (System.Exception ex)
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
            [System.Xml.Serialization.XmlElementAttribute("Selected")]
            public int[] XMLSelected
            {
                get
                {
                    try
                    {
                        // Converts the list view's selectedRows() result into an int array.
                        return (int[])m_kgView.m_gListView.selectedRows().ToArray(typeof(int));
                    }
                    catch (System.Exception ex)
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
            /// Serialized record of one header entry, written as the id, visible, group and size
            /// attributes of a ColumnState element. The public parameterless constructor lets
            /// XmlSerializer create it.
            /// </summary>
            public class bc
            {
                private int m_id = -1; // -1 if the id was not set, otherwise >= 0, column identifier as it is present in the header columns
                private bool m_visible = false; // true if the column is visible
                private bool m_group = false; // true if the column is grouped
                private float m_size = 0f; // size of the column

                // constructors
                public bc()
                {
                }
                public bc(int p_id, bool p_visible, bool p_group, float p_size)
                {
                    this.m_id = p_id;
                    this.m_visible = p_visible;
                    this.m_group = p_group;
                    this.m_size = p_size;
                }
                // id
                [System.Xml.Serialization.XmlAttributeAttribute("id")]
                public int id
                {
                    get
                    {
                        return m_id;
                    }
                    set
                    {
                        m_id = value;
                    }
                }
                // visible
                [System.Xml.Serialization.XmlAttributeAttribute("visible")]
                public bool visible
                {
                    get
                    {
                        return m_visible;
                    }
                    set
                    {
                        m_visible = value;
                    }
                }
                // group
                [System.Xml.Serialization.XmlAttributeAttribute("group")]
                public bool group
                {
                    get
                    {
                        return m_group;
                    }
                    set
                    {
                        m_group = value;
                    }
                }
                // size
                [System.Xml.Serialization.XmlAttributeAttribute("size")]
                public float size
                {
                    get
                    {
                        return m_size;
                    }
                    set
                    {
                        m_size = value;
                    }
                }
            }
        }
        // dele
        private System.EventHandler m_cEvent1 = null;
        /// <summary>
        /// Explicit add and remove over the private delegate field; vhndl_outViewSubmit raises it
        /// with this control as sender.
        /// </summary>
        public event System.EventHandler outViewSubmit
        {
            add
            {
                m_cEvent1 += value;
            }
            remove
            {
                m_cEvent1 -= value;
            }
        }
        // vhndl
        public void vhndl_outViewSubmit()
        {
            // Handlers run only when at least one is attached.
            if (m_cEvent1 != null)
            {
                m_cEvent1(this, System.EventArgs.Empty);
            }
        }
        // dele
        private System.EventHandler m_cEvent2 = null;
        public event System.EventHandler outViewSubmitDrop
        {
            add
            {
                m_cEvent2 += value;
            }
            remove
            {
                m_cEvent2 -= value;
            }
        }
        // vhndl
        public void vhndl_outViewSubmitDrop()
        {
            if (m_cEvent2 != null)
            {
                m_cEvent2(this, System.EventArgs.Empty);
            }
        }
        // dele
        private System.EventHandler m_cEvent3 = null;
        public event System.EventHandler inViewSubmit
        {
            add
            {
                m_cEvent3 += value;
            }
            remove
            {
                m_cEvent3 -= value;
            }
        }
        // vhndl
        public void vhndl_inViewSubmit(System.Data.DataRow p_dataRow)
        {
            // The row itself is passed as sender, so handlers receive the DataRow, or null,
            // instead of this control.
            if (m_cEvent3 != null)
            {
                m_cEvent3(p_dataRow, System.EventArgs.Empty);
            }
        }
        // dele
        private System.EventHandler m_cEvent4 = null;
        public event System.EventHandler inViewSubmitDrop
        {
            add
            {
                m_cEvent4 += value;
            }
            remove
            {
                m_cEvent4 -= value;
            }
        }
        // vhndl
        public void vhndl_inViewSubmitDrop(object p_sender)
        {
            // Forwards whatever sender the list view's drop event carried.
            if (m_cEvent4 != null)
            {
                m_cEvent4(p_sender, System.EventArgs.Empty);
            }
        }

        private System.ComponentModel.Container components = null; // required designer variable
        private Panel m_pViewsPanel = null; // default views panel
        private vc22_e m_gListViewGroup = null; // list of grouped columns
        private vc22_aa m_gListView = null; // list of available columns/values
        private vc22_b m_gListViewHeader = null; // list of available columns
        private DataTable value_sheet = null; // sheet assigned to the this class, see sheet
        private string value_fileName = String.Empty; // name and path of the file in which the layout is saved (see load() and save())

        // constructor
        public vc22_n()
        {
            // Creates the children with all cross references null; the calls below link them and
            // only work after this.
            InitializeComponent();

            // set list references to each other
            m_gListViewHeader.setListViewGroup(m_gListViewGroup);
            // The header knows the group strip and the list, the list knows the header, and the
            // group strip knows both. Dispose undoes each of these links.
            m_gListView.setListViewHeader(m_gListViewHeader);
            m_gListViewGroup.listViewHeader = m_gListViewHeader;
            m_gListViewHeader.setListView(m_gListView);
            m_gListViewGroup.listView = m_gListView;

            // set listener
            m_gListView.listSubmit += new System.EventHandler(listSubmitEvent); ;
            // Together with the listSubmit line above, maps each list view event to one outer
            // event: listSubmit to outViewSubmit, listSubmitStrong to inViewSubmit,
            // listSubmitRecord to outViewSubmitDrop and listSubmitDrop to inViewSubmitDrop.
            m_gListView.listSubmitStrong += new System.EventHandler(listSubmitStrongEvent);
            m_gListView.listSubmitRecord += new System.EventHandler(listSubmitRecordEvent);
            m_gListView.listSubmitDrop += new System.EventHandler(listSubmitDropEvent);
        }

        // dispose
        protected override void Dispose(bool disposing)
        {
            // A nonempty row filter is cleared and the tree rebuilt before save() reads the list
            // state. The links, listeners and sheet are removed only after save(), while
            // everything it reads is still connected.
            if (disposing)
            {
                // clear filter
                if ((sheetsVisible != null) && (sheetsVisible.RowFilter != null) && (sheetsVisible.RowFilter.Length > 0))
                {
                    sheetsVisible.RowFilter = string.Empty;
                    nodesResetTreeByList();
                }
                // Save the layout of the control
                save();

                // remove listener
                m_gListView.listSubmit -= new System.EventHandler(listSubmitEvent); ;
                // Removing with a new delegate works because delegates compare equal by target and
                // method.
                m_gListView.listSubmitStrong -= new System.EventHandler(listSubmitStrongEvent);
                m_gListView.listSubmitRecord -= new System.EventHandler(listSubmitRecordEvent);
                m_gListView.listSubmitDrop -= new System.EventHandler(listSubmitDropEvent);

                // reset list references
                m_gListViewGroup.listViewHeader = null;
                m_gListView.setListViewHeader(null);
                m_gListViewGroup.listView = null;
                m_gListViewHeader.setListView(null);
                m_gListViewHeader.setListViewGroup(null);
                
                // clear sheet
                sheet = null;

                // release resources
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        // properties
        // hideVariablesAndValues
        public bool hideVariablesAndValues
        {
            get
            {
                // Reports false before the list view exists; setting is ignored then.
                if (m_gListView == null)
                {
                    return default(bool);
                }
                return m_gListView.hideVariablesAndValues;
            }
            set
            {
                if (m_gListView != null)
                {
                    m_gListView.hideVariablesAndValues = value;
                }
            }
        }
        // fileName
        public string fileName
        {
            get
            {
                return value_fileName;
            }
            set
            {
                value_fileName = value;
            }
        }
        // sheet
        public DataTable sheet
        {
            get
            {
                return value_sheet;
            }
            set
            {
                if (value_sheet == value)
                {
                    return;
                }
                // Assigning the same table again does nothing, not even a reload of the layout.
                if ((value_sheet = value) != null)
                {
                    // Limits the default view to added, modified-current and unchanged rows, so
                    // deleted rows drop out of sheetsVisible.
                    value_sheet.DefaultView.RowStateFilter = DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Unchanged;
                }
                // The chained assignment sets the header first, then the group strip, then the
                // list view, all to the same table, null included.
                m_gListView.sheet = m_gListViewGroup.sheet = m_gListViewHeader.sheet = value_sheet;
                // The saved layout is applied right away. fileName therefore has to be set before
                // sheet for the layout to take effect on assignment.
                load();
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
        // columnsShown
        public object[] columnsShown
        { // variable names
            get
            {
                return m_gListView.columnsShown();
            }
        }
        // variablesAll
        public object[] variablesAll
        { // all variable names
            get
            {
                return m_gListView.variablesAll();
            }
        }
        // itemListView
        public vc22_aa itemListView
        {
            get
            {
                return m_gListView;
            }
        }

        // initialisation and setter
        // InitializeComponent
        private void InitializeComponent()
        {
            m_gListViewGroup = new vc22_e();
            m_pViewsPanel = new Panel();
            m_gListView = new vc22_aa();
            m_gListViewHeader = new vc22_b();
            m_pViewsPanel.SuspendLayout();
            SuspendLayout();
            // m_gListViewGroup
            m_gListViewGroup.AllowDrop = true;
            m_gListViewGroup.Dock = DockStyle.Top;
            m_gListViewGroup.listViewHeader = null;
            m_gListViewGroup.columnsIndex_Mouse = -1;
            m_gListViewGroup.listView = null;
            m_gListViewGroup.Location = new System.Drawing.Point(0, 0);
            m_gListViewGroup.Name = "m_gListViewGroup";
            m_gListViewGroup.Size = new System.Drawing.Size(150, 57);
            m_gListViewGroup.TabIndex = 0;
            m_gListViewGroup.sheet = null;
            // m_pViewsPanel
            m_pViewsPanel.Controls.Add(m_gListView);
            m_pViewsPanel.Controls.Add(m_gListViewHeader);
            m_pViewsPanel.Dock = DockStyle.Fill;
            m_pViewsPanel.Location = new System.Drawing.Point(0, 57);
            m_pViewsPanel.Name = "panel1";
            m_pViewsPanel.Size = new System.Drawing.Size(150, 93);
            m_pViewsPanel.TabIndex = 1;
            // m_gListView
            m_gListView.AutoScroll = true;
            m_gListView.BackColor = System.Drawing.SystemColors.Window;
            m_gListView.Dock = DockStyle.Fill;
            m_gListView.setListViewHeader(null);
            m_gListView.m_listViewIndexMouseOver = -1;
            m_gListView.Location = new System.Drawing.Point(0, 19);
            m_gListView.Name = "m_gListView";
            m_gListView.Size = new System.Drawing.Size(150, 74);
            m_gListView.TabIndex = 1;
            m_gListView.sheet = null;
            // m_gListViewHeader
            m_gListViewHeader.AllowDrop = true;
            m_gListViewHeader.Dock = DockStyle.Top;
            m_gListViewHeader.setListViewGroup(null);
            m_gListViewHeader.m_listViewColumnDivideIndex = -1;
            m_gListViewHeader.setListView(null);
            m_gListViewHeader.Location = new System.Drawing.Point(0, 0);
            m_gListViewHeader.Name = "m_gListViewHeader";
            m_gListViewHeader.Size = new System.Drawing.Size(150, 19);
            m_gListViewHeader.TabIndex = 0;
            m_gListViewHeader.sheet = null;
            // GListViewControl
            this.Controls.Add(m_pViewsPanel);
            this.Controls.Add(m_gListViewGroup);
            this.Name = "GListViewControl";
            m_pViewsPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        // load the settings of the layout for this object (can only load layouts that use the same headers)
        public void load()
        {
            try
            {
                // Nothing happens without a file name or when the file does not exist.
                if ((fileName.Length > 0) && System.IO.File.Exists(fileName))
                {
                    vc22_n.bb.m_kgView = this;
                    // bb.bc is passed as an extra known type. bb's properties, not its fields,
                    // move the data, so the static link is set on the line above before any of
                    // them run.
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(V.Forms.vc22_n.bb), new System.Type[] { typeof(V.Forms.vc22_n.bb.bc) });
                    System.IO.TextReader reader = new System.IO.StreamReader(fileName, System.Text.Encoding.UTF8);
                    V.Forms.vc22_n.bb summary = null;
                    try
                    {
                        // Deserializing already writes the column state into the header through
                        // XMLColumnState. Expanded and selected positions are only kept in the
                        // summary. A failure is logged and leaves summary null.
                        summary = (V.Forms.vc22_n.bb)serializer.Deserialize(reader);
                    }
                    catch (System.Exception e)
                    {
                        Console.Error.WriteLine(e);
                    }
                    finally
                    {
                        // The reader is closed whether or not parsing succeeded.
                        reader.Close();
                    }

                    // corrects wrong paintings after loading the layout
                    m_gListViewGroup.Height += 1;
                    // On the group strip, the height change raises Resize, whose handler
                    // recomputes the height from the number of grouped columns and repaints.
                    m_gListViewHeader.Height += 1;

                    // Recalculated before expanding and selecting, because the saved positions
                    // index the list items built from the restored columns.
                    m_gListView.nodesRecalculate();

                    if (summary != null)
                    {
                        // expand
                        if (summary.expandedRows != null)
                        {
                            foreach (int i in summary.expandedRows)
                            {
                                m_gListView.expand(i, true, true);
                            }
                        }
                        // select
                        if (summary.selectedRows != null)
                        {
                            foreach (int i in summary.selectedRows)
                            {
                                m_gListView.selectedSet(i, true);
                            }
                        }
                    }
                    // done
                    Invalidate(true);
                    // outViewSubmit is raised whenever the file exists, even if parsing failed.
                    vhndl_outViewSubmit();
                }
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
        // save the settings of the layout for this object (can only save layouts that use the same headers)
        public void save()
        {
            try
            {
                // Unlike load(), the file need not exist yet; only an empty name skips saving.
                if (fileName.Length > 0)
                {
                    vc22_n.bb.m_kgView = this;
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(V.Forms.vc22_n.bb), new System.Type[] { typeof(V.Forms.vc22_n.bb.bc) });
                    // The file is overwritten (append is false) in UTF-8. A failure to open it is
                    // caught by the outer handler.
                    System.IO.TextWriter writer = new System.IO.StreamWriter(fileName, false, System.Text.Encoding.UTF8);
                    try
                    {
                        // A fresh bb is enough: while serializing, its getters pull column state,
                        // expanded rows and selected rows from m_kgView.
                        serializer.Serialize(writer, new V.Forms.vc22_n.bb());
                        writer.Flush();
                    }
                    catch (System.Exception e)
                    {
                        Console.Error.WriteLine(e);
                    }
                    finally
                    {
                        writer.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
        // nodesExpandAll
        public void nodesExpandAll()
        {
            m_gListView.nodesExpandAll();
        }
        // nodesCollapseAll
        public void nodesCollapseAll()
        {
            m_gListView.nodesCollapseAll();
        }
        // nodesResetTreeByList
        public void nodesResetTreeByList()
        {
            try
            {
                // Appends null and then every row from columnsShown() to the list view's
                // m_sheetView before it rebuilds the tree. vc22_e's drop handler uses the same
                // sequence.
                m_gListView.m_sheetView.Add(null);
                foreach (DataRow drow in m_gListView.columnsShown())
                {
                    m_gListView.m_sheetView.Add(drow);
                }
                m_gListView.nodesResetTreeByList();
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
        // nodesRecalculate
        public void nodesRecalculate()
        {
            m_gListView.nodesRecalculate();
        }
        // rowAdd
        public void rowAdd(System.Data.DataRow p_dRow)
        {
            m_gListView.rowAdd(p_dRow);
        }

        // columnShow (look for column and show it, configures sequence of columns in view, if all params equals simple null this will hide all columns – otherwise will first hide all columns then show only these which have the specified value)
        public void columnShow(params string[] param)
        {
            try
            {
                // hide all
                foreach (vc22_b.bd columnInfo in m_gListViewHeader.m_columnsInfo)
                {
                    // Every column is hidden first, so columns not named stay hidden.
                    columnInfo.visible = false;
                }
                // show configured
                if (param != null)
                {
                    // Names are matched in argument order using String.CompareTo, which compares
                    // under the current culture. Each match is shown at the next sequence
                    // position, and unmatched names take no position. Example: ("B", "X", "A")
                    // with no column X puts B at 0 and A at 1. A null or empty argument list
                    // leaves all columns hidden.
                    int next = 0;
                    foreach (string p in param)
                    {
                        foreach (vc22_b.bd columnInfo in m_gListViewHeader.m_columnsInfo)
                        {
                            if (columnInfo.column.ColumnName.CompareTo(p) == 0)
                            {
                                columnInfo.visible = true;
                                m_gListViewHeader.columnSequenceSet(columnInfo.id, next++);
                                // Stops at the first match, so each name fills at most one
                                // position.
                                break;
                            }
                        }
                    }
                }
                this.Invalidate(true);
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        // columnSetUp (group the columns named in next in the given order and set the prefix)
        public void columnSetUp(string m_prefixdref, params string[] next)
        {
            try
            {
                // unset all
                foreach (vc22_b.bd columnInfo in m_gListViewHeader.m_columnsInfo)
                {
                    // Every group flag is cleared first, but the visibility of columns that lose
                    // their group flag is left as it was.
                    columnInfo.group = false;
                }
                // set some
                if (next != null)
                {
                    // Named columns are grouped and hidden from the list, and they take sequence
                    // positions 0, 1 and so on in argument order. Names without a match are
                    // skipped.
                    int index = 0;
                    foreach (string p in next)
                    {
                        foreach (vc22_b.bd columnInfo in m_gListViewHeader.m_columnsInfo)
                        {
                            if (columnInfo.column.ColumnName.CompareTo(p) == 0)
                            {
                                columnInfo.group = true;
                                columnInfo.visible = false;
                                m_gListViewHeader.columnSequenceSet(columnInfo.id, index++);
                                break;
                            }
                        }
                    }
                }
                // The height changes make the group strip resize for the new number of grouped
                // columns. The prefix is handed to the list view before it recalculates.
                m_gListViewGroup.Height += 1;
                m_gListViewHeader.Height += 1;
                m_gListView.setPrefix(m_prefixdref);
                m_gListView.nodesRecalculate();
                this.Invalidate(true);
                // Subscribers are told only after the new grouping is in place.
                vhndl_outViewSubmit();
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        // columnTranslate (look for all column matches specified in param and mark them for translation)
        public void columnTranslate(params string[] param)
        {
            try
            {
                // unset all
                foreach (vc22_b.bd columnInfo in m_gListViewHeader.m_columnsInfo)
                {
                    // Every translate flag is cleared first; order and visibility are not touched.
                    columnInfo.translate = false;
                }
                // set some
                if (param != null)
                {
                    foreach (string p in param)
                    {
                        foreach (vc22_b.bd columnInfo in m_gListViewHeader.m_columnsInfo)
                        {
                            // There is no break here, unlike in columnShow and columnSetUp, so
                            // every entry whose column name matches is marked.
                            if (columnInfo.column.ColumnName.CompareTo(p) == 0)
                            {
                                columnInfo.translate = true;
                            }
                        }
                    }
                }
                this.Invalidate(true);
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        // listSubmitEvent
        private void listSubmitEvent(object sender, System.EventArgs e)
        {
            vhndl_outViewSubmit();
        }
        // listSubmitStrongEvent
        private void listSubmitStrongEvent(object sender, System.EventArgs e)
        {
            // The as cast gives null when the sender is not a DataRow, and inViewSubmit then fires
            // with a null sender.
            vhndl_inViewSubmit(sender as DataRow);
        }
        // listSubmitRecordEvent
        private void listSubmitRecordEvent(object sender, System.EventArgs e)
        {
            vhndl_outViewSubmitDrop();
        }
        // listSubmitDropEvent
        private void listSubmitDropEvent(object sender, System.EventArgs e)
        {
            // The list view's original sender is passed through unchanged.
            vhndl_inViewSubmitDrop(sender);
        }
    }
}
