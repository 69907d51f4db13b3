using System;
using System.Windows.Forms;

namespace V.Forms
{
	public class MenuBuilder
	{
		public static void Add( Menu menu, string[] menuItemPath, System.Windows.Forms.MenuItem menuItem )
		{
			try
			{
				int mergePointIndex = 0;
				Menu.MenuItemCollection currMenu = menu.MenuItems;

				if( menuItemPath != null )
				{
					foreach( string p in menuItemPath )
					{
						System.Windows.Forms.MenuItem subMenu = null;
						foreach( System.Windows.Forms.MenuItem m in currMenu )
						{
							if( ((string) m.Text) == p )
							{
								subMenu = m;
								break;
							}
						}
						if( subMenu == null )
						{
							mergePointIndex = 0;
							for( ; mergePointIndex < currMenu.Count; ++mergePointIndex )
							{
								if( currMenu[ mergePointIndex ].MergeOrder > 0 )
									break;
							}

							currMenu.Add( mergePointIndex, subMenu = new MenuItem( p ) );
						}
						currMenu = subMenu.MenuItems;
					}
				}
                
				mergePointIndex = 0;
				for( ; mergePointIndex < currMenu.Count; ++mergePointIndex )
				{
					if( currMenu[ mergePointIndex ].MergeOrder > 0 )
						break;
				}
				currMenu.Add( mergePointIndex, menuItem );
			}
			catch( Exception e )
			{
				Console.Error.WriteLine( e );
			}
		}

		public static void Remove( Menu menu, string[] menuItemPath, string menuItem )
		{
			Remove( 0, menu, menuItemPath, menuItem );
		}

		protected static void Remove( int id, Menu menu, string[] menuItemPath, string menuItem )
		{
			try
			{
				foreach( MenuItem m in menu.MenuItems )
				{
					if( m.Text.CompareTo( ( menuItemPath == null || id >= menuItemPath.Length ) ? menuItem : menuItemPath[ id ] ) == 0 )
					{
						if( menuItemPath != null && id < menuItemPath.Length )
							Remove( id + 1, m, menuItemPath, menuItem );

						if( m.MenuItems.Count == 0 )
							m.Dispose();

						break;
					}
				}
			}
			catch( Exception e )
			{
				Console.Error.WriteLine( e );
			}
		}
	}
}
