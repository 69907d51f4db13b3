/*
 * Contract for tool-strip property controls: identity through cid and id, type, text and state,
 * the two column widths, and Rebuild and UpdateValue(bSet, bRefresh) to write or reload the value.
 */
using System;
using System.Drawing.Text;
using System.Windows.Forms;

namespace V.Forms
{
    #region VIToolStripControl
    public interface VIToolStripControl
    {
        UInt64 cid { get; set; }
        int id { get; set; }
        int type { get; }
        string Text { get; set; }
        object State { get; set;}

        int sizeXtext { get; set; }
        int sizeXvalue { get; set; }
        void Rebuild();
        void UpdateValue(bool bSet, bool bRefresh);
    }
    #endregion VIToolStripControl
}
