/*
 * Shows the import or export properties for one file in a property panel, with OK and Cancel
 * buttons. The constructor records the mode and the file name, sets the window title from the
 * language table, builds the panel from m_wraper and subscribes _updateUI to
 * VToolStripRenderer.UpdateUI. Dispose removes that subscription. On each UpdateUI event, while
 * the form is shown, a core flag decides between two updates: fetch the parameters again and
 * rebuild the panel, or only refresh the shown values.
 */
namespace V.Forms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class ImpExpForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private global::V.Forms.VPropertyPanel m_propertyPanel;
        private global::System.Windows.Forms.Button m_btnOK;
        private global::System.Windows.Forms.Button m_btnCancel;
        private global::V.Forms.VGroupBox m_groupBox;
        /// <summary>
        /// True for import and false for export. It chooses which core call fetches the parameters
        /// again in _updateUI.
        /// </summary>
        protected bool m_import;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the static UpdateUI subscription added in the constructor, so the static
                // event no longer reaches this disposed form.
                VToolStripRenderer.UpdateUI -= _updateUI;
                if (components != null)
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
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_groupBox = new global::V.Forms.VGroupBox();
            this.m_propertyPanel = new global::V.Forms.VPropertyPanel();
            this.m_groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_btnOK.DialogResult = global::System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new global::System.Drawing.Point(154, 375);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new global::System.Drawing.Size(90, 23);
            this.m_btnOK.TabIndex = 1;
            this.m_btnOK.Text = "OK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_btnCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new global::System.Drawing.Point(250, 375);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new global::System.Drawing.Size(90, 23);
            this.m_btnCancel.TabIndex = 2;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // m_groupBox
            // 
            this.m_groupBox.activeTab = -1;
            this.m_groupBox.AllowDrop = true;
            this.m_groupBox.Anchor = global::System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_groupBox.capture = false;
            this.m_groupBox.Controls.Add(this.m_propertyPanel);
            this.m_groupBox.Location = new global::System.Drawing.Point(0, 0);
            this.m_groupBox.Margin = new global::System.Windows.Forms.Padding(0);
            this.m_groupBox.MinimumSize = new global::System.Drawing.Size(0, 15);
            this.m_groupBox.Name = "m_groupBox";
            this.m_groupBox.Padding = new global::System.Windows.Forms.Padding(2);
            this.m_groupBox.preferredSize = new global::System.Drawing.Size(25, 25);
            this.m_groupBox.Size = new global::System.Drawing.Size(352, 368);
            this.m_groupBox.TabIndex = 3;
            this.m_groupBox.TabStop = false;
            this.m_groupBox.Text = "properties";
            this.m_groupBox.Paint += new global::System.Windows.Forms.PaintEventHandler(this._Paint);
            // 
            // m_propertyPanel
            // 
            this.m_propertyPanel.capture = false;
            this.m_propertyPanel.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.m_propertyPanel.Location = new global::System.Drawing.Point(2, 15);
            this.m_propertyPanel.Name = "m_propertyPanel";
            this.m_propertyPanel.scrollPosition = 0;
            this.m_propertyPanel.Size = new global::System.Drawing.Size(348, 350);
            this.m_propertyPanel.TabIndex = 0;
            // 
            // ImpExpForm
            // 
            this.AcceptButton = this.m_btnOK;
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new global::System.Drawing.Size(352, 410);
            this.Controls.Add(this.m_groupBox);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new global::System.Drawing.Size(250, 150);
            this.Name = "ImpExpForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import";
            this.TopMost = true;
            this.Move += new global::System.EventHandler(this._Move);
            this.Resize += new global::System.EventHandler(this._Resize);
            this.m_groupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Property source in import/export mode. The panel is built from it in the constructor and
        /// rebuilt from it when the core asks for a reload.
        /// </summary>
        protected StandardPropWraper m_wraper
            = new StandardPropWraper(VCoreAPI.PropsMode.impexp);
        protected string m_fileName = string.Empty;
        // constructor
        public ImpExpForm(bool import, string fileName) : base()
        {
            InitializeComponent();
            try
            {
                // m_import and m_fileName are assigned inside the format arguments, so _updateUI
                // depends on this statement. For example, a fileName of "C:\Data\Model.XYZ" puts
                // "[model.xyz]" after the menu text.
                Text = string.Format("{0} [{1}]",
                    Language.languageGlobal.GetMenuItem(
                        import ? "project_import" : "project_export",
                        (m_import = import) ? "Import..." : "Export..."
                    ),
                    System.IO.Path.GetFileName(m_fileName = fileName).ToLower()
                );
                m_groupBox.Text = Language.languageGlobal.GetExpresion("tab_properties", "properties");
                BackColor = VToolStripRenderer.toolStripRenderer.backColor;
                m_propertyPanel.BuildProperties(m_wraper);
                m_propertyPanel.ExpandAll();
                // This subscription comes last in the try, so an exception in any earlier step
                // leaves the form without UI refreshes.
                VToolStripRenderer.UpdateUI += _updateUI;
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        private void _Resize(object sender, EventArgs e)
        {
            Invalidate(true);
        }

        private void _Move(object sender, EventArgs e)
        {
            Invalidate(true);
        }

        private void _Paint(object sender, PaintEventArgs e)
        {
            VToolStripRenderer.toolStripRenderer.DrawLogo(e.Graphics, sender as Control);
        }

        private void _updateUI(object sender, EventArgs e)
        {
            try
            {
                if (!IsHandleCreated || !Visible) return;
                int code = VCoreAPI.core_UpdateFlag.Invoke(0);
                // The value 8 means a full reload: parameters for m_fileName are fetched again for
                // the current mode and the panel is rebuilt. The value 32 only refreshes the
                // values. When both are set, only the reload runs.
                if ((code & 8) != 0)
                {
                    if (m_import) VCoreAPI.props_GetImpParams.Invoke(m_fileName, 0);
                    else VCoreAPI.props_GetExpParams.Invoke(m_fileName, 0);
                    m_propertyPanel.BuildProperties(m_wraper);
                }
                else if ((code & 32) != 0) m_propertyPanel.UpdateValues();
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }
    }
}
