/*
 * Extends the Windows Forms context menu with get_menu, which wraps its MenuItems in a new
 * FullMenu.MenuCollection on each call.
 */
using System.Windows.Forms;

namespace V.Forms
{
	public class ContextMenu : System.Windows.Forms.ContextMenu
	{
		public		ContextMenu ()
		{
		}

		// ------------------------------------------------------------------
		public	FullMenu.MenuCollection get_menu ()
		{
			return new FullMenu.MenuCollection( MenuItems );
		}
	}
}
