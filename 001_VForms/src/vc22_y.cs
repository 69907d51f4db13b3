/*
 * Shows a diagram object (vc22_d.ay) in a window. A vc22_d drawing control sits between two
 * vc22_ab axis controls, next to a checkable TreeView of the diagram's variables, a PropertyGrid
 * and a toolbar of vc22_a buttons. The constructor wires the listeners, and then setDiagram
 * subscribes to the diagram's selection, change and update events and rebuilds the tree through
 * make(). Checking tree nodes gathers the int Tags of all checked nodes and passes them to the
 * drawing control. Selecting a node loads that variable into the property grid. Queries about one
 * variable are preceded by set(index), so the diagram keeps a current index between calls. The
 * singletons vc22_w and V.Lang.vc22_b supply touch-mode configuration and localized text, and the
 * form registers with both and unregisters from them.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Resources;

namespace V.Forms
{
	public class vc22_y : System.Windows.Forms.Form, vc22_w.ae
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ToolBar m_toolBar = null;
		private System.Windows.Forms.TreeView m_diagramList = null;
		private System.Windows.Forms.Splitter m_splitter = null;
		private System.Windows.Forms.Splitter m_splitter2 = null;
		private System.Windows.Forms.Panel m_panel1 = null;
		private vc22_ab	m_axisControlX = null;
		private vc22_ab	m_axisControlY = null;
		private vc22_d m_diagramControl = null;
		private vc22_a	m_btnZoom = null;
		private vc22_a	m_btnZoomWindow = null;
		private vc22_a	m_btnZoomExtents = null;
		private vc22_a	m_btnPan = null;
		private vc22_a	m_btnSelect = null;
		private vc22_a	m_btnFilter = null;
		private vc22_a	m_btnFlipH = null;
		private vc22_a	m_btnFlipV = null;
		private vc22_a	m_btnDelete = null;
		private vc22_a	m_btnPrint = null;
		private vc22_a	m_btnSave = null;
		private System.Windows.Forms.Panel m_panel2 = null;
		private System.Windows.Forms.Panel m_panel3 = null;
		private System.Windows.Forms.Panel m_panel4 = null;
		private vc22_f m_axesInfoControl = null;
		private System.Windows.Forms.ToolTip m_tooltip = null;
		private System.Windows.Forms.Label m_labelToolTip = null;
		private System.Windows.Forms.PropertyGrid m_propertyGrid = null;
		/// <summary>
		/// Re-entry guard for OnAfterCheck. Propagating a check to child nodes assigns Checked
		/// again, which raises AfterCheck once more; while this is false those nested events return
		/// at once.
		/// </summary>
		private bool m_bCanToogle = true;

		/// <summary>
		/// diagram may be null. When index is above -1, every node is unchecked and only the node
		/// whose Tag equals index is checked. Any exception in that step is written to standard
		/// error and construction continues.
		/// </summary>
		public vc22_y(vc22_d.ay diagram, int index)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			m_diagramControl.AxisControlH = m_axisControlX;
			m_diagramControl.AxisControlV = m_axisControlY;
			m_diagramControl.LabelToolTip = m_labelToolTip;
			m_diagramControl.addActionListener(new EventHandler(OnActionListener));
			m_diagramControl.addSelectionListener(new EventHandler(OnSelectionListener));
			m_axisControlY.Resize += new EventHandler(M_axisControlY_Resize);
			m_toolBar.MouseMove += new MouseEventHandler( OnMouseMove );
			m_diagramList.MouseMove += new MouseEventHandler( OnListMouseMove );
			m_axesInfoControl.addListener(new vc22_f.ChangedAxesInfo(ShowAxesInfo));

			// Brings the Down states of the mode buttons in line with the initial CurrentAction,
			// which InitializeComponent sets to Pan, before any action event arrives.
			OnActionListener(this, EventArgs.Empty);

			// Must run before the index handling below, because the tree nodes that treeFromIndex
			// searches exist only after setDiagram has called make().
			setDiagram(diagram);

			try
			{
				if (index>-1)
				{
					setCheck(m_diagramList.Nodes, false);
					treeFromIndex(m_diagramList.Nodes,index).Checked = true;
				}
				if (diagram!=null)
				{
					// The assignments inside the argument list both set each axis control's Down
					// state and pass the same flag on to the axes info control.
					m_axesInfoControl.actionAxesInfo(m_axisControlX.Down = diagram.isUpdateAxisX(), m_axisControlY.Down = diagram.isUpdateAxisY());
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}

			// The left panel takes the width of the Y axis; M_axisControlY_Resize keeps it matched
			// afterwards.
			m_panel3.Width = m_axisControlY.Width;

			m_propertyGrid.LineColor = vc22_u.getGridColor();
			
			// Registers for locale changes and then calls the handler once, so the current
			// language applies at once. The touch configuration below follows the same pattern.
			V.Lang.vc22_b.instance().addListener(new EventHandler(OnLocaleChanged));
			OnLocaleChanged(this, EventArgs.Empty);

			vc22_w.instance().setTouchControl(this);
			vc22_w.instance().addListener(new EventHandler(m_diagramControl_ConfigChanged));
			m_diagramControl_ConfigChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Detaches the form's handlers from the current diagram and clears the tree.
				// Removal with a fresh delegate works because delegates with the same target and
				// method compare equal.
				setDiagram(null);
				V.Lang.vc22_b.instance().removeListener(new EventHandler(OnLocaleChanged));
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ResourceManager resources = new ResourceManager(typeof(vc22_y));
			this.m_toolBar = new System.Windows.Forms.ToolBar();
			this.m_btnPrint = new vc22_a();
			this.m_btnSave = new vc22_a();
			this.m_btnDelete = new vc22_a();
			this.m_btnFilter = new vc22_a();
			this.m_btnZoomExtents = new vc22_a();
			this.m_btnZoomWindow = new vc22_a();
			this.m_btnZoom = new vc22_a();
			this.m_btnPan = new vc22_a();
			this.m_btnSelect = new vc22_a();
			this.m_btnFlipH = new vc22_a();
			this.m_btnFlipV = new vc22_a();
			this.m_labelToolTip = new System.Windows.Forms.Label();
			this.m_diagramList = new System.Windows.Forms.TreeView();
			this.m_splitter = new System.Windows.Forms.Splitter();
			this.m_panel1 = new System.Windows.Forms.Panel();
			this.m_panel2 = new System.Windows.Forms.Panel();
			this.m_diagramControl = new vc22_d();
			this.m_axisControlX = new vc22_ab();
			this.m_panel3 = new System.Windows.Forms.Panel();
			this.m_axisControlY = new vc22_ab();
			this.m_axesInfoControl = new vc22_f();
			this.m_tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.m_panel4 = new System.Windows.Forms.Panel();
			this.m_splitter2 = new System.Windows.Forms.Splitter();
			this.m_propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.m_toolBar.SuspendLayout();
			this.m_panel1.SuspendLayout();
			this.m_panel2.SuspendLayout();
			this.m_panel3.SuspendLayout();
			this.m_panel4.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_toolBar
			// 
			this.m_toolBar.ButtonSize = new System.Drawing.Size(22, 22);
			this.m_toolBar.Controls.Add(this.m_btnPrint);
			this.m_toolBar.Controls.Add(this.m_btnSave);
			this.m_toolBar.Controls.Add(this.m_btnDelete);
			this.m_toolBar.Controls.Add(this.m_btnFilter);
			this.m_toolBar.Controls.Add(this.m_btnZoomExtents);
			this.m_toolBar.Controls.Add(this.m_btnZoomWindow);
			this.m_toolBar.Controls.Add(this.m_btnZoom);
			this.m_toolBar.Controls.Add(this.m_btnPan);
			this.m_toolBar.Controls.Add(this.m_btnSelect);
			this.m_toolBar.Controls.Add(this.m_btnFlipH);
			this.m_toolBar.Controls.Add(this.m_btnFlipV);
			this.m_toolBar.Controls.Add(this.m_labelToolTip);
			this.m_toolBar.DropDownArrows = true;
			this.m_toolBar.Location = new System.Drawing.Point(0, 0);
			this.m_toolBar.Name = "m_toolBar";
			this.m_toolBar.ShowToolTips = true;
			this.m_toolBar.Size = new System.Drawing.Size(592, 28);
			this.m_toolBar.TabIndex = 0;
			// 
			// m_btnPrint
			// 
			this.m_btnPrint.AllowDrop = true;
			this.m_btnPrint.ConvertActionToIndex = false;
			this.m_btnPrint.Down = false;
			this.m_btnPrint.ToggleButton = false;
			this.m_btnPrint.HaveMenu = true;
			this.m_btnPrint.Transparent = false;
			this.m_btnPrint.FlatStyle = FlatStyle.Flat;
			this.m_btnPrint.Image = ((System.Drawing.Image)(resources.GetObject("m_btnPrint.Image")));
			this.m_btnPrint.Location = new System.Drawing.Point(256, 0);
			this.m_btnPrint.Name = "m_btnPrint";
			this.m_btnPrint.Size = new System.Drawing.Size(36, 24);
			this.m_btnPrint.TabIndex = 4;
			this.m_btnPrint.Click += new System.EventHandler(this.OnClickPrint);
			// 
			// m_btnSave
			// 
			this.m_btnSave.AllowDrop = true;
			this.m_btnSave.ConvertActionToIndex = false;
			this.m_btnSave.Down = false;
			this.m_btnSave.ToggleButton = false;
			this.m_btnSave.HaveMenu = false;
			this.m_btnSave.Transparent = false;
			this.m_btnSave.FlatStyle = FlatStyle.Flat;
			this.m_btnSave.Image = ((System.Drawing.Image)(resources.GetObject("m_btnSave.Image")));
			this.m_btnSave.Location = new System.Drawing.Point(232, 0);
			this.m_btnSave.Name = "m_btnSave";
			this.m_btnSave.Size = new System.Drawing.Size(24, 24);
			this.m_btnSave.TabIndex = 4;
			this.m_btnSave.Click += new System.EventHandler(this.OnClickSave);
			// 
			// m_btnDelete
			// 
			this.m_btnDelete.AllowDrop = true;
			this.m_btnDelete.ConvertActionToIndex = false;
			this.m_btnDelete.Down = false;
			this.m_btnDelete.ToggleButton = false;
			this.m_btnDelete.HaveMenu = false;
			this.m_btnDelete.Transparent = false;
			this.m_btnDelete.Enabled = false;
			this.m_btnDelete.FlatStyle = FlatStyle.Flat;
			this.m_btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("m_btnDelete.Image")));
			this.m_btnDelete.Location = new System.Drawing.Point(152, 0);
			this.m_btnDelete.Name = "m_btnDelete";
			this.m_btnDelete.Size = new System.Drawing.Size(24, 24);
			this.m_btnDelete.TabIndex = 7;
			this.m_btnDelete.Click += new System.EventHandler(this.OnClickDelete);
			// 
			// m_btnFilter
			// 
			this.m_btnFilter.AllowDrop = true;
			this.m_btnFilter.ConvertActionToIndex = false;
			this.m_btnFilter.Down = false;
			this.m_btnFilter.ToggleButton = false;
			this.m_btnFilter.HaveMenu = false;
			this.m_btnFilter.Transparent = false;
			this.m_btnFilter.FlatStyle = FlatStyle.Flat;
			this.m_btnFilter.Image = ((System.Drawing.Image)(resources.GetObject("m_btnFilter.Image")));
			this.m_btnFilter.Location = new System.Drawing.Point(128, 0);
			this.m_btnFilter.Name = "m_btnFilter";
			this.m_btnFilter.Size = new System.Drawing.Size(24, 24);
			this.m_btnFilter.TabIndex = 8;
			this.m_btnFilter.Click += new System.EventHandler(this.OnClickFilter);
			// 
			// m_btnZoomExtents
			// 
			this.m_btnZoomExtents.AllowDrop = true;
			this.m_btnZoomExtents.ConvertActionToIndex = false;
			this.m_btnZoomExtents.Down = false;
			this.m_btnZoomExtents.ToggleButton = false;
			this.m_btnZoomExtents.HaveMenu = false;
			this.m_btnZoomExtents.Transparent = false;
			this.m_btnZoomExtents.FlatStyle = FlatStyle.Flat;
			this.m_btnZoomExtents.Image = ((System.Drawing.Image)(resources.GetObject("m_btnZoomExtents.Image")));
			this.m_btnZoomExtents.Location = new System.Drawing.Point(96, 0);
			this.m_btnZoomExtents.Name = "m_btnZoomExtents";
			this.m_btnZoomExtents.Size = new System.Drawing.Size(24, 24);
			this.m_btnZoomExtents.TabIndex = 6;
			this.m_btnZoomExtents.Click += new System.EventHandler(this.OnClickZoomExtents);
			// 
			// m_btnZoomWindow
			// 
			this.m_btnZoomWindow.AllowDrop = true;
			this.m_btnZoomWindow.ConvertActionToIndex = false;
			this.m_btnZoomWindow.Down = false;
			this.m_btnZoomWindow.ToggleButton = false;
			this.m_btnZoomWindow.HaveMenu = false;
			this.m_btnZoomWindow.Transparent = false;
			this.m_btnZoomWindow.FlatStyle = FlatStyle.Flat;
			this.m_btnZoomWindow.Image = ((System.Drawing.Image)(resources.GetObject("m_btnZoomWindow.Image")));
			this.m_btnZoomWindow.Location = new System.Drawing.Point(72, 0);
			this.m_btnZoomWindow.Name = "m_btnZoomWindow";
			this.m_btnZoomWindow.Size = new System.Drawing.Size(24, 24);
			this.m_btnZoomWindow.TabIndex = 5;
			this.m_btnZoomWindow.Click += new System.EventHandler(this.OnClickZoomWindow);
			// 
			// m_btnZoom
			// 
			this.m_btnZoom.AllowDrop = true;
			this.m_btnZoom.ConvertActionToIndex = false;
			this.m_btnZoom.Down = false;
			this.m_btnZoom.ToggleButton = false;
			this.m_btnZoom.HaveMenu = false;
			this.m_btnZoom.Transparent = false;
			this.m_btnZoom.FlatStyle = FlatStyle.Flat;
			this.m_btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("m_btnZoom.Image")));
			this.m_btnZoom.Location = new System.Drawing.Point(48, 0);
			this.m_btnZoom.Name = "m_btnZoom";
			this.m_btnZoom.Size = new System.Drawing.Size(24, 24);
			this.m_btnZoom.TabIndex = 4;
			this.m_btnZoom.Click += new System.EventHandler(this.OnClickZoom);
			// 
			// m_btnPan
			// 
			this.m_btnPan.AllowDrop = true;
			this.m_btnPan.ConvertActionToIndex = false;
			this.m_btnPan.Down = false;
			this.m_btnPan.ToggleButton = false;
			this.m_btnPan.HaveMenu = false;
			this.m_btnPan.Transparent = false;
			this.m_btnPan.FlatStyle = FlatStyle.Flat;
			this.m_btnPan.Image = ((System.Drawing.Image)(resources.GetObject("m_btnPan.Image")));
			this.m_btnPan.Location = new System.Drawing.Point(24, 0);
			this.m_btnPan.Name = "m_btnPan";
			this.m_btnPan.Size = new System.Drawing.Size(24, 24);
			this.m_btnPan.TabIndex = 4;
			this.m_btnPan.Click += new System.EventHandler(this.OnClickPan);
			// 
			// m_btnSelect
			// 
			this.m_btnSelect.AllowDrop = true;
			this.m_btnSelect.ConvertActionToIndex = false;
			this.m_btnSelect.Down = false;
			this.m_btnSelect.ToggleButton = false;
			this.m_btnSelect.HaveMenu = false;
			this.m_btnSelect.Transparent = false;
			this.m_btnSelect.FlatStyle = FlatStyle.Flat;
			this.m_btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("m_btnSelect.Image")));
			this.m_btnSelect.Location = new System.Drawing.Point(0, 0);
			this.m_btnSelect.Name = "m_btnSelect";
			this.m_btnSelect.Size = new System.Drawing.Size(24, 24);
			this.m_btnSelect.TabIndex = 4;
			this.m_btnSelect.Click += new System.EventHandler(this.OnClickSelect);
			// 
			// m_btnFlipH
			// 
			this.m_btnFlipH.AllowDrop = true;
			this.m_btnFlipH.ConvertActionToIndex = false;
			this.m_btnFlipH.Down = false;
			this.m_btnFlipH.ToggleButton = false;
			this.m_btnFlipH.HaveMenu = false;
			this.m_btnFlipH.Transparent = false;
			this.m_btnFlipH.Enabled = false;
			this.m_btnFlipH.FlatStyle = FlatStyle.Flat;
			this.m_btnFlipH.Image = ((System.Drawing.Image)(resources.GetObject("m_btnFlipH.Image")));
			this.m_btnFlipH.Location = new System.Drawing.Point(176, 0);
			this.m_btnFlipH.Name = "m_btnFlipH";
			this.m_btnFlipH.Size = new System.Drawing.Size(24, 24);
			this.m_btnFlipH.TabIndex = 7;
			this.m_btnFlipH.Click += new System.EventHandler(this.OnClickFlipH);
			// 
			// m_btnFlipV
			// 
			this.m_btnFlipV.AllowDrop = true;
			this.m_btnFlipV.ConvertActionToIndex = false;
			this.m_btnFlipV.Down = false;
			this.m_btnFlipV.ToggleButton = false;
			this.m_btnFlipV.HaveMenu = false;
			this.m_btnFlipV.Transparent = false;
			this.m_btnFlipV.Enabled = false;
			this.m_btnFlipV.FlatStyle = FlatStyle.Flat;
			this.m_btnFlipV.Image = ((System.Drawing.Image)(resources.GetObject("m_btnFlipV.Image")));
			this.m_btnFlipV.Location = new System.Drawing.Point(200, 0);
			this.m_btnFlipV.Name = "m_btnFlipV";
			this.m_btnFlipV.Size = new System.Drawing.Size(24, 24);
			this.m_btnFlipV.TabIndex = 7;
			this.m_btnFlipV.Click += new System.EventHandler(this.OnClickFlipV);
			// 
			// m_labelToolTip
			// 
			this.m_labelToolTip.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.m_labelToolTip.BackColor = SystemColors.Control;
			this.m_labelToolTip.Location = new System.Drawing.Point(220, 1);
			this.m_labelToolTip.Name = "m_labelToolTip";
			this.m_labelToolTip.Size = new System.Drawing.Size(370, 23);
			this.m_labelToolTip.TabIndex = 4;
			this.m_labelToolTip.TextAlign = ContentAlignment.MiddleRight;
			// 
			// m_diagramList
			// 
			this.m_diagramList.CheckBoxes = true;
			this.m_diagramList.Dock = DockStyle.Fill;
			this.m_diagramList.FullRowSelect = true;
			this.m_diagramList.HideSelection = false;
			this.m_diagramList.ImageIndex = -1;
			this.m_diagramList.Location = new System.Drawing.Point(0, 0);
			this.m_diagramList.Name = "m_diagramList";
			this.m_diagramList.SelectedImageIndex = -1;
			this.m_diagramList.Size = new System.Drawing.Size(136, 254);
			this.m_diagramList.TabIndex = 1;
			this.m_diagramList.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterCheck);
			this.m_diagramList.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
			// 
			// m_splitter
			// 
			this.m_splitter.Location = new System.Drawing.Point(136, 28);
			this.m_splitter.Name = "m_splitter";
			this.m_splitter.Size = new System.Drawing.Size(3, 345);
			this.m_splitter.TabIndex = 2;
			this.m_splitter.TabStop = false;
			// 
			// m_panel1
			// 
			this.m_panel1.Controls.Add(this.m_panel2);
			this.m_panel1.Controls.Add(this.m_panel3);
			this.m_panel1.Dock = DockStyle.Fill;
			this.m_panel1.Location = new System.Drawing.Point(139, 28);
			this.m_panel1.Name = "m_panel1";
			this.m_panel1.Size = new System.Drawing.Size(453, 345);
			this.m_panel1.TabIndex = 3;
			// 
			// m_panel2
			// 
			this.m_panel2.Controls.Add(this.m_diagramControl);
			this.m_panel2.Controls.Add(this.m_axisControlX);
			this.m_panel2.Dock = DockStyle.Fill;
			this.m_panel2.Location = new System.Drawing.Point(64, 0);
			this.m_panel2.Name = "m_panel2";
			this.m_panel2.Size = new System.Drawing.Size(389, 345);
			this.m_panel2.TabIndex = 4;
			// 
			// m_diagramControl
			// 
			this.m_diagramControl.CurrentAction = vc22_d.Action.Pan;
			this.m_diagramControl.Down = false;
			this.m_diagramControl.Diagram = null;
			this.m_diagramControl.Dock = DockStyle.Fill;
			this.m_diagramControl.postFilterMode = false;
			this.m_diagramControl.Location = new System.Drawing.Point(0, 0);
			this.m_diagramControl.M11 = 0D;
			this.m_diagramControl.M12 = 0D;
			this.m_diagramControl.M21 = 0D;
			this.m_diagramControl.M22 = 0D;
			this.m_diagramControl.Name = "m_diagramControl";
			this.m_diagramControl.PageIndex = -1;
			this.m_diagramControl.Size = new System.Drawing.Size(389, 321);
			this.m_diagramControl.TabIndex = 2;
			this.m_diagramControl.LabelToolTip = null;
			this.m_diagramControl.AxisControlH = null;
			this.m_diagramControl.AxisControlV = null;
			// 
			// m_axisControlX
			// 
			this.m_axisControlX.Alpha = false;
			this.m_axisControlX.Dock = DockStyle.Bottom;
			this.m_axisControlX.Down = false;
			this.m_axisControlX.VerticalMode = true;
			this.m_axisControlX.Location = new System.Drawing.Point(0, 321);
			this.m_axisControlX.Name = "m_axisControlX";
			this.m_axisControlX.Offset = 0D;
			this.m_axisControlX.Scale = 100D;
			this.m_axisControlX.Size = new System.Drawing.Size(389, 24);
			this.m_axisControlX.TabIndex = 0;
			this.m_axisControlX.Text = "";
			// 
			// m_panel3
			// 
			this.m_panel3.Controls.Add(this.m_axisControlY);
			this.m_panel3.Controls.Add(this.m_axesInfoControl);
			this.m_panel3.Dock = DockStyle.Left;
			this.m_panel3.Location = new System.Drawing.Point(0, 0);
			this.m_panel3.Name = "m_panel3";
			this.m_panel3.Size = new System.Drawing.Size(64, 345);
			this.m_panel3.TabIndex = 5;
			// 
			// m_axisControlY
			// 
			this.m_axisControlY.Alpha = false;
			this.m_axisControlY.Dock = DockStyle.Left;
			this.m_axisControlY.Down = false;
			this.m_axisControlY.VerticalMode = false;
			this.m_axisControlY.Location = new System.Drawing.Point(0, 0);
			this.m_axisControlY.Name = "m_axisControlY";
			this.m_axisControlY.Offset = 0D;
			this.m_axisControlY.Scale = 100D;
			this.m_axisControlY.Size = new System.Drawing.Size(62, 321);
			this.m_axisControlY.TabIndex = 1;
			this.m_axisControlY.Text = "";
			// 
			// m_axesInfoControl
			// 
			this.m_axesInfoControl.Dock = DockStyle.Bottom;
			this.m_axesInfoControl.Location = new System.Drawing.Point(0, 321);
			this.m_axesInfoControl.Name = "m_axesInfoControl";
			this.m_axesInfoControl.Size = new System.Drawing.Size(62, 24);
			this.m_axesInfoControl.TabIndex = 0;
			// 
			// m_panel4
			// 
			this.m_panel4.Controls.Add(this.m_diagramList);
			this.m_panel4.Controls.Add(this.m_splitter2);
			this.m_panel4.Controls.Add(this.m_propertyGrid);
			this.m_panel4.Dock = DockStyle.Left;
			this.m_panel4.Location = new System.Drawing.Point(0, 28);
			this.m_panel4.Name = "m_panel4";
			this.m_panel4.Size = new System.Drawing.Size(136, 345);
			this.m_panel4.TabIndex = 4;
			// 
			// m_splitter2
			// 
			this.m_splitter2.Dock = DockStyle.Bottom;
			this.m_splitter2.Location = new System.Drawing.Point(0, 254);
			this.m_splitter2.Name = "m_splitter2";
			this.m_splitter2.Size = new System.Drawing.Size(136, 3);
			this.m_splitter2.TabIndex = 2;
			this.m_splitter2.TabStop = false;
			// 
			// m_propertyGrid
			// 
			this.m_propertyGrid.CommandsVisibleIfAvailable = true;
			this.m_propertyGrid.Dock = DockStyle.Bottom;
			this.m_propertyGrid.HelpVisible = false;
			this.m_propertyGrid.LargeButtons = false;
			this.m_propertyGrid.LineColor = SystemColors.ScrollBar;
			this.m_propertyGrid.Location = new System.Drawing.Point(0, 257);
			this.m_propertyGrid.Name = "m_propertyGrid";
			this.m_propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			this.m_propertyGrid.Size = new System.Drawing.Size(136, 88);
			this.m_propertyGrid.TabIndex = 3;
			this.m_propertyGrid.Text = "propertyGridDF";
			this.m_propertyGrid.ToolbarVisible = false;
			this.m_propertyGrid.ViewBackColor = SystemColors.Window;
			this.m_propertyGrid.ViewForeColor = SystemColors.WindowText;
			this.m_propertyGrid.Enter += new System.EventHandler(this.OnPropertyGridEnter);
			this.m_propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.OnPropertyChanged);
			this.m_propertyGrid.Leave += new System.EventHandler(this.OnPropertyGridLeave);
			// 
			// DiagramForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(592, 373);
			this.Controls.Add(this.m_panel1);
			this.Controls.Add(this.m_splitter);
			this.Controls.Add(this.m_panel4);
			this.Controls.Add(this.m_toolBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(200, 200);
			this.Name = "DiagramForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.WindowsDefaultBounds;
			this.Text = "Diagram";
			this.m_toolBar.ResumeLayout(false);
			this.m_panel1.ResumeLayout(false);
			this.m_panel2.ResumeLayout(false);
			this.m_panel3.ResumeLayout(false);
			this.m_panel4.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The drawing control is the only store of the current diagram; the form keeps no separate
		/// field.
		/// </summary>
		public vc22_d.ay getDiagram()
		{
			return m_diagramControl.Diagram;
		}
		
		/// <summary>
		/// Passing the diagram already shown returns early, which avoids subscribing twice and
		/// rebuilding the tree. Otherwise the old diagram's handlers are removed before the switch
		/// and the new one's are added after it. make() runs even for null and then just empties
		/// the tree.
		/// </summary>
		public void setDiagram(vc22_d.ay diag)
		{
			if( m_diagramControl.Diagram==diag )
			{
				return;
			}
			if (m_diagramControl.Diagram!=null)
			{
				m_diagramControl.Diagram.removeSelectionListener(new EventHandler(OnCloseListener));
				m_diagramControl.Diagram.removeListener(new EventHandler(OnChangeListener));
				m_diagramControl.Diagram.removeUpdateListener(new EventHandler(OnUpdateListener));
			}
			m_diagramControl.Diagram = diag;
			if (m_diagramControl.Diagram!=null)
			{
				m_diagramControl.Diagram.addSelectionListener(new EventHandler(OnCloseListener));
				m_diagramControl.Diagram.addListener(new EventHandler(OnChangeListener));
				m_diagramControl.Diagram.addUpdateListener(new EventHandler(OnUpdateListener));
			}
			make();
		}

		/// <summary>
		/// Maps the four child controls to the ids 1 to 4 and any other control to 0. getControl is
		/// its inverse and returns the form itself for 0 or any unknown id.
		/// </summary>
		public int  getControlId(Control control)
		{
			if( control==m_diagramControl )
			{
				return 1;
			}
			else if( control==m_axisControlX )
			{
				return 2;
			}
			else if( control==m_axisControlY )
			{
				return 3;
			}
			else if( control==m_axesInfoControl )
			{
				return 4;
			}
			return 0;
		}

		public Control  getControl(int id)
		{
			switch( id )
			{
			case 1: return m_diagramControl;
			case 2: return m_axisControlX;
			case 3: return m_axisControlY;
			case 4: return m_axesInfoControl;
			}
			return this;
		}

		/// <summary>
		/// Undoes the constructor's registration with vc22_w and clears the touch control, then
		/// returns focus to the owner window if it has one.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			vc22_w.instance().removeControl(this);
			vc22_w.instance().removeListener(new EventHandler(m_diagramControl_ConfigChanged));
			vc22_w.instance().setTouchControl(null);
			if (Owner!=null && !Owner.Focused)
			{
				Owner.Focus();
			}
			base.OnClosed (e);
		}
		
		/// <summary>
		/// Depth-first search for a leaf whose int Tag equals index. Nodes with children are only
		/// searched into and are never matched themselves. Returns null when nothing matches.
		/// </summary>
		protected TreeNode treeFromIndex(TreeNodeCollection nodes, int index)
		{
			try
			{
				foreach(TreeNode node in nodes)
				{
					if (node.Nodes.Count>0)
					{
						TreeNode found = treeFromIndex(node.Nodes, index);
						if (found!=null)
						{
							return found;
						}
					}
					else if (node.Tag is int && ((int)node.Tag)==index)
					{
						return node;
					}
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			return null;
		}
		/// <summary>
		/// Finds or creates the node path named by path[index..], one element per tree level.
		/// Example: on an empty tree, {"A","B"} creates root "A" and child "B" and returns "B"; a
		/// later {"A","C"} reuses "A" and adds "C". A null or empty path returns null.
		/// </summary>
		protected TreeNode treeFromIndex(TreeNodeCollection nodes, string[] path, int index)
		{
			try
			{
				if (path==null || path.Length==0)
				{
					return null;
				}
				foreach(TreeNode node in nodes)
				{
					if (node.Text.CompareTo(path[index])==0)
					{
						return (index<path.Length-1) ? treeFromIndex(node.Nodes, path, index+1) : node;
					}
				}
				{
					// Reached only when no sibling's text matched path[index], so a new node is
					// appended at this level.
					TreeNode node = new TreeNode(path[index]);
					nodes.Add(node);
					return (index<path.Length-1) ? treeFromIndex(node.Nodes, path, index+1) : node;
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			return null;
		}
		/// <summary>
		/// Appends, in pre-order, the int Tag of every checked node at any depth. Nodes without an
		/// int Tag, such as group nodes, are skipped but their children are still visited.
		/// </summary>
		protected void treeWalk(TreeNodeCollection nodes, ArrayList check)
		{
			try
			{
				foreach(TreeNode node in nodes)
				{
					if (node.Checked && node.Tag is int)
					{
						check.Add((int)node.Tag);
					}
					treeWalk(node.Nodes, check);
				}
		    }
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		protected void setCheck(TreeNodeCollection nodes, bool bSet)
		{
			try
			{
				foreach(TreeNode node in nodes)
				{
					// The XOR is true only when the node's state differs from bSet, so Checked is
					// assigned only where it changes.
					if (node.Checked ^ bSet)
					{
						node.Checked = bSet;
					}
					setCheck(node.Nodes, bSet);
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		/// <summary>
		/// Rebuilds the tree from the diagram. For each variable i, set(i) selects it, getNames()
		/// gives its path of node names, and the leaf gets Tag = i. Example: names {"G","V1"} for 0
		/// and {"G","V2"} for 1 give root G with leaves tagged 0 and 1. Roots are then expanded and
		/// the first child of the first root is checked. That check raises AfterCheck, so
		/// OnAfterCheck sends that index to the drawing control.
		/// </summary>
		protected void make()
		{
			try
			{
				m_diagramList.BeginUpdate();
				m_diagramList.Nodes.Clear();
				if (getDiagram()!=null)
				{
					for(int i=0; i<getDiagram().getVariableCount(); i++)
					{
						getDiagram().set(i);
						TreeNode node = treeFromIndex(m_diagramList.Nodes, getDiagram().getNames(), 0);
						if (node!=null)
						{
							node.Tag = i;
						}
					}
				}
				foreach(TreeNode node in m_diagramList.Nodes)
				{
					node.Expand();
				}
				if (m_diagramList.Nodes.Count>0 && m_diagramList.Nodes[0].Nodes.Count>0)
				{
					m_diagramList.Nodes[0].Nodes[0].Checked = true;
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			finally
			{
				// Runs even when an exception was caught, so every BeginUpdate is matched.
				m_diagramList.EndUpdate();
			}
		}
		private void M_axisControlY_Resize(object sender, EventArgs e)
		{
			m_panel3.Width = m_axisControlY.Width;
		}

		#region Listeners
		/// <summary>
		/// At most one of the four mode buttons ends up down; none is down if CurrentAction is
		/// another value.
		/// </summary>
		private void OnActionListener(object sender, EventArgs e)
		{
			m_btnSelect.Down = (m_diagramControl.CurrentAction==vc22_d.Action.Select);
			m_btnPan.Down = (m_diagramControl.CurrentAction==vc22_d.Action.Pan);
			m_btnZoom.Down = (m_diagramControl.CurrentAction==vc22_d.Action.Zoom);
			m_btnZoomWindow.Down = (m_diagramControl.CurrentAction==vc22_d.Action.ZoomWindow);
		}
		/// <summary>
		/// Enables the flip buttons only when the drawing control has a selected index and the
		/// diagram reports that the flip is possible for that variable.
		/// </summary>
		private void OnSelectionListener(object sender, EventArgs e)
		{
			try
			{
				int Index = m_diagramControl.Index;
				if (Index>-1 && getDiagram()!=null)
				{
					getDiagram().set(Index);
					m_btnFlipH.Enabled = getDiagram().canMirrorControl();
					m_btnFlipV.Enabled = getDiagram().canFlipPlane();
				}
				else
				{
					m_btnFlipH.Enabled = false;
					m_btnFlipV.Enabled = false;
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		#region Toolbar listeners
		/// <summary>
		/// Inverts the mirror flag of the variable at the drawing control's selected index.
		/// OnClickFlipV below does the same for the flip-plane flag.
		/// </summary>
		private void OnClickFlipH(object sender, EventArgs e)
		{
			try
			{
				int Index = m_diagramControl.Index;
				if (Index>-1 && getDiagram()!=null)
				{
					getDiagram().set(Index);
					getDiagram().setControlMirror(!getDiagram().isMirrorControl());
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		private void OnClickFlipV(object sender, EventArgs e)
		{
			try
			{
				int Index = m_diagramControl.Index;
				if (Index>-1 && getDiagram()!=null)
				{
					getDiagram().set(Index);
					getDiagram().setFlipPlane(!getDiagram().isFlipPlane());
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		private void OnClickSelect(object sender, EventArgs e)
		{
			m_diagramControl.CurrentAction = vc22_d.Action.Select;
		}
		private void OnClickPan(object sender, EventArgs e)
		{
			m_diagramControl.CurrentAction = vc22_d.Action.Pan;
		}
		private void OnClickZoom(object sender, EventArgs e)
		{
			m_diagramControl.CurrentAction = vc22_d.Action.Zoom;
		}
		private void OnClickZoomWindow(object sender, EventArgs e)
		{
			m_diagramControl.CurrentAction = vc22_d.Action.ZoomWindow;

		}
		private void OnClickZoomExtents(object sender, EventArgs e)
		{
			m_diagramControl.makeZoomExtents();
		}
		private void OnClickFilter(object sender, EventArgs e)
		{
			// Toggles the filter mode; the assignment's value also sets the button's Down state,
			// so the two stay matched.
			m_btnFilter.Down = ( m_diagramControl.postFilterMode = !m_diagramControl.postFilterMode );
		}
		/// <summary>
		/// Removes the variable whose index is held in the selected tree node's Tag. Nothing
		/// happens when no node is selected or the node is a group without an int Tag.
		/// </summary>
		private void OnClickDelete(object sender, EventArgs e)
		{
			try
			{
				if (m_diagramList.SelectedNode!=null && getDiagram()!=null && m_diagramList.SelectedNode.Tag is int)
				{
					getDiagram().remove((int)m_diagramList.SelectedNode.Tag);
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		#endregion
		
		/// <summary>
		/// Subscribed as the diagram's selection listener: the form closes itself unless vc22_w
		/// reports keep-open.
		/// </summary>
		private void OnCloseListener(object sender, EventArgs e)
		{
			if (!vc22_w.instance().isKeepOpen())
			{
				Close();
			}
		}
		/// <summary>
		/// On a diagram change, reloads the property grid from the selected node and copies the
		/// diagram's axis update flags into the axis controls and the axes info control.
		/// </summary>
		private void OnChangeListener(object sender, EventArgs e)
		{
			try
			{
				if (m_diagramList.SelectedNode!=null && getDiagram()!=null && m_diagramList.SelectedNode.Tag is int)
				{
					m_propertyGrid.SelectedObject = getDiagram().getSelected((int)m_diagramList.SelectedNode.Tag);
				}
				else
				{
					m_propertyGrid.SelectedObject = null;
				}
				if (getDiagram()!=null)
				{
					m_axesInfoControl.actionAxesInfo(m_axisControlX.Down = getDiagram().isUpdateAxisX(), m_axisControlY.Down = getDiagram().isUpdateAxisY());
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		private void OnUpdateListener(object sender, EventArgs e)
		{
			make();
			// make() rebuilt every node and dropped the selection, so the grid is cleared to
			// match.
			m_propertyGrid.SelectedObject = null;
		}
		/// <summary>
		/// Called from the axes info control: writes the H and V flags into the diagram and mirrors
		/// them on the axis controls' Down state.
		/// </summary>
		private void ShowAxesInfo(object sender, bool H, bool V)
		{
			try
			{
				if (getDiagram()!=null)
				{
					getDiagram().setUpdateAxisX(H);
					m_axisControlX.Down = H;
					getDiagram().setUpdateAxisY(V);
					m_axisControlY.Down = V;
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		/// <summary>
		/// Also called with a null e from m_diagramControl_ConfigChanged. It reads only
		/// SelectedNode, so e is never used.
		/// </summary>
		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			try
			{
				if (m_diagramList.SelectedNode!=null && getDiagram()!=null && m_diagramList.SelectedNode.Tag is int)
				{
					m_btnDelete.Enabled = getDiagram().canRemove((int)m_diagramList.SelectedNode.Tag);
					m_propertyGrid.SelectedObject = getDiagram().getSelected((int)m_diagramList.SelectedNode.Tag);
				}
				else
				{
					m_btnDelete.Enabled = false;
					m_propertyGrid.SelectedObject = null;
				}
		    }
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		/// <summary>
		/// Example: checking a group whose leaves have Tags 0 and 1 checks both leaves, and their
		/// nested AfterCheck events return early. treeWalk then collects {0,1} plus any other
		/// checked leaves, and that array replaces the drawing control's indexes. The cursor and
		/// the guard are reset after the catch, so they are restored after a failure too.
		/// </summary>
		private void OnAfterCheck(object sender, TreeViewEventArgs e)
		{
			if (!m_bCanToogle)
			{
				return;
			}
			m_bCanToogle = false;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				ArrayList check = new ArrayList();
				setCheck(e.Node.Nodes, e.Node.Checked);
				treeWalk(m_diagramList.Nodes, check);
				// ToArray(typeof(int)) returns an Array of int, which is cast to int[].
				m_diagramControl.setIndexes((int[])check.ToArray(typeof(int)));
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			Cursor.Current = Cursors.Default;
			m_bCanToogle = true;
		}
		/// <summary>
		/// Re-reads the window title and every toolbar tooltip from vc22_b, so a locale switch
		/// applies while the form is open.
		/// </summary>
		private void OnLocaleChanged(object sender, EventArgs e)
		{
			try
			{
				this.Text = V.Lang.vc22_b.instance().getCharSet("diagram","Diagram");
				m_tooltip.SetToolTip(m_btnSelect, V.Lang.vc22_b.instance().getMessage("select","Select And Move"));
				m_tooltip.SetToolTip(m_btnPan, V.Lang.vc22_b.instance().getMessage("pan","Pan"));
				m_tooltip.SetToolTip(m_btnZoom, V.Lang.vc22_b.instance().getMessage("zoom","Zoom"));
				m_tooltip.SetToolTip(m_btnZoomWindow, V.Lang.vc22_b.instance().getMessage("zoomw","Zoom Window"));
				m_tooltip.SetToolTip(m_btnZoomExtents, V.Lang.vc22_b.instance().getMessage("zoome","Zoom Extents"));	
				m_tooltip.SetToolTip(m_btnFilter, V.Lang.vc22_b.instance().getMessage("filter","Filter"));
				m_tooltip.SetToolTip(m_btnDelete, V.Lang.vc22_b.instance().getMessage("delete","Delete Selection"));
				m_tooltip.SetToolTip(m_btnPrint, V.Lang.vc22_b.instance().getMessage("print","Print"));
				m_tooltip.SetToolTip(m_btnSave, V.Lang.vc22_b.instance().getMessage("saveprojectas","Save As..."));
				m_tooltip.SetToolTip(m_btnFlipH, V.Lang.vc22_b.instance().getMessage("fliph","Flip Horizontal"));
				m_tooltip.SetToolTip(m_btnFlipV, V.Lang.vc22_b.instance().getMessage("flipv","Flip Vertical"));
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		#endregion

		#region Touch listeners
		/// <summary>
		/// Mouse moves over the toolbar and over the tree are both forwarded to vc22_w.TouchMove.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			vc22_w.instance().TouchMove(sender, e);
		}
		private void OnListMouseMove(object sender, MouseEventArgs e)
		{
			vc22_w.instance().TouchMove(sender, e);
		}
		/// <summary>
		/// In touch mode the form gets a fixed 750x550 size, a fixed border and a disabled delete
		/// button. Otherwise OnAfterSelect re-evaluates the delete button from the current
		/// selection. The chained assignment below disables maximize, minimize, the splitter, print
		/// and save in touch mode.
		/// </summary>
		private void m_diagramControl_ConfigChanged(object sender, System.EventArgs e)
		{
			if (vc22_w.instance().istouchMode())
			{
				StartPosition = FormStartPosition.WindowsDefaultLocation;
				Size = new Size(750, 550);
				m_diagramList.Width = 136;
				m_btnDelete.Enabled = false;
			}
			else
			{
				OnAfterSelect(this, null);
			}
			FormBorderStyle = vc22_w.instance().istouchMode() ? FormBorderStyle.FixedSingle : FormBorderStyle.Sizable;
			MaximizeBox = MinimizeBox = m_splitter.Enabled = m_btnPrint.Enabled = m_btnSave.Enabled = !vc22_w.instance().istouchMode();
			m_btnFilter.Down = m_diagramControl.postFilterMode;
		}
		#endregion

		#region Property grid listeners
		/// <summary>
		/// Property grid edits and focus changes are forwarded to the diagram, if one is set.
		/// </summary>
		private void OnPropertyChanged(object s, PropertyValueChangedEventArgs e)
		{
			if (getDiagram()!=null)
			{
				getDiagram().onPropertyChanged(s, e);
			}
		}
		private void OnPropertyGridLeave(object sender, System.EventArgs e)
		{
			if (getDiagram()!=null)
			{
				getDiagram().onLeaveControl(sender, e);
			}
		}
		private void OnPropertyGridEnter(object sender, System.EventArgs e)
		{
			if (getDiagram()!=null)
			{
				getDiagram().onEnterControl(sender, e);
			}
		}
		#endregion
		
		#region Toolbar button listeners
		/// <summary>
		/// Renders the page to a white bitmap: 1100x800 when vc22_v.pageSettings is landscape, else
		/// 800x1100. vc22_c.drawPage draws it using PrintPageEventArgs whose margin and page bounds
		/// are both the full image, and the result is saved as BMP.
		/// </summary>
		private void OnClickSave(object sender, System.EventArgs e)
		{
			try
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Title = V.Lang.vc22_b.instance().getCharSet("saveprojectas","Save As...");
				saveFileDialog.Filter = "bmp files (*.bmp)|*.bmp";
				saveFileDialog.RestoreDirectory = true;
				if(saveFileDialog.ShowDialog()==DialogResult.OK)
				{
					Image image = new Bitmap(vc22_v.pageSettings.Landscape ? 1100 : 800, vc22_v.pageSettings.Landscape ? 800 : 1100);
					using (Graphics gfx = Graphics.FromImage(image))
					{
						gfx.Clear(Color.FromArgb(255, 255, 255));
						new vc22_c(m_diagramControl).drawPage(
							new System.Drawing.Printing.PrintPageEventArgs(
										gfx, 
										new Rectangle(0, 0, image.Width, image.Height),
										new Rectangle(0, 0, image.Width, image.Height),
										vc22_v.pageSettings));
					}
					image.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
				}
		    }
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		private void OnClickPrintPreview(object sender, System.EventArgs e)
		{
			try
			{
				vc22_v printPreview = new vc22_v();
				printPreview.setDocument(new vc22_c(m_diagramControl));
				printPreview.ShowDialog();
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		/// <summary>
		/// PageSetupDialog edits the shared vc22_v.pageSettings object in place, so save, preview
		/// and print use the new settings afterwards.
		/// </summary>
		private void OnClickPageSetup(object sender, System.EventArgs e)
		{
			try
			{
				PageSetupDialog pagesetupDialog = new PageSetupDialog();
				pagesetupDialog.PageSettings = vc22_v.pageSettings;
				pagesetupDialog.ShowDialog();
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		private void OnClickPrintDialog(object sender, System.EventArgs e)
		{
			try
			{
				PrintDialog printDialog = new PrintDialog();
				printDialog.Document = new vc22_c(m_diagramControl);
				if( printDialog.ShowDialog()==DialogResult.OK)
				{
					printDialog.Document.Print();
				}
		    }
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		/// <summary>
		/// HaveMenu is set true in InitializeComponent, so the button shows a popup below itself
		/// with preview, page setup and print entries. Without it, the print dialog opens directly.
		/// </summary>
		private void OnClickPrint(object sender, System.EventArgs e)
		{
			try
			{
				if ( m_btnPrint.HaveMenu )
				{
					vc22_p menu = new vc22_p();
					menu.MenuItems.Add(new vc22_o(V.Lang.vc22_b.instance().getCharSet("printpreview","Print Preview..."),new EventHandler(OnClickPrintPreview)));
					menu.MenuItems.Add(new vc22_o(V.Lang.vc22_b.instance().getCharSet("pagesetup","Page Setup..."),new EventHandler(OnClickPageSetup)));
					menu.MenuItems.Add(new vc22_o("-"));
					menu.MenuItems.Add(new vc22_o(V.Lang.vc22_b.instance().getCharSet("print","Print..."),new EventHandler(OnClickPrintDialog)));
					menu.Show(m_btnPrint, new Point(0,m_btnPrint.Height));
				}
				else
				{
					OnClickPrintDialog(sender, e);
				}
		    }
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		#endregion

		/// <summary>
		/// Brings the form to the front first. Only FormClose with arguments of type vc22_w.ah has
		/// an effect; every other action or argument type is ignored.
		/// </summary>
		public void doCommand(vc22_w.ActionType action, EventArgs e)
		{
			if (Form.ActiveForm!=this)
			{
				Activate();
			}
			if (e is vc22_w.ah)
			{
				switch( action )
				{
					case vc22_w.ActionType.FormClose:
						Close();
						break;
				}
			}
		}
	}
}
