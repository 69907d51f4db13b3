/*
 * Supplies a gray colour theme as a subclass of the black renderer. The base constructor runs
 * first and calls Init with the black palette. This constructor then overwrites every palette and
 * image field and calls Init a second time, so the gray values are what remain afterwards. All
 * item painting is inherited. Only the theme name and the tool strip background differ: the
 * background adds a logo.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace V.Forms {
	public class VToolStripGrayRenderer : VToolStripBlackRenderer {
		public VToolStripGrayRenderer() : base() {
			this.backColor = Color.FromArgb(140, 140, 140);
			this.frameColor = Color.FromArgb(100, 100, 100);
			this.shadowColor = Color.FromArgb(20, Color.Black);
			this.pressedColor = Color.FromArgb(255, Color.Gold);
			this.inactiveColor = Color.FromArgb(32, Color.Black);
			this.highlightColor = Color.FromArgb(96, Color.Black);
			this.highlightTextColor = Color.Black;
			this.toolStripBkgColor = Color.DarkGray;
			this.toolStripForeColor = Color.FromArgb(0, Color.Black);
			this.toolStripSeparatorColor = Color.FromArgb(48, Color.Black);

			this.splitterBkgColor = Color.DarkGray;
			this.splitterForeColor = Color.Black;

			this.scrollBarBkgColor = Color.FromArgb(128, Color.Black);
			this.scrollBarForeColor = Color.FromArgb(192, Color.White);

			this.menuItemTextColor = Color.Black;
			// The alpha is 0 here, whereas black uses 64, so the border colour assigned for menu
			// items has no opacity in this theme.
			this.menuItemBorderColor = Color.FromArgb(0, Color.Black);
			this.menuItemForeColor = Color.FromArgb(128, Color.White);
			this.menuItemPressedColor = Color.FromArgb(25, Color.Black);

			this.groupBoxTextColor = Color.White;
			this.groupBoxBkgColor = Color.FromArgb(128, Color.Black);
			this.groupBoxBorderColor = Color.FromArgb(64, Color.Black);

			this.buttonTextColor = Color.Black;
			this.buttonColor = Color.Transparent;
			this.buttonDarkColor = Color.FromArgb(64, Color.Black);
			this.buttonLightColor = Color.FromArgb(255, Color.Gold);

			this.windowDarkColor = Color.FromArgb(128, Color.Black);
			this.windowLightColor = Color.DarkGray;
			this.windowTextColor = Color.Black;
			this.windowColor = Color.Transparent;

			this.controlColor = Color.DarkGray;
			this.controlLightColor = Color.FromArgb(8, Color.Black);
			this.controlDarkColor = Color.FromArgb(96, Color.Black);
			this.controlTextColor = Color.Black;

			this.itemColor = Color.FromArgb(64, Color.White);
			this.itemDividerColor = Color.FromArgb(64, Color.Black);

			this.textBoxColor = Color.FromArgb(240, 240, 240);

			this.sliderButtonColor = Color.White;

			this.infoBackColor = Color.Gold;
			this.infoForeColor = Color.Black;

			this.iconColor = Color.FromArgb(50, 200, 200, 200);

			this.statusBarBkgColor = this.backColor;
			this.statusBarForeColor = this.buttonTextColor;

			// No left background image, unlike the black theme, which assigns one.
			this.bkgLeftImg = null;
			this.bkgRightImg = null;
			this.menuItemImg = GetPressedImg(Forms.Properties.Resources.menu_fore4, Color.Gold);
			this.menuStripImg = Forms.Properties.Resources.menu_bkg;

			Init();
		}

		#region props
		public override string theme {
			get { return "gray"; }
		}

		#endregion

		#region events
		/// <summary>
		/// The background is filled first so that the logo drawn afterwards lands on top of it.
		/// </summary>
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e) {
			try {
				e.Graphics.FillRectangle(toolStripBkgBrush, e.AffectedBounds);
				DrawLogo(e.Graphics, e.ToolStrip);
			}
			catch(Exception ex) { Console.WriteLine(ex); }
		}
		#endregion
	}
}
