/*
 * Supplies the dark color theme by overriding the palette of the black renderer it derives from.
 * The constructor assigns every color and image, passing many of them through Colorize, and calls
 * Init last. The strip background is drawn as a flat fill with toolStripBkgBrush. ColorizeIcon
 * recolors an icon in place to a single color whose opacity follows each pixel's darkness.
 */
using System;





using System.Drawing;

using System.Windows.Forms;



using V.Forms.Properties;



namespace V.Forms

{
    //////////////////////////////////////////////////////////////////////////////////////////

    //

    //										V T o o l S t r i p D a r k R e n d e r e r

    //

    //////////////////////////////////////////////////////////////////////////////////////////

    public class VToolStripDarkRenderer : VToolStripBlackRenderer

    {

        public override string theme

        {

            get

            {

                return "dark";

            }

        }



        public VToolStripDarkRenderer()

        {

            // Shared accent used for pressed states, the light button color and the menu item
            // image.
            Color highlight = Color.FromArgb(255, 70, 120, 220);



            #region ToolStripRenderer



            backColor =					Color.FromArgb(255, 80, 80, 80);

            frameColor =				Color.FromArgb(255, 150, 150, 150);

            // Alpha 0 makes this color fully transparent, as it also does for the tool strip
            // foreground and menu item borders below.
            shadowColor =				Color.FromArgb(0, Color.Black);

            pressedColor =				highlight;

            inactiveColor =				Colorize(Color.FromArgb(32, Color.Black));

            highlightColor =		    Colorize(Color.FromArgb(96, 17, 21, 25));

            highlightTextColor =		Color.Black;

            

            toolStripBkgColor =			Color.FromArgb(255, 120, 120, 120);

            toolStripForeColor =		Color.FromArgb(0, Color.Black);

            toolStripSeparatorColor =	Color.FromArgb(48, Color.Black);

            

            splitterBkgColor =			Colorize(Color.FromArgb(192, 223, 238, 238));

            splitterForeColor =			Colorize(Color.FromArgb(128, 68, 85, 102));

            

            scrollBarBkgColor =			Colorize(Color.FromArgb(128, 68, 85, 102));

            scrollBarForeColor =		Colorize(Color.FromArgb(192, 223, 238, 238));

            

            menuItemTextColor =         Color.Black;

            menuItemBorderColor =       Color.FromArgb(0, Color.Black);

            menuItemForeColor =         Colorize(Color.FromArgb(128, Color.Black));

            menuItemPressedColor =      highlight;

            

            groupBoxTextColor =		    Colorize(Color.FromArgb(223, 238, 238));

            groupBoxBkgColor =		    Colorize(Color.FromArgb(128, 34, 42, 51));

            groupBoxBorderColor =	    Colorize(Color.FromArgb(64, 34, 42, 51));



            buttonTextColor =			Colorize(Color.Black);

            buttonColor =				Colorize(Color.FromArgb(119, 136, 153));

            buttonDarkColor =			Colorize(Color.FromArgb(64, 34, 42, 51));

            buttonLightColor =			highlight;



            windowDarkColor =			Colorize(Color.FromArgb(128, 68, 85, 102));

            windowLightColor =			Colorize(Color.FromArgb(119, 136, 153));

            windowTextColor =			Colorize(Color.Black);

            windowColor =				Color.Transparent;



            controlColor =				Colorize(Color.FromArgb(119, 136, 153));

            controlLightColor =			Color.Transparent;

            controlDarkColor =			Colorize(Color.FromArgb(32, Color.Black));

            controlTextColor =			Colorize(Color.Black);



            itemColor =					Colorize(Color.FromArgb(64, 102, 119, 136));

            itemDividerColor =			Colorize(Color.FromArgb(32, 17, 21, 25));



            textBoxColor =				Color.FromArgb(255, 32, 32, 32);



            sliderButtonColor =			Colorize(Color.FromArgb(68, 85, 102));



            infoBackColor =				Color.SandyBrown;

            infoForeColor =				Color.Black;



            iconColor =					Color.FromArgb(64, Color.Black);



            splashColor =				Color.SandyBrown;



            statusBarBkgColor =			backColor;

            statusBarForeColor =		buttonTextColor;



            #endregion



            bkgLeftImg =                null;

            bkgRightImg =               null;

            menuItemImg =               GetPressedImg(Resources.menu_fore6, highlight);

            

            menuStripImg =              Resources.menu_bkg;



            // Init runs only after every color and image above has been assigned.
            Init();

        }



        /// <summary>
        /// Fills the affected area with a single brush and does not call the base method, so the
        /// background drawing of the base renderer is replaced rather than layered.
        /// </summary>
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)

        {

            try

            {

                e.Graphics.FillRectangle(toolStripBkgBrush, e.AffectedBounds);

            }

            catch (Exception ex)

            {

                Console.WriteLine(ex);

            }

        }



        /// <summary>
        /// Maps a color to a gray of inverted brightness. The 77/151/28 weights sum to 256, so the
        /// shift by 8 gives a luminance of 0 to 255, which is subtracted from 185 and clamped.
        /// Example: (119,136,153) gives (9163 + 20536 + 4284) &gt;&gt; 8 = 132, and 185 - 132 = 53.
        /// Black becomes 185, white clamps to 0, and alpha is kept.
        /// </summary>
        private Color Colorize(Color c)

        {

            int value = (c.R * 77 + c.G * 151 + c.B * 28) >> 8;

            value = Math.Min(Math.Max(185 - value, 0), 255);



            return Color.FromArgb(c.A, value, value, value);

        }



        /// <summary>
        /// Recolors the bitmap in place and returns the same object; null is returned as null.
        /// Every pixel takes the RGB of color, and its alpha is the old alpha scaled by 255 minus
        /// the capped sum of luminance and color.A. With color.A 64, an opaque black pixel gets 255
        /// * 191 &gt;&gt; 8 = 190, and any pixel with luminance 191 or more becomes transparent. An
        /// exception is logged and leaves the bitmap partly changed.
        /// </summary>
        public override Bitmap ColorizeIcon(Bitmap bmp, Color color)

        {

            try

            {

                if (bmp != null)

                {

                    int nX = bmp.Width;

                    int nY = bmp.Height;



                    for (int y = 0; y < nY; ++y)

                    {

                        for (int x = 0; x < nX; ++x)

                        {

                            Color pixel = bmp.GetPixel(x, y);

                            int value = (pixel.R * 77 + pixel.G * 151 + pixel.B * 28) >> 8;

                            bmp.SetPixel(x, y, Color.FromArgb((pixel.A * (0xFF - Math.Min(value + color.A, 0xFF))) >> 8, color.R, color.G, color.B));

                        }

                    }

                }

            }

            catch (Exception ex)

            {

                Console.Error.WriteLine(ex);

            }

            return bmp;

        }

    }

}
