/*
 * Two colour themes for the toolstrip renderer, both derived from VToolStripBlackRenderer. Each
 * constructor overwrites the inherited palette and background images and then calls Init, and
 * theme reports the theme's name. The toolstrip background override fills the affected area with
 * toolStripBkgBrush and draws the logo on top. The two classes differ only in palette, images and
 * theme name.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using V.Forms.Properties;

namespace V.Forms
{
    /// <summary>
    /// A light grey theme reported as "silver"; many of its colours are black or white with partial
    /// alpha, so they blend over what lies beneath.
    /// </summary>
    public class VToolStripTransparentRenderer : VToolStripBlackRenderer
    {
        public VToolStripTransparentRenderer()
            : base()
        {
            backColor = Color.FromArgb(0xBE, 0xBE, 0xBE);
            frameColor = Color.Gray;
            // Color.FromArgb(alpha, color) keeps the RGB and replaces the alpha, so 20 over black
            // is a faint shadow. Alpha 0, as used for toolStripForeColor and menuItemBorderColor,
            // is fully transparent.
            shadowColor = Color.FromArgb(20, Color.Black);
            pressedColor = Color.FromArgb(128, Color.White);
            inactiveColor = Color.FromArgb(128, Color.White);
            highlightColor = Color.FromArgb(96, Color.Black);
            highlightTextColor = Color.Black;
            toolStripBkgColor = Color.LightGray;
            toolStripForeColor = Color.FromArgb(0, Color.White);
            toolStripSeparatorColor = Color.FromArgb(48, Color.Black);
            splitterBkgColor = Color.LightGray;
            splitterForeColor = Color.Black;
            scrollBarBkgColor = Color.FromArgb(128, Color.Black);
            scrollBarForeColor = Color.FromArgb(192, Color.White);
            menuItemTextColor = Color.Black;
            menuItemBorderColor = Color.FromArgb(0, Color.Black);
            menuItemForeColor = Color.FromArgb(128, Color.White);
            menuItemPressedColor = Color.FromArgb(50, Color.Black);
            groupBoxTextColor = Color.White;
            groupBoxBkgColor = Color.FromArgb(128, Color.Black);
            groupBoxBorderColor = Color.FromArgb(64, Color.Black);
            buttonTextColor = Color.Black;
            buttonColor = Color.Transparent;
            buttonDarkColor = Color.FromArgb(64, Color.Black);
            buttonLightColor = Color.FromArgb(128, Color.White);
            windowDarkColor = Color.FromArgb(128, Color.Black);
            windowLightColor = Color.LightGray;
            windowTextColor = Color.Black;
            windowColor = Color.Transparent;
            controlColor = Color.LightGray;
            controlLightColor = Color.FromArgb(8, Color.Black);
            controlDarkColor = Color.FromArgb(96, Color.Black);
            controlTextColor = Color.Black;
            itemColor = Color.FromArgb(64, Color.White);
            itemDividerColor = Color.FromArgb(64, Color.Black);
            textBoxColor = Color.FromArgb(0xF0, 0xF0, 0xF0);
            sliderButtonColor = Color.White;
            infoBackColor = SystemColors.Info;
            infoForeColor = SystemColors.InfoText;
            iconColor = Color.FromArgb(50, 200, 200, 200);
            // These copy colours assigned above. They must stay after those lines, or they would
            // take whatever value those fields held before.
            statusBarBkgColor = backColor;
            statusBarForeColor = buttonTextColor;
            
            bkgLeftImg = Resources.bkg_left2;
            bkgRightImg = Resources.bkg_right;
            // The menu item image is built from menu_fore2 by GetPressedImg with the colour (120,
            // 170, 210).
            menuItemImg = GetPressedImg(Resources.menu_fore2, Color.FromArgb(0xFF, 120, 170, 210));
            menuStripImg = Resources.menu_bkg;

            // Init runs last, after every colour and image is set, so whatever it prepares from
            // them reflects this theme.
            Init();
        }

        public override string theme
        {
            get { return "silver"; }
        }

        /// <summary>
        /// Fills the whole affected area with the theme brush, then draws the logo over it.
        /// Exceptions are written to standard output, not the error stream.
        /// </summary>
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            try
            {
                e.Graphics.FillRectangle(toolStripBkgBrush, e.AffectedBounds);
                DrawLogo(e.Graphics, e.ToolStrip);
            }
            catch (Exception x) { System.Console.WriteLine(x); }
        }
    }

    public class VToolStripBlueRenderer : VToolStripBlackRenderer
    {
        public VToolStripBlueRenderer()
            : base()
        {
            // One colour serves as the pressed, menu-pressed, light button and info background
            // colour and as the tint of the menu item image, so changing it here recolours all of
            // them.
            Color pressed_color = Color.FromArgb(0xFF, 0xAA, 0);
            backColor = Color.FromArgb(0x77, 0x88, 0x99);
            frameColor = Color.FromArgb(0x44, 0x55, 0x66);
            shadowColor = Color.FromArgb(20, Color.Black);
            pressedColor = pressed_color;
            inactiveColor = Color.FromArgb(32, Color.Black);
            // Alpha 96 over 17, 21, 25, the same RGB as itemDividerColor, which uses alpha 32.
            highlightColor = Color.FromArgb(96, 16+1, 20+1, 24+1);
            highlightTextColor = Color.Black;
            toolStripBkgColor = Color.FromArgb(0x66, 0x77, 0x88);
            toolStripForeColor = Color.FromArgb(0, Color.Black);
            toolStripSeparatorColor = Color.FromArgb(48, Color.Black);
            splitterBkgColor = Color.FromArgb(0x66, 0x77, 0x88);
            splitterForeColor = Color.White;
            scrollBarBkgColor = Color.FromArgb(128, 0x44, 0x55, 0x66);
            scrollBarForeColor = Color.FromArgb(128, 0xDF, 0xEE, 0xEE);
            menuItemTextColor = Color.Black;
            menuItemBorderColor = Color.FromArgb(0, Color.Black);
            menuItemForeColor = Color.FromArgb(128, Color.Black);
            menuItemPressedColor = pressed_color;
            groupBoxTextColor = Color.FromArgb(0xDF, 0xEE, 0xEE);
            groupBoxBkgColor = Color.FromArgb(128, 0x22, 0x2A, 0x33);
            groupBoxBorderColor = Color.FromArgb(64, 0x22, 0x2A, 0x33);
            buttonTextColor = Color.Black;
            buttonColor = Color.FromArgb(0x77, 0x88, 0x99);
            buttonDarkColor = Color.FromArgb(64, 0x22, 0x2A, 0x33);
            buttonLightColor = pressed_color;
            windowDarkColor = Color.FromArgb(128, 0x44, 0x55, 0x66);
            windowLightColor = Color.FromArgb(0x77, 0x88, 0x99);
            windowTextColor = Color.Black;
            windowColor = Color.Transparent;
            controlColor = Color.FromArgb(0x77, 0x88, 0x99);
            controlLightColor = Color.Transparent;
            controlDarkColor = Color.FromArgb(32, Color.Black);
            controlTextColor = Color.Black;
            itemColor = Color.FromArgb(64, 0x66, 0x77, 0x88);
            itemDividerColor = Color.FromArgb(32, 17, 21, 25);
            textBoxColor = Color.FromArgb(0xDF, 0xEE, 0xEE);
            sliderButtonColor = Color.FromArgb(0x44, 0x55, 0x66);
            infoBackColor = pressed_color;
            infoForeColor = Color.Black;
            iconColor = Color.FromArgb(20, 198, 226, 255);
            statusBarBkgColor = backColor;
            statusBarForeColor = buttonTextColor;

            bkgLeftImg = Resources.bkg_left2;
            // This theme has no right-side background image.
            bkgRightImg = null;
            menuItemImg = GetPressedImg(Resources.menu_fore6, pressed_color);
            menuStripImg = Resources.menu_bkg;

            // As in the silver theme, Init must follow every assignment above.
            Init();
        }

        public override string theme
        {
            get { return "blue"; }
        }

        /// <summary>
        /// Same drawing as the silver theme; only the brush colour behind it differs.
        /// </summary>
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            try
            {
                e.Graphics.FillRectangle(toolStripBkgBrush, e.AffectedBounds);
                DrawLogo(e.Graphics, e.ToolStrip);
            }
            catch (Exception x) { System.Console.WriteLine(x); }
        }
    }
}
