/*
 * Builds a print preview window with a toolbar panel docked at the top and a PrintPreviewControl
 * filling the rest. Callers assign Document, which passes straight through to the preview control,
 * and the Print button prints that same document. The page-layout buttons set the control's column
 * and row grid, and the page spinner sets StartPage; both read StartPage back into the spinner so
 * it shows the first page in view. The zoom button opens a menu whose checks mirror the control's
 * current zoom. Captions and tooltips are refreshed by HandleText, and every handler catches
 * exceptions and writes them to standard error.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;

namespace V.Forms
  {
    /// <summary>
    /// Summary description for PreviewForm.
    /// </summary>
    public class vc22_v : System.Windows.Forms.Form
      {
        /// <summary>
        /// Disposed in Dispose only when not null; InitializeComponent as shown never assigns it.
        /// </summary>
        private System.ComponentModel.Container m_components = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public vc22_v()
          {
            //
            // Required for Windows Form Designer support.
            //
            InitializeComponent();

            // This overrides the AutoZoom = false set in InitializeComponent, so the preview first
            // opens scaled to fit rather than at the 100% designer value.
            m_printPreviewControl.AutoZoom = true;

            // The spinner's default upper limit would cap page entry. Raising it lets PageChange
            // hand any value to the control and then show whatever StartPage the control reports.
            m_page.Maximum = decimal.MaxValue;

            // HandleText is handed over wrapped in a new EventHandler. Dispose passes an equal
            // delegate, with the same target and method, built the same way, so both calls refer
            // to the same handler.
            Lang.vc22_b.a().d(new System.EventHandler(HandleText));

            // Runs HandleText once now, so the captions and tooltips are set at construction
            // instead of keeping the designer defaults until HandleText is next invoked.
            HandleText(this, System.EventArgs.Empty);
          }

        /// <summary>
        /// Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
          {
            // Managed objects are released only on an explicit Dispose. On the finalizer path
            // (disposing false) only the base class runs.
            if (disposing)
              {  
                // Mirrors the call in the constructor with an equal delegate for HandleText, so
                // the pairing must stay symmetrical if either side changes.
                Lang.vc22_b.a().a(new System.EventHandler(HandleText));

                // The tooltip is created in a field initializer and is not held by m_components,
                // so it has to be disposed here directly.
                this.m_toolTipAssistant.Dispose();

                if (null != m_components)
                  {
                    m_components.Dispose();
                  }
              }

            // Called on both paths so the base Form always releases its own window resources.
            base.Dispose(disposing);
          }

        /// <summary>
        /// Static, so one PageSettings instance is created with the type and shared by every
        /// preview form and any other code that reads this field.
        /// </summary>
        public static System.Drawing.Printing.PageSettings pageSettings = new System.Drawing.Printing.PageSettings();

        #region Private methods

        /// <summary>
        /// InitializeComponent.
        /// </summary>
        private void InitializeComponent()
          {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(vc22_v));
            m_panel = new System.Windows.Forms.Panel();
            m_labelPage = new System.Windows.Forms.Label();
            m_buttonClose = new V.Forms.vc22_a();
            m_buttonSixPages = new V.Forms.vc22_a();
            m_buttonFourPages = new V.Forms.vc22_a();
            m_buttonThreePages = new V.Forms.vc22_a();
            m_buttonTwoPages = new V.Forms.vc22_a();
            m_buttonOnePage = new V.Forms.vc22_a();
            m_buttonZoom = new V.Forms.vc22_a();
            m_buttonPrint = new V.Forms.vc22_a();
            m_page = new System.Windows.Forms.NumericUpDown();
            m_printPreviewControl = new System.Windows.Forms.PrintPreviewControl();
            m_contextMenu = new V.Forms.vc22_p();
            m_menuItemAuto = new V.Forms.vc22_o();
            m_menuItem500 = new V.Forms.vc22_o();
            m_menuItem200 = new V.Forms.vc22_o();
            m_menuItem150 = new V.Forms.vc22_o();
            m_menuItem100 = new V.Forms.vc22_o();
            m_menuItem75 = new V.Forms.vc22_o();
            m_menuItem50 = new V.Forms.vc22_o();
            m_menuItem25 = new V.Forms.vc22_o();
            m_menuItem10 = new V.Forms.vc22_o();
            m_panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_page)).BeginInit();
            this.SuspendLayout();
            // 
            // m_panel
            // 
            this.m_panel.Controls.Add(this.m_labelPage);
            this.m_panel.Controls.Add(this.m_buttonClose);
            this.m_panel.Controls.Add(this.m_buttonSixPages);
            this.m_panel.Controls.Add(this.m_buttonFourPages);
            this.m_panel.Controls.Add(this.m_buttonThreePages);
            this.m_panel.Controls.Add(this.m_buttonTwoPages);
            this.m_panel.Controls.Add(this.m_buttonOnePage);
            this.m_panel.Controls.Add(this.m_buttonZoom);
            this.m_panel.Controls.Add(this.m_buttonPrint);
            this.m_panel.Controls.Add(this.m_page);
            this.m_panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_panel.Location = new System.Drawing.Point(0, 0);
            this.m_panel.Name = "m_panel";
            this.m_panel.Size = new System.Drawing.Size(482, 27);
            this.m_panel.TabIndex = 0;
            // 
            // m_labelPage
            // 
            this.m_labelPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_labelPage.Location = new System.Drawing.Point(344, 3);
            this.m_labelPage.Name = "m_labelPage";
            this.m_labelPage.Size = new System.Drawing.Size(64, 20);
            this.m_labelPage.TabIndex = 0x11;
            this.m_labelPage.Text = "Page";
            this.m_labelPage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_buttonClose
            // 
            this.m_buttonClose.AllowDrop = false;
            this.m_buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonClose.Image = null;
            this.m_buttonClose.Location = new System.Drawing.Point(215, 3);
            this.m_buttonClose.Name = "m_buttonClose";
            this.m_buttonClose.Secondary = false;
            this.m_buttonClose.ShowBorder = false;
            this.m_buttonClose.ShowDropDown = false;
            this.m_buttonClose.ShowFocus = false;
            this.m_buttonClose.Size = new System.Drawing.Size(0x49, 0x15);
            this.m_buttonClose.TabIndex = 0x10;
            this.m_buttonClose.Text = "Close";
            // 
            // m_buttonSixPages
            // 
            this.m_buttonSixPages.AllowDrop = false;
            this.m_buttonSixPages.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonSixPages.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonSixPages.Image")));
            this.m_buttonSixPages.Location = new System.Drawing.Point(0xb2, 0);
            this.m_buttonSixPages.Name = "m_buttonSixPages";
            this.m_buttonSixPages.Secondary = false;
            this.m_buttonSixPages.ShowBorder = false;
            this.m_buttonSixPages.ShowDropDown = false;
            this.m_buttonSixPages.ShowFocus = false;
            this.m_buttonSixPages.Size = new System.Drawing.Size(0x1a, 0x1a);
            this.m_buttonSixPages.TabIndex = 15;
            this.m_buttonSixPages.Click += new System.EventHandler(SixPages);
            // 
            // m_buttonFourPages
            // 
            this.m_buttonFourPages.AllowDrop = false;
            this.m_buttonFourPages.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonFourPages.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonFourPages.Image")));
            this.m_buttonFourPages.Location = new System.Drawing.Point(0x97, 0);
            this.m_buttonFourPages.Name = "m_buttonFourPages";
            this.m_buttonFourPages.Secondary = false;
            this.m_buttonFourPages.ShowBorder = false;
            this.m_buttonFourPages.ShowDropDown = false;
            this.m_buttonFourPages.ShowFocus = false;
            this.m_buttonFourPages.Size = new System.Drawing.Size(0x1a, 0x1a);
            this.m_buttonFourPages.TabIndex = 14;
            this.m_buttonFourPages.Click += new System.EventHandler(FourPages);
            // 
            // m_buttonThreePages
            // 
            this.m_buttonThreePages.AllowDrop = false;
            this.m_buttonThreePages.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonThreePages.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonThreePages.Image")));
            this.m_buttonThreePages.Location = new System.Drawing.Point(0x7c, 0);
            this.m_buttonThreePages.Name = "m_buttonThreePages";
            this.m_buttonThreePages.Secondary = false;
            this.m_buttonThreePages.ShowBorder = false;
            this.m_buttonThreePages.ShowDropDown = false;
            this.m_buttonThreePages.ShowFocus = false;
            this.m_buttonThreePages.Size = new System.Drawing.Size(0x1a, 0x1a);
            this.m_buttonThreePages.TabIndex = 13;
            this.m_buttonThreePages.Click += new System.EventHandler(ThreePages);
            // 
            // m_buttonTwoPages
            // 
            this.m_buttonTwoPages.AllowDrop = false;
            this.m_buttonTwoPages.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonTwoPages.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonTwoPages.Image")));
            this.m_buttonTwoPages.Location = new System.Drawing.Point(0x61, 0);
            this.m_buttonTwoPages.Name = "m_buttonTwoPages";
            this.m_buttonTwoPages.Secondary = false;
            this.m_buttonTwoPages.ShowBorder = false;
            this.m_buttonTwoPages.ShowDropDown = false;
            this.m_buttonTwoPages.ShowFocus = false;
            this.m_buttonTwoPages.Size = new System.Drawing.Size(0x1a, 0x1a);
            this.m_buttonTwoPages.TabIndex = 12;
            this.m_buttonTwoPages.Click += new System.EventHandler(TwoPages);
            // 
            // m_buttonOnePage
            // 
            this.m_buttonOnePage.AllowDrop = false;
            this.m_buttonOnePage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonOnePage.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonOnePage.Image")));
            this.m_buttonOnePage.Location = new System.Drawing.Point(0x46, 0);
            this.m_buttonOnePage.Name = "m_buttonOnePage";
            this.m_buttonOnePage.Secondary = false;
            this.m_buttonOnePage.ShowBorder = false;
            this.m_buttonOnePage.ShowDropDown = false;
            this.m_buttonOnePage.ShowFocus = false;
            this.m_buttonOnePage.Size = new System.Drawing.Size(0x1a, 0x1a);
            this.m_buttonOnePage.TabIndex = 11;
            this.m_buttonOnePage.Click += new System.EventHandler(OnePage);
            // 
            // m_buttonZoom
            // 
            this.m_buttonZoom.AllowDrop = false;
            this.m_buttonZoom.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonZoom.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonZoom.Image")));
            this.m_buttonZoom.Location = new System.Drawing.Point(0x1b, 0);
            this.m_buttonZoom.Name = "m_buttonZoom";
            this.m_buttonZoom.Secondary = false;
            this.m_buttonZoom.ShowBorder = false;
            this.m_buttonZoom.ShowDropDown = true;
            this.m_buttonZoom.ShowFocus = false;
            this.m_buttonZoom.Size = new System.Drawing.Size(36, 0x1a);
            this.m_buttonZoom.TabIndex = 10;
            this.m_buttonZoom.Click += new System.EventHandler(Zoom);
            // 
            // m_buttonPrint
            // 
            this.m_buttonPrint.AllowDrop = false;
            this.m_buttonPrint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonPrint.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonPrint.Image")));
            this.m_buttonPrint.Location = new System.Drawing.Point(0, 0);
            this.m_buttonPrint.Name = "m_buttonPrint";
            this.m_buttonPrint.Secondary = false;
            this.m_buttonPrint.ShowBorder = false;
            this.m_buttonPrint.ShowDropDown = false;
            this.m_buttonPrint.ShowFocus = false;
            this.m_buttonPrint.Size = new System.Drawing.Size(0x1a, 0x1a);
            this.m_buttonPrint.TabIndex = 9;
            this.m_buttonPrint.Click += new System.EventHandler(Print);
            // 
            // m_page
            // 
            this.m_page.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_page.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_page.Location = new System.Drawing.Point(418, 3);
            this.m_page.Name = "m_page";
            this.m_page.Size = new System.Drawing.Size(0x40, 20);
            this.m_page.TabIndex = 8;
            this.m_page.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.m_page.ValueChanged += new System.EventHandler(PageChange);
            // 
            // m_printPreviewControl
            // 
            this.m_printPreviewControl.AutoZoom = false;
            this.m_printPreviewControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_printPreviewControl.Location = new System.Drawing.Point(0, 0x1b);
            this.m_printPreviewControl.Name = "m_printPreviewControl";
            this.m_printPreviewControl.Size = new System.Drawing.Size(0x1e2, 0x139);
            this.m_printPreviewControl.TabIndex = 1;
            this.m_printPreviewControl.Zoom = 1.0;
            // 
            // m_contextMenu
            // 
            this.m_contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.m_menuItemAuto, this.m_menuItem500, this.m_menuItem200, this.m_menuItem150, this.m_menuItem100, this.m_menuItem75, this.m_menuItem50, this.m_menuItem25, this.m_menuItem10 });
            // 
            // m_menuItemAuto
            // 
            this.m_menuItemAuto.Image = null;
            this.m_menuItemAuto.ImageFixedSize = -1;
            this.m_menuItemAuto.ImageList = null;
            this.m_menuItemAuto.Index = 0;
            this.m_menuItemAuto.OwnerDraw = true;
            this.m_menuItemAuto.Text = "Auto";
            this.m_menuItemAuto.Click += new System.EventHandler(Auto);
            // 
            // m_menuItem500
            // 
            this.m_menuItem500.Image = null;
            this.m_menuItem500.ImageFixedSize = -1;
            this.m_menuItem500.ImageList = null;
            this.m_menuItem500.Index = 1;
            this.m_menuItem500.OwnerDraw = true;
            this.m_menuItem500.Text = "500%";
            this.m_menuItem500.Click += new System.EventHandler(Zoom500);
            // 
            // m_menuItem200
            // 
            this.m_menuItem200.Image = null;
            this.m_menuItem200.ImageFixedSize = -1;
            this.m_menuItem200.ImageList = null;
            this.m_menuItem200.Index = 2;
            this.m_menuItem200.OwnerDraw = true;
            this.m_menuItem200.Text = "200%";
            this.m_menuItem200.Click += new System.EventHandler(Zoom200);
            // 
            // m_menuItem150
            // 
            this.m_menuItem150.Image = null;
            this.m_menuItem150.ImageFixedSize = -1;
            this.m_menuItem150.ImageList = null;
            this.m_menuItem150.Index = 3;
            this.m_menuItem150.OwnerDraw = true;
            this.m_menuItem150.Text = "150%";
            this.m_menuItem150.Click += new System.EventHandler(Zoom150);
            // 
            // m_menuItem100
            // 
            this.m_menuItem100.Image = null;
            this.m_menuItem100.ImageFixedSize = -1;
            this.m_menuItem100.ImageList = null;
            this.m_menuItem100.Index = 4;
            this.m_menuItem100.OwnerDraw = true;
            this.m_menuItem100.Text = "100%";
            this.m_menuItem100.Click += new System.EventHandler(Zoom100);
            // 
            // m_menuItem75
            // 
            this.m_menuItem75.Image = null;
            this.m_menuItem75.ImageFixedSize = -1;
            this.m_menuItem75.ImageList = null;
            this.m_menuItem75.Index = 5;
            this.m_menuItem75.OwnerDraw = true;
            this.m_menuItem75.Text = "75%";
            this.m_menuItem75.Click += new System.EventHandler(Zoom75);
            // 
            // m_menuItem50
            // 
            this.m_menuItem50.Image = null;
            this.m_menuItem50.ImageFixedSize = -1;
            this.m_menuItem50.ImageList = null;
            this.m_menuItem50.Index = 6;
            this.m_menuItem50.OwnerDraw = true;
            this.m_menuItem50.Text = "50%";
            this.m_menuItem50.Click += new System.EventHandler(Zoom50);
            // 
            // m_menuItem25
            // 
            this.m_menuItem25.Image = null;
            this.m_menuItem25.ImageFixedSize = -1;
            this.m_menuItem25.ImageList = null;
            this.m_menuItem25.Index = 7;
            this.m_menuItem25.OwnerDraw = true;
            this.m_menuItem25.Text = "25%";
            this.m_menuItem25.Click += new System.EventHandler(Zoom25);
            // 
            // m_menuItem10
            // 
            this.m_menuItem10.Image = null;
            this.m_menuItem10.ImageFixedSize = -1;
            this.m_menuItem10.ImageList = null;
            this.m_menuItem10.Index = 8;
            this.m_menuItem10.OwnerDraw = true;
            this.m_menuItem10.Text = "10%";
            this.m_menuItem10.Click += new System.EventHandler(Zoom10);
            // 
            // vc22_v
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.m_buttonClose;
            this.ClientSize = new System.Drawing.Size(0x1e2, 340);
            this.Controls.Add(this.m_printPreviewControl);
            this.Controls.Add(this.m_panel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(400, 280);
            this.Name = "PreviewForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultBounds;
            this.Text = "Preview";
            this.m_panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_page)).EndInit();
            this.ResumeLayout(false);
          }

        /// <summary>
        /// Document.
        /// </summary>
        public System.Drawing.Printing.PrintDocument Document
          {
            get
              {
                // The form keeps no copy of its own, so the preview and the Print handler always
                // use the same PrintDocument object the control holds.
                return m_printPreviewControl.Document;
              }
            set
              {
                m_printPreviewControl.Document = value;
              }
          }

        /// <summary>
        /// OnePage.
        /// </summary>
        private void OnePage(object sender, System.EventArgs e)
          {
            // Every handler body is wrapped the same way, so a failure inside it is logged to
            // standard error and never escapes into the message loop.
            try
              {
                // Columns × Rows sets how many pages are shown at once. Here that is 1×1; the
                // other layout handlers use 2×1, 3×1, 2×2 and 3×2, giving 2, 3, 4 and 6 pages.
                m_printPreviewControl.Columns = 1;
                m_printPreviewControl.Rows    = 1;

                // The visible grid changed, so the spinner is set from the control's current
                // StartPage. If the value differs, this raises ValueChanged and runs PageChange,
                // which writes back the same page.
                m_page.Value = m_printPreviewControl.StartPage;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// TwoPages.
        /// </summary>
        private void TwoPages(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.Columns = 2;
                m_printPreviewControl.Rows    = 1;

                m_page.Value = m_printPreviewControl.StartPage;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// ThreePages.
        /// </summary>
        private void ThreePages(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.Columns = 3;
                m_printPreviewControl.Rows    = 1;

                m_page.Value = m_printPreviewControl.StartPage;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// FourPages.
        /// </summary>
        private void FourPages(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.Columns = 2;
                m_printPreviewControl.Rows    = 2;

                m_page.Value = m_printPreviewControl.StartPage;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// SixPages.
        /// </summary>
        private void SixPages(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.Columns = 3;
                m_printPreviewControl.Rows    = 2;

                m_page.Value = m_printPreviewControl.StartPage;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Print.
        /// </summary>
        private void Print(object sender, System.EventArgs e)
          {
            try
              {
                // A new dialog is built on each click and bound to the previewed document, so the
                // printer choices made in it apply to that document's PrinterSettings.
                System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog();

                printDialog.Document = Document;

                // Printing starts only when the user confirms with OK. Cancel or closing the
                // dialog does nothing.
                if (System.Windows.Forms.DialogResult.OK == printDialog.ShowDialog())
                  {
                    printDialog.Document.Print();
                  }
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Zoom.
        /// </summary>
        private void Zoom(object sender, System.EventArgs e)
          {
            try
              {
                // InitializeComponent sets ShowDropDown to true and the code here never changes
                // it, so the menu branch is the one normally taken. The else branch falls back to
                // auto zoom.
                if (m_buttonZoom.ShowDropDown)
                  {
                    // The menu is rebuilt from the control's state each time it opens, so the
                    // checks show zoom changes made by any path.
                    m_menuItemAuto.Checked = m_printPreviewControl.AutoZoom;

                    // Exact double comparison works because the menu handlers assign these very
                    // literals, for example 5.0. With AutoZoom on, every fixed item is unchecked
                    // and only Auto is checked.
                    m_menuItem500.Checked  = (false == m_printPreviewControl.AutoZoom) && (m_printPreviewControl.Zoom == 5.0);
                    m_menuItem200.Checked  = (false == m_printPreviewControl.AutoZoom) && (m_printPreviewControl.Zoom == 2.0);
                    m_menuItem150.Checked  = (false == m_printPreviewControl.AutoZoom) && (m_printPreviewControl.Zoom == 1.5);
                    m_menuItem100.Checked  = (false == m_printPreviewControl.AutoZoom) && (m_printPreviewControl.Zoom == 1.0);
                    m_menuItem75.Checked   = (false == m_printPreviewControl.AutoZoom) && (m_printPreviewControl.Zoom == 0.75);
                    m_menuItem50.Checked   = (false == m_printPreviewControl.AutoZoom) && (m_printPreviewControl.Zoom == 0.5);
                    m_menuItem25.Checked   = (false == m_printPreviewControl.AutoZoom) && (m_printPreviewControl.Zoom == 0.25);
                    m_menuItem10.Checked   = (false == m_printPreviewControl.AutoZoom) && (m_printPreviewControl.Zoom == 0.1);

                    // The point is in button coordinates, so (0, Height) places the menu's
                    // top-left at the button's lower-left corner, directly below it.
                    m_contextMenu.Show(m_buttonZoom, new System.Drawing.Point(0, m_buttonZoom.Height));
                  }
                else
                  {
                    Auto(sender, e);
                  }
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// PageChange.
        /// </summary>
        private void PageChange(object sender, System.EventArgs e)
          {
            try
              {
                // The decimal spinner value is truncated to int for the control.
                m_printPreviewControl.StartPage = (int)(m_page.Value);

                // The control may report a different StartPage than the one just assigned, so the
                // spinner is reset to it. The repeat ValueChanged it may raise sets the same value
                // and stops there.
                m_page.Value = m_printPreviewControl.StartPage;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Auto.
        /// </summary>
        private void Auto(object sender, System.EventArgs e)
          {
            try
              {
                // With AutoZoom on, the control chooses the scale itself, and Zoom's own menu
                // check then marks only Auto.
                m_printPreviewControl.AutoZoom = true;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Zoom500.
        /// </summary>
        private void Zoom500(object sender, System.EventArgs e)
          {
            try
              {
                // AutoZoom is cleared together with setting Zoom; every fixed-zoom handler does
                // both. Zoom's menu checks need AutoZoom false before a percentage item shows as
                // checked.
                m_printPreviewControl.AutoZoom = false;
                // A zoom factor of 1.0 is 100%, so 5.0 shows pages at 500%.
                m_printPreviewControl.Zoom = 5.0;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Zoom200.
        /// </summary>
        private void Zoom200(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.AutoZoom = false;
                m_printPreviewControl.Zoom = 2.0;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Zoom150.
        /// </summary>
        private void Zoom150(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.AutoZoom = false;
                m_printPreviewControl.Zoom = 1.5;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Zoom100.
        /// </summary>
        private void Zoom100(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.AutoZoom = false;
                m_printPreviewControl.Zoom = 1.0;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Zoom75.
        /// </summary>
        private void Zoom75(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.AutoZoom = false;
                m_printPreviewControl.Zoom = 0.75;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Zoom50.
        /// </summary>
        private void Zoom50(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.AutoZoom = false;
                m_printPreviewControl.Zoom = 0.5;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Zoom25.
        /// </summary>
        private void Zoom25(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.AutoZoom = false;
                m_printPreviewControl.Zoom = 0.25;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// Zoom10.
        /// </summary>
        private void Zoom10(object sender, System.EventArgs e)
          {
            try
              {
                m_printPreviewControl.AutoZoom = false;
                m_printPreviewControl.Zoom = 0.1;
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// HandleText.
        /// </summary>
        private void HandleText(object sender, System.EventArgs e)
          {
            try
              {
                // Each call passes a key and an English fallback text. The results replace the
                // designer title and the Auto caption, while the percentage items keep their fixed
                // texts.
                this.Text                        = Lang.vc22_b.a().f("printpreview", "Print Preview...");
                m_menuItemAuto.Text              = Lang.vc22_b.a().f("auto",         "Auto");

                // The label and the Close button get visible text. The seven image buttons get
                // tooltips instead, since they show only pictures.
                m_labelPage.Text                 = Lang.vc22_b.a().a("page",      "Page");
                m_buttonClose.Text               = Lang.vc22_b.a().a("close",     "Close");

                // If any call here throws, the texts already assigned stay updated, the rest keep
                // their previous values, and the exception goes to standard error.
                m_toolTipAssistant.SetToolTip(m_buttonZoom,        Lang.vc22_b.a().b("zoom",        "Zoom"));
                m_toolTipAssistant.SetToolTip(m_buttonPrint,       Lang.vc22_b.a().b("print",       "Print"));
                m_toolTipAssistant.SetToolTip(m_buttonOnePage,     Lang.vc22_b.a().b("onepage",     "One Page"));
                m_toolTipAssistant.SetToolTip(m_buttonTwoPages,    Lang.vc22_b.a().b("twopages",    "Two Pages"));
                m_toolTipAssistant.SetToolTip(m_buttonThreePages,  Lang.vc22_b.a().b("threepages",  "Three Pages"));
                m_toolTipAssistant.SetToolTip(m_buttonFourPages,   Lang.vc22_b.a().b("fourpages",   "Four Pages"));
                m_toolTipAssistant.SetToolTip(m_buttonSixPages,    Lang.vc22_b.a().b("sixpages",    "Six Pages"));
              }
            catch (System.Exception ex)
              {
                System.Console.Error.WriteLine(ex);
              }
          }

        /// <summary>
        /// The toolbar buttons. Only the zoom button has ShowDropDown set, and the Close button
        /// also serves as the form's CancelButton, returning DialogResult.Cancel.
        /// </summary>
        private vc22_a m_buttonPrint, m_buttonZoom, m_buttonOnePage, m_buttonTwoPages, m_buttonThreePages, m_buttonFourPages, m_buttonSixPages, m_buttonClose;

        private System.Windows.Forms.Panel          m_panel        = null;
        private System.Windows.Forms.PrintPreviewControl      m_printPreviewControl = null;
        private System.Windows.Forms.Label          m_labelPage    = null;
        /// <summary>
        /// The zoom menu, filled in InitializeComponent with the Auto and eight percentage items
        /// and opened by the Zoom handler.
        /// </summary>
        private V.Forms.vc22_p           m_contextMenu  = null;
        private V.Forms.vc22_o m_menuItemAuto, m_menuItem500, m_menuItem200, m_menuItem150, m_menuItem100, m_menuItem75, m_menuItem50, m_menuItem25, m_menuItem10;
        /// <summary>
        /// The page spinner. It has the default minimum of zero, and PageChange copies its value to
        /// the control's StartPage.
        /// </summary>
        private System.Windows.Forms.NumericUpDown m_page         = null;
        /// <summary>
        /// Created here rather than in InitializeComponent, which is why Dispose releases it
        /// explicitly.
        /// </summary>
        private System.Windows.Forms.ToolTip        m_toolTipAssistant = new System.Windows.Forms.ToolTip();

        #endregion Private methods
      }
  }
