using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using V.Forms.Properties;
namespace V.Forms
{
   /// <summary>
   /// Blue color theme.
   /// </summary>
   public class VToolStripBLightRenderer : VToolStripBlackRenderer
   {
      /// <summary>
      /// Default constructor. Here is where you should set your own colors.
      /// </summary>
      public VToolStripBLightRenderer() : base()
      {
         // when you changes this you will need also to update some images
         Color color1 = Color.SteelBlue;   // control colors (also for some images)
         // general backColor
         backColor = Color.FromArgb(255, 220, 220, 220);  // general background    
         // Colours wrapped in Colorize are turned into inverted greys; the others are used as they
         // stand.
         frameColor = Color.FromArgb(255, 245, 245, 245);  // general frames       
         // Alpha 0 makes the general shadow fully transparent in this theme.
         shadowColor = Color.FromArgb(0, Color.Black);   // general shadow    
         pressedColor = color1;
         // active colors
         inactiveColor = Colorize(Color.FromArgb(32, Color.Black));           // inactive foreground, fore only
         
         // transparent color...
         highlightColor = Color.FromArgb(96, (byte)17, (byte)21, (byte)25);           // highlight background    

         // Text drawn over the translucent dark highlight is black.
         highlightTextColor = Color.Black;  // highlight text    

         // toolbar colors

         toolStripBkgColor = Colorize(Color.FromArgb(102, 119, 136)); // toolbar / menubar background
         // Alpha 0 hides the context-menu separator lines and shadows that use this colour.
         toolStripForeColor = Color.FromArgb(0, Color.Black);         // toolbar / menubar forecolor -> color of: horizontal line separator (in context menus) and shadows 
         toolStripSeparatorColor = Color.FromArgb(32, Color.Black);   // toolbar drop-down separator line, fore only


         // splitter colors

         splitterBkgColor = Colorize(Color.FromArgb(102, 119, 136));  // splitter background    
         // The collapse arrow is drawn in plain black over the grey splitter.
         splitterForeColor = Color.Black;                             // splitter widget (arrow)    

         // scrollbar colors
         scrollBarBkgColor = Colorize(Color.FromArgb(128, 68, 85, 102));  // scroll bar background    
         // Colorize keeps each alpha, so translucent source colours stay translucent.
         scrollBarForeColor = Colorize(Color.FromArgb(119, 136, 153));    // scroll bar foreground    

         // menuitem colors

         menuItemTextColor = Color.FromArgb(255, (byte)50, (byte)50, (byte)50);    // text    
         // Transparent, so no vertical line is drawn at the left of drop-down menus.
         menuItemBorderColor = Color.FromArgb(0, Color.Black);    // splitter color line at the left (vertical) of the menu
         menuItemForeColor = Colorize(Color.FromArgb(128, Color.Black));     // just for the drop-down arrow
         // Pressed menu items use the same accent as pressedColor and menuItemImg.
         menuItemPressedColor = color1;

         // groupbox colors

         groupBoxTextColor = Color.Black;
         // Opaque white group-box background.
         groupBoxBkgColor = Color.FromArgb(255, 255, 255, 255);
         groupBoxBorderColor = Colorize(Color.FromArgb(64, 34, 42, 51));    // border color    


         // button colors

         buttonTextColor = Color.FromArgb(255, (byte)50, (byte)50, (byte)50);
         // Buttons, windows and controls share the same inverted slate grey.
         buttonColor = Colorize(Color.FromArgb(119, 136, 153));  // face background    
         buttonDarkColor = Colorize(Color.FromArgb(64, 34, 42, 51)); // dark border color    
         // The light border takes the accent colour, unlike the grey dark border.
         buttonLightColor = color1; // light border color    

         // window colors

         windowDarkColor = Colorize(Color.FromArgb(128, 68, 85, 102));   // dark border color    
         // Same inverted grey as buttonColor, keeping window borders matched with buttons.
         windowLightColor = Colorize(Color.FromArgb(119, 136, 153));     // light border color    
         windowTextColor = Color.FromArgb(255, (byte)50, (byte)50, (byte)50);     // text color    
         // Windows share the frame background so frames and windows read as one surface.
         windowColor = frameColor;    // background color    

         // control colors

         controlColor = Colorize(Color.FromArgb(119, 136, 153)); // and ToolStripDropDown-left_side background
         // Transparent, so only the dark line separates the left side of drop-downs.
         controlLightColor = Color.Transparent;   // and ToolStripDropDown-left_side separator line
         controlDarkColor = Color.FromArgb(32, Color.Black);    // and ToolStripDropDown-left_side separator line    

         // Matches menu and button text.
         controlTextColor = Color.FromArgb(255, (byte)50, (byte)50, (byte)50);  // for the ToolStripDropDown-left_side text

         // other colors

         itemColor = Colorize(Color.FromArgb(64, 102, 119, 136));     // group box header separator lines
         // Low alpha keeps these dividers faint.
         itemDividerColor = Colorize(Color.FromArgb(32, 17, 21, 25));    // toolbox category button border color

         // Text boxes use an opaque white background.
         textBoxColor = Color.FromArgb(255, 255, 255);  // text box background    

         // Inverted, so this mid-dark source gives a light slider background.
         sliderButtonColor = Colorize(Color.FromArgb(68, 85, 102));    // slider background    


         // Tooltips use the accent colour as background with black text.
         infoBackColor = color1;     // tooltip back color    
         infoForeColor = Color.Black;  // and text color

         // pen for drawing icons (not used anymore)...
         iconColor = Color.Transparent;

         // splash color
         splashColor = color1;

         // The status bar shares the toolbar colours so the memory gauge blends in.
         statusBarBkgColor = toolStripBkgColor;
         statusBarForeColor = buttonTextColor;



         // Scrollbars in this theme are 14 pixels wide.
         scrollBarWidth = 14;

         // images....
         bkgLeftImg = null;
         // Only the right background image is set, so DrawLogo skips the stretched left image.
         bkgRightImg = Resources.bkg_right2;
         // The menu item image is tinted with the accent.
         menuItemImg = GetPressedImg(Resources.menu_fore6, color1);
         menuStripImg = Resources.menu_bkg;
         // init... (w/backimage)

         
         Init();
      }

