/*
 * Supplies a dark colour theme for tool strips and menus, and paints their items in that theme.
 * The constructor sets every palette colour and image field, then calls Init last. The render
 * overrides draw item backgrounds in layers: a one-pixel frame, then the menuItemImg bitmap inset
 * by one pixel, then either a translucent pressed fill or an inner outline for the hover state.
 * DrawItemBackground repeats this layering for callers that paint outside a ToolStrip. Every
 * handler that draws directly wraps its work in try/catch and writes any exception to the console,
 * so a paint failure does not propagate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace V.Forms {
	public class VToolStripBlackRenderer : VToolStripRenderer {
		public VToolStripBlackRenderer() : base() {
			this.backColor = Color.FromArgb(136, 153, 159);    
			this.frameColor = Color.FromArgb(86, 103, 109);
			this.shadowColor = Color.FromArgb(20, Color.Black);
			this.pressedColor = Color.FromArgb(166, 183, 189);
			this.inactiveColor = Color.FromArgb(166, 183, 189);
			this.highlightColor = Color.FromArgb(96, Color.Black);
			this.highlightTextColor = Color.White;
			this.toolStripBkgColor = Color.Black;
			this.toolStripForeColor = Color.FromArgb(0, Color.White);
			this.toolStripSeparatorColor = Color.FromArgb(96, Color.White);

			this.splitterBkgColor = Color.Black;
			this.splitterForeColor = Color.White;

			this.scrollBarBkgColor = Color.Black;
			this.scrollBarForeColor = Color.FromArgb(166, 183, 189);

			this.menuItemTextColor = Color.White;
			this.menuItemBorderColor = Color.FromArgb(64, Color.Black);
			this.menuItemForeColor = Color.FromArgb(128, Color.White);
			this.menuItemPressedColor = Color.FromArgb(50, Color.Black);

			this.groupBoxTextColor = Color.White;
			this.groupBoxBkgColor = Color.Black;
			this.groupBoxBorderColor = Color.FromArgb(64, Color.Black);

			this.buttonTextColor = Color.Black;
			this.buttonColor = Color.FromArgb(136, 153, 159);
			this.buttonDarkColor = Color.FromArgb(128, Color.Black);
			this.buttonLightColor = Color.FromArgb(128, Color.White);

			this.windowDarkColor = Color.FromArgb(192, Color.Black);
			this.windowLightColor = Color.FromArgb(136, 153, 159);
			this.windowTextColor = Color.Black;
			this.windowColor = Color.Transparent;

			this.controlColor = Color.FromArgb(146, 163, 169);
			this.controlLightColor = Color.FromArgb(8, Color.Black);
			this.controlDarkColor = Color.FromArgb(96, Color.Black);
			this.controlTextColor = Color.Black;

			this.itemColor = Color.FromArgb(64, 176, 193, 199);
			this.itemDividerColor = Color.FromArgb(64, Color.Black);

			this.textBoxColor = Color.FromArgb(166, 183, 189);

			this.sliderButtonColor = Color.FromArgb(100, 70, 20);

			this.infoBackColor = Color.Black;
			this.infoForeColor = Color.FromArgb(206, 223, 229);

			this.iconColor = Color.FromArgb(50, 225, 247, 255);

			// The status bar reuses backColor and buttonTextColor. These lines must stay below the
			// assignments they copy, because they copy the value held at this point.
			this.statusBarBkgColor = this.backColor;
			this.statusBarForeColor = this.buttonTextColor;

			this.bkgLeftImg = Forms.Properties.Resources.bkg_left2;
			this.bkgRightImg = null;
			// GetPressedImg receives the base menu bitmap together with Goldenrod. The Gray theme
			// passes Gold instead.
			this.menuItemImg = GetPressedImg(Forms.Properties.Resources.menu_fore4, Color.Goldenrod);
			this.menuStripImg = Forms.Properties.Resources.menu_bkg;

			// Init is called only after every colour and image field above has been set.
			Init();
		}

		#region props
		public override string theme {
			get { return "black"; }
		}
		#endregion

		#region events
		/// <summary>
		/// Works in item-local coordinates. For a 100x20 item, rc becomes (1,1,98,18) and rcb
		/// becomes (0,0,99,19), so DrawRectangle traces the outermost pixel ring. After rcb
		/// shrinks, it traces (1,1,97,17), which is the ring just inside. Items on a MenuStrip
		/// always get the outer frame. Items in drop-downs get it only while selected or pressed.
		/// </summary>
		protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e) {
			try {
				Rectangle rc = new Rectangle(0, 0, e.Item.Width, e.Item.Height);

				Rectangle rcb = rc;

				rc.Inflate(-1, -1);
				rcb.Width -= 1;
				rcb.Height -= 1;

				if ((e.ToolStrip is MenuStrip) || e.Item.Selected || e.Item.Pressed) {
					e.Graphics.DrawRectangle(menuItemBorderPen, rcb);
					rcb.Inflate(-1, -1);
				}

				if (e.Item.Selected || e.Item.Pressed) {
					e.Graphics.DrawImage(menuItemImg, rc);

					// A pressed item gets the image plus a translucent fill over the same area. A
					// selected but unpressed item gets the image plus an inner outline instead.
					if (e.Item.Pressed) {
						e.Graphics.FillRectangle(menuItemPressedBrush, rc);
					}
					else {
						e.Graphics.DrawRectangle(menuItemForePen, rcb);
					}
				}
			}
			catch(Exception ex) { Console.WriteLine(ex); }
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e) {
			try {
				e.Graphics.FillRectangle(toolStripBkgBrush, e.AffectedBounds);
			}
			catch(Exception ex) { Console.WriteLine(ex); }
		}

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) {
			try {
				// The border is drawn one pixel short in width, so its right edge stays inside the
				// bounds. For a MenuStrip, the height is not reduced, so the bottom edge lands one
				// pixel below the affected bounds.
				e.Graphics.DrawRectangle(toolStripForePen, e.AffectedBounds.X, e.AffectedBounds.Y, e.AffectedBounds.Width-1, e.AffectedBounds.Height - ((e.ToolStrip is MenuStrip) ? 0 : 1) );
			}
			catch(Exception ex) { Console.WriteLine(ex); }
		}

		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e) {
			// Overrides whatever text colour the item carries, so every item's text is drawn in
			// menuItemTextColor.
			e.TextColor = this.menuItemTextColor;
			base.OnRenderItemText(e);
		}

		protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e) {
			e.ArrowColor = this.menuItemTextColor;
			base.OnRenderArrow(e);
		}

		/// <summary>
		/// The check mark is painted as a pressed-looking square: the image across the full
		/// ImageRectangle, a frame one pixel short in width and height, and the pressed fill inset
		/// by one pixel.
		/// </summary>
		protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e) {
			try {
				Rectangle rc = e.ImageRectangle;

				Rectangle rcb = rc;

				rc.Inflate(-1, -1);
				rcb.Width -= 1;
				rcb.Height -= 1;

				e.Graphics.DrawImage(menuItemImg, e.ImageRectangle);
				e.Graphics.DrawRectangle(toolStripForePen, rcb);
				e.Graphics.FillRectangle(menuItemPressedBrush, rc);
			}
			catch(Exception ex) { Console.WriteLine(ex); }
		}

		protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e) {
			base.OnRenderItemImage(e);
		}

		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e) {
			try {
				Rectangle rc = new Rectangle(0, 0, e.Item.Width, e.Item.Height);

				Rectangle rcb = rc;

				rc.Inflate(-1, -1);
				rcb.Width -= 1;
				rcb.Height -= 1;

				e.Graphics.DrawRectangle(toolStripForePen, rcb);

				rcb.Inflate(-1, -1);

				// A VIProperty whose Checked is true is drawn exactly like a pressed button, so
				// toggled properties stay highlighted.
				bool bChecked = (e.Item is VIProperty) && ((e.Item as VIProperty).Checked);

				if (e.Item.Selected || e.Item.Pressed || bChecked) {
					e.Graphics.DrawImage(menuItemImg, rc);

					if (e.Item.Pressed || bChecked) {
						e.Graphics.FillRectangle(menuItemPressedBrush, rc);
					}
					else {
						e.Graphics.DrawRectangle(menuItemForePen, rcb);
					}
				}
			}
			catch(Exception ex) { Console.WriteLine(ex); }
		}

		protected override void OnRenderItemBackground(ToolStripItemRenderEventArgs e) {
			base.OnRenderItemBackground(e);
		}

		protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e) {
			// Drop-down buttons share the plain button painting, including its always-drawn frame.
			OnRenderButtonBackground(e);
		}

		protected override void OnRenderGrip(ToolStripGripRenderEventArgs e) {
			base.OnRenderGrip(e);
		}

		protected override void OnRenderImageMargin(ToolStripRenderEventArgs e) {
			try {
				e.Graphics.DrawLine(toolStripSeparatorPen, e.AffectedBounds.Right, e.AffectedBounds.Top, e.AffectedBounds.Right, e.AffectedBounds.Bottom);
			}
			catch(Exception ex) { Console.WriteLine(ex); }
		}

		/// <summary>
		/// Left empty, so this renderer paints nothing behind a ToolStripPanel.
		/// </summary>
		protected override void OnRenderToolStripPanelBackground(ToolStripPanelRenderEventArgs e) {
		}

		protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e) {
			try {
				// A vertical separator is a line down the middle column. For a 6x20 item, it runs
				// from (3,0) to (3,20). A horizontal separator runs across the middle row, from
				// (0,h/2) to (w,h/2).
				e.Graphics.DrawLine(toolStripSeparatorPen, e.Vertical ? e.Item.Width / 2 : 0, !e.Vertical ? e.Item.Height / 2 : 0, e.Vertical ? e.Item.Width / 2 : e.Item.Width, !e.Vertical ? e.Item.Height / 2 : e.Item.Height);
			}
			catch(Exception ex) { Console.WriteLine(ex); }
		}

		protected override void OnRenderLabelBackground(ToolStripItemRenderEventArgs e) {
			base.OnRenderLabelBackground (e);
		}

		protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e) {
			try {
				Rectangle rc = new Rectangle(0, 0, e.Item.Width, e.Item.Height);

				Rectangle rcb = rc;

				// The content area is inset by 3 pixels and the frame by 2. For a 16x24 item, rc
				// is (3,3,10,18) and rcb is (2,2,11,19). If the item is 6 pixels wide or narrower,
				// rc.Width is not positive and nothing at all is drawn.
				rc.Inflate(-3, -3);
				rcb.Inflate(-2, -2);
				rcb.Width -= 1;
				rcb.Height -= 1;

				if (rc.Width > 0) {
					e.Graphics.DrawRectangle(toolStripForePen, rcb);

					rcb.Inflate(-1, -1);

					if (e.Item.Selected || e.Item.Pressed) {
						e.Graphics.DrawImage(menuItemImg, rc);

						if (e.Item.Pressed) {
							e.Graphics.FillRectangle(menuItemPressedBrush, rc);
						}
						else {
							e.Graphics.DrawRectangle(menuItemForePen, rcb);
						}
					}

					// The arrow glyph is drawn in every state, on top of any highlight.
					ControlPaint.DrawMenuGlyph(e.Graphics, rc, MenuGlyph.Arrow, this.menuItemTextColor, Color.Transparent);
				}
			}
			catch(Exception ex) { Console.WriteLine(ex); }
		}

		protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e) {
			base.OnRenderSplitButtonBackground (e);
		}

		protected override void OnRenderStatusStripSizingGrip(ToolStripRenderEventArgs e) {
			base.OnRenderStatusStripSizingGrip (e);
		}

		protected override void OnRenderToolStripContentPanelBackground(ToolStripContentPanelRenderEventArgs e) {
			base.OnRenderToolStripContentPanelBackground (e);
		}

		protected override void OnRenderToolStripStatusLabelBackground(ToolStripItemRenderEventArgs e) {
			base.OnRenderToolStripStatusLabelBackground (e);
		}

		/// <summary>
		/// Uses the same layering as the menu-item background, but takes state as flags instead of
		/// reading them from a ToolStripItem. When focused, it adds a focus rectangle over the full
		/// rc. That rectangle's colours switch to highlightTextColor on menuItemPressedColor while
		/// the item is selected.
		/// </summary>
		public override void DrawItemBackground(Graphics g, Rectangle rc, bool focused, bool selected, bool pressed) {
			try {
				Rectangle rci = rc;
				Rectangle rcb = rc;

				rci.Inflate(-1, -1);
				rcb.Width -= 1;
				rcb.Height -= 1;

				if (selected || pressed) {
					g.DrawRectangle(menuItemBorderPen, rcb);
					rcb.Inflate(-1, -1);
				}

				if (selected || pressed) {
					g.DrawImage(menuItemImg, rci);

					if (pressed) {
						g.FillRectangle(menuItemPressedBrush, rci);
					}
					else {
						g.DrawRectangle(menuItemForePen, rcb);
					}
				}
				if (focused) {
					ControlPaint.DrawFocusRectangle(g, rc, selected ? this.highlightTextColor : this.menuItemTextColor, selected ? this.menuItemPressedColor : this.toolStripBkgColor);
				}
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}
		#endregion
	}
}
