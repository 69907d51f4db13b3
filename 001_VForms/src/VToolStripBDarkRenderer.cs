/*
 * Builds a dark blue-grey theme by overwriting the inherited color, image and size fields in the
 * constructor and then calling Init() once they are all set. Most colors pass through Colorize,
 * which turns a color into a grey with its lightness flipped around 185, while steel blue is kept
 * for pressed and highlight parts. The overrides paint the tool strip background and logo, the
 * splitter with its arrow, and recolor icons into one tint whose opacity follows pixel darkness.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace V.Forms
{
    /// <summary>
    /// Custom Renderer for VMenuStrip - Blue Dark Color Scheme
    /// </summary>
    public class VToolStripBDarkRenderer : VToolStripBlackRenderer
    {
        public VToolStripBDarkRenderer()
            : base()
        {
            Color steelBlue = Color.SteelBlue;

            backColor = Color.FromArgb(255, 80, 80, 80);
            frameColor = Color.FromArgb(255, 180, 180, 180);
            shadowColor = Color.FromArgb(0, Color.Black);
            pressedColor = steelBlue;

            // Colorize keeps the alpha and swaps the shade, so Colorize(Color.Black) gives grey
            // 185 at alpha 32 here.
            inactiveColor = Colorize(Color.FromArgb(32, Color.Black));
            highlightColor = Colorize(Color.FromArgb(96, 17, 21, 25));
            highlightTextColor = Colorize(Color.Black);

            toolStripBkgColor = Color.LightGray;
            toolStripForeColor = Color.FromArgb(0, Color.Black);
            toolStripSeparatorColor = Color.FromArgb(48, Color.Black);

            splitterBkgColor = Color.LightGray;
            splitterForeColor = Color.Black;

            scrollBarBkgColor = Colorize(Color.FromArgb(128, 68, 85, 102));
            // Traced: (119,136,153) has luma (9163+20536+4284)>>8 = 132, so the result is opaque
            // grey 185-132 = 53.
            scrollBarForeColor = Colorize(Color.FromArgb(119, 136, 153));

            menuItemTextColor = Color.Black;
            menuItemBorderColor = Color.FromArgb(0, Color.Black);

            menuItemForeColor = Colorize(Color.FromArgb(128, Color.Black));
            menuItemPressedColor = steelBlue;

            groupBoxTextColor = Colorize(Color.FromArgb(223, 238, 238));
            groupBoxBkgColor = Colorize(Color.FromArgb(128, 34, 42, 51));
            groupBoxBorderColor = Colorize(Color.FromArgb(64, 34, 42, 51));

            buttonTextColor = Colorize(Color.Black);
            buttonColor = Colorize(Color.FromArgb(119, 136, 153));
            buttonDarkColor = Colorize(Color.FromArgb(64, 34, 42, 51));
            buttonLightColor = steelBlue;


            windowDarkColor = Colorize(Color.FromArgb(128, 68, 85, 102));
            windowLightColor = Colorize(Color.FromArgb(119, 136, 153));
            windowTextColor = Colorize(Color.Black);
            windowColor = Color.Transparent;


            controlColor = Colorize(Color.FromArgb(119, 136, 153));
            controlLightColor = Color.Transparent;
            controlDarkColor = Colorize(Color.FromArgb(32, Color.Black));
            controlTextColor = Colorize(Color.Black);

            itemColor = Colorize(Color.FromArgb(64, 102, 119, 136));
            itemDividerColor = Colorize(Color.FromArgb(32, 17, 21, 25));
            textBoxColor = Color.FromArgb(255, 32, 32, 32);
            sliderButtonColor = Colorize(Color.FromArgb(68, 85, 102));


            infoBackColor = steelBlue;
            infoForeColor = Color.Black;


            iconColor = Color.Transparent;
            splashColor = steelBlue;

            statusBarBkgColor = Color.LightGray;
            statusBarForeColor = Color.Black;

            scrollBarWidth = 14;

            // With no left image, DrawLogo skips the scaled left drawing and places only the right
            // image.
            bkgLeftImg = null;
            bkgRightImg = V.Forms.Properties.Resources.bkg_right2;
            menuItemImg = GetPressedImg(V.Forms.Properties.Resources.menu_fore6, steelBlue);
            menuStripImg = V.Forms.Properties.Resources.menu_bkg;

            // Init() comes last so that it runs after every field above has been assigned.
            Init();
        }



        public override string theme
        {
            get
            {
                return "bdark";
            }
        }
        public override bool useSideToolStrip
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// The fill comes first so the logo drawn next sits on top of the background rather than
        /// under it.
        /// </summary>
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            try
            {
                e.Graphics.FillRectangle(toolStripBkgBrush, e.AffectedBounds);

                DrawLogo(e.Graphics, e.ToolStrip);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Returns a grey between 0 and 185, so light inputs map to dark greys and dark inputs to
        /// light ones.
        /// </summary>
        private Color Colorize(Color c)
        {
            // The weights 77+151+28 add up to 256, so shifting right by 8 keeps the luma in
            // 0..255.
            int y = ((c.R * 77) + (c.G * 151) + (c.B * 28)) >> 8;
            // Since y is never negative, 185-y is at most 185, and any luma above 185 is clamped
            // to 0.
            y = Math.Min(Math.Max(185 - y, 0), 255);
            return Color.FromArgb(c.A, y, y, y);
        }
        /// <summary>
        /// Recolors the bitmap in place, pixel by pixel, and returns the same object, or null when
        /// given null.
        /// </summary>
        public override Bitmap ColorizeIcon(Bitmap bmp, Color color)
        {
            try
            {
                if (bmp != null)
                {
                    int width = bmp.Width;
                    int height = bmp.Height;
                    int x, y, y2;
                    Color c;
                    for (y = 0; y < height; y++)
                    {
                        for (x = 0; x < width; x++)
                        {
                            c = bmp.GetPixel(x, y);
                            // Each pixel keeps only its opacity, which is set by its luma and the
                            // tint's alpha, while its RGB becomes the tint.
                            y2 = ((c.R * 77) + (c.G * 151) + (c.B * 28)) >> 8;
                            // For an opaque white pixel, min(255+A,255) = 255 gives alpha 0. For
                            // an opaque black pixel with a tint alpha of 0, 255*255>>8 gives 254,
                            // so dark pixels stay visible and a higher tint alpha fades them all.
                            bmp.SetPixel(x, y, Color.FromArgb(
                                        ((c.A * (255 - Math.Min(y2 + color.A, 255)))) >> 8,
                                        color.R, color.G, color.B));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            return bmp;
        }
        public override void DrawSplitter(Graphics g, VSplitContainer container, bool borderShadow)
        {
            try
            {
                if (container == null)
                    return;
                Rectangle r = container.SplitterRectangle;
                // With no fixed panel, only the background is filled. With a fixed panel, the fill
                // depends on drawBkg and an arrow is drawn.
                if (container.FixedPanel != FixedPanel.None)
                {
                    Rectangle r2 = container.SplitterRectangle;
                    if (container.drawBkg)
                        g.FillRectangle(splitterBkgBrush, r);
                    // The arrow sits 3 px in from the edge next to the fixed panel, centered along
                    // the splitter, and its size is SplitterWidth/2-2, for example 5 for a 14 px
                    // splitter.
                    if (container.Orientation == Orientation.Vertical)
                        DrawArrow(g, splitterForeBrush,
                                container.FixedPanel == FixedPanel.Panel1 ? r2.Right - 3 : r2.Left + 3,
                                r2.Height / 2 + r2.Y,
                                container.SplitterWidth / 2 - 2,
                                true,
                                container.FixedPanel == FixedPanel.Panel1,
                                container.collapsed);
                    else
                        DrawArrow(g, splitterForeBrush,
                                r2.Width / 2 + r2.X,
                                container.FixedPanel == FixedPanel.Panel1 ? r2.Bottom - 3 : r2.Top + 3,
                                container.SplitterWidth / 2 - 2,
                                false,
                                container.FixedPanel == FixedPanel.Panel1,
                                container.collapsed);
                }
                else
                    g.FillRectangle(splitterBkgBrush, r);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }
        public override void DrawLogo(Graphics g, Control control)
        {
            try
            {
                if (control == null)
                    return;
                // VCoreAPI.topControl, when set, takes the place of the control's own top-level
                // form as the area the logo is aligned to.
                Control parent = VCoreAPI.topControl != null ? VCoreAPI.topControl : control.TopLevelControl;
                Rectangle r = parent.ClientRectangle;
                // p is the control's origin in the parent's client coordinates, so offsetting by
                // -p gives the parent's client area in the control's own coordinates. For a
                // control at (10,40) in an 800x600 parent, r becomes (-10,-40,800,600) and then
                // (-60,-90,900,700) after the inflate.
                Point p = parent.PointToClient(control.PointToScreen(Point.Empty));
                r.Offset(-p.X, -p.Y);
                r.Inflate(50, 50);
                if (bkgLeftImg != null && bkgLeftImg.Height > 0 && bkgLeftImg.Width > 0)
                {
                    // The left image is scaled to the inflated height while keeping its aspect
                    // ratio, and this changes r's width.
                    r.Width = bkgLeftImg.Width * r.Height / bkgLeftImg.Height;
                    g.DrawImage(bkgLeftImg, r, 0, 0, bkgLeftImg.Width, bkgLeftImg.Height, GraphicsUnit.Pixel);
                }
                if (bkgRightImg != null && bkgRightImg.Height > 0 && bkgRightImg.Width > 0)
                {
                    // Undoing the inflate places the right image unscaled at the top-right of the
                    // parent's client area, so it lines up across every strip that draws it.
                    r.Inflate(-50, -50);
                    g.DrawImageUnscaled(bkgRightImg, r.Right - bkgRightImg.Width, r.Top);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }
    }
}
