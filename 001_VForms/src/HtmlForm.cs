using System;
using System.Drawing;
using System.Windows.Forms;

namespace V.Forms
{
    /// <summary>
    /// Map dialog that a tool with the filter "GMaps2D" opens. The web map service it shows can't
    /// be had here: the map area is a plain stand-in panel, and the place typed above it is what
    /// goes to the tool. The key button edits the map API key in GoogleSettingsForm.
    /// </summary>
    public class HtmlForm : Form
    {
        protected static string s_apiKey = string.Empty;
        protected TextBox m_place = new TextBox();

        public HtmlForm()
        {
            Text = Language.languageGlobal.GetExpresion("dlg_gmap", "Map");
            ClientSize = new Size(480, 360);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            Panel map = new Panel();
            map.Dock = DockStyle.Fill;
            map.BorderStyle = BorderStyle.FixedSingle;
            ToolStrip strip = new ToolStrip();
            strip.Renderer = VToolStripRenderer.toolStripRenderer;
            m_place.MinimumSize = new Size(240, 0);
            strip.Items.Add(new ToolStripControlHost(m_place));
            strip.Items.Add(Language.languageGlobal.GetMenuItem("gmap_key", "API key"), Properties.Resources.google_set, delegate
            {
                GoogleSettingsForm dlg = new GoogleSettingsForm(s_apiKey);
                if (dlg.ShowDialog(this) == DialogResult.OK) s_apiKey = dlg.apiKey;
            });
            System.Windows.Forms.Button ok = new System.Windows.Forms.Button(), cancel = new System.Windows.Forms.Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Height = ok.Height + 8;
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.AddRange(new Control[] { map, strip, buttons });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Shows the dialog for the tool cid; on OK the place entered goes to the tool's property 0.
        /// </summary>
        public static void ShowGMapDlg(ulong cid)
        {
            using (HtmlForm dlg = new HtmlForm())
            {
                if (dlg.ShowDialog(VCoreAPI.topControl) == DialogResult.OK && dlg.m_place.Text.Length > 0)
                    VCoreAPI.tools_SetProperty(cid, 0, dlg.m_place.Text);
            }
        }
    }
}
