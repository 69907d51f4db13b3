/*
 * Derived interface colors, each a weighted mix of two system colors whose weights sum to 255.
 * Every channel therefore stays in 0 to 255, and because each property is recomputed on every read
 * it follows the current system colors.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;
using LinkArea    = System.Windows.Forms.LinkArea;
using LinkLabel   = System.Windows.Forms.LinkLabel;

namespace V.Forms
{
	public class Colors
	{
		/// <summary>
		/// Example: a Window channel of 255 and a Control channel of 240 give (255*220 +
		/// 240*35)/255 = 64500/255, truncated to 252.
		/// </summary>
		public static Color BackColor { get { return System.Drawing.Color.FromArgb( ( SystemColors.Window.R * 220 + SystemColors.Control.R *  35)/255, 
																					( SystemColors.Window.G * 220 + SystemColors.Control.G *  35)/255,
																					( SystemColors.Window.B * 220 + SystemColors.Control.B *  35)/255 ); } }
		/// <summary>
		/// Mostly window color with a light highlight tint; ColorBar fills its background with it
		/// on hover.
		/// </summary>
		public static Color MouseOverActiveColor { get { return System.Drawing.Color.FromArgb( ( SystemColors.Highlight.R *  55 + SystemColors.Window.R * 200)/255, 
																							( SystemColors.Highlight.G *  55 + SystemColors.Window.G * 200)/255,
																							( SystemColors.Highlight.B *  55 + SystemColors.Window.B * 200)/255 ); } }
		/// <summary>
		/// The reverse mix, mostly highlight, gives ColorBar's hover border.
		/// </summary>
		public static Color MouseOverBorderColor { get { return System.Drawing.Color.FromArgb( ( SystemColors.Highlight.R * 200 + SystemColors.Window.R *  55)/255, 
																							( SystemColors.Highlight.G * 200 + SystemColors.Window.G *  55)/255,
																							( SystemColors.Highlight.B * 200 + SystemColors.Window.B *  55)/255 ); } }
		public static Color SortedColumnColor { get { return System.Drawing.Color.FromArgb( ( SystemColors.Control.R * 180 + SystemColors.Window.R *  75)/255, 
																							( SystemColors.Control.G * 180 + SystemColors.Window.G *  75)/255,
																							( SystemColors.Control.B * 180 + SystemColors.Window.B *  75)/255 ); } }
		public static Color GridLineColor { get { return System.Drawing.Color.FromArgb( ( SystemColors.ControlDarkDark.R * 180 + SystemColors.Window.R *  75)/255, 
																						( SystemColors.ControlDarkDark.G * 180 + SystemColors.Window.G *  75)/255,
																						( SystemColors.ControlDarkDark.B * 180 + SystemColors.Window.B *  75)/255 ); } }

		// ------------------------------------------------------------------
	}
}
