/*
 * A toolstrip colour editor made of a hue/saturation/value bar, an optional swatch image with an
 * opacity strip at its right end, and a preview box of the current colour. Mouse presses and drags
 * turn a pointer position into a colour, store it in m_value and push it through UpdateValue to
 * the property wrapper; UpdateValue also pulls the wrapper value back when called without bSet.
 * The HSV bitmap, swatch image and pick cursor are static and shared by every instance. Mouse and
 * drag events go to teacherGlobal with X measured from the label's right edge, and Perform replays
 * such events by adding that offset back.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using V.Forms.Properties;
using static V.Forms.Teacher;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using DragEventArgs = System.Windows.Forms.DragEventArgs;

namespace V.Forms
{
	public class VColorPickerControl : VToolStripControl, VIPerformAction
    {
        // cursor
        protected static Cursor m_cursorColorPick = null;

        // caches
        protected static Bitmap m_hsv;
        protected static Bitmap m_swatches;

        // data
        protected Color m_value = Color.White;
        /// <summary>
        /// Set to false when the last wrapper get or set failed. DrawBar then draws a cross instead
        /// of the colour and hides the opacity marker.
        /// </summary>
        protected bool m_valid = true;
        protected bool m_over;
        /// <summary>
        /// m_track, m_move and m_opacity record what the last press started: picking a colour,
        /// moving the parent strip, or setting alpha. While the left button stays down, they decide
        /// what _MouseMove does.
        /// </summary>
        protected bool m_track;
        protected bool m_move;
        protected bool m_opacity;
        /// <summary>
        /// The press point in client coordinates, used as the anchor when dragging the parent
        /// strip.
        /// </summary>
        protected int m_firstX;
        protected int m_firstY;

        // cursor initialization
        static VColorPickerControl()
        {
            try
            {
                // The cursor file lies under ui\cursors beside the executable. Any failure is only
                // logged.
                string path = new System.IO.FileInfo(Application.ExecutablePath).DirectoryName + "\\ui\\cursors\\colorpick.cur";
                m_cursorColorPick = new Cursor(path);
            }
            catch (Exception e) {
                System.Console.Error.WriteLine(e);
            }
        }

        public VColorPickerControl(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID, int group, bool extended)
			: base(cid, id, wraper, type, dim, text, langID, postID, group)
		{
			this.MouseMove += new MouseEventHandler(_MouseMove);
			this.MouseEnter += new EventHandler(_MouseEnter);
			this.MouseLeave += new EventHandler(_MouseLeave);
			this.MouseDown += new MouseEventHandler(_MouseDown);
			this.DragOver += new DragEventHandler(_DragOver);
			this.GotFocus += new EventHandler(_GotFocus);
			this.LostFocus += new EventHandler(_LostFocus);
			CreateHSVbmp();
			m_height = 30;
			// The swatch row appears only when extended is set and the swatch image loaded. It
			// adds the image height plus 4 px of spacing.
			m_extraHeight = m_swatches != null && extended != false ? m_swatches.Height+4 : 0;
            using (Graphics g = this.CreateGraphics())
            {
                // The label width is measured only for non-empty text; otherwise m_sizeXtext keeps
                // its earlier value.
                if (text.Length > 0)
                    m_sizeXtext = (int)g.MeasureString(ToStringTranslated(), this.Font).Width;
                m_sizeXvalue = 65;
            }
			// The total width is the label, the 65 px preview and the base's user area, where
			// DrawBar paints the HSV bar.
			this.Size = new Size(m_sizeXtext + m_sizeXvalue + m_sizeXuser, m_height + m_extraHeight);
			// Reads the initial colour from the wrapper without pushing anything back or forcing
			// an immediate repaint.
			UpdateValue(false, false);
		}

		#region Public Members

		public override object State
		{
			get
			{
                // Takes a snapshot of the colour and the interaction flags. A construction failure
                // is logged and yields null.
                try { return new VColorState(m_value, m_over, m_track, m_move, m_opacity, m_firstX, m_firstY); }
                catch (Exception e) { System.Console.Error.WriteLine(e);}
                return null;
			}
			set
			{
                try
                {
                    // Any value other than a VColorState leaves the control unchanged. No repaint
                    // is requested here.
                    VColorState s = value as VColorState;
                    if (s != null)
                    {
                        m_value = s.m_value; m_over = s.m_over;
                        m_track = s.m_track; m_move = s.m_move; m_opacity = s.m_opacity;
                        m_firstX = s.m_firstX; m_firstY = s.m_firstY;
                    }
                }
                catch (Exception e) { System.Console.Error.WriteLine(e); }
			}
		}

		/// <summary>
		/// A plain value holder that State uses to save and restore the colour and the interaction
		/// flags.
		/// </summary>
		public class VColorState
		{
			public Color m_value = Color.White;
			public bool m_over = false;
			public bool m_track = false;
			public bool m_move = false;
			public bool m_opacity = false;
			public int m_firstX = 0;
			public int m_firstY = 0;
			public VColorState(Color v, bool over, bool track, bool move, bool opacity, int firstX, int firstY)
			{
				m_value = v;
				m_over = over;
				m_track = track;
				m_move = move;
				m_opacity = opacity;
				m_firstX = firstX;
				m_firstY = firstY;
			}
		}

		public Rectangle swatchesRect
		{
			get
			{
				// Empty when there is no swatch image or the control was built without the
				// extended row. That also makes opacityRect empty, so every Contains test on
				// either rectangle fails.
				if (m_swatches != null && m_extraHeight > 0)
				{
					Rectangle r = userRect;
					// Sits 2 px below the HSV bar, left-aligned with it, at the image's natural
					// size.
					r.Y = r.Bottom + 2;
					r.Width = m_swatches != null ? m_swatches.Width : 0;
					r.Height = m_swatches != null ? m_swatches.Height : 0;
					return r;
				}
				else
					return Rectangle.Empty;
			}
		}
		public Rectangle opacityRect
		{
			get
			{
				Rectangle r = swatchesRect;
				if (!r.IsEmpty)
				{
					// The opacity strip is the part of the swatch image right of its first 180 px;
					// for example, a 200 px wide image gives a 20 px strip.
					r.X = r.X + 180;
					r.Width = r.Width - 180;
					return r;
				}
				else
					return Rectangle.Empty;
			}
		}

		#region Static methods: HSVtoRGB, RGBtoHSV
		
		/// <summary>
		/// Hue in degrees is split into a 60° sector hi and a fraction f, and p, q, t are the
		/// channel levels inside that sector. For h=90, s=1, v=1: hi=1, f=0.5, p=0, q=0.5, t=0.5,
		/// giving (127, 255, 0). A hue of 360 gives hi=6, which matches no case and returns black,
		/// so callers clamp hue to 359. Saturation and value are expected in 0..1; larger values
		/// make Color.FromArgb throw.
		/// </summary>
		public static Color HSVtoRGB(double h, double s, double v)
		{
			double hi = Math.Floor(h /= 60.0); double f = h - hi;
			double p = v * (1.0 - s); double q = v * (1.0 - s * f);
			double t = v * (1.0 - s * (1.0 - f));
			double red = 0.0, green = 0.0, blue = 0.0;
			switch ((int)hi)
			{
				case 0:
					red = v; green = t; blue = p;
					break;
				case 1:
					red = q; green = v; blue = p;
					break;
				case 2:
					red = p; green = v; blue = t;
					break;
				case 3:
					red = p; green = q; blue = v;
					break;
				case 4:
					red = t; green = p; blue = v;
					break;
				case 5:
					red = v; green = p; blue = q;
					break;
			}
			return Color.FromArgb((int)(red*255), (int)(green*255), (int)(blue*255));
		}
		/// <summary>
		/// Returns hue in degrees and saturation and value in 0..1. Here max holds the smallest
		/// channel and min the largest, and v is the largest. A spread under 0.001 counts as grey,
		/// with hue and saturation 0. For pure green (0,255,0): min=1, max=0, delta=1, s=1; red is
		/// below min and green reaches it, so h=2+(0-0)/1=2, and times 60 this gives 120.
		/// </summary>
		public static void RGBtoHSV(byte r, byte g, byte b, out double h, out double s, out double v)
		{
			h = s = v = 0;
			double red = r/255.0; double green = g/255.0; double blue = b/255.0;
			double max = red < green ? red : green; max = max < blue ? max : blue;
			double min = red > green ? red : green; min = min > blue ? min : blue;
			v = min;
			double delta = min - max;
			if (delta < 0.001)
			{
				s = h = 0;
				return;
			}
			if (min > 0)
			{
				s = delta/min;
				if (red >= min)
					h = (green-blue)/delta;
				else if (green >= min)
					h = 2+(blue-red)/delta;
				else
					h = 4+(red-green)/delta;
				h = h*60.0;
				if (h < 0)
					h = h+360.0;
			}
			else
				s = h = 0;
		}

		#endregion

		#region CreateHSVbmp

		/// <summary>
		/// Builds the shared 360x64 bar once, with one column per degree of hue. Rows 0-31 raise
		/// saturation from 0 (white) toward 1 at full value, and rows 32-63 lower value from 31/32
		/// to 0 at full saturation, so row 63 is black. The mouse handlers invert this layout.
		/// Failures are logged and leave the caches null, which DrawBar and the handlers check.
		/// </summary>
		protected void CreateHSVbmp()
		{
            try
            {
                if (m_hsv == null)
                {
                    m_hsv = new Bitmap(360, 64, PixelFormat.Format24bppRgb);
                    if (m_hsv != null)
                    {
                        for (int h = 0; h < 360; h++)
                        {
                            for (int i = 0; i < 32; i++)
                            {
                                Color color = HSVtoRGB(h, i / 32.0, 1);
                                m_hsv.SetPixel(h, i, color);
                                color = HSVtoRGB(h, 1, i / 32.0);
                                m_hsv.SetPixel(h, 63 - i, color);
                            }
                        }
                    }
                }
                if (m_swatches == null)
                    m_swatches = Resources.swatches;
            }
            catch (Exception e) { System.Console.Error.WriteLine(e); }
		}

		#endregion

        #region Update Visuals/Values

        /// <summary>
        /// With bSet, pushes m_value to the wrapper as four components scaled to 0..1 (R=128
        /// becomes 128/255≈0.502). The control counts as valid only if both the set and the
        /// read-back succeed, and the UI refresh hook runs even if the call throws. Without bSet,
        /// pulls the wrapper value into m_value and returns before repainting when it is unchanged.
        /// </summary>
        public override void UpdateValue(bool bSet, bool bRefresh)
        {
            try
            {
                double r = 0, g = 0, b = 0, a = 0;
                if (bSet)
                {
                    try
                    {
                        // try setting Vector4
                        if (m_wraper != null)
                            m_valid = m_wraper.SetValueVector4(m_cid, m_id, m_value.R / 255.0, m_value.G / 255.0, m_value.B / 255.0, m_value.A / 255.0) && 
                                m_wraper.GetValueVector4(m_cid, m_id, out r, out g, out b, out a);
                    }
                    finally { VToolStripRenderer.OnUpdateUI(); }
                }
                else
                {
                    // get value of Vector4 type
                    if (m_wraper != null)
                        m_valid = m_wraper.GetValueVector4(m_cid, m_id, out r, out g, out b, out a);
                    // Components outside 0..1 make Color.FromArgb throw, and the outer catch logs
                    // it. With no wrapper all four stay 0, giving transparent black.
                    Color c = Color.FromArgb((int)(a * 255), (int)(r * 255), (int)(g * 255), (int)(b * 255));
                    // Color equality also compares known-colour identity, so the initial
                    // Color.White never equals an ARGB-built white, and the first read always
                    // repaints.
                    if (m_value == c)	// repaint only if changed
                        return;
                    m_value = c;
                }
                Invalidate();

                // update now?
                if (bRefresh) Update();
            }
            catch (Exception e) { System.Console.Error.WriteLine(e); }
        }

        #endregion

        #region Overrides

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // The background gets the focus and hover state, and the label brush switches
                // while the pointer is over the control.
                VToolStripRenderer.toolStripRenderer.DrawItemBackground(e.Graphics, ClientRectangle, Focused, m_over, false);
                using (StringFormat sf = new StringFormat())
                {
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = StringAlignment.Near;
                    sf.Trimming = StringTrimming.Character;
                    sf.FormatFlags = StringFormatFlags.NoWrap;
                    e.Graphics.DrawString(ToStringTranslated(), Font, m_over ? VToolStripRenderer.toolStripRenderer.highlightTextBrush : VToolStripRenderer.toolStripRenderer.menuItemTextBrush, textRect, sf);
                }
                DrawBar(e);
            }
            catch (Exception x) { System.Console.Error.WriteLine(x); }
        }

        protected void DrawBar(PaintEventArgs e)
        {
            try
            {
                // The bar image is stretched into userRect shifted 2 px down and 5 px shorter; the
                // same box is outlined afterwards.
                Rectangle rect = userRect;
                if (m_hsv != null)
                    e.Graphics.DrawImage(m_hsv, rect.X, rect.Y + 2, rect.Width, rect.Height - 5);
                if (m_swatches != null && m_extraHeight > 0)
                {
                    Rectangle rect1 = swatchesRect;
                    e.Graphics.DrawImageUnscaled(m_swatches, rect1.Location);
                    if (m_valid)
                    {
                        // Alpha 255 puts the marker at row 1 of the swatch image and alpha 0 at
                        // row height-2; for a 43 px tall image, alpha 128 gives 40*127/255+1 = 20.
                        int y = ((rect1.Height - 3) * (255 - m_value.A) / 255) + 1;
                        // A white line framed by two black ones keeps the marker visible on both
                        // light and dark parts of the strip.
                        e.Graphics.DrawLine(Pens.Black, rect1.Right - 11, rect1.Y + y - 1, rect1.Right - 2, rect1.Y + y - 1);
                        e.Graphics.DrawLine(Pens.Black, rect1.Right - 11, rect1.Y + y + 1, rect1.Right - 2, rect1.Y + y + 1);
                        e.Graphics.DrawLine(Pens.White, rect1.Right - 11, rect1.Y + y, rect1.Right - 2, rect1.Y + y);
                    }
                }
                e.Graphics.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rect.X, rect.Y + 2, rect.Width, rect.Height - 5);

                rect = valueRect;
                // The preview forces alpha to 255 so the colour shows opaque; only the marker
                // shows opacity.
                if (m_valid)
                    using (Brush brush = new SolidBrush(Color.FromArgb(255, m_value)))
                        e.Graphics.FillRectangle(brush, rect.X, rect.Y + 2, rect.Width - 2, rect.Height - 4);
                else
                {
                    // draw cross for invalid condition
                    e.Graphics.DrawLine(VToolStripRenderer.toolStripRenderer.windowTextPen, rect.Left, rect.Top + 2, rect.Right - 3, rect.Bottom - 3);
                    e.Graphics.DrawLine(VToolStripRenderer.toolStripRenderer.windowTextPen, rect.Right - 3, rect.Top + 2, rect.Left, rect.Bottom - 3);
                }
                e.Graphics.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rect.X, rect.Y + 2, rect.Width - 3, rect.Height - 5);
            }
            catch (Exception x) { System.Console.Error.WriteLine(x); }
        }

        /// <summary>
        /// Claims Return, the arrows, Home, End, PageDown (Next) and PageUp (Prior) so they reach
        /// the control instead of being treated as dialog keys. All other keys keep their default
        /// handling.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Return ||
                keyData == Keys.Left || keyData == Keys.Right ||
                keyData == Keys.Home || keyData == Keys.End ||
                keyData == Keys.Next || keyData == Keys.Prior)
                return true;
            return false;
        }
        #endregion

        #region Events

        private void _LostFocus(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void _GotFocus(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void _MouseDown(object sender, MouseEventArgs e)
        {
            // While the teacher player is active, only replayed Teacher events get through and
            // real presses are dropped.
            if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
                return;
            // The forwarded X is relative to the label's right edge; Perform adds textRect.Right
            // back on replay.
            teacherGlobal.OnMouseDown(this, new MouseEventArgs(e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));
            try
            {
                if (!Focused) Focus();

                // A press on the label of a movable VContextMenuStrip starts moving the strip
                // instead of picking a colour.
                m_move = e.X < textRect.Right && Parent is VContextMenuStrip && (Parent as VContextMenuStrip).movable;
                if (m_move)
                {
                    m_firstX = e.X;
                    m_firstY = e.Y;
                    return;
                }

                // track HSV?
                Rectangle rect = userRect, rect1 = swatchesRect, rect2 = opacityRect;
                // The opacity strip wins over the swatches it lies in. Tracking starts only for
                // presses on the bar or the rest of the swatches. A press anywhere else clears
                // both flags, so a later drag changes nothing.
                m_track = (m_opacity = rect2.Contains(e.X, e.Y)) == false && (rect.Contains(e.X, e.Y) || rect1.Contains(e.X, e.Y));

                if ((e.Button & MouseButtons.Left) != 0)
                {
                    if (m_opacity)
                    {
                        // Sets alpha from the vertical position: row rect1.Y+1 gives 255, row
                        // rect1.Y+height-2 gives 0, and positions outside are clamped. With a 43
                        // px image, 21 px below the top gives 255-20*255/40 = 128.
                        m_value = Color.FromArgb(
                            Math.Min(Math.Max(255 - ((e.Y - rect1.Y - 1) * 255 / (rect1.Height - 3)), 0), 255),
                            m_value.R, m_value.G, m_value.B);
                        UpdateValue(true, true);
                    }
                    else
                    {
                        if (rect.Contains(e.X, e.Y))
                        {
                            // Maps the column to hue; halfway across a 200 px bar gives 180°,
                            // clamped to 359. The top half of the bar raises saturation from 0 to
                            // 1 at full value, and the bottom half lowers value from 1 to 0 at
                            // full saturation, matching the bitmap. The existing alpha is kept.
                            m_value = Color.FromArgb(m_value.A,
                                HSVtoRGB(
                                    Math.Min(Math.Max((e.X - rect.Left) * 360.0 / rect.Width, 0), 359),
                                    Math.Min(Math.Max((e.Y - rect.Top) * 2.0 / rect.Height, 0), 1),
                                    Math.Min(Math.Max((rect.Bottom - e.Y) * 2.0 / rect.Height, 0), 1)));
                            UpdateValue(true, true);
                        }
                        if (rect1.Contains(e.X, e.Y) && m_swatches != null)
                        {
                            // Copies the image pixel under the pointer, with coordinates clamped
                            // to the image, and keeps the current alpha.
                            m_value = Color.FromArgb(m_value.A,
                                m_swatches.GetPixel(
                                    Math.Min(Math.Max(e.X - rect1.Left, 0), m_swatches.Width - 1),
                                    Math.Min(Math.Max(e.Y - rect1.Top, 0), m_swatches.Height - 1)));
                            UpdateValue(true, true);
                        }
                    }
                }
            }
            catch (Exception x) { System.Console.Error.WriteLine(x); }
        }

        private void _MouseMove(object sender, MouseEventArgs e)
        {
            if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
                return;
            teacherGlobal.OnMouseMove(this, new MouseEventArgs(e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));
            try
            {
                if ((e.Button & MouseButtons.Left) != 0)
                {
                    if (m_move)
                    {
                        // Shifts the parent by the offset from the press point. The control moves
                        // with it, so the offset stays measured from the same anchor.
                        Parent.Location = new Point(Parent.Left + e.X - m_firstX, Parent.Top + e.Y - m_firstY);
                    }
                    else if (m_track)
                    {
                        Rectangle rect = userRect, rect1 = swatchesRect;
                        // Dragging over the opacity strip here picks a swatch pixel, since the
                        // strip lies inside the swatch rectangle. Anywhere outside the bar and the
                        // swatches, the screen colour is sampled.
                        if (rect.Contains(e.X, e.Y))
                        {
                            m_value = Color.FromArgb(m_value.A,
                                HSVtoRGB(
                                    Math.Min(Math.Max((e.X - rect.Left) * 360.0 / rect.Width, 0), 359),
                                    Math.Min(Math.Max((e.Y - rect.Top) * 2.0 / rect.Height, 0), 1),
                                    Math.Min(Math.Max((rect.Bottom - e.Y) * 2.0 / rect.Height, 0), 1)));
                        }
                        else if (rect1.Contains(e.X, e.Y) && m_swatches != null)
                        {
                            m_value = Color.FromArgb(m_value.A,
                                m_swatches.GetPixel(
                                    Math.Min(Math.Max(e.X - rect1.Left, 0), m_swatches.Width - 1),
                                    Math.Min(Math.Max(e.Y - rect1.Top, 0), m_swatches.Height - 1)));
                        }
                        else
                        {
                            // use color picker
                            Point p = PointToScreen(new Point(e.X, e.Y));
                            // The result is unpacked with red in the low byte, then green, then
                            // blue; 0x0000FF decodes to pure red.
                            int rgb = VCoreAPI.wnd_PickColor(p.X, p.Y);
                            m_value = Color.FromArgb(m_value.A, Color.FromArgb((rgb & 0xFF), (rgb >> 8) & 0xFF, (rgb >> 16) & 0xFF));
                        }
                        UpdateValue(true, true);
                    }
                    else if (m_opacity)
                    {
                        Rectangle rect1 = swatchesRect;
                        m_value = Color.FromArgb(
                            Math.Min(Math.Max(255 - ((e.Y - rect1.Y - 1) * 255 / (rect1.Height - 3)), 0), 255),
                            m_value.R, m_value.G, m_value.B);
                        UpdateValue(true, true);
                    }
                }
                else
                    Cursor = e.X < textRect.Right && Parent is VContextMenuStrip && (Parent as VContextMenuStrip).movable ? Cursors.SizeAll : VColorPickerControl.m_cursorColorPick;
            }
            catch (Exception x) { System.Console.Error.WriteLine(x); }
        }

        private void _MouseEnter(object sender, EventArgs e)
        {
            // The hover flag switches the background and label brush in OnPaint.
            m_over = true;
            Invalidate();
        }

        private void _MouseLeave(object sender, EventArgs e)
        {
            m_over = false;
            Invalidate();
        }

        /// <summary>
        /// The drag position arrives in screen coordinates and is converted to client ones, then
        /// forwarded with the label offset; the drag itself is not otherwise handled.
        /// </summary>
        private void _DragOver(object sender, DragEventArgs e)
        {
            if (teacherGlobal.playerActive && !(e is Teacher.DragEventArgs))
                return;
            try
            {
                Point p = PointToClient(new Point(e.X, e.Y));
                teacherGlobal.OnDragOver(this, new DragEventArgs(e.Data, e.KeyState, p.X - textRect.Right, p.Y, e.AllowedEffect, e.Effect));
            }
            catch (Exception x) { System.Console.Error.WriteLine(x); }
        }
        /// <summary>
        /// Replays a Teacher mouse event. X is shifted back by textRect.Right into client
        /// coordinates, the system cursor is moved there, and the press or move handler runs as for
        /// a live event. MouseUp does nothing, DragOver only shows the No cursor, and other
        /// argument types are ignored.
        /// </summary>
        public void Perform(ActionType actionType, EventArgs e)
        {
            if (e is Teacher.MouseEventArgs)
            {
                Teacher.MouseEventArgs me = e as Teacher.MouseEventArgs;
                me = new Teacher.MouseEventArgs(me.Button, me.Clicks, me.X + textRect.Right, me.Y, me.Delta, me.ctrl, me.alt, me.shift, me.param);
                if (me != null)
                    Cursor.Position = PointToScreen(new Point(me.X, me.Y));
                switch (actionType)
                {
                    case ActionType.MouseUp: break;
                    case ActionType.MouseDown: _MouseDown(this, me); break;
                    case ActionType.MouseMove: _MouseMove(this, me); break;
                    case ActionType.DragOver: Cursor = Cursors.No; break;
                }
            }
        }

        #endregion
		#endregion
	}
}
