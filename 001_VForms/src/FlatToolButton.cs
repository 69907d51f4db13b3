/*
 * A WinForms Button that, when FlatStyle is Flat, paints itself and tracks hover, toggle and
 * drop-down state; other styles fall back to the base button. Property setters store a flag,
 * repaint and, for Checked and DropDownPressed, raise an event. Mouse handlers turn clicks into
 * those flags. Mouse and drag events are first passed to the shared object returned by vc22_w.a().
 * While its t() is true, only vc22_w.aj arguments get through. Method a replays actions into the
 * same handlers. A glyph strip is loaded once in the static constructor and shared by all
 * instances for the drop-down arrow.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;

namespace V.Forms
{
	/// <summary>Flat button with hot tracking, an optional toggle state and an optional drop-down glyph.</summary>
	public class FlatToolButton : Button, vc22_w.ae
	{
		/// <summary>
		/// Shared by every instance and filled once by the static constructor; DropDownWidth,
		/// OnPaint and OnMouseDown all read its ImageSize.
		/// </summary>
		protected static ImageList glyphImages = null;

		// Static constructor
		static FlatToolButton()
		{
			// Each glyph is square, with a side equal to the bitmap height, so AddStrip cuts a
			// strip of width N times H into N images; a 16-high, 48-wide strip gives three 16x16
			// images, of which only image 0 is drawn.
			Bitmap bitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("V.Forms.Images.ControlImages.bmp"));

			glyphImages = new ImageList();
			glyphImages.ImageSize = new Size(bitmap.Height, bitmap.Height);

			// Bitmaps without an alpha channel use their top-left pixel colour as the transparent
			// key.
			if (!Image.IsAlphaPixelFormat(bitmap.PixelFormat))
			{
				glyphImages.TransparentColor = bitmap.GetPixel(0,0);
			}

			glyphImages.Images.AddStrip(bitmap);
		}

		private bool m_ShowBorder = false;
		private bool m_ShowDropDown = false;
		private bool m_DropDownPressed = false;
		private bool m_Checked = false;
		private bool m_ToggleMode = false;
		private bool m_Hot = false;

		public FlatToolButton()
		{
			// Needed so the control receives OnDragOver.
			AllowDrop = true;
		}

		public event EventHandler DropDown;
		/// <summary>
		/// Raised by the DropDownPressed setter when it turns true.
		/// </summary>
		public void RaiseDropDown()
		{
			if (DropDown != null)
				DropDown(
					this, 
					EventArgs.Empty
					);
		}

		public event EventHandler CheckedChanged;
		public void RaiseCheckedChanged()
		{
			if (CheckedChanged != null)
				CheckedChanged(
					this, 
					EventArgs.Empty
					);
		}

		new public Image Image
		{
			get { return base.Image; }
			set
			{
				if (base.Image == value) return;

				base.Image = value;

				// A non-alpha image is replaced by a copy whose top-left pixel colour is
				// transparent. The getter therefore returns that copy, not the assigned object, so
				// assigning the same original again does not hit the early return.
				if (value != null && !Image.IsAlphaPixelFormat(base.Image.PixelFormat))
				{
					// Force a transparent background color
					Bitmap bmp = new Bitmap(base.Image);
					bmp.MakeTransparent(bmp.GetPixel(0, 0));
					base.Image = bmp;
				}
			}
		}

		public bool ShowBorder
		{
			get { return m_ShowBorder; }
			set
			{
				if (m_ShowBorder == value) return;

				m_ShowBorder = value;

				Invalidate();
			}
		}

		public bool ShowDropDown
		{
			get { return m_ShowDropDown; }
			set
			{
				if (m_ShowDropDown == value) return;

				m_ShowDropDown = value;

				Invalidate();
			}
		}

		public static int DropDownWidth
		{
			// Equals the glyph strip's bitmap height.
			get { return glyphImages.ImageSize.Width; }
		}

		public bool DropDownPressed
		{
			get { return m_DropDownPressed; }
			// Like the other setters, this returns early when the value is unchanged, so
			// Invalidate and events fire only on a real change; DropDown fires only on a change
			// from false to true.
			set
			{
				if (m_DropDownPressed == value) return;

				m_DropDownPressed = value;

				Invalidate();

				if (m_DropDownPressed)
					RaiseDropDown();
			}
		}

		public bool Checked
		{
			get { return m_Checked; }
			set
			{
				if (m_Checked == value) return;

				m_Checked = value;

				Invalidate();

				// Fires for both code assignments and the ToggleMode click in OnMouseDown.
				RaiseCheckedChanged();
			}
		}

		public bool ToggleMode
		{
			get { return m_ToggleMode; }
			set
			{
				if (m_ToggleMode == value) return;

				m_ToggleMode = value;

				Invalidate();
			}
		}
		
		protected bool Hot
		{
			get { return m_Hot; }
			set
			{
				if (m_Hot == value) return;

				m_Hot = value;

				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Non-flat styles skip all custom painting below.
			if (FlatStyle != FlatStyle.Flat)
			{
				base.OnPaint(e);
				return;
			}
			try
			{
				// The Image property wins; otherwise the ImageList entry at ImageIndex is used,
				// and the result is null if neither is set.
				Image image = Image != null ? Image : ImageList != null && ImageIndex > -1 ? ImageList.Images[ImageIndex] : null;
				int controlWidth = Width;
				// The glyph column at the right edge is one pixel narrower and shorter than the
				// glyph so DrawRectangle stays inside the control; Math.Max keeps sizes
				// non-negative on tiny controls.
				Rectangle iconBounds = new Rectangle(controlWidth - glyphImages.ImageSize.Width, 0, Math.Max(glyphImages.ImageSize.Width - 1, 0), Math.Max(Height - 1, 0));
				// The text area gives up the glyph column only when ShowDropDown is on.
				Rectangle textBounds = new Rectangle(0, 0, Math.Max(Width - (ShowDropDown ? glyphImages.ImageSize.Width : 0), 0), Height);
				Rectangle imageBounds = image == null ? Rectangle.Empty : textBounds;
				// Fits the image into textBounds while keeping its aspect ratio. For example, an
				// 80x20 area with a 16x16 image gives width 20 and X 30. A 20x40 area with a 32x16
				// image gives height 10 and Y 15.
				if (image != null && image.Width > 0 && image.Height > 0)
				{
					// Adjust the image to maintain its aspect ratio
					float widthRatio = (float)textBounds.Width / textBounds.Height, imageRatio = (float)image.Width / image.Height;
					if (widthRatio > imageRatio)
					{
						imageBounds.Width = (int)(textBounds.Height * imageRatio);
						imageBounds.X = (textBounds.Width - imageBounds.Width) / 2;
					}
					else
					{
						imageBounds.Height = (int)(textBounds.Width / imageRatio);
						imageBounds.Y = (textBounds.Height - imageBounds.Height) / 2;
					}
				}

				//align image to the corresponding edge depending on its imagealign attribute
				switch(this.ImageAlign)
				{
					case ContentAlignment.TopLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.BottomLeft:
						imageBounds.X = 0;
						break;
					case ContentAlignment.TopRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.BottomRight:
						// Uses the image's own pixel width and the glyph column width, not the
						// scaled imageBounds width.
						imageBounds.X = base.Width - (image != null ? image.Width : 0) - (ShowDropDown ? iconBounds.Width : 0);
						break;
					default:
						//leave the image center aligned
						break;
				}

				switch(this.ImageAlign)
				{
					case ContentAlignment.TopLeft:
					case ContentAlignment.TopCenter:
					case ContentAlignment.TopRight:
						imageBounds.Y = 0;
						break;

					case ContentAlignment.BottomLeft:
					case ContentAlignment.BottomCenter:
					case ContentAlignment.BottomRight:
						imageBounds.Y = base.Height - (image != null ? image.Height : 0);
						break;
					default:
						break;
				}

				// Disabled uses BackColor; pressed drop-down or mouse capture uses vc22_u.b();
				// hover uses vc22_u.d(); anything else uses BackColor.
				using (Brush brush = new SolidBrush(!Enabled ? this.BackColor : DropDownPressed || Capture ? vc22_u.b() : Hot ? vc22_u.d() : BackColor))
				{
					e.Graphics.FillRectangle(brush, base.ClientRectangle);
				}

				if (ShowBorder)
				{
					ControlPaint.DrawBorder3D(e.Graphics, base.ClientRectangle, Border3DStyle.RaisedInner, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
				}

				// Draw the text
				using (StringFormat format = new StringFormat())
				{
					// Apply horizontal alignment
					switch (TextAlign)
					{
						case ContentAlignment.TopLeft:
						case ContentAlignment.MiddleLeft:
						case ContentAlignment.BottomLeft:
							format.Alignment = StringAlignment.Near;
							break;
						case ContentAlignment.TopRight:
						case ContentAlignment.MiddleRight:
						case ContentAlignment.BottomRight:
							format.Alignment = StringAlignment.Far;
							break;
						default:
							format.Alignment = StringAlignment.Center;
							break;
					}

					// Apply vertical alignment
					switch (TextAlign)
					{
						case ContentAlignment.TopLeft:
						case ContentAlignment.TopCenter:
						case ContentAlignment.TopRight:
							format.LineAlignment = StringAlignment.Near;
							break;
						case ContentAlignment.BottomLeft:
						case ContentAlignment.BottomCenter:
						case ContentAlignment.BottomRight:
							format.LineAlignment = StringAlignment.Far;
							break;
						default:
							format.LineAlignment = StringAlignment.Center;
							break;
					}

					// Text stays on one line and is cut with an ellipsis.
					format.Trimming = StringTrimming.EllipsisCharacter;
					format.FormatFlags = StringFormatFlags.NoWrap;

					// Draw the text
					if (!Enabled) // Draw it disabled
					{
						e.Graphics.DrawString(Text,	Font, SystemBrushes.FromSystemColor(SystemColors.GrayText), textBounds, format);

						if (image != null)
						{
							using (ImageAttributes attribs = new ImageAttributes())
							{
								// Each output channel becomes 0.3R + 0.59G + 0.11B, a grayscale;
								// Matrix33 scales alpha to a quarter for the disabled look.
								ColorMatrix colorMatrix = new ColorMatrix();
								colorMatrix.Matrix00 = colorMatrix.Matrix01 = colorMatrix.Matrix02 = 0.3f;
								colorMatrix.Matrix10 = colorMatrix.Matrix11 = colorMatrix.Matrix12 = 0.59f;
								colorMatrix.Matrix20 = colorMatrix.Matrix21 = colorMatrix.Matrix22 = 0.11f;
								colorMatrix.Matrix33 = 0.25f;

								attribs.SetColorMatrix(colorMatrix);

								e.Graphics.DrawImage(image, imageBounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attribs);
							}
						}

						// Draw the dropdown glyph as disabled
						if (ShowDropDown)
						{
							ControlPaint.DrawImageDisabled(e.Graphics, glyphImages.Images[0], iconBounds.X + (iconBounds.Width - glyphImages.ImageSize.Width) / 2, iconBounds.Y + (iconBounds.Height - glyphImages.ImageSize.Height) / 2, Color.Transparent);
						}
					}
					else // Draw it normally
					{
						// Draw the borders if applicable
						if (Hot || Checked || DropDownPressed)
						{
							// A pressed drop-down, or Checked without hover, uses vc22_u.a();
							// other states use vc22_u.c().
							using (Pen borderPen = new Pen(DropDownPressed || (Checked && !Hot) ? vc22_u.a() : vc22_u.c()))
							{
								e.Graphics.DrawRectangle(borderPen, /* borderBounds */ 0, 0, Math.Max(base.Width - 1, 0), Math.Max(base.Height - 1, 0));

								// The glyph column gets its own frame only while it is neither
								// pressed nor checked.
								if (ShowDropDown && !DropDownPressed && !Checked)
								{
									e.Graphics.DrawRectangle(borderPen, iconBounds);
								}
							}
						}

						using (Brush foreBrush = new SolidBrush(ForeColor))
						{
							e.Graphics.DrawString(Text, Font, foreBrush, textBounds, format);
						}

						// Draw the image
						if (image != null)
						{
							using (ImageAttributes attribs = new ImageAttributes())
							{
								ColorMatrix colorMatrix = new ColorMatrix();
								colorMatrix.Matrix00 = colorMatrix.Matrix01 = colorMatrix.Matrix02 = 0.3f;
								colorMatrix.Matrix10 = colorMatrix.Matrix11 = colorMatrix.Matrix12 = 0.59f;
								colorMatrix.Matrix20 = colorMatrix.Matrix21 = colorMatrix.Matrix22 = 0.11f;
								colorMatrix.Matrix33 = 0.5f;

								attribs.SetColorMatrix(colorMatrix);

								// On hover, a half-alpha gray copy is drawn at +1,+1. The -2,-2
								// offset then places the main image at -1,-1, giving a raised
								// look.
								if (Hot)
								{
									// Draw an inset image
									imageBounds.Offset(1, 1);
									e.Graphics.DrawImage(image, imageBounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attribs);
									imageBounds.Offset(-2, -2);
								}
								// Draw normal
								colorMatrix.Matrix33 = 0.75f;

								attribs.SetColorMatrix(colorMatrix);

								// Hover or Checked draws the image in full colour because null
								// attributes are passed; otherwise it is drawn gray at 0.75 alpha.
								e.Graphics.DrawImage(image, imageBounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, Hot || Checked ? null : attribs);
							}
						}

						// Draw the dropdown glyph as normal
						if (ShowDropDown)
						{
							// Centres the glyph in iconBounds. Since that column is one pixel
							// narrower, (-1)/2 becomes 0 in integer division and the glyph starts
							// at iconBounds.X.
							e.Graphics.DrawImageUnscaled(glyphImages.Images[0], iconBounds.X + (iconBounds.Width - glyphImages.ImageSize.Width) / 2, iconBounds.Y + (iconBounds.Height - glyphImages.ImageSize.Height) / 2);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Paint exceptions are written to standard error instead of propagating.
				Console.Error.WriteLine(ex);
			}
		}

		protected override void OnMouseEnter(EventArgs eventargs)
		{
			// Hover tracking applies only in Flat style, the only style that paints Hot.
			if (FlatStyle == FlatStyle.Flat)
			{
				Hot = true;
			}

			base.OnMouseEnter (eventargs);
		}

		protected override void OnMouseLeave(EventArgs eventargs)
		{
			base.OnMouseLeave (eventargs);

			if (FlatStyle == FlatStyle.Flat)
			{
				Hot = false;
			}
		}

		protected override void OnMouseDown(MouseEventArgs mevent)
		{
			// While vc22_w.a().t() is true, events that are not vc22_w.aj are dropped before the
			// shared object or base handler sees them.
			if (vc22_w.a().t() && !(mevent is vc22_w.aj)) return;

			vc22_w.a().b(this, mevent);

			base.OnMouseDown (mevent);

			try
			{
				//test if the down clicked the dropdown
				if (FlatStyle == FlatStyle.Flat)
				{
					// Same glyph column as in OnPaint. A press there sets DropDownPressed, which
					// raises DropDown; elsewhere ToggleMode flips Checked.
					Rectangle iconBounds = new Rectangle(base.Width - glyphImages.ImageSize.Width, 0, Math.Max(glyphImages.ImageSize.Width - 1, 0), Math.Max(base.Height - 1, 0));
					if (ShowDropDown == true && iconBounds.Contains(mevent.X, mevent.Y))
					{
						DropDownPressed = true;
					}
					else if (ToggleMode)
					{
						Checked = !Checked;
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			if (vc22_w.a().t() && !(mevent is vc22_w.aj)) return;

			vc22_w.a().e(this, mevent);

			base.OnMouseUp (mevent);

			if (FlatStyle == FlatStyle.Flat)
			{
				// Any release clears the drop-down press. The Invalidate that follows repaints
				// even when no flag changed, so the capture-dependent background updates.
				DropDownPressed = false;
			}

			Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs mevent)
		{
			if (vc22_w.a().t())
				if (!(mevent is vc22_w.aj)) return;

			vc22_w.a().d(this, mevent);

			// Resets the cursor on every move, replacing the No cursor that a sets for DragOver.
			Cursor = Cursors.Default;

			base.OnMouseMove(mevent);
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			// Drag-over events are forwarded without the t() filter used for mouse events.
			vc22_w.a().b(this, drgevent);

			base.OnDragOver(drgevent);
		}

		/// <summary>
		/// Replays an action from its arguments; arguments that are not MouseEventArgs are ignored.
		/// MouseDown focuses the button, runs OnMouseDown and then PerformClick so Click fires.
		/// After any mouse action, the screen cursor moves to the event point converted to screen
		/// coordinates.
		/// </summary>
		public void a(vc22_w.ActionType action, EventArgs args)
		{
			if (args is MouseEventArgs)
			{
				MouseEventArgs mevent = args as MouseEventArgs;

				switch (action)
				{
					case vc22_w.ActionType.MouseDown:
						if (!Focused) Focus();
						OnMouseDown(mevent);
						PerformClick();
						break;

					case vc22_w.ActionType.MouseUp:
						OnMouseUp(mevent);
						break;

					case vc22_w.ActionType.MouseMove:
						OnMouseMove(mevent);
						break;

					case vc22_w.ActionType.DragOver:
						Cursor = Cursors.No;
						break;
				}

				if (mevent != null)
				{
					Cursor.Position = PointToScreen(new Point(mevent.X, mevent.Y));
				}
			}
		}
	}
}
