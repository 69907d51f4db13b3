using System.Windows.Forms;

namespace V.Forms
{
    /// <summary>
    /// Separator used on the library's strips and menus.
    /// </summary>
    public class VToolStripSeparator : ToolStripSeparator
    {
    }
}
