/*
 * Hosts a diagram window: a collapsible side panel with a tree of controller elements and a
 * property panel, next to a diagram drawn between an X and a Y axis, with a toolbar above. The
 * element tree is rebuilt from the flat, level-tagged list that the VCoreAPI tview_ calls report.
 * Selection and visibility changes go back to the core through those same calls. Redraws, property
 * refreshes, tree rebuilds and closing are driven by the core's update flags, read when
 * VToolStripRenderer raises UpdateUI. Window position, splitter distance and group-box heights
 * live in static fields, so they carry from one form instance to the next, and a nested
 * PrintDocument prints the diagram with its axes, a license line and a colour legend.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace V.Forms
{
	// shortcut "f10" - "collapse/expand"

	public partial class DiagramForm: VShortcutManager, Teacher.VIPerformAction, VIShortcut
	{
        /// <summary>
        /// Static events on VToolStripRenderer and the global language object keep a reference to
        /// this form until it unsubscribes, so they are removed here to stop a disposed form from
        /// staying reachable and being called. A failure while unsubscribing is only logged, so the
        /// container and the base disposal still run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    VToolStripRenderer.UpdateUI -= _updateUI;
                    VToolStripRenderer.ChangeRenderer -= _ChangeRenderer;
                    Language.languageGlobal.PostChangeLanguage -= _PostChangeLanguage;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }

                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private VAxesInfoControl m_axesInfoControl;
        /// <summary>
        /// Left column holding the Y axis, with the axes info control docked below it; its width
        /// follows the Y axis control.
        /// </summary>
        private System.Windows.Forms.Panel m_panel1;
        /// <summary>
        /// Fill area holding the diagram, with the X axis docked along its bottom.
        /// </summary>
        private System.Windows.Forms.Panel m_panel2;
        private VAxisControl m_axisControlY;
        private VAxisControl m_axisControlX;
        /// <summary>
        /// Linked to both axis controls in the constructor; the print document reads those links
        /// back through Xcontrol and Ycontrol.
        /// </summary>
        private VDiagramControl m_diagramControl;
        private VToolStrip m_toolStrip;
        private System.Windows.Forms.Panel m_panel3;
        private VSplitContainer m_vSplitContainer;
        private VGroupBox m_propertiesGroupBox;
        private VPropertyPanel m_vPropertyPanel;
        private VPanel m_vPanel1;
        private VGroupBox m_ctrlsGroupBox;
        private VTreeView m_ctrlsTreeView;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagramForm));
            this.m_panel3 = new System.Windows.Forms.Panel();
            this.m_vSplitContainer = new V.Forms.VSplitContainer();
            this.m_vPanel1 = new V.Forms.VPanel();
            this.m_ctrlsGroupBox = new V.Forms.VGroupBox();
            this.m_ctrlsTreeView = new V.Forms.VTreeView();
            this.m_propertiesGroupBox = new V.Forms.VGroupBox();
            this.m_vPropertyPanel = new V.Forms.VPropertyPanel();
            this.m_panel2 = new System.Windows.Forms.Panel();
            this.m_diagramControl = new V.Forms.VDiagramControl();
            this.m_axisControlX = new V.Forms.VAxisControl();
            this.m_panel1 = new System.Windows.Forms.Panel();
            this.m_axisControlY = new V.Forms.VAxisControl();
            this.m_axesInfoControl = new V.Forms.VAxesInfoControl();
            this.m_toolStrip = new V.Forms.VToolStrip();
            this.m_panel3.SuspendLayout();
            this.m_vSplitContainer.Panel1.SuspendLayout();
            this.m_vSplitContainer.Panel2.SuspendLayout();
            this.m_vSplitContainer.SuspendLayout();
            this.m_vPanel1.SuspendLayout();
            this.m_ctrlsGroupBox.SuspendLayout();
            this.m_propertiesGroupBox.SuspendLayout();
            this.m_panel2.SuspendLayout();
            this.m_panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panel3
            // 
            this.m_panel3.Controls.Add(this.m_vSplitContainer);
            this.m_panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panel3.Location = new System.Drawing.Point(0, 0);
            this.m_panel3.Name = "m_panel3";
            this.m_panel3.Size = new System.Drawing.Size(627, 302);
            this.m_panel3.TabIndex = 4;
            // 
            // m_vSplitContainer
            // 
            this.m_vSplitContainer.AllowDrop = true;
            this.m_vSplitContainer.collapsed = false;
            this.m_vSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_vSplitContainer.drawLogo = true;
            this.m_vSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.m_vSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.m_vSplitContainer.Name = "m_vSplitContainer";
            // 
            // m_vSplitContainer.Panel1
            // 
            this.m_vSplitContainer.Panel1.Controls.Add(this.m_vPanel1);
            this.m_vSplitContainer.Panel1.Padding = new System.Windows.Forms.Padding(5, 5, 0, 5);
            this.m_vSplitContainer.Panel1.Paint += new System.Windows.Forms.PaintEventHandler(this._vSplitContainer_Panel1_Paint);
            this.m_vSplitContainer.Panel1MinSize = 0;
            this.m_vSplitContainer.Panel1.Cursor = System.Windows.Forms.Cursors.Default;
            // 
            // m_vSplitContainer.Panel2
            // 
            this.m_vSplitContainer.Panel2.Controls.Add(this.m_panel2);
            this.m_vSplitContainer.Panel2.Controls.Add(this.m_panel1);
            this.m_vSplitContainer.Panel2.Controls.Add(this.m_toolStrip);
            this.m_vSplitContainer.Panel2MinSize = 0;
            this.m_vSplitContainer.Size = new System.Drawing.Size(627, 302);
            this.m_vSplitContainer.SplitterDistance = 200;
            this.m_vSplitContainer.SplitterWidth = 14;
            this.m_vSplitContainer.TabIndex = 4;
            this.m_vSplitContainer.Panel2.Cursor = System.Windows.Forms.Cursors.Default;
            // 
            // m_vPanel1
            // 
            this.m_vPanel1.Controls.Add(this.m_ctrlsGroupBox);
            this.m_vPanel1.Controls.Add(this.m_propertiesGroupBox);
            this.m_vPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_vPanel1.Location = new System.Drawing.Point(5, 5);
            this.m_vPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.m_vPanel1.Name = "m_vPanel1";
            this.m_vPanel1.Size = new System.Drawing.Size(195, 292);
            this.m_vPanel1.TabIndex = 0;
            // 
            // m_ctrlsGroupBox
            // 
            this.m_ctrlsGroupBox.AllowDrop = true;
            this.m_ctrlsGroupBox.capture = false;
            this.m_ctrlsGroupBox.Controls.Add(this.m_ctrlsTreeView);
            this.m_ctrlsGroupBox.Location = new System.Drawing.Point(36, 80);
            this.m_ctrlsGroupBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_ctrlsGroupBox.MinimumSize = new System.Drawing.Size(0, 15);
            this.m_ctrlsGroupBox.Name = "m_ctrlsGroupBox";
            this.m_ctrlsGroupBox.Padding = new System.Windows.Forms.Padding(2);
            this.m_ctrlsGroupBox.preferredSize = new System.Drawing.Size(25, 175);
            this.m_ctrlsGroupBox.Size = new System.Drawing.Size(141, 100);
            this.m_ctrlsGroupBox.TabIndex = 1;
            this.m_ctrlsGroupBox.TabStop = false;
            this.m_ctrlsGroupBox.Text = "controllers";
            this.m_ctrlsGroupBox.ActiveTabChange += new System.EventHandler(this._ctrlsGroupBox_ActiveTabChange);
            // 
            // m_ctrlsTreeView
            // 
            this.m_ctrlsTreeView.AllowDrop = true;
            this.m_ctrlsTreeView.capture = false;
            this.m_ctrlsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ctrlsTreeView.hotNode = null;
            this.m_ctrlsTreeView.Location = new System.Drawing.Point(2, 15);
            this.m_ctrlsTreeView.Name = "m_ctrlsTreeView";
            this.m_ctrlsTreeView.resetByTeacher = false;
            this.m_ctrlsTreeView.scrollPosition = 0;
            this.m_ctrlsTreeView.singleSelection = true;
            this.m_ctrlsTreeView.Size = new System.Drawing.Size(137, 82);
            this.m_ctrlsTreeView.TabIndex = 0;
            this.m_ctrlsTreeView.useDragDrop = false;
            this.m_ctrlsTreeView.SelectionChange += new System.EventHandler<V.Forms.VTreeView.NodeChangeEventArgs>(this._ctrlsTreeView_SelectionChange);
            this.m_ctrlsTreeView.SelectionPreChange += new System.EventHandler(this._ctrlsTreeView_SelectionPreChange);
            this.m_ctrlsTreeView.SelectionPostChange += new System.EventHandler(this._ctrlsTreeView_SelectionPostChange);
            this.m_ctrlsTreeView.PropShowChange += new System.EventHandler<V.Forms.VTreeView.NodeChangeEventArgs>(this._ctrlsTreeView_PropShowChange);
            // 
            // m_propertiesGroupBox
            // 
            this.m_propertiesGroupBox.AllowDrop = true;
            this.m_propertiesGroupBox.capture = false;
            this.m_propertiesGroupBox.Controls.Add(this.m_vPropertyPanel);
            this.m_propertiesGroupBox.Location = new System.Drawing.Point(36, 180);
            this.m_propertiesGroupBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_propertiesGroupBox.MinimumSize = new System.Drawing.Size(0, 15);
            this.m_propertiesGroupBox.Name = "m_propertiesGroupBox";
            this.m_propertiesGroupBox.Padding = new System.Windows.Forms.Padding(2);
            this.m_propertiesGroupBox.preferredSize = new System.Drawing.Size(25, 175);
            this.m_propertiesGroupBox.Size = new System.Drawing.Size(141, 82);
            this.m_propertiesGroupBox.TabIndex = 0;
            this.m_propertiesGroupBox.TabStop = false;
            this.m_propertiesGroupBox.Text = "properties";
            // 
            // m_vPropertyPanel
            // 
            this.m_vPropertyPanel.capture = false;
            this.m_vPropertyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_vPropertyPanel.Location = new System.Drawing.Point(2, 15);
            this.m_vPropertyPanel.Name = "m_vPropertyPanel";
            this.m_vPropertyPanel.scrollPosition = 0;
            this.m_vPropertyPanel.Size = new System.Drawing.Size(137, 64);
            this.m_vPropertyPanel.TabIndex = 0;
            // 
            // m_panel2
            // 
            this.m_panel2.Controls.Add(this.m_diagramControl);
            this.m_panel2.Controls.Add(this.m_axisControlX);
            this.m_panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panel2.Location = new System.Drawing.Point(50, 25);
            this.m_panel2.Name = "m_panel2";
            this.m_panel2.Size = new System.Drawing.Size(363, 277);
            this.m_panel2.TabIndex = 2;
            // 
            // m_diagramControl
            // 
            this.m_diagramControl.AllowDrop = true;
            this.m_diagramControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_diagramControl.Location = new System.Drawing.Point(0, 0);
            this.m_diagramControl.Name = "m_diagramControl";
            this.m_diagramControl.Size = new System.Drawing.Size(363, 253);
            this.m_diagramControl.TabIndex = 1;
            this.m_diagramControl.Xcontrol = null;
            this.m_diagramControl.Ycontrol = null;
            // 
            // m_axisControlX
            // 
            this.m_axisControlX.AllowDrop = true;
            this.m_axisControlX.BackColor = System.Drawing.SystemColors.Control;
            this.m_axisControlX.capture = false;
            this.m_axisControlX.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_axisControlX.flip = false;
            this.m_axisControlX.horizontal = true;
            this.m_axisControlX.Location = new System.Drawing.Point(0, 253);
            this.m_axisControlX.markerPos = 0;
            this.m_axisControlX.Name = "m_axisControlX";
            this.m_axisControlX.offset = 0;
            this.m_axisControlX.size = 100;
            this.m_axisControlX.Size = new System.Drawing.Size(363, 24);
            this.m_axisControlX.TabIndex = 0;
            this.m_axisControlX.unit = "";
            this.m_axisControlX.useMarker = false;
            // 
            // m_panel1
            // 
            this.m_panel1.Controls.Add(this.m_axisControlY);
            this.m_panel1.Controls.Add(this.m_axesInfoControl);
            this.m_panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_panel1.Location = new System.Drawing.Point(0, 25);
            this.m_panel1.Name = "m_panel1";
            this.m_panel1.Size = new System.Drawing.Size(50, 277);
            this.m_panel1.TabIndex = 1;
            // 
            // m_axisControlY
            // 
            this.m_axisControlY.AllowDrop = true;
            this.m_axisControlY.BackColor = System.Drawing.SystemColors.Control;
            this.m_axisControlY.capture = false;
            this.m_axisControlY.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_axisControlY.flip = false;
            this.m_axisControlY.horizontal = false;
            this.m_axisControlY.Location = new System.Drawing.Point(0, 0);
            this.m_axisControlY.markerPos = 0;
            this.m_axisControlY.Name = "m_axisControlY";
            this.m_axisControlY.offset = 0;
            this.m_axisControlY.size = 100;
            this.m_axisControlY.Size = new System.Drawing.Size(62, 253);
            this.m_axisControlY.TabIndex = 1;
            this.m_axisControlY.unit = "";
            this.m_axisControlY.useMarker = false;
            // 
            // m_axesInfoControl
            // 
            this.m_axesInfoControl.AllowDrop = true;
            this.m_axesInfoControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_axesInfoControl.Location = new System.Drawing.Point(0, 253);
            this.m_axesInfoControl.Name = "m_axesInfoControl";
            this.m_axesInfoControl.Size = new System.Drawing.Size(62, 24);
            this.m_axesInfoControl.TabIndex = 0;
            // 
            // m_toolStrip
            // 
            this.m_toolStrip.AllowDrop = true;
            this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolStrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolStrip.Margin = new System.Windows.Forms.Padding(1);
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_toolStrip.ShowItemToolTips = false;
            this.m_toolStrip.Size = new System.Drawing.Size(413, 25);
            this.m_toolStrip.TabIndex = 3;
            this.m_toolStrip.toolsUpdateFlag = VCoreAPI.UpdateFlag.tviewTools;
            // 
            // DiagramForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(627, 302);
            this.Controls.Add(this.m_panel3);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(200, 200);
            this.Name = "DiagramForm";
            this.ShowInTaskbar = false;
            this.Text = "Diagram";
            this.m_panel3.ResumeLayout(false);
            this.m_vSplitContainer.Panel1.ResumeLayout(false);
            this.m_vSplitContainer.Panel2.ResumeLayout(false);
            this.m_vSplitContainer.Panel2.PerformLayout();
            this.m_vSplitContainer.ResumeLayout(false);
            this.m_vPanel1.ResumeLayout(false);
            this.m_ctrlsGroupBox.ResumeLayout(false);
            this.m_propertiesGroupBox.ResumeLayout(false);
            this.m_panel2.ResumeLayout(false);
            this.m_panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
        
		/// <summary>
		/// Layout shared by all instances: OnClosed writes these and the constructor applies them
		/// to the next form, and Reset puts back these same initial values.
		/// </summary>
		protected static Rectangle s_position = Rectangle.Empty;
		protected static bool s_collapsed = false;
		/// <summary>
		/// The splitter distance and the two group-box heights are saved only while the panel is
		/// expanded, so closing a collapsed form keeps the last expanded sizes.
		/// </summary>
		protected static int s_distance = 200;
		protected static int s_gb1height = 175;
		protected static int s_gb2height = 175;

        /// <summary>
        /// Set by SelectionChange and cleared by SelectionPreChange, SelectionPostChange and
        /// PropShowChange; while it is set, BuildCtrlElements scrolls the selection into view after
        /// a rebuild.
        /// </summary>
        protected bool m_ctrlListScrollTo;
        /// <summary>
        /// Built at the end of the constructor and left null if an earlier step there threw, which
        /// is why the print handlers test it.
        /// </summary>
        protected VPrintDiagramDocument m_diagramDocument;
   
        /// <summary>
        /// Property source for m_vPropertyPanel; it is fully rebuilt on update flag 0x2000 and only
        /// has its values refreshed on 0x9000.
        /// </summary>
        protected StandardPropWraper m_propertyWraper = new StandardPropWraper(VCoreAPI.PropsMode.trackview);
        /// <summary>
        /// Order matters here. The axis links must exist before the print document is built, since
        /// printing draws through them, and the handle is created before the form registers as
        /// VCoreAPI.diagramForm and runs the first language pass. While the teacher's player is
        /// active, the saved bounds are not applied and no initial geometry is reported. Any
        /// exception is logged and leaves the form only partly set up.
        /// </summary>
        public DiagramForm()
		{
            Language.languageGlobal.PostChangeLanguage += _PostChangeLanguage;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            try
            {
                VToolStripRenderer.UpdateUI += _updateUI;
                VToolStripRenderer.ChangeRenderer += _ChangeRenderer;
                m_axisControlX.ChangeMarkerPos += _axisControlX_ChangeMarkerPos;
                m_axisControlY.ChangeMarkerPos += _axisControlY_ChangeMarkerPos;
                m_axisControlY.Resize += _axisControlY_Resize;
                BackColor = VToolStripRenderer.toolStripRenderer.backColor;
                Text = Language.languageGlobal.GetExpresion("dlg_diagram", "Diagram");
                m_panel1.Width = m_axisControlY.Width;
                m_diagramControl.Xcontrol = m_axisControlX;
                m_diagramControl.Ycontrol = m_axisControlY;
                CreateHandle();
                VCoreAPI.diagramForm = this;
                // Called directly because the subscription above fires only on later language
                // changes; this first call fills the toolbar, the tab captions and the active tab.
                _PostChangeLanguage(this, EventArgs.Empty);
                m_vPropertyPanel.BuildProperties(m_propertyWraper);
                m_vPropertyPanel.ExpandAll();
                BuildCtrlElements();
                m_vSplitContainer.SplitterDistance = s_distance;
                m_ctrlsGroupBox.preferredSize = new Size(100, s_gb1height);
                m_propertiesGroupBox.preferredSize = new Size(100, s_gb2height);
                m_vSplitContainer.collapsed = s_collapsed;
                if (!Teacher.teacherGlobal.playerActive)
                {
                    if (s_position != Rectangle.Empty)
                    {
                        StartPosition = FormStartPosition.Manual;
                        SetBounds(s_position.X, s_position.Y, s_position.Width, s_position.Height);
                    }
                    Teacher_OnFormSize(true);
                }
                m_diagramDocument = new VPrintDiagramDocument(m_diagramControl);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        /// <summary>
        /// Turns the core's flat element list into a tree. Elements i..imax-1 arrive in display
        /// order, each with a nodeLevel, and a run at this level or deeper belongs under node.
        /// Existing children are reused by position j and overwritten, missing ones are appended,
        /// and surplus ones are removed at the end. The method returns the first index it did not
        /// consume. Example with levels 0,1,1,0: A at index 0 takes B and C as children, the nested
        /// call stops at index 3 because level 0 is less than 1, and D becomes A's sibling.
        /// </summary>
        protected int FillCtrlElements(VTreeView.Node node, int i, int imax, int level)
        {
            int j = 0;
            while (i < imax)
            {
                IntPtr namePtr = IntPtr.Zero, infoPtr = IntPtr.Zero;
                int postId = -1, isMarked = 0, isShown = 0, nodeType = 0, nodeLevel = 0;
                // Entries for which tview_ElementInfo returns 0 are skipped without creating a
                // node.
                if (VCoreAPI.tview_ElementInfo(i, out namePtr, out infoPtr, out postId, out isMarked, out isShown, out nodeType, out nodeLevel) != 0)
                {
                    // A shallower entry ends this sibling run and is left for a caller further up
                    // the recursion.
                    if (nodeLevel < level)
                    {
                        break;
                    }
                    VTreeView.Node t = j < node.nodes.Count ? node.nodes[j] :
                        node.AddNode(null);
                    if (t != null)
                    {
                        t.SetParams(Marshal.PtrToStringAuto(namePtr), i, (VTreeView.NodeType)nodeType,
                            isMarked != 0, isShown != 0, 0, 0, false, postId, Marshal.PtrToStringAuto(infoPtr));
                        j++;
                        // Children start at the next index one level deeper, and the index
                        // returned is where this level resumes.
                        i = FillCtrlElements(t, i + 1, imax, level + 1);
                    }
                    else
                    {
                        // If AddNode yields null, the element is passed over and its own children
                        // are then read as siblings at this level.
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
            // Removes nodes left over from an earlier, longer list, so no stale entries remain.
            if (j < node.nodes.Count)
            {
                node.nodes.RemoveRange(j, node.nodes.Count - j);
            }
            return i;
        }

        /// <summary>
        /// Rebuilds the whole tree from element 0 while the view's updates are suspended; EndUpdate
        /// sits in finally, so a failing fill still resumes drawing. Afterwards the selection is
        /// scrolled into view only when m_ctrlListScrollTo is set, and the axis units are refreshed
        /// even if the rebuild threw.
        /// </summary>
        protected void BuildCtrlElements()
        {
            try
            {
                try
                {
                    m_ctrlsTreeView.BeginUpdate();
                    FillCtrlElements(m_ctrlsTreeView.rootNode, 0, VCoreAPI.tview_ElementCount(), 0);
                }
                finally
                {
                    m_ctrlsTreeView.EndUpdate();
                }
                if (m_ctrlListScrollTo)
                {
                    List<VTreeView.Node> l = m_ctrlsTreeView.selection;
                    m_ctrlsTreeView.EnsureVisible(l);
                    m_ctrlsTreeView.ScrollTo(l);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            UpdateUnits();
        }

        /// <summary>
        /// Only a node that becomes marked is sent to the core as the selected element; its tag is
        /// cast to the int index that the tview_ calls take. Nodes with a postid of 0 or more also
        /// retitle the form and set up the axis markers. The scroll flag is raised in every case,
        /// so a rebuild before PostChange scrolls to the new selection.
        /// </summary>
        private void _ctrlsTreeView_SelectionChange(object sender, VTreeView.NodeChangeEventArgs e)
        {
            try
            {
                if (e.node != null && e.marked)
                {
                    VCoreAPI.tview_ElementSelect((int)e.node.tag);
                    if (e.node.postid > -1)
                    {
                        UpdateTitle(e.node);
                        int x = 0, y = 0;
                        if (VCoreAPI.tview_ElementDimInfo((int)e.node.tag, out x, out y) != 0)
                        {
                            // Assigns and tests in one step: a dimension id of 5 turns the marker
                            // on and places it at wnd_GetTime, and any other id turns it off.
                            if ((m_axisControlX.useMarker = x == 5) != false)
                            {
                                m_axisControlX.markerPos = VCoreAPI.wnd_GetTime();
                            }
                            if ((m_axisControlY.useMarker = y == 5) != false)
                            {
                                m_axisControlY.markerPos = VCoreAPI.wnd_GetTime();
                            }
                        }
                        else
                        {
                            // Without dimension info, neither axis shows a marker.
                            m_axisControlX.useMarker = false;
                            m_axisControlY.useMarker = false;
                        }
                    }
                }
                m_ctrlListScrollTo = true;
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
        }

        /// <summary>
        /// Opens a hold that brackets the selection calls that follow, up to the hold_Accept in
        /// SelectionPostChange, and clears the scroll flag.
        /// </summary>
        private void _ctrlsTreeView_SelectionPreChange(object sender, EventArgs e)
        {
            try
            {
                VCoreAPI.hold_Begin();
                m_ctrlListScrollTo = false;
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
        }

        /// <summary>
        /// Closes the hold and triggers the UI update while m_ctrlListScrollTo still has the value
        /// SelectionChange left, and clears it only afterwards; the units then follow the new
        /// selection.
        /// </summary>
        private void _ctrlsTreeView_SelectionPostChange(object sender, EventArgs e)
        {
            try
            {
                VCoreAPI.hold_Accept();
                VToolStripRenderer.OnUpdateUI();
                m_ctrlListScrollTo = false;
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
            UpdateUnits();
        }

        /// <summary>
        /// Shows or hides the event's node and every node in e.nodes, storing the new state in each
        /// node's current flag as it goes. The finally block closes the hold and updates the UI
        /// even when a show call throws.
        /// </summary>
        private void _ctrlsTreeView_PropShowChange(object sender, VTreeView.NodeChangeEventArgs e)
        {
            try
            {
                try
                {
                    VCoreAPI.hold_Begin();
                    if (e.node != null)
                    {
                        VCoreAPI.tview_ElementShow((int)e.node.tag, (e.node.current = e.marked) ? 1 : 0);
                    }
                    if (e.nodes != null)
                    {
                        foreach (VTreeView.Node n in e.nodes)
                        {
                            if (n != null)
                            {
                                VCoreAPI.tview_ElementShow((int)n.tag, (n.current = e.marked) ? 1 : 0);
                            }
                        }
                    }
                }
                finally
                {
                    VCoreAPI.hold_Accept();
                    m_ctrlListScrollTo = false;
                    VToolStripRenderer.OnUpdateUI();
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
            UpdateUnits();
        }

        /// <summary>
        /// Restores the shared layout to the values the static fields start with; it affects the
        /// next form that is constructed, not one already open.
        /// </summary>
        public static void Reset()
        {
            s_position = Rectangle.Empty;
            s_collapsed = false;
            s_distance = 200;
            s_gb1height = 175;
            s_gb2height = 175;
        }

        /// <summary>
        /// Maps each child control to a fixed id, and FindItemByClassID maps the id back, so the
        /// two methods must list the same pairs. Objects not listed here give 0.
        /// </summary>
        public ulong ItemClassID(object item)
        {
            if (item == (object)m_axisControlX)
            {
                return 0x8100000000000001UL;
            }
            if (item == (object)m_axisControlY)
            {
                return 0x8100000000000002UL;
            }
            if (item == (object)m_axesInfoControl)
            {
                return 0x8100000000000003UL;
            }
            if (item == (object)m_diagramControl)
            {
                return 0x8100000000000004UL;
            }
            if (item == (object)m_toolStrip)
            {
                return 0x8100000000000005UL;
            }
            if (item == (object)m_propertiesGroupBox)
            {
                return 0x8100000000000006UL;
            }
            if (item == (object)m_vPropertyPanel)
            {
                return 0x8100000000000007UL;
            }
            if (item == (object)m_vSplitContainer)
            {
                return 0x8100000000000008UL;
            }
            if (item == (object)m_ctrlsGroupBox)
            {
                return 0x8100000000000009UL;
            }
            if (item == (object)m_ctrlsTreeView)
            {
                return 0x810000000000000AUL;
            }
            return 0x0;
        }

        /// <summary>
        /// Ids that belong to none of the form's own controls are looked up among the toolbar's
        /// items; the result is null when neither matches.
        /// </summary>
        public object FindItemByClassID(ulong classID)
        {
            if (classID == 0x8100000000000001UL)
            {
                return m_axisControlX;
            }
            if (classID == 0x8100000000000002UL)
            {
                return m_axisControlY;
            }
            if (classID == 0x8100000000000003UL)
            {
                return m_axesInfoControl;
            }
            if (classID == 0x8100000000000004UL)
            {
                return m_diagramControl;
            }
            if (classID == 0x8100000000000005UL)
            {
                return m_toolStrip;
            }
            if (classID == 0x8100000000000006UL)
            {
                return m_propertiesGroupBox;
            }
            if (classID == 0x8100000000000007UL)
            {
                return m_vPropertyPanel;
            }
            if (classID == 0x8100000000000008UL)
            {
                return m_vSplitContainer;
            }
            if (classID == 0x8100000000000009UL)
            {
                return m_ctrlsGroupBox;
            }
            if (classID == 0x810000000000000AUL)
            {
                return m_ctrlsTreeView;
            }
            object o = null;
            ToolStripItem toolStripItemRes = m_toolStrip.FindItemByClassID(classID);
            o = toolStripItemRes;
            if (toolStripItemRes != null)
            {
                return o;
            }
            return null;
        }

		/// <summary>
		/// Saves the layout for the next instance, except for the bounds while the teacher's player
		/// is active. Focus then returns to the owner and the teacher is told of the close. If the
		/// core's controller is not already the null one, it is reset between hold_Begin and
		/// hold_Accept. The tooltip is cleared and the base runs even when one of these steps
		/// throws.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
            try
            {
                if (!Teacher.teacherGlobal.playerActive)
                {
                    s_position = Bounds;
                }
                s_collapsed = m_vSplitContainer.collapsed;
                if (!s_collapsed)
                {
                    s_distance = m_vSplitContainer.SplitterDistance;
                    s_gb1height = m_ctrlsGroupBox.preferredSize.Height;
                    s_gb2height = m_propertiesGroupBox.preferredSize.Height;
                }
                if (Owner != null && !Owner.Focused)
                {
                    Owner.Focus();
                }
                Teacher.teacherGlobal.OnFormClose(this);
                if (VCoreAPI.tview_IsNullCtrl() != 1)
                {
                    try
                    {
                        VCoreAPI.hold_Begin();
                        VCoreAPI.tview_SetNullCtrl();
                    }
                    finally
                    {
                        VCoreAPI.hold_Accept();
                    }
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
            VCoreAPI.SetToolTipText(this, null);
			base.OnClosed(e);
		}

		/// <summary>
		/// Repaints the form with all its children and reports the new geometry; Teacher_OnFormSize
		/// skips the report until the form has a handle and is visible.
		/// </summary>
		protected override void OnMove(EventArgs e)
		{
            base.OnMove(e);
			try
			{	
				Invalidate(true);
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			Teacher_OnFormSize(false);
		}

		/// <summary>
		/// Same as OnMove: a full repaint followed by a geometry report.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
            base.OnResize(e);
			try
			{					
				Invalidate(true);
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			Teacher_OnFormSize(false);
		}

		/// <summary>
		/// Reports the form's location, converted to client coordinates of the control the teacher
		/// document resolves for id 0x8000000000000002 (screen coordinates if there is none). It
		/// reports the diagram control's size, not the form's, and the FormSize case in Perform
		/// reverses this. With init set, the visibility test is bypassed, because the constructor
		/// calls this before the form is shown.
		/// </summary>
		protected void Teacher_OnFormSize(bool init)
		{
			try
			{
				if(init || (IsHandleCreated && Visible))
				{
					Control parent = Teacher.teacherGlobal.teacherDoc.IDtoControl(0x8000000000000002UL) as Control;

					Point loc = Location;

					if(parent != null)
					{
						loc = parent.PointToClient(loc);
					}
					Teacher.teacherGlobal.OnFormSize(this, loc.X, loc.Y, m_diagramControl.Width, m_diagramControl.Height);
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

		/// <summary>
		/// Repaints a form that is already visible; otherwise shows it as owned by
		/// VCoreAPI.topControl.
		/// </summary>
		public void Show(bool setup)
		{
			try
			{
				if(Visible)
				{
					Invalidate(true);
				}
				else
				{
					base.Show(VCoreAPI.topControl);
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
   		
		/// <summary>
		/// Labels both axes with the dimension names of the selected element; no selection, or an
		/// element without dimensions, clears them.
		/// </summary>
		protected void UpdateUnits()
		{
			try
			{
				int x = 0, y = 0;
				List<VTreeView.Node> l = m_ctrlsTreeView.selection;
				// Only the first selected node counts. With an empty selection,
				// tview_ElementDimInfo is not called and both units become empty.
				bool dims = l != null && l.Count > 0 && VCoreAPI.tview_ElementDimInfo((int)l[0].tag, out x, out y) != 0;
				m_axisControlX.unit = dims ? Marshal.PtrToStringAuto(VCoreAPI.dim_Name(x)) : "";
				m_axisControlY.unit = dims ? Marshal.PtrToStringAuto(VCoreAPI.dim_Name(y)) : "";
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void UpdateTitle(VTreeView.Node node)
		{
            try
            {
                // The title is the localized word for the dialog followed by the node's bracketed
                // path from GetTitle.
                Text = Language.languageGlobal.GetExpresion("dlg_diagram", "Diagram") + " " + GetTitle(node);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
		}

		/// <summary>
		/// Builds the bracketed path from the node upward and stops before the root, which has no
		/// parent. For root, A, B it gives "[A]-[B]"; a null node gives an empty string.
		/// </summary>
		protected string GetTitle(VTreeView.Node node)
		{
            string title = string.Empty;
            try
            {
                if (node != null)
                {
                    title = "[" + node.ToStringTranslated() + "]";
                    while ((node = node.parentNode) != null && node.parentNode != null)
                    {
                        title = "[" + node.ToStringTranslated() + "]-" + title;
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
			return title;
		}

		/// <summary>
		/// Walks the tree depth first and, for each node whose tag yields a colour from
		/// tview_ElementColor, appends a line of the form colour#title. OnPrintPage splits these
		/// lines on newline and then on the first '#', parsing the number as an ARGB value. Nodes
		/// with a null tag are skipped, but their children are still visited.
		/// </summary>
		protected string BuildLegend(VTreeView.Node node)
		{
			string legend = string.Empty;
            try
            {
                if (node != null)
                {
                    int color = 0;
                    if (node.tag != null && VCoreAPI.tview_ElementColor((int)node.tag, out color) != 0)
                    {
                        legend += "\n" + color + "#" + GetTitle(node);
                    }
                    foreach (VTreeView.Node n in node.nodes)
                    {
                        legend += BuildLegend(n);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
			return legend;
		}

		/// <summary>
		/// Recreates the toolbar from scratch: first the core's tools of category 2, then, if the
		/// core supports it, a print drop-down whose entries each depend on their own
		/// core_SupportClass check. The first drop-down item has no handler and is hidden.
		/// Shortcuts are dropped first and f10 is registered again at the end, since this runs on
		/// every language change. A failing tool is logged and the loop goes on.
		/// </summary>
		protected void RebuildTools()
		{
            try
            {
                UnregisterShortcuts();
                m_toolStrip.SuspendLayout();
                m_toolStrip.Items.Clear();
                for (int i = 0, i_max = VCoreAPI.tools_Count();
                    i < i_max; i++)
                {
                    try
                    {
                        if (VCoreAPI.tools_Category(i) == 2)
                        {
                            m_toolStrip.Add(i);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                    }
                }
                if (VCoreAPI.core_SupportClass(0x37200000001UL, "diagram_print") != 0)
                {
                    VToolStripDropDownButton button;
                    VToolStripMenuItem item;
                    m_toolStrip.Items.Add(new VToolStripSeparator());
                    m_toolStrip.Items.Add(button = new VToolStripDropDownButton(0x0, 0x37200000001UL));
                    button.DropDown.Items.Add(item = new VToolStripMenuItem(0x37200000001UL,
                        0x37200000001UL, "Print...", "print", null, this, VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.print), null));
                    item.Visible = false;
                    if (VCoreAPI.core_SupportClass(0x37200000002UL, "diagram_print") != 0)
                    {
                        button.DropDown.Items.Add(item = new VToolStripMenuItem(0x37200000002UL,
                            0x37200000001UL, "Print...", "print",
                            null, this, VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.print), _print));
                        item.propType = 999;
                    }
                    if (VCoreAPI.core_SupportClass(0x37200000003UL, "diagram_print_preview") != 0)
                    {
                        button.DropDown.Items.Add(item = new VToolStripMenuItem(0x37200000003UL,
                            0x37200000001UL, "Print Preview...", "print_preview",
                            null, this, VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.print_preview), _print_Preview));
                        item.propType = 999;
                    }
                    if (VCoreAPI.core_SupportClass(0x37200000004UL, "diagram_print_page_setup") != 0)
                    {
                        button.DropDown.Items.Add(item = new VToolStripMenuItem(0x37200000004UL,
                            0x37200000001UL, "Page Setup...", "print_page_setup",
                            null, this, VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.print_psetup), _print_PageSetup));
                        item.propType = 999;
                    }
                }
                RegisterShortcut("f10", this, "f10");
                m_toolStrip.UpdateItems(true);
                m_toolStrip.ResumeLayout();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
		}

		/// <summary>
		/// Shortcuts are skipped while the teacher is active or a property is being edited, so
		/// those keys go to the normal key handling instead.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if(!Teacher.teacherGlobal.active && !m_vPropertyPanel.editActivated && EvalShortcut(keyData))
			{
				return true;
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}

        /// <summary>
        /// Ignored while the teacher's player runs. Otherwise the marker position is recorded with
        /// the teacher, sent to the core through wnd_SetTime and followed by a UI update; the
        /// Y-axis handler below does the same with its own marker.
        /// </summary>
        private void _axisControlX_ChangeMarkerPos(object sender, EventArgs e)
        {
            try
            {
                if (Teacher.teacherGlobal.playerActive)
                {
                    return;
                }
                double time = m_axisControlX.markerPos;
                Teacher.teacherGlobal.OnSetTime(this, time);
                VCoreAPI.wnd_SetTime(time);
                VToolStripRenderer.OnUpdateUI();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
        }

        private void _axisControlY_ChangeMarkerPos(object sender, EventArgs e)
        {
            try
            {
                if (Teacher.teacherGlobal.playerActive)
                {
                    return;
                }
                double time = m_axisControlY.markerPos;
                Teacher.teacherGlobal.OnSetTime(this, time);
                VCoreAPI.wnd_SetTime(time);
                VToolStripRenderer.OnUpdateUI();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
        }

        private void _axisControlY_Resize(object sender, EventArgs e)
        {
            // Keeps the left column exactly as wide as the Y axis after the axis changes size.
            m_panel1.Width = m_axisControlY.Width;
        }

        /// <summary>
        /// Does nothing until the form has a handle and is visible. Otherwise it reads the core's
        /// update flags once and acts on the bits in turn. 0x2000 rebuilds the property panel, or
        /// else any of 0x9000 refreshes its values. 0x800 repaints the diagram at once and 0x400
        /// only invalidates it, and either one also updates the axes. 0x200000 syncs the tab with
        /// the list mode and rebuilds the tree. 0x20000 closes the form after all the other steps.
        /// </summary>
        private void _updateUI(object sender, EventArgs e)
        {
            try
            {
                if (!IsHandleCreated || !Visible)
                {
                    return;
                }
                int flags = VCoreAPI.core_UpdateFlag(0);
                if ((flags & 0x2000) != 0)
                {
                    m_vPropertyPanel.BuildProperties(m_propertyWraper);
                }
                else if ((flags & 0x9000) != 0)
                {
                    m_vPropertyPanel.UpdateValues();
                }
                if ((flags & 0x800) != 0)
                {
                    m_diagramControl.Refresh();
                    m_diagramControl.UpdateAxis();
                }
                else if ((flags & 0x400) != 0)
                {
                    m_diagramControl.Invalidate();
                    m_diagramControl.UpdateAxis();
                }
                // 0xC00 is the 0x800 and 0x400 bits together, so the enabled markers move to
                // wnd_GetTime whenever the diagram was updated above.
                if ((flags & 0xC00) != 0)
                {
                    if (m_axisControlX.useMarker)
                    {
                        m_axisControlX.markerPos = VCoreAPI.wnd_GetTime();
                    }
                    if (m_axisControlY.useMarker)
                    {
                        m_axisControlY.markerPos = VCoreAPI.wnd_GetTime();
                    }
                }
                if ((flags & 0x200000) != 0)
                {
                    m_ctrlsGroupBox.activeTab = VCoreAPI.tview_GetCtrlListMode() == 1 ? 1 : 0;
                    BuildCtrlElements();
                }
                if ((flags & 0x20000) != 0)
                {
                    Close();
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
        }

        /// <summary>
        /// Follows a renderer switch only once the handle exists, taking the new back colour and
        /// repainting all children.
        /// </summary>
        private void _ChangeRenderer(object sender, EventArgs e)
        {
            try
            {
                if (IsHandleCreated)
                {
                    BackColor = VToolStripRenderer.toolStripRenderer.backColor;
                    Invalidate(true);
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
        }

        private void _vSplitContainer_Panel1_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // Draws the shadow on the top, bottom and left only, leaving the side next to the
                // splitter, and then draws the logo over it.
                VToolStripRenderer.toolStripRenderer.DrawShadowIn(e.Graphics, 
                    (sender as Control).ClientRectangle, 
                    VToolStripRenderer.Shadow.Top|VToolStripRenderer.Shadow.Bottom|VToolStripRenderer.Shadow.Left);

                VToolStripRenderer.toolStripRenderer.DrawLogo(e.Graphics, sender as Control);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        private void _ctrlsGroupBox_ActiveTabChange(object sender, EventArgs e)
        {
            // Tab 0 selects list mode 0 and any later tab selects mode 1; _updateUI and
            // _PostChangeLanguage map mode 1 back to tab 1.
            VCoreAPI.tview_SetCtrlListMode(m_ctrlsGroupBox.activeTab > 0 ? 1 : 0);
            VToolStripRenderer.OnUpdateUI();
        }

        /// <summary>
        /// Does nothing while the teacher is active, and refuses with a message while
        /// core_BkgWorkerStopped reports 0. The legend is rebuilt from the current tree before the
        /// dialog opens, so the printout matches the tree. The dialog is disposed, and a full
        /// collection with pending finalizers runs before returning.
        /// </summary>
        private void _print(object sender, EventArgs e)
        {
			try
			{	
				if(!Teacher.teacherGlobal.active)
				{
                    if (VCoreAPI.core_BkgWorkerStopped() == 0)
                    {
                        MessageBox.Show(Language.languageGlobal.GetExpresion("wait_threads",
                            "Please, wait for all threads to finish!"), Application.ProductName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
					if(m_diagramDocument != null)
					{
						m_diagramDocument.legend = BuildLegend(m_ctrlsTreeView.rootNode);
					}
					PrintDialog d = new PrintDialog();
					d.Document = m_diagramDocument;
					if(d.ShowDialog() == DialogResult.OK)
					{
						// A fresh controller: Mono's preview and print dialog leave theirs on the document.
						d.Document.PrintController = new PrintControllerWithStatusDialog(new StandardPrintController());
						d.Document.Print();
					}
					d.Dispose();
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
        }

        /// <summary>
        /// Same guards and legend refresh as _print; the preview form is shown modally and disposed
        /// afterwards.
        /// </summary>
        private void _print_Preview(object sender, EventArgs e)
        {
			try
			{	
				if(!Teacher.teacherGlobal.active)
				{
                    if (VCoreAPI.core_BkgWorkerStopped() == 0)
                    {
                        MessageBox.Show(Language.languageGlobal.GetExpresion("wait_threads",
                            "Please, wait for all threads to finish!"), Application.ProductName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
					if(m_diagramDocument != null)
					{
						m_diagramDocument.legend = BuildLegend(m_ctrlsTreeView.rootNode);
						// Mono's preview uses a status-dialog controller it finds on the document
						// instead of its own, so the document gets a plain one first.
						m_diagramDocument.PrintController = new StandardPrintController();
					}
					PreviewForm d = new PreviewForm();
					d.Document = m_diagramDocument;
					d.ShowDialog();
					d.Dispose();
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
        }

        /// <summary>
        /// The chosen settings stay on m_diagramDocument, so later print and preview calls reuse
        /// them; metric units are allowed in the dialog.
        /// </summary>
        private void _print_PageSetup(object sender, EventArgs e)
        {
			try
			{	
				if(!Teacher.teacherGlobal.active)
				{
					if(m_diagramDocument != null)
					{
						m_diagramDocument.legend = BuildLegend(m_ctrlsTreeView.rootNode);
					}
					PageSetupDialog d = new PageSetupDialog();
					d.Document = m_diagramDocument;
					d.EnableMetric = true;
					d.ShowDialog();
					d.Dispose();
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

		/// <summary>
		/// Rebuilds everything that carries translated text. The tabs are added controllers first,
		/// then diagrams, so tab index 1 matches list mode 1.
		/// </summary>
		private void _PostChangeLanguage(object sender, EventArgs e)
		{
			try
			{
				RebuildTools();
                m_propertiesGroupBox.Text = Language.languageGlobal.GetExpresion("tab_properties", "properties");
                m_ctrlsGroupBox.ClearTabs();
                m_ctrlsGroupBox.AddTab(Language.languageGlobal.GetExpresion("tab_ctrls", "controllers"));
                m_ctrlsGroupBox.AddTab(Language.languageGlobal.GetExpresion("tab_diagrams", "diagrams"));
				m_ctrlsGroupBox.activeTab = VCoreAPI.tview_GetCtrlListMode() == 1 ? 1 : 0;
				Invalidate(true);
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

        /// <summary>
        /// Replays a recorded teacher action; only FormEventArgs are handled, and FormOpen needs
        /// nothing. FormSize reads "x;y;w;h", places the form at x,y in the client coordinates of
        /// the teacher's control, and sizes the form so the diagram control becomes w by h. For
        /// example, a 627-wide form with a 363-wide diagram and w = 400 becomes 664 wide. Parsing
        /// is not wrapped here, so a non-numeric field throws a FormatException to the caller.
        /// </summary>
        public void Perform(Teacher.ActionType actionType, EventArgs e)
        {
            if (e is Teacher.FormEventArgs)
            {
                Teacher.FormEventArgs args = e as Teacher.FormEventArgs;
                switch (actionType)
                {
                    case Teacher.ActionType.FormOpen:
                        break;
                    case Teacher.ActionType.FormClose:
                        Close();
                        break;
                    case Teacher.ActionType.FormSize:
                        {
                            VCoreWnd w = Teacher.teacherGlobal.teacherDoc.IDtoControl(0x8000000000000002UL) as VCoreWnd;
                            string[] ss = args.param != null ? args.param.Split(new char[] { ';' }) : null;
                            if (w != null && ss != null && ss.Length > 3)
                            {
                                Point p = w.PointToScreen(int.Parse(ss[0]), int.Parse(ss[1]));
                                StartPosition = FormStartPosition.Manual;
                                SetBounds(p.X, p.Y, Width + int.Parse(ss[2]) - m_diagramControl.Width,
                                    Height + int.Parse(ss[3]) - m_diagramControl.Height);
                                // Moves the cursor to the middle of the title bar at the form's
                                // new position.
                                p.X += Width / 2;
                                p.Y += SystemInformation.CaptionHeight / 2;
                                Cursor.Position = p;
                            }
                        }
                        break;
                    case Teacher.ActionType.FormSetTime:
                        // A missing parameter sets the time to 0.
                        VCoreAPI.wnd_SetTime(args.param != null ? double.Parse(args.param) : 0.0);
                        VToolStripRenderer.OnUpdateUI();
                        break;
                }
            }
        }

        /// <summary>
        /// Toggles the side panel when called with the "f10" data registered in RebuildTools; any
        /// other data is ignored.
        /// </summary>
        public void VIEvalShortcut(object data) 
        {
            try
            {
                if(data is string && (string)data == "f10") 
                {
                    m_vSplitContainer.collapsed = !m_vSplitContainer.collapsed;
                }
            }
            catch(Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
        }

		#region Printing

		/// <summary>
		/// Prints a single landscape page from the diagram control: its two linked axes, the core's
		/// plot drawn through a device context, a license header line and a colour legend.
		/// </summary>
		public class VPrintDiagramDocument: PrintDocument
		{
		    VDiagramControl m_diagramControl;

			/// <summary>
			/// Throws ArgumentNullException for a null control, because every page draws through it
			/// and its axis links.
			/// </summary>
			public VPrintDiagramDocument(VDiagramControl diagramControl)
			{
				DocumentName = Application.ProductName;
                DefaultPageSettings.Landscape = true;
                if ((m_diagramControl = diagramControl) == null)
                {
                    throw new ArgumentNullException("diagramControl", "diagramControl argument in VPrintDiagramDocument constructor is null");
                }
            }

            string m_legend = string.Empty;

			/// <summary>
			/// Newline-separated colour#text entries from BuildLegend; each entry adds a row under
			/// the X axis.
			/// </summary>
			public string legend
			{
				get { return m_legend; }
				set { m_legend = value; }
			}

			// Mono's preview makes its page image from the paper size alone, ignoring Landscape,
			// so a landscape preview page gets the paper turned instead.
			protected override void OnQueryPageSettings(QueryPageSettingsEventArgs e)
			{
				base.OnQueryPageSettings(e);
				// Example: portrait paper of 850 by 1100 hundredths of an inch is replaced by 1100
				// by 850 with Landscape false, which gives the same page shape.
				if(PrintController.IsPreview && e.PageSettings.Landscape && Type.GetType("Mono.Runtime") != null)
				{
					PaperSize paper = e.PageSettings.PaperSize;
					e.PageSettings.PaperSize = new PaperSize(paper.PaperName, paper.Height, paper.Width);
					e.PageSettings.Landscape = false;
				}
			}

			/// <summary>
			/// Splits the margin area by a line height lh, the height of "0" in the diagram font.
			/// It reserves 2 lh on top, 5 lh on the left for the Y axis, and 2 lh below the plot
			/// for the X axis, plus 2 lh and a 1.2 lh row per legend line at the bottom. With lh
			/// 10, margins at 100,100 sized 900 by 650 and three legend lines, the plot is 150,120
			/// sized 850 by 554. The X axis then spans 674 to 694, and the legend rows start at
			/// 704, 716 and 728.
			/// </summary>
			protected override void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs e)
			{
				base.OnPrintPage (e);
				try
				{
					// Mono's printing (libgdiplus) places text in points while lines follow the page
					// unit (1/100 inch); in points scaled by 0.72 both land alike, the fonts 0.72 times smaller.
					if(!PrintController.IsPreview && Type.GetType("Mono.Runtime") != null)
					{
						e.Graphics.PageUnit = GraphicsUnit.Point;
						e.Graphics.ScaleTransform(0.72f, 0.72f);
					}
					string license = Marshal.PtrToStringAuto(VCoreAPI.project_GetString(2));
					float lh = e.Graphics.MeasureString("0", m_diagramControl.Font).Height;
					int tpad = (int)(lh*2);
					int bpad = (int)(lh*2);
					int lpad = (int)(lh*5);
					int rpad = (int)(lh*2);
					string[] parts = null;
					try
					{
						if(legend != null && legend.Length > 0)
						{
							// Empty entries are dropped, so BuildLegend's leading newline adds no
							// row.
							bpad += ((int)(lh*1.2f))*(parts = legend.Split(new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries)).Length;
						}
					}
					catch(Exception exc)
					{
						Console.Error.WriteLine(exc);
					}
					Rectangle r = new Rectangle(e.MarginBounds.Left+lpad, 
						e.MarginBounds.Top+tpad, e.MarginBounds.Width-lpad, 
						e.MarginBounds.Height-rpad-bpad-tpad);
					Rectangle ax = new Rectangle(e.MarginBounds.Left+lpad, r.Bottom, 
						e.MarginBounds.Width-lpad, rpad);
					Rectangle ay = new Rectangle(e.MarginBounds.Left, 
						e.MarginBounds.Top+tpad, lpad, e.MarginBounds.Height-rpad-bpad-tpad);
					// Each band is clipped before drawing, so axis labels stay inside their own
					// area.
					e.Graphics.Clip = new System.Drawing.Region(ax);
					m_diagramControl.Xcontrol.DrawAxes(e.Graphics, ax);
					m_diagramControl.Xcontrol.DrawInfo(e.Graphics, ax);
					e.Graphics.Clip = new System.Drawing.Region(ay);
					m_diagramControl.Ycontrol.DrawAxes(e.Graphics, ay);
					m_diagramControl.Ycontrol.DrawInfo(e.Graphics, ay);
					e.Graphics.Clip = new System.Drawing.Region(r);
					// The core draws the plot itself into the native device context. Graphics
					// cannot be used while the HDC is held, so it is released in finally before
					// the watermark and text are drawn.
					IntPtr hdc = e.Graphics.GetHdc();
					try
					{
						if(hdc != IntPtr.Zero)
						{
                            VCoreAPI.tview_Print(hdc, r.X, r.Y, r.Width, r.Height);
						}
					}
					finally
					{
						e.Graphics.ReleaseHdc(hdc);
					}
					// A case-insensitive "student" anywhere in the license string adds a
					// translucent red caption centred over the plot.
					if(license != null && license.ToLower().IndexOf("student") > -1)
					{
						using(StringFormat sf = new StringFormat())
						{
							sf.Alignment = StringAlignment.Center;
							sf.LineAlignment = StringAlignment.Center;
							using(Font ff = new Font(VCoreAPI.topControl.Font.FontFamily, 
									 48.0f, FontStyle.Bold))
							{
								using(Brush bb = new SolidBrush(Color.FromArgb(100, 255, 0, 0)))
								{
									e.Graphics.DrawString("only for student purpose", ff, 
										bb, r, sf);
								}
							}
						}
					}
					// Legend rows start one line height below the X axis band.
					int legendTop = ax.Bottom+(int)lh;
					// The clip is widened back to the whole margin area for the header line and
					// the legend.
					e.Graphics.Clip = new System.Drawing.Region(e.MarginBounds);
					e.Graphics.DrawString(string.Format(Language.languageGlobal.GetFormat("license", "{0} license: {1}"),
						Application.ProductName, license), 
						m_diagramControl.Font, Brushes.Black, e.MarginBounds.Left,
						e.MarginBounds.Top);
                    if (parts != null)
                    {
                        foreach (string part in parts)
                        {
                            try
                            {
                                string[] ss = part.Split(new char[] { '#' }, 2);
                                if (ss != null && ss.Length > 1)
                                {
                                    // The number before '#' is the colour as a packed ARGB int; a
                                    // line that fails to parse is logged and skipped without
                                    // advancing legendTop.
                                    using (Brush bb = new SolidBrush(Color.FromArgb(int.Parse(ss[0]))))
                                    {
                                        e.Graphics.DrawString(ss[1],
                                            m_diagramControl.Font, bb, r.Left, legendTop);
                                    }
                                    legendTop += ((int)(lh * 1.2f));
                                }
                            }
                            catch (Exception exc)
                            {
                                Console.Error.WriteLine(exc);
                            }
                        }
                    }
				}
				catch(Exception exc)
				{
					Console.Error.WriteLine(exc);
				}
				// Set outside the try, so even a failed page ends the job after one page.
				e.HasMorePages = false;
			}						
		}
		#endregion
	}
}
