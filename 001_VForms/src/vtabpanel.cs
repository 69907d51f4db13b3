/*
 * Lays out a panel's children like an accordion: the pressed child fills the leftover height,
 * earlier visible children stack from the top and later ones stack from the bottom, each at its
 * minimum height. The custom layout engine is used only outside the designer. Setting
 * pressedControl triggers a new layout and repaint.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.ComponentModel;

namespace V.Forms
{
	public class VTabPanel : Panel
	{
		protected VTabPanelLayoutEngine m_layoutEngine;
		protected Control m_pressedControl;

		public VTabPanel()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			// At design time the engine stays null, so LayoutEngine returns the base engine.
			if (LicenseManager.UsageMode != LicenseUsageMode.Designtime) m_layoutEngine = new VTabPanelLayoutEngine(); //m_layoutEngine == null
		}

		public override LayoutEngine LayoutEngine { get { return m_layoutEngine != null ? m_layoutEngine : base.LayoutEngine; } }

		[Browsable(false)]
		public Control pressedControl
		{
			get
			{
				// With nothing pressed, the first child counts as pressed.
				try { return m_pressedControl != null ? m_pressedControl : (Controls.Count > 0 ? Controls[0] : null); }
				catch (Exception ex) { Console.Error.WriteLine(ex); }
				return null;
			}
			set
			{
				try
				{
					// The comparison goes through the getter, so pressing the first child while
					// none is set changes nothing.
					if (pressedControl == value) return;
					m_pressedControl = value;
					PerformLayout();
					Refresh();
				}
				catch (Exception ex) { Console.Error.WriteLine(ex); }
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			try
			{
				e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.backBrush, e.ClipRectangle);
				VToolStripRenderer.toolStripRenderer.DrawLogo(e.Graphics, this);
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
		}

		public class VTabPanelLayoutEngine : LayoutEngine
		{
			public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
			{
				try
				{
					VTabPanel tp = container as VTabPanel;
					if (tp != null)
					{
						Control p = tp.pressedControl;
						System.Drawing.Rectangle displayRect = tp.DisplayRectangle;
						int pos = displayRect.Top;
						int i, j;
						// Stops at the pressed child; pos ends at the bottom of the last child
						// stacked from the top.
						for (i = 0; i < tp.Controls.Count; ++i) //上側を配置．
						{
							Control c = tp.Controls[i];
							if (c.Visible)
							{
								if (c == p) break;
								c.Width = displayRect.Width;
								c.Height = c.MinimumSize.Height;
								c.Top = pos;
								c.Left = displayRect.Left;
								pos = c.Bottom;
							}
						}
						if (p != null) //下側を配置．
						{
							// Children after the pressed one are stacked upward from one pixel
							// below the display area.
							int pos2 = displayRect.Bottom + 1;
							for (j = tp.Controls.Count - 1; j > -1; --j)
							{
								Control c = tp.Controls[j];
								if (c.Visible)
								{
									c.Width = displayRect.Width;
									c.Left = displayRect.Left;
									if (c == p)
									{
										// The pressed child takes the gap, but never less than its
										// minimum height. Example: top stack ends at 60 and the
										// bottom stack starts at 240, so its height is 240 - 60 -
										// 1 = 179.
										c.Height = Math.Max(pos2 - pos - 1, c.MinimumSize.Height);
										c.Top = pos;
										break;
									}
									c.Height = c.MinimumSize.Height;
									c.Top = pos2 - c.Height;
									pos2 = c.Top;
								}
							}
						}
					}
				}
				catch (Exception ex) { Console.Error.WriteLine(ex); }
				// Returning false means the parent is not asked to lay out again.
				return false;
			}
		}
	}
}
