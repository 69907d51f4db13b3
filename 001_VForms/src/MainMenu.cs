using System.Windows.Forms;

namespace V.Forms
{
	public class MainMenu : System.Windows.Forms.MainMenu
	{
		public MainMenu() : base()
		{
		}

		[System.ComponentModel.Browsable(true)]
		public MenuItem.MenuItemCollection Items
		{
			get
			{
				return new MenuItem.MenuItemCollection(this);
			}
		}
	}
}
