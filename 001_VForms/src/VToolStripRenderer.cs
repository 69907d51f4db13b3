/*
 * Themable renderer for Windows Forms tool strips that also holds the shared palette of colors,
 * pens and brushes plus drawing helpers for splitters, shadows, buttons, sliders and backgrounds.
 * One process-wide instance lives in the static toolStripRenderer property. SetTheme swaps in a
 * subclass chosen by name, which raises ChangeRenderer, and then pushes three of its colors to the
 * core API. The constructor fills the colors from SystemColors and then calls Init, which builds
 * one Pen and one SolidBrush for each drawable color. Static helpers recolor bitmaps and load
 * icons using the current renderer's iconColor and splashColor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace V.Forms
{
    /// <summary>
    /// Overrides check and button background painting of ToolStripSystemRenderer, and adds public
    /// drawing helpers that other controls call with their own Graphics.
    /// </summary>
    public class VToolStripRenderer : ToolStripSystemRenderer
    {
        /// <summary>
        /// Theme palette. Every color down to statusBarForeColor has a matching Pen and Brush built
        /// by Init, except infoBackColor, infoForeColor, iconColor and splashColor, which are only
        /// read as Color values. Changing a color field does not change its pen or brush until Init
        /// runs again.
        /// </summary>
        public Color backColor;
        public Color frameColor;
        public Color shadowColor;
        public Color pressedColor;
        public Color inactiveColor;
        public Color highlightColor;
        public Color highlightTextColor;
        public Color toolStripBkgColor;
        public Color toolStripForeColor;
        public Color toolStripSeparatorColor;
        public Color splitterBkgColor;
        public Color splitterForeColor;
        public Color scrollBarBkgColor;
        public Color scrollBarForeColor;
        public Color menuItemTextColor;
        public Color menuItemBorderColor;
        public Color menuItemForeColor;
        public Color menuItemPressedColor;
        public Color groupBoxTextColor;
        public Color groupBoxBkgColor;
        public Color groupBoxBorderColor;
        public Color buttonTextColor;
        public Color buttonColor;
        public Color buttonDarkColor;
        public Color buttonLightColor;
        public Color windowDarkColor;
        public Color windowLightColor;
        public Color windowTextColor;
        public Color windowColor;
        public Color controlColor;
        public Color controlLightColor;
        public Color controlDarkColor;
        public Color controlTextColor;
        public Color itemColor;
        public Color itemDividerColor;
        public Color textBoxColor;
        public Color sliderButtonColor;
        public Color infoBackColor;
        public Color infoForeColor;
        public Color iconColor;
        public Color splashColor;
        public Color statusBarBkgColor;
        public Color statusBarForeColor;

        /// <summary>
        /// Pens built by Init from the color field of the same name, with the default width of one.
        /// </summary>
        public Pen backPen;
        public Pen framePen;
        public Pen shadowPen;
        public Pen pressedPen;
        public Pen inactivePen;
        public Pen highlightPen;
        public Pen highlightTextPen;
        public Pen toolStripBkgPen;
        public Pen toolStripForePen;
        public Pen toolStripSeparatorPen;
        public Pen splitterBkgPen;
        public Pen splitterForePen;
        public Pen scrollBarBkgPen;
        public Pen scrollBarForePen;
        public Pen menuItemTextPen;
        public Pen menuItemBorderPen;
        public Pen menuItemForePen;
        public Pen menuItemPressedPen;
        public Pen groupBoxTextPen;
        public Pen groupBoxBkgPen;
        public Pen groupBoxBorderPen;
        public Pen buttonTextPen;
        public Pen buttonPen;
        public Pen buttonDarkPen;
        public Pen buttonLightPen;
        public Pen windowDarkPen;
        public Pen windowLightPen;
        public Pen windowTextPen;
        public Pen windowPen;
        public Pen controlPen;
        public Pen controlLightPen;
        public Pen controlDarkPen;
        public Pen controlTextPen;
        public Pen itemPen;
        public Pen itemDividerPen;
        public Pen textBoxPen;
        public Pen sliderButtonPen;
        public Pen statusBarBkgPen;
        public Pen statusBarForePen;

        /// <summary>
        /// SolidBrushes built by Init from the color field of the same name; the drawing helpers
        /// below fill with these.
        /// </summary>
        public Brush backBrush;
        public Brush frameBrush;
        public Brush shadowBrush;
        public Brush pressedBrush;
        public Brush inactiveBrush;
        public Brush highlightBrush;
        public Brush highlightTextBrush;
        public Brush toolStripBkgBrush;
        public Brush toolStripForeBrush;
        public Brush toolStripSeparatorBrush;
        public Brush splitterBkgBrush;
        public Brush splitterForeBrush;
        public Brush scrollBarBkgBrush;
        public Brush scrollBarForeBrush;
        public Brush menuItemTextBrush;
        public Brush menuItemBorderBrush;
        public Brush menuItemForeBrush;
        public Brush menuItemPressedBrush;
        public Brush groupBoxTextBrush;
        public Brush groupBoxBkgBrush;
        public Brush groupBoxBorderBrush;
        public Brush buttonTextBrush;
        public Brush buttonBrush;
        public Brush buttonDarkBrush;
        public Brush buttonLightBrush;
        public Brush windowDarkBrush;
        public Brush windowLightBrush;
        public Brush windowTextBrush;
        public Brush windowBrush;
        public Brush controlBrush;
        public Brush controlLightBrush;
        public Brush controlDarkBrush;
        public Brush controlTextBrush;
        public Brush itemBrush;
        public Brush itemDividerBrush;
        public Brush textBoxBrush;
        public Brush sliderButtonBrush;
        public Brush statusBarBkgBrush;
        public Brush statusBarForeBrush;

        public int splitterWidth = 14;
        public int scrollBarWidth = 7;

        /// <summary>
        /// Only bkgLeftImg is set in the constructor; DrawLogo draws bkgLeftImg and bkgRightImg
        /// whenever they are non-null and have a nonzero size.
        /// </summary>
        public Image bkgLeftImg;
        public Image bkgRightImg;
        public Image menuItemImg;
        public Image menuStripImg;
        
        /// <summary>
        /// Raised with a null sender each time the toolStripRenderer setter stores a different
        /// instance.
        /// </summary>
        public static event EventHandler ChangeRenderer;
        public static void OnChangeRenderer()
        {
            // The event field is null when there are no subscribers, so it is checked before
            // invoking.
            if(ChangeRenderer != null)
                ChangeRenderer.Invoke(null, EventArgs.Empty); 
        }

        public static event EventHandler UpdateUI;
        /// <summary>
        /// Reentrancy guard: a nested call to OnUpdateUI, for example from inside an UpdateUI
        /// handler, returns at once instead of recursing.
        /// </summary>
        static bool inOnUpdateUI = false;
        public static void OnUpdateUI()
        {
            if (!inOnUpdateUI)
            {
                try
                {
                    inOnUpdateUI = true;
                    if (UpdateUI != null)
                    {
                        // Handlers and tview_ValidateSelectedCtrl run at least once, then run
                        // again for as long as core_UpdateFlag(1) returns a value with bit
                        // 0x10000000 set.
                        do
                        {
                            UpdateUI.Invoke(null, EventArgs.Empty);
                            VCoreAPI.tview_ValidateSelectedCtrl.Invoke();
                        } while ((VCoreAPI.core_UpdateFlag.Invoke(1) & 0x10000000) != 0);
                    }
                }
                finally
                {
                    // Reset in finally so that an exception thrown by a handler does not block
                    // every later update.
                    inOnUpdateUI = false;
                }
            }
        }

        /// <summary>
        /// Classic defaults taken from SystemColors. Three colors are translucent: the shadow is
        /// black at alpha 20, the highlight has alpha 128 and the item divider has alpha 64.
        /// </summary>
        public VToolStripRenderer()
        {
            this.backColor = SystemColors.Control;
            this.frameColor = SystemColors.AppWorkspace;
            this.shadowColor = Color.FromArgb(20, Color.Black);
            this.pressedColor = SystemColors.ButtonHighlight;
            this.inactiveColor = SystemColors.ButtonHighlight;
            this.highlightColor = Color.FromArgb(128, SystemColors.Highlight);
            this.highlightTextColor = SystemColors.HighlightText;
            this.toolStripBkgColor = SystemColors.Control;
            this.toolStripForeColor = SystemColors.Control;
            this.toolStripSeparatorColor = SystemColors.Control;
            this.splitterBkgColor = SystemColors.Control;
            this.splitterForeColor = SystemColors.MenuText;
            this.scrollBarBkgColor = SystemColors.ControlDarkDark;
            this.scrollBarForeColor = SystemColors.ButtonHighlight;
            this.menuItemTextColor = SystemColors.MenuText;
            this.menuItemBorderColor = SystemColors.Control;
            this.menuItemForeColor = SystemColors.Highlight;
            this.menuItemPressedColor = SystemColors.Highlight;
            this.groupBoxTextColor = SystemColors.Control;
            this.groupBoxBkgColor = SystemColors.ControlDarkDark;
            this.groupBoxBorderColor = SystemColors.ControlDarkDark;
            this.buttonTextColor = SystemColors.ControlText;
            this.buttonColor = SystemColors.Control;
            this.buttonDarkColor = SystemColors.ButtonShadow;
            this.buttonLightColor = SystemColors.ButtonShadow;
            this.windowDarkColor = SystemColors.ControlDarkDark;
            this.windowLightColor = SystemColors.Control;
            this.windowTextColor = SystemColors.ControlText;
            this.windowColor = SystemColors.Window;
            this.controlColor = SystemColors.Control;
            this.controlLightColor = SystemColors.ControlLightLight;
            this.controlDarkColor = SystemColors.ControlDarkDark;
            this.controlTextColor = SystemColors.ControlText;
            this.itemColor = SystemColors.Window;
            this.itemDividerColor = Color.FromArgb(64, SystemColors.WindowFrame);
            this.textBoxColor = SystemColors.Window;
            this.sliderButtonColor = SystemColors.Window;
            this.infoBackColor = SystemColors.Info;
            this.infoForeColor = SystemColors.InfoText;
            this.iconColor = Color.Transparent;
            this.splashColor = Color.Transparent;
            // Copies backColor and buttonTextColor, which are assigned above. Moving these two
            // lines earlier would copy the default empty Color.
            this.statusBarBkgColor = backColor;
            this.statusBarForeColor = buttonTextColor;

            bkgLeftImg = Properties.Resources.bkg_left;
            bkgRightImg = null;
            menuItemImg = null;
            menuStripImg = null;

            // Runs last so the pens and brushes reflect the final color values.
            Init();
       }

        /// <summary>
        /// Virtual, so a subclass can override it. Each call builds a fresh pen and brush from
        /// every color field, so call it again after changing colors. On an exception, fields
        /// assigned before the failure hold the new objects and the rest keep their old ones.
        /// </summary>
        public virtual void Init()
        {
            try
            {
                backPen = new Pen(backColor);
                framePen = new Pen(frameColor);
                shadowPen= new Pen(shadowColor);
                pressedPen = new Pen(pressedColor);
                inactivePen= new Pen(inactiveColor);
                highlightPen= new Pen(highlightColor);
                highlightTextPen= new Pen(highlightTextColor);
                toolStripBkgPen= new Pen(toolStripBkgColor);
                toolStripForePen= new Pen(toolStripForeColor);
                toolStripSeparatorPen= new Pen(toolStripSeparatorColor);
                splitterBkgPen= new Pen(splitterBkgColor);
                splitterForePen= new Pen(splitterForeColor);
                scrollBarBkgPen= new Pen(scrollBarBkgColor);
                scrollBarForePen= new Pen(scrollBarForeColor);
                menuItemTextPen= new Pen(menuItemTextColor);
                menuItemBorderPen= new Pen(menuItemBorderColor);
                menuItemForePen= new Pen(menuItemForeColor);
                menuItemPressedPen= new Pen(menuItemPressedColor);
                groupBoxTextPen= new Pen(groupBoxTextColor);
                groupBoxBkgPen= new Pen(groupBoxBkgColor);
                groupBoxBorderPen= new Pen(groupBoxBorderColor);
                buttonTextPen= new Pen(buttonTextColor);
                buttonPen= new Pen(buttonColor);
                buttonDarkPen= new Pen(buttonDarkColor);
                buttonLightPen= new Pen(buttonLightColor);
                windowDarkPen= new Pen(windowDarkColor);
                windowLightPen= new Pen(windowLightColor);
                windowTextPen= new Pen(windowTextColor);
                windowPen= new Pen(windowColor);
                controlPen= new Pen(controlColor);
                controlLightPen= new Pen(controlLightColor);
                controlDarkPen= new Pen(controlDarkColor);
                controlTextPen= new Pen(controlTextColor);
                itemPen= new Pen(itemColor);
                itemDividerPen= new Pen(itemDividerColor);
                textBoxPen= new Pen(textBoxColor);
                sliderButtonPen= new Pen(sliderButtonColor);
                statusBarBkgPen = new Pen(statusBarBkgColor);
                statusBarForePen = new Pen(statusBarForeColor);

                backBrush= new SolidBrush(backColor);
                frameBrush= new SolidBrush(frameColor);
                shadowBrush= new SolidBrush(shadowColor);
                pressedBrush= new SolidBrush(pressedColor);
                inactiveBrush= new SolidBrush(inactiveColor);
                highlightBrush= new SolidBrush(highlightColor);
                highlightTextBrush= new SolidBrush(highlightTextColor);
                toolStripBkgBrush= new SolidBrush(toolStripBkgColor);
                toolStripForeBrush= new SolidBrush(toolStripForeColor);
                toolStripSeparatorBrush= new SolidBrush(toolStripSeparatorColor);
                splitterBkgBrush= new SolidBrush(splitterBkgColor);
                splitterForeBrush= new SolidBrush(splitterForeColor);
                scrollBarBkgBrush= new SolidBrush(scrollBarBkgColor);
                scrollBarForeBrush= new SolidBrush(scrollBarForeColor);
                menuItemTextBrush= new SolidBrush(menuItemTextColor);
                menuItemBorderBrush= new SolidBrush(menuItemBorderColor);
                menuItemForeBrush= new SolidBrush(menuItemForeColor);
                menuItemPressedBrush= new SolidBrush(menuItemPressedColor);
                groupBoxTextBrush= new SolidBrush(groupBoxTextColor);
                groupBoxBkgBrush= new SolidBrush(groupBoxBkgColor);
                groupBoxBorderBrush= new SolidBrush(groupBoxBorderColor);
                buttonTextBrush= new SolidBrush(buttonTextColor);
                buttonBrush= new SolidBrush(buttonColor);
                buttonDarkBrush= new SolidBrush(buttonDarkColor);
                buttonLightBrush= new SolidBrush(buttonLightColor);
                windowDarkBrush= new SolidBrush(windowDarkColor);
                windowLightBrush= new SolidBrush(windowLightColor);
                windowTextBrush= new SolidBrush(windowTextColor);
                windowBrush= new SolidBrush(windowColor);
                controlBrush= new SolidBrush(controlColor);
                controlLightBrush= new SolidBrush(controlLightColor);
                controlDarkBrush= new SolidBrush(controlDarkColor);
                controlTextBrush= new SolidBrush(controlTextColor);
                itemBrush= new SolidBrush(itemColor);
                itemDividerBrush= new SolidBrush(itemDividerColor);
                textBoxBrush= new SolidBrush(textBoxColor);
                sliderButtonBrush= new SolidBrush(sliderButtonColor);
                statusBarBkgBrush = new SolidBrush(statusBarBkgColor);
                statusBarForeBrush = new SolidBrush(statusBarForeColor);
            }
            catch (Exception ex)
            {
                // Failures are written to standard error instead of being thrown.
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// Created when the type is first used, so a classic renderer exists before SetTheme is
        /// ever called.
        /// </summary>
        static VToolStripRenderer m_toolStripRenderer = new VToolStripRenderer();
        public static VToolStripRenderer toolStripRenderer
        {
            get
            {
                return m_toolStripRenderer;
            }
            set
            {
                // The == here compares references, so assigning the current instance raises no
                // event.
                if (m_toolStripRenderer == value)
                    return;
                m_toolStripRenderer = value;
                OnChangeRenderer();
            }
        }

        /// <summary>
        /// The base renderer reports "classic"; SetTheme reaches this class through its final else
        /// branch for any name it does not list.
        /// </summary>
        public virtual string theme { get { return "classic"; } }

        public virtual bool useSideToolStrip { get { return true; } }

        /// <summary>
        /// Names are matched exactly and are case-sensitive. Null or any unlisted name gives the
        /// base classic renderer, and "silver" maps to VToolStripTransparentRenderer. Each call
        /// constructs a new instance, so ChangeRenderer fires even when the same theme is requested
        /// again.
        /// </summary>
        public static void SetTheme(string theme)
        {
            try
            {
                if (theme == "black") 
                    toolStripRenderer = new VToolStripBlackRenderer();
                else if (theme == "silver")
                    toolStripRenderer = new VToolStripTransparentRenderer();
                else if (theme == "gray")
                    toolStripRenderer = new VToolStripGrayRenderer();
                else if (theme == "blue")
                    toolStripRenderer = new VToolStripBlueRenderer();
                else if (theme == "dark")
                    toolStripRenderer = new VToolStripDarkRenderer();
                else if (theme == "light")
                    toolStripRenderer = new VToolStripLightRenderer();
                else if (theme == "bdark")
                    toolStripRenderer = new VToolStripBDarkRenderer();
                else if (theme == "blight")
                    toolStripRenderer = new VToolStripBLightRenderer();
                else
                    toolStripRenderer = new VToolStripRenderer();
                // Sends the frame, splitter background and back colors to the core as ARGB
                // integers in slots 0, 2 and 4. This runs after the swap, so it reads the new
                // renderer's colors.
                VCoreAPI.wnd_SetColor.Invoke(0, toolStripRenderer.frameColor.ToArgb());
                VCoreAPI.wnd_SetColor.Invoke(2, toolStripRenderer.splitterBkgColor.ToArgb());
                VCoreAPI.wnd_SetColor.Invoke(4, toolStripRenderer.backColor.ToArgb());
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// The base implementation is not called, so only this checked frame is drawn, and only
        /// when the item is not selected. The frame is inset: for a 24x22 item the rectangle is (4,
        /// 2, 17, 18).
        /// </summary>
        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            try
            {
                if (!e.Item.Selected)
                {
                    ControlPaint.DrawButton(e.Graphics, new Rectangle(4, 2, e.Item.Width-7, e.Item.Height-4), ButtonState.Checked);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            try
            {
                // VI is true only for a VIProperty item whose Checked is set; such an item is
                // drawn as if pressed.
                bool VI = (e.Item is VIProperty) && (e.Item as VIProperty).Checked;
                if (e.Item.Selected || e.Item.Pressed || VI)
                {
                    // State choice: a selected item that is pressed or VI is drawn Pushed, and a
                    // selected item that is neither is drawn Normal. An unselected item that is
                    // pressed or VI is drawn Checked. Nothing is drawn when the item is none of
                    // these.
                    ControlPaint.DrawButton(e.Graphics, new Rectangle(0, 0, e.Item.Width, e.Item.Height), e.Item.Selected ? ((e.Item.Pressed || VI) ? ButtonState.Pushed : ButtonState.Normal) : ButtonState.Checked);
                }
            }
            catch(Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // Drop-down buttons use exactly the same background logic as plain buttons.
            OnRenderButtonBackground(e);
        }

        /// <summary>
        /// Fills a triangle whose tip lies size pixels from its base. With vertical and left set
        /// and mirror clear, x=10, y=50, size=5 gives points (5,50), (10,45) and (10,55), a
        /// left-pointing arrow. mirror puts the tip at (x, y) and flips the direction.
        /// </summary>
        public virtual void DrawArrow(Graphics g, Brush brush, int x, int y, int size, bool vertical, bool left, bool mirror)
        {
            try
            {
                // Negating size reverses every offset below, which turns the arrow around.
                if (!left) size = -size;
                if (mirror)
                {
                    // Mirrored: the tip is (x, y) and the base runs through x-size for vertical
                    // arrows or y-size for horizontal ones.
                    Point[] t = { new Point(x, y), new Point(x - size, y - size), new Point(x + (vertical?-size:size), y + (vertical?size:-size)) };
                    g.FillPolygon(brush, t);
                }
                else
                {
                    // Unmirrored: the tip is at x-size for vertical or y-size for horizontal, and
                    // the base lies on x or y with half-width size.
                    Point[] t = { new Point(x-(vertical?size:0), y-(!vertical?size:0)), new Point(x-(!vertical?size:0), y-(vertical?size:0)), new Point(x+(!vertical?size:0), y+(vertical?size:0)) };
                    g.FillPolygon(brush, t);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// Without a fixed panel, the whole splitter rectangle is filled with splitterBkgBrush.
        /// With a fixed panel, the splitter is split into a 4-pixel band and the rest. The rest
        /// gets an inner shadow and the band is filled, then a half-disk and an arrow are drawn.
        /// The arrow flips while container.collapsed is set.
        /// </summary>
        public virtual void DrawSplitter(Graphics g, VSplitContainer container, bool borderShadow)
        {
            try
            {
                if (container == null) return;
                Rectangle rc = container.SplitterRectangle;
                if (container.FixedPanel != FixedPanel.None)
                {
                    Rectangle rc2 = container.SplitterRectangle;
                    if (container.Orientation == Orientation.Vertical)
                    {
                        // Vertical: with Panel1 fixed the band is the rightmost 4 pixels and rc2
                        // is what lies left of it. With Panel2 fixed the band is the leftmost 4
                        // pixels and rc2 starts after it.
                        if (container.FixedPanel == FixedPanel.Panel1)
                            rc.X += rc.Width - 4;
                        if (container.FixedPanel == FixedPanel.Panel2)
                            rc2.X += 4;
                        rc.Width = 4;
                        rc2.Width -= 4;
                        // The shadow edge facing the band is always drawn. Top and bottom edges
                        // are added only when borderShadow is set.
                        DrawShadowIn(g, rc2, (Shadow)((borderShadow?(int)Shadow.Top|(int)Shadow.Bottom:0) | (container.FixedPanel == FixedPanel.Panel1 ? (int)Shadow.Right: (int)Shadow.Left)));
                    }
                    else
                    {
                        // Horizontal: the same split as the vertical case, made along Y, with the
                        // band at the bottom when Panel1 is fixed and at the top when Panel2 is
                        // fixed.
                        if (container.FixedPanel == FixedPanel.Panel1)
                            rc.Y += rc.Height - 4;
                        if (container.FixedPanel == FixedPanel.Panel2)
                            rc2.Y += 4;
                        rc.Height = 4;
                        rc2.Height -= 4;
                        DrawShadowIn(g, rc2, (Shadow)((borderShadow ? (int)Shadow.Left | (int)Shadow.Right : 0) | (container.FixedPanel == FixedPanel.Panel1 ? (int)Shadow.Bottom : (int)Shadow.Top)));
                    }
                    // The band is filled after the shadow, so it covers any shadow overlapping it.
                    g.FillRectangle(splitterBkgBrush, rc);
                    rc2 = container.arrowRect;
                    // GDI+ pie angles run clockwise from the positive x axis. A start of 90 with a
                    // 180 sweep gives the left half, 270 the right half, 180 the top half and 360
                    // the bottom half. Vertical with Panel1 fixed therefore draws a left half-disk
                    // at arrowRect.
                    g.FillPie(shadowBrush, rc2, (container.FixedPanel == FixedPanel.Panel2 ? 270 : 90) + (container.Orientation == Orientation.Vertical ? 0 : 90), 180);
                    // The half-disk is first filled with shadowBrush and then refilled 2 pixels
                    // smaller, which leaves a 2-pixel shadow rim.
                    rc2.Inflate(-2, -2);
                    // Falls back to backBrush only when splitterBkgBrush is the shared
                    // Brushes.Transparent object.
                    g.FillPie((splitterBkgBrush != Brushes.Transparent) ? splitterBkgBrush : backBrush, rc2, (container.FixedPanel == FixedPanel.Panel2 ? 270 : 90) + (container.Orientation == Orientation.Vertical ? 0 : 90), 180);
                    rc2 = container.SplitterRectangle;
                    // The arrow sits 3 pixels inside the fixed-panel side and is centred along the
                    // splitter. Its size is SplitterWidth/2-2, so a SplitterWidth of 14 gives 5.
                    if (container.Orientation == Orientation.Vertical)
                        DrawArrow(g, splitterForeBrush, container.FixedPanel == FixedPanel.Panel1 ? rc2.Right - 3 : rc2.Left + 3, rc2.Height / 2 + rc2.Y, container.SplitterWidth/2 -2, true, container.FixedPanel == FixedPanel.Panel1, container.collapsed);
                    else
                        DrawArrow(g, splitterForeBrush, rc2.Width / 2 + rc2.X, container.FixedPanel == FixedPanel.Panel1 ? rc2.Bottom - 3 : rc2.Top + 3, container.SplitterWidth / 2 - 2, false, container.FixedPanel == FixedPanel.Panel1, container.collapsed);
                }
                else
                    g.FillRectangle(splitterBkgBrush, rc);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
        /// <summary>
        /// Bit flags that can be combined; All (15) is all four sides.
        /// </summary>
        [Flags]
        public enum Shadow
        {
            Top=1,
            Bottom=2,
            Left=4,
            Right=8,
            All=15
        }

        /// <summary>
        /// Draws a shadow inside rc along the chosen edges. Each of four passes fills strips 1 to 4
        /// pixels deep with the translucent shadowBrush. The fills stack, so the outermost pixel
        /// row gets four layers and the fourth row gets one, fading inward. With the default alpha
        /// of 20, the edge row reaches about 80.
        /// </summary>
        public virtual void DrawShadowIn(Graphics g, Rectangle rc, Shadow option)
        {
            try
            {
                int x0 = rc.Left;
                int x1 = rc.Right;
                int y0 = rc.Top;
                int y1 = rc.Bottom;

                for (int i = 1; i < 5; i++)
                {
                    // Top and bottom strips are shortened by i on any side that also has a side
                    // shadow. This keeps corners covered only by the full-height side strips
                    // instead of being darkened twice.
                    if ((option & Shadow.Top) != 0)
                        g.FillRectangle(shadowBrush, x0 + (((option & Shadow.Left) != 0)? i:0), y0, x1 - x0 - (((option & Shadow.Left) != 0)? i:0) - (int)((option & Shadow.Right) != 0?i:0), i);
                    if ((option & Shadow.Bottom) != 0)
                        g.FillRectangle(shadowBrush, x0 + (((option & Shadow.Left) != 0)? i:0), y1 - i, x1 - x0 - (((option & Shadow.Left) != 0)? i:0) - (int)((option & Shadow.Right) != 0?i:0), i);
                    if((option & Shadow.Left) != 0)
                        g.FillRectangle(shadowBrush, x0, y0, i, y1 - y0);
                   if ((option & Shadow.Right) != 0)
                        g.FillRectangle(shadowBrush, x1-i, y0, i, y1 - y0);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// Draws the same four-pass fading shadow outside rc. Where two adjacent sides are both
        /// chosen, quarter pies of radius i round the corner instead of leaving a square notch.
        /// </summary>
        public virtual void DrawShadowOut(Graphics g, Rectangle rc, Shadow option)
        {
            try
            {
                int x0 = rc.Left;
                int x1 = rc.Right;
                int y0 = rc.Top;
                int y1 = rc.Bottom;

                for (int i = 1; i < 5; i++)
                {
                    if ((option & Shadow.Top) != 0)
                        g.FillRectangle(shadowBrush, x0, y0 - i, x1 - x0, i);
                    if ((option & Shadow.Bottom) != 0)
                        g.FillRectangle(shadowBrush, x0, y1, x1 - x0, i);
                    if ((option & Shadow.Left) != 0)
                        g.FillRectangle(shadowBrush, x0 - i, y0, i, y1 - y0);
                   if ((option & Shadow.Right) != 0)
                        g.FillRectangle(shadowBrush, x1, y0, i, y1 - y0);
                    // The pie box is centred on the rectangle's corner. A start of 180 with a 90
                    // sweep covers the quadrant above and to the left of (x0, y0).
                    if (((option & Shadow.Left) != 0) && ((option & Shadow.Top) != 0))
                        g.FillPie(shadowBrush, x0 - i, y0 - i, i + i, i + i, 180, 90);
                    if (((option & Shadow.Left) != 0) && ((option & Shadow.Bottom) != 0))
                        g.FillPie(shadowBrush, x0 - i, y1 - i, i + i, i + i, 90, 90);
                    if (((option & Shadow.Right) != 0) && ((option & Shadow.Top) != 0))
                        g.FillPie(shadowBrush, x1 - i, y0 - i, i + i, i + i, 270, 90);
                    if (((option & Shadow.Right) != 0) && ((option & Shadow.Bottom) != 0))
                        g.FillPie(shadowBrush, x1 - i, y1 - i, i + i, i + i, 0, 90);
                }
            }
            catch(Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// Draws the theme background images in coordinates relative to the top-level control.
        /// Several controls that call this in their own paint handlers therefore show parts of one
        /// continuous image.
        /// </summary>
        public virtual void DrawLogo(Graphics g, Control control)
        {
            try
            {
                if (control == null)
                    return;
                // VCoreAPI.topControl, when set, takes precedence over the control's own
                // TopLevelControl.
                Control topControl = VCoreAPI.topControl != null ? VCoreAPI.topControl : control.TopLevelControl;
                Rectangle rc = topControl.ClientRectangle;

                // Translates the top control's client area into this control's coordinates and
                // enlarges it by 50 pixels on every side.
                Point pt = topControl.PointToClient(control.PointToScreen(Point.Empty));
                rc.Offset(-pt.X, -pt.Y);
                rc.Inflate(50, 50);

                if ((bkgLeftImg != null) && (bkgLeftImg.Height > 0) && (bkgLeftImg.Width > 0))
                {
                    // Scales the width to keep the image's aspect ratio at the enlarged height.
                    // For example, an 800x600 client becomes 700 tall, so a 200x400 image is drawn
                    // 350 wide. The size checks above prevent a division by zero.
                    rc.Width = bkgLeftImg.Width * rc.Height / bkgLeftImg.Height;
                    g.DrawImage(bkgLeftImg, rc, 0, 0, bkgLeftImg.Width, bkgLeftImg.Height, GraphicsUnit.Pixel);
                }
                if ((bkgRightImg != null) && (bkgRightImg.Height > 0) && (bkgRightImg.Width > 0))
                {
                    rc.Width = bkgRightImg.Width * rc.Height / bkgRightImg.Height;
                    // rc.X still holds the left edge, which is -pt.X-50. Adding Right+100-width
                    // puts the image's right edge at -pt.X+Right+50, the enlarged right edge.
                    rc.X += topControl.ClientRectangle.Right + 100 - rc.Width;
                    g.DrawImage(bkgRightImg, rc, 0, 0, bkgRightImg.Width, bkgRightImg.Height, GraphicsUnit.Pixel);
                }
            }
            catch(Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// The renderer's own button painter, drawn with theme brushes, while the OnRender
        /// overrides above use ControlPaint. Exceptions here are written to standard output.
        /// </summary>
        public virtual void DrawButton(Graphics g, Rectangle rc, ButtonState state)
        {
            try
            {
                if ((state & ButtonState.Flat) != 0)
                {
                    // Flat style draws a fill, an optional inactive overlay and a 1-pixel dark
                    // outline. Pushed adds a light inner outline inset by one pixel.
                    g.FillRectangle(((state & ButtonState.Checked) != 0)?pressedBrush:buttonBrush, rc);
                    if ((state & ButtonState.Inactive) != 0)
                        g.FillRectangle(inactiveBrush, rc);
                    g.DrawRectangle(buttonDarkPen, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
                    if ((state & ButtonState.Pushed) != 0)
                        g.DrawRectangle(buttonLightPen, rc.X + 1, rc.Y + 1, rc.Width - 3, rc.Height - 3);
                }
                else
                {
                    // Non-flat style layers the Checked fill and then the inactive overlay. Pushed
                    // draws a highlight fill and outline. Otherwise a SunkenInner bevel is drawn,
                    // whose Middle fill is dropped when Checked so the pressed fill stays visible.
                    if ((state & ButtonState.Checked) != 0)
                        g.FillRectangle(pressedBrush, rc);
                    if ((state & ButtonState.Inactive) != 0)
                        g.FillRectangle(inactiveBrush, rc);
                    if ((state & ButtonState.Pushed) != 0)
                    {
                        g.FillRectangle(highlightBrush, rc);
                        g.DrawRectangle(highlightPen, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
                    }
                    else
                        DrawBorder3D(g, rc, Border3DStyle.SunkenInner, (Border3DSide.Middle | Border3DSide.Bottom | Border3DSide.Right | Border3DSide.Left | Border3DSide.Top) & ~((state & ButtonState.Checked) == 0 ? 0 : Border3DSide.Middle));
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Only SunkenInner, SunkenOuter and Flat are drawn; any other style draws nothing. Lines
        /// use Right-1 and Bottom-1 because a Rectangle's Right and Bottom lie one pixel outside
        /// it.
        /// </summary>
        public virtual void DrawBorder3D(Graphics g, Rectangle rc, Border3DStyle style, Border3DSide side)
        {
            try
            {
                if (style == Border3DStyle.SunkenInner)
                {
                    // SunkenInner uses the light pen on the top and left edges and the dark pen on
                    // the bottom and right; SunkenOuter swaps them.
                    if ((side & Border3DSide.Middle) != 0)
                        g.FillRectangle(controlBrush, rc);
                    if ((side & Border3DSide.Bottom) != 0)
                        g.DrawLine(controlDarkPen, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
                    if ((side & Border3DSide.Right) != 0)
                        g.DrawLine(controlDarkPen, rc.Right - 1, rc.Bottom - 1, rc.Right - 1, rc.Top);
                    if ((side & Border3DSide.Left) != 0)
                        g.DrawLine(controlLightPen, rc.Left, rc.Bottom - 1, rc.Left, rc.Top);
                    if ((side & Border3DSide.Top) != 0)
                        g.DrawLine(controlLightPen, rc.Left, rc.Top, rc.Right - 1, rc.Top);
                }
                if (style == Border3DStyle.SunkenOuter)
                {
                    if ((side & Border3DSide.Middle) != 0)
                        g.FillRectangle(controlBrush, rc);
                    if ((side & Border3DSide.Bottom) != 0)
                        g.DrawLine(controlLightPen, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
                    if ((side & Border3DSide.Right) != 0)
                        g.DrawLine(controlLightPen, rc.Right - 1, rc.Bottom - 1, rc.Right - 1, rc.Top);
                    if ((side & Border3DSide.Left) != 0)
                        g.DrawLine(controlDarkPen, rc.Left, rc.Bottom - 1, rc.Left, rc.Top);
                    if ((side & Border3DSide.Top) != 0)
                        g.DrawLine(controlDarkPen, rc.Left, rc.Top, rc.Right - 1, rc.Top);
                }
                if (style == Border3DStyle.Flat)
                {
                    g.FillRectangle(buttonBrush, rc);
                    g.DrawRectangle(buttonDarkPen, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// Selected takes precedence over pressed for the fill. The focus rectangle is drawn on
        /// top, with colors that match the selected or unselected fill.
        /// </summary>
        public virtual void DrawItemBackground(Graphics g, Rectangle rc, bool focused, bool selected, bool pressed)
        {
            try
            {
                if (selected)
                    g.FillRectangle(menuItemPressedBrush, rc);
                else if (pressed)
                    ControlPaint.DrawButton(g, rc, ButtonState.Checked);
                if (focused)
                    ControlPaint.DrawFocusRectangle(g, rc, selected ? highlightTextColor : menuItemTextColor, selected ? menuItemPressedColor : toolStripBkgColor);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// Draws a horizontal track through the vertical middle of sliderRC and a 10x10 knob
        /// centred at Left + Width*pos. With Width 200 and pos 0.25, the knob spans Left+45 to
        /// Left+55. Values of pos outside 0 to 1 place the knob beyond the track.
        /// </summary>
        public virtual void DrawSlider(Graphics g, Rectangle sliderRC, Rectangle textRC, Rectangle valueRC, Font font, double pos, String text, String value, bool selected, bool pressed)
        {
            try
            {
                g.DrawLine(selected ? highlightTextPen : menuItemTextPen, sliderRC.Left, (sliderRC.Top + sliderRC.Bottom) / 2, sliderRC.Right, (sliderRC.Top + sliderRC.Bottom) / 2);
                g.FillEllipse(sliderButtonBrush, (int)(sliderRC.Width * pos) + sliderRC.Left - 5, (sliderRC.Top + sliderRC.Bottom) / 2 - 5, 10, 10);
                g.DrawEllipse(selected ? highlightTextPen : menuItemTextPen, (int)(sliderRC.Width * pos) + sliderRC.Left - 5, (sliderRC.Top + sliderRC.Bottom) / 2 - 5, 10, 10);

                // Label and value are left-aligned, vertically centred, kept on one line and cut
                // at a character boundary when too long.
                using (StringFormat sf = new StringFormat())
                {
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = StringAlignment.Near;
                    sf.Trimming = StringTrimming.Character;
                    sf.FormatFlags = StringFormatFlags.NoWrap;
                    g.DrawString(text, font, selected ? highlightTextBrush : menuItemTextBrush, textRC, sf);
                    g.DrawString(value, font, selected ? highlightTextBrush : menuItemTextBrush, valueRC, sf);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        /// <summary>
        /// Turns bmp in place into a single-color mask and returns the same instance, or null for
        /// null.
        /// </summary>
        public static Bitmap ARGBtoAlpha(Bitmap bmp, Color color)
        {
            try
            {
                if (bmp != null)
                {
                    int w = bmp.Width;
                    int h = bmp.Height;
                    for (int Y = 0; Y < h; Y++)
                    {
                        for (int X = 0; X < w; X++)
                        {
                            Color p = bmp.GetPixel(X, Y);
                            // The weights 77, 151 and 28 sum to 256, so >>8 gives a 0 to 255
                            // luminance. Inverting it makes dark pixels opaque, and (A+1)>>8
                            // scales by source alpha. Opaque black gives 255*256>>8 = 255, and
                            // white gives 0.
                            int r = (255 - ((p.R * 77 + p.G * 151 + p.B * 28) >> 8)) * (p.A+1) >> 8;
                            bmp.SetPixel(X, Y, Color.FromArgb(r, color));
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
        /// On success, img is ignored and a new 128x32 24-bit bitmap filled entirely with c is
        /// returned; img is returned only if creating that bitmap throws.
        /// </summary>
        protected Image GetPressedImg(Image img, Color c)
        {
            try
            {
                Bitmap bmp = new Bitmap(128, 32, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                for (int Y = 0; Y < 32; Y++)
                {
                    for (int X = 0; X < 128; X++)
                    {
                        bmp.SetPixel(X, Y, c);
                    }
                }
                return bmp;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
            return img;
        }

        /// <summary>
        /// Tints bmp in place while keeping each pixel's alpha, and returns the same instance.
        /// </summary>
        public virtual Bitmap ColorizeIcon(Bitmap bmp, Color color)
        {
            try
            {
                if (bmp != null)
                {
                    int w = bmp.Width;
                    int h = bmp.Height;
                    for (int Y = 0; Y < h; Y++)
                    {
                        for (int X = 0; X < w; X++)
                        {
                            Color p = bmp.GetPixel(X, Y);
                            int I = (p.R * 77 + p.G * 151 + p.B * 28) >> 8;
                            I = Math.Min(I + color.A, 255);
                            bmp.SetPixel(X, Y, Color.FromArgb(p.A, (I * (color.R+1)) >> 8, (I * (color.G+1)) >> 8, (I * (color.B+1)) >> 8));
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
        /// Gives every pixel the hue of the current splashColor, in place, and does nothing while
        /// splashColor is Transparent.
        /// </summary>
        public static Bitmap ColorizeSplash(Bitmap bmp)
        {
            try
            {
                if (VToolStripRenderer.toolStripRenderer.splashColor != Color.Transparent)
                {
                    double H=0, S=0, V=0, v=0;
                    Color C = VToolStripRenderer.toolStripRenderer.splashColor;
                    VColorPickerControl.RGBtoHSV(C.R, C.G, C.B, out H, out S, out V);
                    if (bmp != null)
                    {
                        int w = bmp.Width;
                        int h = bmp.Height;
                        for (int Y = 0; Y < h; Y++)
                        {
                            for (int X = 0; X < w; X++)
                            {
                                C = bmp.GetPixel(X, Y);
                                // The pixel's own hue goes to v and is discarded; S and V are
                                // overwritten with the pixel's values and then reduced to 35% and
                                // 75%, which mutes and darkens the result.
                                VColorPickerControl.RGBtoHSV(C.R, C.G, C.B, out v, out S, out V);
                                bmp.SetPixel(X, Y, Color.FromArgb(C.A, VColorPickerControl.HSVtoRGB(H, S * 0.35, V * 0.75)));
                            }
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
        /// Supplies the callback GetThumbnailImage requires; returning false never requests an
        /// abort.
        /// </summary>
        private static bool ThumbAbort()
        {
           return false;
        }

        /// <summary>
        /// A value of zero or below keeps images at their original size; a positive value scales
        /// them to a square of that side.
        /// </summary>
        static int iconSize = -1;
        /// <summary>
        /// Loads an image file, scales it to iconSize when that is positive and tints it with
        /// iconColor unless that is Transparent. The source image is disposed by using, so the
        /// returned bitmap is a separate copy.
        /// </summary>
        public static Image ImageFromFile(string filename)
        {
            try
            {
                if (VToolStripRenderer.toolStripRenderer.iconColor != Color.Transparent)
                {
                    using (Image img = Image.FromFile(filename))
                    {
                        if (iconSize > 0)
                        {
                            using (Image thumb = img.GetThumbnailImage(iconSize, iconSize, ThumbAbort, new IntPtr()))
                            {
                                return VToolStripRenderer.toolStripRenderer.ColorizeIcon(new Bitmap(thumb), VToolStripRenderer.toolStripRenderer.iconColor);
                            }
                        }
                        else
                            return VToolStripRenderer.toolStripRenderer.ColorizeIcon(new Bitmap(img), VToolStripRenderer.toolStripRenderer.iconColor);
                    }
                }
                else if (iconSize > 0)
                    using (Image img = Image.FromFile(filename))
                    {
                        return img.GetThumbnailImage(iconSize, iconSize, ThumbAbort, new IntPtr());
                    }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            // Reached when neither option applies or after a logged failure; if the file itself
            // cannot be loaded, this second load throws to the caller.
            return Image.FromFile(filename);
        }
        /// <summary>
        /// Applies the same scaling and tinting rules as ImageFromFile to an image in memory.
        /// Tinting works on a new Bitmap, so the input is not altered. The input is returned
        /// unchanged when neither option applies or when an error occurs.
        /// </summary>
        public static Image ImageFrom(Image image)
        {
            try
            {
                if (VToolStripRenderer.toolStripRenderer.iconColor != Color.Transparent)
                {
                    if (iconSize > 0)
                    {
                        using (Image thumb = image.GetThumbnailImage(iconSize, iconSize, ThumbAbort, new IntPtr()))
                        {
                            return VToolStripRenderer.toolStripRenderer.ColorizeIcon(new Bitmap(thumb), VToolStripRenderer.toolStripRenderer.iconColor);
                        }
                    }
                    else
                        return VToolStripRenderer.toolStripRenderer.ColorizeIcon(new Bitmap(image), VToolStripRenderer.toolStripRenderer.iconColor);
                }
                else if (iconSize > 0)
                    return image.GetThumbnailImage(iconSize, iconSize, ThumbAbort, new IntPtr());
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            return image;
        }
    }
}