      /// <summary>
      /// The theme key is "blight" and the side tool strip is off.
      /// </summary>
      public override string theme { get { return "blight"; } }
      public override bool useSideToolStrip { get { return false; } }

      /// <summary>
      /// renders background...
      /// </summary>
      /// <param name="e"></param>
      protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
      {
         try
         {
            // Calls DrawLogo after the fill so the logo sits over the toolbar background.
            e.Graphics.FillRectangle(toolStripBkgBrush, e.AffectedBounds);
            DrawLogo(e.Graphics, e.ToolStrip);
         }
         catch (Exception ex)
         {
            Console.WriteLine(ex);
         }
      }
      private Color Colorize(Color c)
      {
         // Weighted luminance with the weights summing to 256, so the result stays within 0..255.
         int intensity = (c.R * 77 + c.G * 151 + c.B * 28) / 256;
         // invertimos!!! no colorizamos iconos...
         intensity = Math.Min(Math.Max(255 + 80 - intensity, 0), 255);  // to avoid light color

         return Color.FromArgb(c.A, intensity, intensity, intensity); 

      }
      public override Bitmap ColorizeIcon(Bitmap bmp, Color color)
      {
         try
         {
            if (bmp != null)
            {
               int w = bmp.Width;
               int h = bmp.Height;
               for (int y = 0; y < h; y++)
               {
                  for (int x = 0; x < w; x++)
                  {
                     Color pixel = bmp.GetPixel(x, y);
                     int intensity = (pixel.R * 77 + pixel.G * 151 + pixel.B * 28) / 256;
                     // Fills each pixel with the given colour, with alpha lowered by the pixel's
                     // brightness and by color.A, so light or translucent areas fade out. Changes
                     // the bitmap in place and returns the same object.
                     bmp.SetPixel(x, y, Color.FromArgb((pixel.A * (255 - Math.Min(intensity + color.A, 255))) / 256, color.R, color.G, color.B));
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

      /// <summary>
      /// Draws the splitter (arrow, background pattern...) for a VSplitContainer.
      /// </summary>
      /// <param name="g">Graphics used for rendering</param>
      /// <param name="container">Our container</param>
      /// <param name="borderShadow">Selects wether the border sould cast shadow...</param>
      public override void DrawSplitter(Graphics g, VSplitContainer container, bool borderShadow)
      {
         try
         {
            if (container == null)
               return;
            Rectangle r = container.SplitterRectangle;
            // The collapse arrow is drawn only when a panel is fixed; otherwise just the plain
            // background.
            if (container.FixedPanel != FixedPanel.None)
            {
               Rectangle rparg = container.SplitterRectangle;
               // draw gripper...
               if (container.drawBkg)
               {
                  g.FillRectangle(splitterBkgBrush, r);

               }
               if (container.Orientation == Orientation.Vertical)
               {
                  // The arrow sits 3 pixels in from the edge on the fixed panel's side; its size
                  // follows SplitterWidth / 2 - 2.
                  DrawArrow(g, splitterForeBrush,
                     container.FixedPanel == FixedPanel.Panel1 ? rparg.Right - 3 : rparg.Left + 3,
                     rparg.Height / 2 + rparg.Y,
                     container.SplitterWidth / 2 - 2, true, container.FixedPanel == FixedPanel.Panel1, container.collapsed);
               }
               else
               {
                  DrawArrow(g, splitterForeBrush,
                     rparg.Width / 2 + rparg.X,
                     container.FixedPanel == FixedPanel.Panel1 ? rparg.Bottom - 3 : rparg.Top + 3,
                     container.SplitterWidth / 2 - 2, false, container.FixedPanel == FixedPanel.Panel1, container.collapsed);

               }

            }
            else
            {
               g.FillRectangle(splitterBkgBrush, r);
            }
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }

      }
      /// <summary>
      /// Draws our logo in the background of the control.
      /// </summary>
      /// <param name="g">Graphics to be used for paiting.</param>
      /// <param name="control">Control to draw.</param>
      public override void DrawLogo(Graphics g, Control control)
      {
         try
         {
            if (control == null)
               return;
            // we wretrieve the logo position in the main form (absolut), but is used in all forms/controls/etc. the same...
            Control topLevelControl = VCoreAPI.topControl != null ? VCoreAPI.topControl : control.TopLevelControl;
            Rectangle rect =
               topLevelControl.ClientRectangle;
            Point pointOnMainForm = topLevelControl.PointToClient(control.PointToScreen(Point.Empty));
            rect.Offset(-pointOnMainForm.X, -pointOnMainForm.Y);
            // Drawing 50 pixels past each edge covers borders of the top-level area; the right
            // image reverses this before it is placed.
            rect.Inflate(50, 50);

            if (bkgLeftImg != null && bkgLeftImg.Height > 0 && bkgLeftImg.Width > 0)
            {
               // Width is scaled to the inflated height to keep the left image's aspect ratio.
               rect.Width = bkgLeftImg.Width * rect.Height / bkgLeftImg.Height;
               g.DrawImage(bkgLeftImg,
                  rect,
                 0, 0, bkgLeftImg.Width, bkgLeftImg.Height, GraphicsUnit.Pixel);
            }
            if (bkgRightImg != null && bkgRightImg.Height > 0 && bkgRightImg.Width > 0)
            {
               rect.Inflate(-50, -50);
               // Unscaled at the top-right corner of the top-level client area.
               g.DrawImageUnscaled(bkgRightImg, rect.Right - bkgRightImg.Width , rect.Top);
            }
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
      }
   }
}
