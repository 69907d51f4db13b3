/*
 * A panel that stacks its visible children top to bottom at their MinimumSize heights and scrolls
 * them by shifting the whole stack, with its own scroll bar strip at the right edge.
 * scrollPosition is zero or negative and is clamped so the stack's bottom never rises above the
 * panel's bottom. Each change relays out through the custom engine and repaints the bar. Dragging
 * the content moves it with the mouse; dragging in the bar moves it the opposite way, scaled by
 * content height over panel height. Each wheel notch steps 19 pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

namespace V.Forms
{
	public class VScrollPanel : Panel
	{
		/// <summary>
		/// Children are placed from DisplayRectangle.Top plus the scroll offset, at full width,
		/// with height forced to MinimumSize.Height. Returning false tells the parent no further
		/// layout is needed.
		/// </summary>
		public class VScrollPanelLayoutEngine : System.Windows.Forms.Layout.LayoutEngine
		{
			public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
			{
				try
				{
					Control parent = container as Control;
					if(parent != null)
					{
						Rectangle displayRect = parent.DisplayRectangle;
						int y = displayRect.Top;

						if(parent is VScrollPanel)
							y += (parent as VScrollPanel).scrollPosition;

						foreach(Control child in parent.Controls)
						{
							if(child.Visible)
							{
								child.Top		= y;
								child.Left		= displayRect.Left;
								child.Width		= displayRect.Width;
								child.Height	= child.MinimumSize.Height;

								y = child.Bottom;
								child.Invalidate();
							}
						}
					}
				}
				catch(Exception ex) { Console.Error.WriteLine(ex); }

				return false;
			}
		}

		#region Declarations

		protected VScrollPanelLayoutEngine	m_layoutEngine;
		protected int m_scrollPosition;
		protected int m_offset;
		protected bool m_hitScrollBar;
		
		#endregion
		#region Overrides

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			try
			{
				e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.backBrush, e.ClipRectangle);
				VToolStripRenderer.toolStripRenderer.DrawLogo(e.Graphics, this);
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.scrollBarBkgBrush, scrollBarRectangle);
				e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.scrollBarForeBrush, scrollBarVisibleRectangle);
			}
			catch(Exception ex) { Console.Error.WriteLine(ex); }
		}

		/// <summary>
		/// The hand cursor appears only when the content is taller than the panel.
		/// </summary>
		public void InitScrollMove(int y)
		{
			Cursor	= (scrollSize > Height)? Cursors.Hand: Cursors.Default; 
			m_offset = y;
		}

		public void ScrollMove(int y)
		{
			Cursor	= Cursors.Hand; 
			// Content follows the pointer: moving down 30 px raises scrollPosition by 30, then the
			// setter clamps it.
			scrollPosition += (y - m_offset);
			m_offset = y;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(!Focused)
				Focus();

			m_offset = e.Y;

			// Clicks at or right of the bar's left edge are bar drags. The result is stored for
			// OnMouseMove.
			if(m_hitScrollBar = (scrollBarRectangle.Left <= e.X))
				Cursor	= Cursors.Default;
			else
				InitScrollMove(e.Y);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(capture)
			{
				if(m_hitScrollBar)
				{
					// Thumb moves are scaled by content over panel height: with Height 200 and
					// scrollSize 600, dragging down 10 px lowers scrollPosition by 30. Math.Max
					// avoids dividing by a zero height.
					scrollPosition += (m_offset - e.Y) * scrollSize / Math.Max(Height, 1);
					m_offset = e.Y;
				}
				else
					ScrollMove(e.Y);
			}
			else
				Cursor = (scrollBarRectangle.Left <= e.X) || (scrollSize <= Height)? Cursors.Default: Cursors.Hand;
		}

		protected override void OnResize(EventArgs eventargs)
		{
			// Re-clamps the field directly after a size change, without the relayout the property
			// setter would trigger.
			m_scrollPosition = Math.Min(Math.Max(m_scrollPosition, Height - scrollSize), 0);
			base.OnResize(eventargs);
		}
		
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			scrollPosition += (e.Delta > 0? 19: -19);
		}
		
		#endregion
		#region Functionality

		public VScrollPanel()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			// At design time the default engine stays, so the designer lays children out normally.
			if(LicenseManager.UsageMode != LicenseUsageMode.Designtime)
				m_layoutEngine = new VScrollPanelLayoutEngine();
		}

		public override System.Windows.Forms.Layout.LayoutEngine LayoutEngine
		{
			get { return m_layoutEngine == null? base.LayoutEngine: m_layoutEngine; }
		}

		public override Rectangle DisplayRectangle
		{
			get
			{
				Rectangle displayRect = base.DisplayRectangle;
				// The bar width is reserved on the right, so laid-out children never cover the
				// bar.
				displayRect.Width = Math.Max(displayRect.Width - VToolStripRenderer.toolStripRenderer.scrollBarWidth, 0);
		
				return displayRect;
			}
		}

		[Browsable(false)]
		public virtual bool capture
		{
			get { return Capture; }
			set { }
		}

		[Browsable(false)]
		public virtual int scrollSize
		{
			get
			{
				int size = 0;
				try
				{
					foreach(Control child in Controls)
						if(child.Visible)
							size += child.MinimumSize.Height;
				}
				catch(Exception ex) { Console.Error.WriteLine(ex); }
				// At least 1, so the bar math never divides by zero on an empty panel.
				return Math.Max(size, 1);
			}
		}

		[Browsable(false)]
		public virtual int scrollPosition
		{
			get { return m_scrollPosition; }
			set
			{
				try
				{
					// The allowed range is Height - scrollSize to 0. With Height 200 and
					// scrollSize 600 that is -400 to 0. If the content is shorter than the panel,
					// the result is always 0.
					int sp = Math.Min(Math.Max(value, Height - scrollSize), 0);

					if(m_scrollPosition != sp)
					{
						m_scrollPosition = sp;

						PerformLayout();
						Invalidate(scrollBarRectangle);
						// Update repaints at once, so dragging gives immediate feedback.
						Update();
					}
				}
				catch(Exception ex) { Console.Error.WriteLine(ex); }
			}
		}

		[Browsable(false)]
		public Rectangle scrollBarRectangle
		{
			get
			{
				Rectangle r = DisplayRectangle;
				// The bar starts one pixel right of the display area and is one pixel narrower
				// than scrollBarWidth.
				r.X		= r.Right + 1;
				r.Width	= Math.Max(VToolStripRenderer.toolStripRenderer.scrollBarWidth - 1, 0);

				return r;
			}
		}

		[Browsable(false)]
		public Rectangle scrollBarVisibleRectangle
		{
			get
			{
				Rectangle r = scrollBarRectangle;
				try
				{
					r.Inflate(-1, -1);
					// The thumb height is the visible fraction of the bar, and Y is capped so the
					// thumb stays inside. For example, with Height 200, scrollSize 600 and a 198
					// px inner bar, the height is 67. At position -400, Y is 134 capped to 132.
					r.Height = Math.Min(r.Height * Height / scrollSize + 1, r.Height);
					r.Y = Math.Min(- scrollPosition * Height / scrollSize + 1, DisplayRectangle.Height - r.Height - 1);
				}
				catch(Exception ex) { Console.Error.WriteLine(ex); }

				return r;
			}
		}
		
		#endregion
	}
}
