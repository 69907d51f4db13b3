/*
 * A print preview window: a PrintPreviewControl fills the form below a toolstrip whose items
 * print, choose a page grid, set the zoom, pick a start page and close the window. The Document
 * property passes a PrintDocument straight to the preview control, and the print button later
 * hands that same document to a PrintDialog. Zoom menu items, the zoom button, the mouse wheel and
 * the constructor all change AutoZoom or Zoom on the control and then call UpdateZoomState so the
 * checked menu item matches the control. The page text box and the layout buttons keep StartPage
 * and the box text in step. Most handlers catch exceptions and write them to standard error
 * instead of letting them escape.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace V.Forms
{
	public class PreviewForm : Form
	{
		private System.ComponentModel.Container components;
		/// <summary>
		/// Zoom on this control is a scale factor, so 1.0 is shown as 100% and 0.25 as 25%.
		/// </summary>
		System.Windows.Forms.PrintPreviewControl m_printPreviewControl;
		private VToolStrip m_toolStrip;
		private VToolStripButton m_btnPrint;
		private VToolStripDropDownButton m_btnZoom;
		private VToolStripButton m_btnOnePage;
		private VToolStripButton m_btnTwoPages;
		private VToolStripButton m_btnThreePages;
		private VToolStripButton m_btnFourPages;
		private VToolStripButton m_btnSixPages;
		private VToolStripSeparator m_sep1;
		private VToolStripSeparator m_sep2;
		private VToolStripSeparator m_sep3;
		private VToolStripButton m_btnClose;
		private VToolStripMenuItem m_btnAuto;
		private VToolStripMenuItem m_btn500;
		private VToolStripMenuItem m_btn200;
		private VToolStripMenuItem m_btn150;
		private VToolStripMenuItem m_btn100;
		private VToolStripMenuItem m_btn75;
		private VToolStripMenuItem m_btn50;
		private VToolStripMenuItem m_btn25;
		private VToolStripMenuItem m_btn10;
		private System.Windows.Forms.ToolStripLabel m_labelPage;
		/// <summary>
		/// Holds the start page number as text; the designer limits it to five characters.
		/// </summary>
		private System.Windows.Forms.ToolStripTextBox  m_page;
		private ToolTip m_toolTip = new ToolTip();

		public PreviewForm()
		{
			InitializeComponent();

			try
			{
				// InitializeComponent set AutoZoom to false with Zoom 1, so this switch makes the
				// preview open fitted to the window.
				m_printPreviewControl.AutoZoom = true;

				// If the shared renderer throws here, the error is logged, the items keep their
				// designer colours and construction still continues.
				m_printPreviewControl.BackColor = VToolStripRenderer.toolStripRenderer.frameColor;
				m_printPreviewControl.ForeColor = Color.White;

				m_labelPage.BackColor = VToolStripRenderer.toolStripRenderer.toolStripBkgColor;
				m_labelPage.ForeColor = VToolStripRenderer.toolStripRenderer.menuItemTextColor;
				
				m_page.BackColor = VToolStripRenderer.toolStripRenderer.textBoxColor;
				m_page.ForeColor = VToolStripRenderer.toolStripRenderer.windowTextColor;
			}
			catch(Exception e) { Console.Error.WriteLine(e); }

			// UpdateZoomState runs after AutoZoom is set so that only Auto starts checked;
			// SetLanguage then replaces the designer texts.
			UpdateZoomState();
			SetLanguage();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreviewForm));
			this.m_printPreviewControl = new System.Windows.Forms.PrintPreviewControl();
			this.m_toolStrip = new V.Forms.VToolStrip();
			this.m_btnPrint = new V.Forms.VToolStripButton();
			this.m_sep1 = new V.Forms.VToolStripSeparator();
			this.m_btnZoom = new V.Forms.VToolStripDropDownButton();
			this.m_btnAuto = new V.Forms.VToolStripMenuItem();
			this.m_sep3 = new V.Forms.VToolStripSeparator();
			this.m_btn500 = new V.Forms.VToolStripMenuItem();
			this.m_btn200 = new V.Forms.VToolStripMenuItem();
			this.m_btn150 = new V.Forms.VToolStripMenuItem();
			this.m_btn100 = new V.Forms.VToolStripMenuItem();
			this.m_btn75 = new V.Forms.VToolStripMenuItem();
			this.m_btn50 = new V.Forms.VToolStripMenuItem();
			this.m_btn25 = new V.Forms.VToolStripMenuItem();
			this.m_btn10 = new V.Forms.VToolStripMenuItem();
			this.m_btnOnePage = new V.Forms.VToolStripButton();
			this.m_btnTwoPages = new V.Forms.VToolStripButton();
			this.m_btnThreePages = new V.Forms.VToolStripButton();
			this.m_btnFourPages = new V.Forms.VToolStripButton();
			this.m_btnSixPages = new V.Forms.VToolStripButton();
			this.m_sep2 = new V.Forms.VToolStripSeparator();
			this.m_btnClose = new V.Forms.VToolStripButton();
			this.m_page = new System.Windows.Forms.ToolStripTextBox();
			this.m_labelPage = new System.Windows.Forms.ToolStripLabel();
			this.m_toolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_printPreviewControl
			// 
			this.m_printPreviewControl.AutoZoom = false;
			this.m_printPreviewControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_printPreviewControl.Location = new System.Drawing.Point(0, 41);
			this.m_printPreviewControl.Name = "m_printPreviewControl";
			this.m_printPreviewControl.Size = new System.Drawing.Size(687, 300);
			this.m_printPreviewControl.TabIndex = 2;
			this.m_printPreviewControl.Zoom = 1;
			this.m_printPreviewControl.MouseWheel += new System.Windows.Forms.MouseEventHandler(this._printPreviewControl_MouseWheel);
			this.m_printPreviewControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this._printPreviewControl_MouseDown);
			// 
			// m_toolStrip
			// 
			this.m_toolStrip.AllowDrop = true;
			this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_btnPrint,
            this.m_sep1,
            this.m_btnZoom,
            this.m_btnOnePage,
            this.m_btnTwoPages,
            this.m_btnThreePages,
            this.m_btnFourPages,
            this.m_btnSixPages,
            this.m_sep2,
            this.m_btnClose,
            this.m_page,
            this.m_labelPage});
			this.m_toolStrip.Location = new System.Drawing.Point(0, 0);
			this.m_toolStrip.Margin = new System.Windows.Forms.Padding(1);
			this.m_toolStrip.Name = "m_toolStrip";
			this.m_toolStrip.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.m_toolStrip.Size = new System.Drawing.Size(687, 41);
			this.m_toolStrip.TabIndex = 1;
			this.m_toolStrip.Text = "m_toolStrip";
			this.m_toolStrip.toolsUpdateFlag = VCoreAPI.UpdateFlag.none;
			// 
			// m_btnPrint
			// 
			this.m_btnPrint.AutoToolTip = false;
			this.m_btnPrint.classID = ((ulong)(0ul));
			this.m_btnPrint.description = "";
			this.m_btnPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_btnPrint.groupID = ((ulong)(0ul));
			this.m_btnPrint.Image = VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.print);
			this.m_btnPrint.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btnPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_btnPrint.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
			this.m_btnPrint.Name = "m_btnPrint";
			this.m_btnPrint.propID = ((int)(0));
			this.m_btnPrint.propType = ((int)(1000u));
			this.m_btnPrint.Size = new System.Drawing.Size(34, 35);
			this.m_btnPrint.Click += new System.EventHandler(this._btnPrint_Click);
			// 
			// m_sep1
			// 
			this.m_sep1.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_sep1.Name = "m_sep1";
			this.m_sep1.Size = new System.Drawing.Size(6, 36);
			// 
			// m_btnZoom
			// 
			this.m_btnZoom.AutoToolTip = false;
			this.m_btnZoom.Checked = false;
			this.m_btnZoom.classID = ((ulong)(0ul));
			this.m_btnZoom.description = "";
			this.m_btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_btnZoom.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_btnAuto,
            this.m_sep3,
            this.m_btn500,
            this.m_btn200,
            this.m_btn150,
            this.m_btn100,
            this.m_btn75,
            this.m_btn50,
            this.m_btn25,
            this.m_btn10});
			this.m_btnZoom.groupID = ((ulong)(0ul));
			this.m_btnZoom.Image = VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.zoom);
			this.m_btnZoom.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_btnZoom.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
			this.m_btnZoom.Name = "m_btnZoom";
			this.m_btnZoom.propID = ((int)(0));
			this.m_btnZoom.propType = ((int)(1000u));
			this.m_btnZoom.Size = new System.Drawing.Size(43, 35);
			this.m_btnZoom.Click += new System.EventHandler(this._btnZoom_Click);
			
			// 
			// m_btnAuto
			// 
			this.m_btnAuto.classID = ((ulong)(0ul));
			this.m_btnAuto.description = "";
			this.m_btnAuto.groupID = ((ulong)(0ul));
			this.m_btnAuto.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btnAuto.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_btnAuto.Name = "m_btnAuto";
			this.m_btnAuto.propID = ((int)(0));
			this.m_btnAuto.propType = ((int)(1000u));
			this.m_btnAuto.Size = new System.Drawing.Size(103, 22);
			this.m_btnAuto.Text = "Auto";
			this.m_btnAuto.Click += new System.EventHandler(this._menuItemAuto_Click);
			// 
			// m_sep3
			// 
			this.m_sep3.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_sep3.Name = "m_sep3";
			this.m_sep3.Size = new System.Drawing.Size(100, 6);
			// 
			// m_btn500
			// 
			this.m_btn500.classID = ((ulong)(0ul));
			this.m_btn500.description = "";
			this.m_btn500.groupID = ((ulong)(0ul));
			this.m_btn500.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btn500.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_btn500.Name = "m_btn500";
			this.m_btn500.propID = ((int)(0));
			this.m_btn500.propType = ((int)(1000u));
			this.m_btn500.Size = new System.Drawing.Size(103, 22);
			this.m_btn500.Text = "500%";
			this.m_btn500.Click += new System.EventHandler(this._menuItem500_Click);
			// 
			// m_btn200
			// 
			this.m_btn200.classID = ((ulong)(0ul));
			this.m_btn200.description = "";
			this.m_btn200.groupID = ((ulong)(0ul));
			this.m_btn200.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btn200.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_btn200.Name = "m_btn200";
			this.m_btn200.propID = ((int)(0));
			this.m_btn200.propType = ((int)(1000u));
			this.m_btn200.Size = new System.Drawing.Size(103, 22);
			this.m_btn200.Text = "200%";
			this.m_btn200.Click += new System.EventHandler(this._menuItem200_Click);
			// 
			// m_btn150
			// 
			this.m_btn150.classID = ((ulong)(0ul));
			this.m_btn150.description = "";
			this.m_btn150.groupID = ((ulong)(0ul));
			this.m_btn150.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btn150.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_btn150.Name = "m_btn150";
			this.m_btn150.propID = ((int)(0));
			this.m_btn150.propType = ((int)(1000u));
			this.m_btn150.Size = new System.Drawing.Size(103, 22);
			this.m_btn150.Text = "150%";
			this.m_btn150.Click += new System.EventHandler(this._menuItem150_Click);
			// 
			// m_btn100
			// 
			this.m_btn100.classID = ((ulong)(0ul));
			this.m_btn100.description = "";
			this.m_btn100.groupID = ((ulong)(0ul));
			this.m_btn100.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btn100.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_btn100.Name = "m_btn100";
			this.m_btn100.propID = ((int)(0));
			this.m_btn100.propType = ((int)(1000u));
			this.m_btn100.Size = new System.Drawing.Size(103, 22);
			this.m_btn100.Text = "100%";
			this.m_btn100.Click += new System.EventHandler(this._menuItem100_Click);
			// 
			// m_btn75
			// 
			this.m_btn75.classID = ((ulong)(0ul));
			this.m_btn75.description = "";
			this.m_btn75.groupID = ((ulong)(0ul));
			this.m_btn75.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btn75.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_btn75.Name = "m_btn75";
			this.m_btn75.propID = ((int)(0));
			this.m_btn75.propType = ((int)(1000u));
			this.m_btn75.Size = new System.Drawing.Size(103, 22);
			this.m_btn75.Text = "75%";
			this.m_btn75.Click += new System.EventHandler(this._menuItem75_Click);
			// 
			// m_btn50
			// 
			this.m_btn50.classID = ((ulong)(0ul));
			this.m_btn50.description = "";
			this.m_btn50.groupID = ((ulong)(0ul));
			this.m_btn50.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btn50.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_btn50.Name = "m_btn50";
			this.m_btn50.propID = ((int)(0));
			this.m_btn50.propType = ((int)(1000u));
			this.m_btn50.Size = new System.Drawing.Size(103, 22);
			this.m_btn50.Text = "50%";
			this.m_btn50.Click += new System.EventHandler(this._menuItem50_Click);
			// 
			// m_btn25
			// 
			this.m_btn25.classID = ((ulong)(0ul));
			this.m_btn25.description = "";
			this.m_btn25.groupID = ((ulong)(0ul));
			this.m_btn25.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btn25.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_btn25.Name = "m_btn25";
			this.m_btn25.propID = ((int)(0));
			this.m_btn25.propType = ((int)(1000u));
			this.m_btn25.Size = new System.Drawing.Size(103, 22);
			this.m_btn25.Text = "25%";
			this.m_btn25.Click += new System.EventHandler(this._menuItem25_Click);
			// 
			// m_btn10
			// 
			this.m_btn10.classID = ((ulong)(0ul));
			this.m_btn10.description = "";
			this.m_btn10.groupID = ((ulong)(0ul));
			this.m_btn10.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btn10.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_btn10.Name = "m_btn10";
			this.m_btn10.propID = ((int)(0));
			this.m_btn10.propType = ((int)(1000u));
			this.m_btn10.Size = new System.Drawing.Size(103, 22);
			this.m_btn10.Text = "10%";
			this.m_btn10.Click += new System.EventHandler(this._menuItem10_Click);
			// 
			// m_btnOnePage
			// 
			this.m_btnOnePage.AutoToolTip = false;
			this.m_btnOnePage.classID = ((ulong)(0ul));
			this.m_btnOnePage.description = "";
			this.m_btnOnePage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_btnOnePage.groupID = ((ulong)(0ul));
			this.m_btnOnePage.Image = VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.onepage);
			this.m_btnOnePage.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btnOnePage.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_btnOnePage.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
			this.m_btnOnePage.Name = "m_btnOnePage";
			this.m_btnOnePage.propID = ((int)(0));
			this.m_btnOnePage.propType = ((int)(1000u));
			this.m_btnOnePage.Size = new System.Drawing.Size(34, 35);
			this.m_btnOnePage.Click += new System.EventHandler(this._btnOnePage_Click);
			// 
			// m_btnTwoPages
			// 
			this.m_btnTwoPages.AutoToolTip = false;
			this.m_btnTwoPages.classID = ((ulong)(0ul));
			this.m_btnTwoPages.description = "";
			this.m_btnTwoPages.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_btnTwoPages.groupID = ((ulong)(0ul));
			this.m_btnTwoPages.Image = VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.twopages);
			this.m_btnTwoPages.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btnTwoPages.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_btnTwoPages.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
			this.m_btnTwoPages.Name = "m_btnTwoPages";
			this.m_btnTwoPages.propID = ((int)(0));
			this.m_btnTwoPages.propType = ((int)(1000u));
			this.m_btnTwoPages.Size = new System.Drawing.Size(34, 35);
			this.m_btnTwoPages.Click += new System.EventHandler(this._btnTwoPages_Click);
			// 
			// m_btnThreePages
			// 
			this.m_btnThreePages.AutoToolTip = false;
			this.m_btnThreePages.classID = ((ulong)(0ul));
			this.m_btnThreePages.description = "";
			this.m_btnThreePages.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_btnThreePages.groupID = ((ulong)(0ul));
			this.m_btnThreePages.Image = VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.threepages);
			this.m_btnThreePages.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btnThreePages.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_btnThreePages.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
			this.m_btnThreePages.Name = "m_btnThreePages";
			this.m_btnThreePages.propID = ((int)(0));
			this.m_btnThreePages.propType = ((int)(1000u));
			this.m_btnThreePages.Size = new System.Drawing.Size(34, 35);
			this.m_btnThreePages.Click += new System.EventHandler(this._btnThreePages_Click);
			// 
			// m_btnFourPages
			// 
			this.m_btnFourPages.AutoToolTip = false;
			this.m_btnFourPages.classID = ((ulong)(0ul));
			this.m_btnFourPages.description = "";
			this.m_btnFourPages.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_btnFourPages.groupID = ((ulong)(0ul));
			this.m_btnFourPages.Image = VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.fourpages);
			this.m_btnFourPages.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btnFourPages.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_btnFourPages.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
			this.m_btnFourPages.Name = "m_btnFourPages";
			this.m_btnFourPages.propID = ((int)(0));
			this.m_btnFourPages.propType = ((int)(1000u));
			this.m_btnFourPages.Size = new System.Drawing.Size(34, 35);
			this.m_btnFourPages.Click += new System.EventHandler(this._btnFourPages_Click);
			// 
			// m_btnSixPages
			// 
			this.m_btnSixPages.AutoToolTip = false;
			this.m_btnSixPages.classID = ((ulong)(0ul));
			this.m_btnSixPages.description = "";
			this.m_btnSixPages.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_btnSixPages.groupID = ((ulong)(0ul));
			this.m_btnSixPages.Image = VToolStripRenderer.ImageFrom(V.Forms.Properties.Resources.sixpages);
			this.m_btnSixPages.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btnSixPages.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_btnSixPages.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
			this.m_btnSixPages.Name = "m_btnSixPages";
			this.m_btnSixPages.propID = ((int)(0));
			this.m_btnSixPages.propType = ((int)(1000u));
			this.m_btnSixPages.Size = new System.Drawing.Size(34, 35);
			this.m_btnSixPages.Click += new System.EventHandler(this._btnSixPages_Click);
			// 
			// m_sep2
			// 
			this.m_sep2.Margin = new System.Windows.Forms.Padding(0, 0, 1, 1);
			this.m_sep2.Name = "m_sep2";
			this.m_sep2.Size = new System.Drawing.Size(6, 36);
			// 
			// m_btnClose
			// 
			this.m_btnClose.AutoSize = false;
			this.m_btnClose.AutoToolTip = false;
			this.m_btnClose.classID = ((ulong)(0ul));
			this.m_btnClose.description = "";
			this.m_btnClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.m_btnClose.groupID = ((ulong)(0ul));
			this.m_btnClose.Image = ((System.Drawing.Image)(resources.GetObject("m_btnClose.Image")));
			this.m_btnClose.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_btnClose.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_btnClose.Margin = new System.Windows.Forms.Padding(2);
			this.m_btnClose.Name = "m_btnClose";
			this.m_btnClose.propID = ((int)(0));
			this.m_btnClose.propType = ((int)(1000u));
			this.m_btnClose.Size = new System.Drawing.Size(80, 25);
			this.m_btnClose.Text = "Close";
			this.m_btnClose.Click += new System.EventHandler(this._btnClose_Click);
			// 
			// m_page
			// 
			this.m_page.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.m_page.AutoSize = false;
			this.m_page.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_page.Margin = new System.Windows.Forms.Padding(1, 0, 5, 0);
			this.m_page.MaxLength = 5;
			this.m_page.Name = "m_page";
			this.m_page.Size = new System.Drawing.Size(50, 21);
			this.m_page.Text = "0";
			this.m_page.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.m_page.TextChanged += new System.EventHandler(this._page_TextChanged);
			// 
			// m_labelPage
			// 
			this.m_labelPage.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.m_labelPage.AutoSize = false;
			this.m_labelPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.m_labelPage.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_labelPage.Name = "m_labelPage";
			this.m_labelPage.Size = new System.Drawing.Size(80, 25);
			this.m_labelPage.Text = "Page";
			this.m_labelPage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// PreviewForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(687, 341);
			this.Controls.Add(this.m_printPreviewControl);
			this.Controls.Add(this.m_toolStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(500, 280);
			this.Name = "PreviewForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultBounds;
			this.Text = "Print Preview...";
			this.m_toolStrip.ResumeLayout(false);
			this.m_toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Hidden from the designer's property grid. The print button reads this getter, so a
		/// document must be assigned before printing.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public PrintDocument Document
        {
			get { return m_printPreviewControl.Document; }
			set { m_printPreviewControl.Document = value; }
		}

		override protected void OnShown(EventArgs e)
		{
			try
			{
				// Caps the width at about twice the height, using integer division: Height 341
				// gives 37*18 = 666, so a Width of 800 moves Left right by (800-666)>>1 = 67 and
				// sets Width to 666, keeping the window centred.
				int wide = (this.Height/9)*18;
				if (this.Width>wide)
				{
					this.Left+=(this.Width - wide)>>1;
					this.Width = wide;
				}
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
			// The base call comes after the resize, so Shown handlers see the final size.
			base.OnShown (e);
		}

		override protected void OnMove(EventArgs e)
		{
			base.OnMove(e);
			// Passing true also invalidates child controls, so the preview and toolstrip repaint
			// too.
			try { this.Invalidate(true); }
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		override protected void OnResize(EventArgs e)
		{
			base.OnResize (e);

			try { this.Invalidate(true); }
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// An item is checked only when AutoZoom is off and Zoom equals its value exactly. Wheel
		/// zooming gives values such as 1.1, which leave no item checked, although the wheel's
		/// clamp bounds 0.1 and 5.0 can match 10% and 500%.
		/// </summary>
		protected void UpdateZoomState()
		{
			try
			{
				m_btnAuto.Checked = 
					  m_printPreviewControl.AutoZoom;
				m_btn500.Checked = 
					!m_printPreviewControl.AutoZoom
					&& m_printPreviewControl.Zoom == 5.0;
				m_btn200.Checked = 
					!  m_printPreviewControl.AutoZoom 
					&& m_printPreviewControl.Zoom == 2.0;
				m_btn150.Checked = 
					!  m_printPreviewControl.AutoZoom 
					&& m_printPreviewControl.Zoom == 1.5;
				m_btn100.Checked = 
					!  m_printPreviewControl.AutoZoom 
					&& m_printPreviewControl.Zoom == 1.0;
				m_btn75.Checked = 
					!  m_printPreviewControl.AutoZoom 
					&& m_printPreviewControl.Zoom == 0.75;
				m_btn50.Checked = 
					!  m_printPreviewControl.AutoZoom 
					&& m_printPreviewControl.Zoom == 0.5;
				m_btn25.Checked = 
					!  m_printPreviewControl.AutoZoom 
					&& m_printPreviewControl.Zoom == 0.25;
				m_btn10.Checked = 
					!  m_printPreviewControl.AutoZoom 
					&& m_printPreviewControl.Zoom == 0.1;
			}
			catch(Exception e) { Console.Error.WriteLine(e); }
		}

		/// <summary>
		/// Each lookup takes a key and the text to use by default; the percentage items keep their
		/// designer texts.
		/// </summary>
		private void SetLanguage()
		{
			try
			{
				this.Text = Language.languageGlobal.GetMenuItem("print_preview", "Print Preview...");

				// zoom
				
				m_btnAuto.Text = Language.languageGlobal.GetMenuItem("print_auto", "Auto");
				
				m_labelPage.Text = Language.languageGlobal.GetMenuItem("print_page", "Page");
				m_btnClose.Text = Language.languageGlobal.GetMenuItem("print_close", "Close");

				m_btnPrint.ToolTipText = Language.languageGlobal.GetMenuItem("print", "Print...");
				m_btnOnePage.ToolTipText = Language.languageGlobal.GetMenuItem("print_onepage", "One Page");
				m_btnTwoPages.ToolTipText = Language.languageGlobal.GetMenuItem("print_twopages", "Two Pages");
				m_btnThreePages.ToolTipText = Language.languageGlobal.GetMenuItem("print_threepages", "Three Pages");
				m_btnFourPages.ToolTipText = Language.languageGlobal.GetMenuItem("print_fourpages", "Four Pages");
				m_btnSixPages.ToolTipText = Language.languageGlobal.GetMenuItem("print_sixpages", "Six Pages");
			}
			catch(Exception e) { Console.Error.WriteLine(e); }
		}

		private void _btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void _btnPrint_Click(object sender, EventArgs e)
		{
			try
			{
				// A new dialog is made on each click and shares this form's document, so settings
				// chosen in it apply to that document.
				PrintDialog printDialog = new PrintDialog();
				printDialog.Document = this.Document;
				
				if (printDialog.ShowDialog()==DialogResult.OK)
				{
					// The preview's own controller stays on the document under Mono: printing needs a fresh one.
					printDialog.Document.PrintController = new PrintControllerWithStatusDialog(new StandardPrintController());
					printDialog.Document.Print();
				}
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// Each layout button sets a Columns by Rows grid and then writes StartPage back into the
		/// box; that write fires _page_TextChanged, which sets the same StartPage again.
		/// </summary>
		private void _btnOnePage_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.Columns = 1;
				m_printPreviewControl.Rows = 1;
				m_page.Text = m_printPreviewControl.StartPage.ToString();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _btnTwoPages_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.Columns = 2;
				m_printPreviewControl.Rows = 1;
				m_page.Text = m_printPreviewControl.StartPage.ToString();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _btnThreePages_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.Columns = 3;
				m_printPreviewControl.Rows = 1;
				m_page.Text = m_printPreviewControl.StartPage.ToString();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// Four pages are shown as a 2 by 2 grid.
		/// </summary>
		private void _btnFourPages_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.Columns = 2;
				m_printPreviewControl.Rows = 2;
				m_page.Text = m_printPreviewControl.StartPage.ToString();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// Six pages are shown as 3 columns by 2 rows.
		/// </summary>
		private void _btnSixPages_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.Columns = 3;
				m_printPreviewControl.Rows = 2;
				m_page.Text = m_printPreviewControl.StartPage.ToString();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// Clicking the zoom button itself, rather than an item in its menu, always returns the
		/// preview to Auto.
		/// </summary>
		private void _btnZoom_Click(object sender, EventArgs e)
		{
			_menuItemAuto_Click(sender, e);
		}

		private void _menuItemAuto_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.AutoZoom = true;
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// Each fixed zoom item clears AutoZoom, sets its scale and then resyncs the check marks.
		/// </summary>
		private void _menuItem500_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.AutoZoom = false;
				m_printPreviewControl.Zoom = 5.0;
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _menuItem200_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.AutoZoom = false;
				m_printPreviewControl.Zoom = 2.0;
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _menuItem150_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.AutoZoom = false;
				m_printPreviewControl.Zoom = 1.5;
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _menuItem100_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.AutoZoom = false;
				m_printPreviewControl.Zoom = 1.0;
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _menuItem75_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.AutoZoom = false;
				m_printPreviewControl.Zoom = 0.75;
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _menuItem50_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.AutoZoom = false;
				m_printPreviewControl.Zoom = 0.5;
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _menuItem25_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.AutoZoom = false;
				m_printPreviewControl.Zoom = 0.25;
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _menuItem10_Click(object sender, EventArgs e)
		{
			try
			{
				m_printPreviewControl.AutoZoom = false;
				m_printPreviewControl.Zoom = 0.10;
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// Focus goes to the preview on click so that later mouse wheel events are delivered to it.
		/// </summary>
		private void _printPreviewControl_MouseDown(object sender, MouseEventArgs e)
		{
			try { m_printPreviewControl.Focus(); }
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _printPreviewControl_MouseWheel(object sender, MouseEventArgs e)
		{
			try
			{
				// AutoZoom is turned off even when Delta is 0. A negative delta multiplies Zoom by
				// 1.1 and a positive one by 0.9, clamped to between 0.1 and 5.0. For example, 1.0
				// with delta -120 becomes 1.1, and 4.8 would become 5.28, which is clamped to 5.0.
				m_printPreviewControl.AutoZoom = false;
				if (e.Delta!=0)
					m_printPreviewControl.Zoom = 
						Math.Min(Math.Max(m_printPreviewControl.Zoom*(e.Delta<0?1.1:0.9), 0.1), 5.0);
				UpdateZoomState();
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		private void _page_TextChanged(object sender, EventArgs e)
		{
			// Empty or non-numeric text, such as a box cleared while typing, makes int.Parse
			// throw; the error is logged and StartPage stays unchanged.
			try { m_printPreviewControl.StartPage = int.Parse(m_page.Text); }
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}
	}
}
