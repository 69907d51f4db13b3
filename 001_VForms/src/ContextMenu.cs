using System.ComponentModel;
using System.Windows.Forms;

namespace V.Forms
{
	public class ContextMenu : System.Windows.Forms.ContextMenu
	{
		public ContextMenu()
		{
		}

		[Browsable(true)]
		public MenuItem.MenuItemCollection Items
		{
			// Each read returns a new collection wrapping this menu.
			get { return new MenuItem.MenuItemCollection(this); }
		}
	}
}
