/*
 * Builds a context menu of property editors from whatever the core library reports, keeps it in
 * step with the core and with the global teacher (recording and playback) object, and hands out
 * tagged IDs for its items. BuildProperties walks each wrapper's property list through VCoreAPI
 * and adds one hosted control per supported property type; RepositionItems then evens out their
 * column widths. Opening the menu calls hold_Begin and starts a 30 ms cursor-polling timer;
 * closing calls hold_Accept, stops the timer and hides every item. While the menu is visible, the
 * shared VToolStripRenderer.UpdateUI event drives _updateUI, which rebuilds the menu, refreshes
 * values or closes it according to core update flags. During playback, real mouse input is dropped
 * and only Teacher.MouseEventArgs passed in through Perform reach the handlers.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static V.Forms.Teacher;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace V.Forms
{
	public class VContextMenuStrip : ContextMenuStrip, VIPerformAction
	{
		protected VIPropertyWraper[] m_wrapers;
		protected Timer m_timer;
		protected bool m_movable;

		protected Point m_pt = Point.Empty;

		protected VItemIDConverter m_itemIdConverter;

		/// <summary>
		/// Subscribes to the static UpdateUI event; a static event keeps a reference to this menu,
		/// so Dispose must run to remove the handler.
		/// </summary>
		public VContextMenuStrip(VItemIDConverter itemIdConverter)
		{
			m_itemIdConverter = itemIdConverter;
			VToolStripRenderer.UpdateUI+=new System.EventHandler(_updateUI);
		}

		public VContextMenuStrip(bool movable, VItemIDConverter itemIdConverter)
		{
			m_movable = movable; m_itemIdConverter = itemIdConverter;
			VToolStripRenderer.UpdateUI+=new System.EventHandler(_updateUI);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				VToolStripRenderer.UpdateUI-=new System.EventHandler(_updateUI);
			}
			catch(System.Exception e)
			{
				System.Console.Error.WriteLine(e);
			}

			base.Dispose(disposing);
		}

		public bool movable { get { return m_movable; } }

		/// <summary>
		/// Returns a tag for an item of this menu or a control hosted in it, or 0 if it is neither.
		/// The hash code is masked to its low 56 bits and the top nibble is set to 0xA; a hash of
		/// 0x12345678 gives 0xA000000012345678, and a hash of -1 (0xFFFFFFFFFFFFFFFF once cast)
		/// gives 0xA0FFFFFFFFFFFFFF.
		/// </summary>
		public ulong ItemClassID(object item)
		{
			try
			{
				if(item!=null)
				{
					bool found = item is ToolStripItem && Items.Contains(item as ToolStripItem);
					if(!found)
					{
						foreach(ToolStripItem ti in Items)
						{
							found = ti is VToolStripControlHost && (ti as VToolStripControlHost).Control == item;
							if(found) break;
						}
					}
					if(found)
					{
						return ((ulong)item.GetHashCode() & 0x00FFFFFFFFFFFFFF) | 0xA000000000000000;
					}
				}
			}
			catch(System.Exception e)
			{
				System.Console.Error.WriteLine(e);
			}
			return 0;
		}

		/// <summary>
		/// Compares the given ID with the tag of each top-level item. A match on a
		/// VToolStripControlHost returns the hosted control rather than the host.
		/// </summary>
		public object FindItemByClassID(ulong classID)
		{
			try
			{
				foreach(ToolStripItem item in Items)
				{
					if(ItemClassID(item)==classID)
					{
						if(item is VToolStripControlHost)
						{
							return (item as VToolStripControlHost).Control;
						}
						return item;
					}
				}
			}
			catch(System.Exception e)
			{
				System.Console.Error.WriteLine(e);
			}
			return null;
		}

		/// <summary>
		/// Gives every hosted editor the widest text column and the widest value column found among
		/// them, so their labels and values line up. Every other item takes the width of the last
		/// host visited, or 0 if there is none.
		/// </summary>
		protected void RepositionItems()
		{
			try
			{
				int sizeXtext = 0;
				int sizeXvalue = 0;

				foreach(ToolStripItem item in Items)
				{
					if(item is VToolStripControlHost)
					{
						sizeXtext = System.Math.Max(sizeXtext, ((VToolStripControlHost)item).sizeXtext);
						sizeXvalue = System.Math.Max(sizeXvalue, ((VToolStripControlHost)item).sizeXvalue);
					}
				}

				int width = 0;

				foreach(ToolStripItem item in Items)
				{
					if(item is VToolStripControlHost)
					{
						((VToolStripControlHost)item).sizeXtext = sizeXtext;
						((VToolStripControlHost)item).sizeXvalue = sizeXvalue;
                        width = item.Width;
					}
				}

				foreach(ToolStripItem item in Items)
				{
					if(!(item is VToolStripControlHost))
					{
						item.Width = width;
					}
				}
			}
			catch(System.Exception e)
			{
				System.Console.Error.WriteLine(e);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Forces the shared renderer back in place if something has replaced it.
			if(Renderer!=VToolStripRenderer.toolStripRenderer)
			{
				Renderer = VToolStripRenderer.toolStripRenderer;
			}

			base.OnPaint(e);
		}
		/// <summary>
		/// Items added by text alone become VToolStripMenuItem objects; the shortcut manager is
		/// null when the top-level control is not a VShortcutManager.
		/// </summary>
		protected override ToolStripItem CreateDefaultItem(string text, Image image, EventHandler onClick)
		{
			return new VToolStripMenuItem(0, 0, text, null, null, TopLevelControl as VShortcutManager, image, onClick);
		}

		protected override void OnMove(System.EventArgs e)
		{
			base.OnMove(e);
			try {
			  // Repaints the menu and pushes a synchronous update to every open form, so the areas
			  // the menu moved off are redrawn at once.
			  Invalidate(invalidateChildren: true);
              foreach(Form form in Application.OpenForms) {
                form.Update(); }
              Update();
			} catch (System.Exception ex) {
			  System.Console.Error.WriteLine(ex);
			}
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// During playback only synthetic teacher events get through; events from the real
			// mouse return here without doing anything.
			if(teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))return;
			teacherGlobal.OnMouseDown(this, e);
			if(!Focused) Focus();
			base.OnMouseDown(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))return;
			teacherGlobal.OnMouseMove(this, e);
			base.OnMouseMove(e);
		}
		protected override void OnOpened(System.EventArgs e)
		{
			try
			{
				// hold_Begin here is matched by hold_Accept in OnClosing.
				VCoreAPI.hold_Begin();
				if(!teacherGlobal.playerActive)
				{
					// Polling is only needed while recording or idle, so no timer is created
					// during playback.
					if((m_timer = new Timer())!=null)
					{
						m_timer.Interval = 30; m_timer.Tick+=new System.EventHandler(_timer_Tick);
						m_timer.Enabled = true;
					}
				}
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
			// Runs after the timer setup so widths are settled before the base class shows the
			// menu.
			RepositionItems();
			base.OnOpened (e);
		}
		protected override void OnClosing(ToolStripDropDownClosingEventArgs e)
		{
			try
			{
				VCoreAPI.hold_Accept();
				if(m_timer!=null)
				{
					// Dropping the reference lets OnClosing run again without touching a stopped
					// timer.
					m_timer.Enabled = false; m_timer = null;
				}
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
			try
			{
				try
				{
					SuspendLayout();
	                // Hides every item under one layout suspension before the base class closes
	                // the menu.
	                foreach(ToolStripItem item in Items)
					{
						item.Visible = false;
					}
				}
				finally
				{
					ResumeLayout();
				}
            }
            catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}

			base.OnClosing (e);
		}
		protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
		{
			try {
              foreach(Form form in Application.OpenForms) {
                form.Update(); }
			} catch (System.Exception ex) {
			  System.Console.Error.WriteLine(ex);
			}
			// After the forms are repainted, the teacher is told the menu closed, and the tooltip
			// and keyboard hold taken for the menu are released.
			teacherGlobal.OnFormClose(this);
			VCoreAPI.SetToolTipText(this, null);
			VToolStripDropDownMenu.ReleaseKeyboard(this);
			base.OnClosed (e);
		}

		/// <summary>
		/// Replaces all items with editors for the given wrappers and keeps the wrappers for later
		/// rebuilds in _updateUI. Passing null leaves the menu empty.
		/// </summary>
		public void BuildProperties(params VIPropertyWraper[] wrapers)
		{
			try
			{
				try
				{
					SuspendLayout();
					// The old editors are disposed, so none is left alive to take the focus back; the one
					// under a pressed button goes with the menu, so Mono hands it the button's release.
					foreach(ToolStripItem item in new System.Collections.ArrayList(Items))
						if(item is ToolStripControlHost && ((ToolStripControlHost)item).Control.Capture) Disposed += delegate { item.Dispose(); };
						else item.Dispose();
					Items.Clear();
					if((m_wrapers=wrapers)!=null)
					{
						foreach(VIPropertyWraper wraper in m_wrapers)
						{
							// For each wrapper, props_First and props_Next step through its
							// properties in the mode the wrapper names; a zero from props_First
							// skips that wrapper.
							if(VCoreAPI.props_First(wraper.mode)!=0) do {
							  try {
								IntPtr pName = IntPtr.Zero, pInfo = IntPtr.Zero, pTag = IntPtr.Zero;
								int iFlags = 0, iData = 0, iType = 0; ulong id = 0;
								int w = 0, h = 0;
								if(VCoreAPI.props_Info(wraper.mode, out id, out w, out h, 1, out pName, out pInfo, out pTag, out iFlags, out iData, out iType)!=0) {
								  // A positive height becomes the editor's size hint; zero or less
								  // passes -1.
								  int iSizeX = h > 0 ? h : -1;
								// The type code picks the editor: 5 button, 4 check button, 1 or 2
								// slider, 0 color picker, 8 choice. Any other code adds nothing,
								// and a failure on one property is logged without stopping the
								// rest.
								if(iType == 5) { Items.Add(new VToolStripControlHost(new VToolButtonControl(id, w, wraper, iFlags, iData, Marshal.PtrToStringAuto(pInfo), Marshal.PtrToStringAuto(pTag), iSizeX, 0))); }
								if(iType == 4) { Items.Add(new VToolStripControlHost(new VCheckButtonControl(id, w, wraper, iFlags, iData, Marshal.PtrToStringAuto(pInfo), Marshal.PtrToStringAuto(pTag), iSizeX, 0))); }
								if(iType == 1 || iType == 2) { Items.Add(new VToolStripControlHost(new VSliderControl(id, w, wraper, iFlags, iData, Marshal.PtrToStringAuto(pInfo), Marshal.PtrToStringAuto(pTag), iSizeX, 0))); }
								if(iType == 0) { Items.Add(new VToolStripControlHost(new VColorPickerControl(id, w, wraper, iFlags, iData, Marshal.PtrToStringAuto(pInfo), Marshal.PtrToStringAuto(pTag), iSizeX, 0, false))); }
								if(iType == 8) { Items.Add(new VToolStripControlHost(new VChoiceControl(id, w, wraper, iFlags, iData, Marshal.PtrToStringAuto(pInfo), Marshal.PtrToStringAuto(pTag), iSizeX, 0))); }
								}
							  }
							  catch(System.Exception ex)
							  {
								System.Console.Error.WriteLine(ex);
							  }
							} while(VCoreAPI.props_Next(wraper.mode)!=0);
						}
					}
				}
				finally
				{
					ResumeLayout();
				}
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// <summary>
		/// Runs on every UpdateUI raise but does nothing while the menu has no handle or is hidden.
		/// </summary>
		private void _updateUI(System.Object sender, System.EventArgs e)
		{
			try
			{
				if(!IsHandleCreated || !Visible)
				{
					return;
				}
				int n = VCoreAPI.core_UpdateFlag(0);
				// With wrappers, the menu is rebuilt from scratch. Without wrappers, item IDs are
				// refreshed through the converter, or the menu closes when there is no converter.
				if((n & 0x2008) != 0)
				{
					if(m_wrapers!=null)
					{
						// Remembers the focused editor's hash code, vertical position, state and
						// mouse capture so they can be restored after the rebuild.
						int nHashCode = 0, ty = 0; object state = null;
						bool hc = false;
						foreach(ToolStripItem item in Items)
						{
							VToolStripControlHost ci = item as VToolStripControlHost;
							if(ci!=null && ci.Control!=null && ci.Control.Focused)
							{
								nHashCode = item.GetHashCode(); ty = ci.Bounds.Y;
                                state = ci.State; hc = ci.Control.Capture;
								break;
							}
						}
						try
						{
							SuspendLayout();
							BuildProperties(m_wrapers);
							foreach(ToolStripItem item in Items)
							{
								VToolStripControlHost ci = item as VToolStripControlHost;
								if(ci!=null && ci.Control!=null && item.GetHashCode()==nHashCode)
								{
									ci.State = state; break;
								}
							}
							RepositionItems(); Focus();
						}
						finally
						{
							ResumeLayout();
						}
						foreach(ToolStripItem item in Items)
						{
							VToolStripControlHost ci = item as VToolStripControlHost;
							if(ci!=null && ci.Control!=null && item.GetHashCode()==nHashCode)
							{
                                ci.Control.Focus();
								ty -= ci.Bounds.Y; ci.Control.Capture=hc; break;
							}
						}
						// Moves the menu by the focused item's shift so that item stays at the
						// same screen place; if it moved from Y 40 to Y 64, ty is -24 and the menu
						// goes up 24 pixels.
						if(ty!=0) Top+=ty;
					}
					else
					{
						if(m_itemIdConverter!=null)
						{
							foreach(ToolStripItem item in Items)
							{
								object obj = m_itemIdConverter.IDtoItem(item.Tag as string);
								if(item is VIProperty)
								{
									(item as VIProperty).classID = m_itemIdConverter.ClassID(obj);
									(item as VIProperty).propID = m_itemIdConverter.PropID(obj);
								}
							}
						}
						else Close();
					}
				}
				else if((n & 0x8020) != 0)
				{
					// Without a rebuild, these flags only make each property item re-read its
					// value.
					foreach(ToolStripItem item in Items)
					{
						if(item is VIProperty)
						{
							(item as VIProperty).UpdateValue();
						}
					}
				}

				if((n & 0x40000000) != 0)
				{
					// Shown through the main window: a tooltip needs a control inside a form, and
					// the menu is a window of its own.
					VCoreAPI.SetToolTipText(VCoreAPI.topControl, VCoreAPI.EvalParamsString(Marshal.PtrToStringAuto(VCoreAPI.wnd_ToolTipText())));
				}

				// Checked last, so the other updates above are applied before the menu closes.
				if((n & 0x200) != 0)
				{
					Close();
				}
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		private void _timer_Tick(System.Object sender, System.EventArgs e)
		{
			try
			{
				if(!IsHandleCreated || !Visible)
				{
					return;
				}

				// While the teacher is active, a check runs only when the cursor has moved since
				// the last tick; otherwise it runs on every tick.
				if(!teacherGlobal.active || Cursor.Position!=m_pt)
				{
					Point pt = PointToClient(m_pt = Cursor.Position);
					
					// Only positions outside the menu matter here. They go to a core window found
					// by a fixed ID when the top control provides one, and otherwise to the
					// teacher as a non-client hover.
					if(!ClientRectangle.Contains(pt))
					{
							if(VCoreAPI.topControl is VITeacherDoc)
							{
								VCoreWnd sq = (VCoreAPI.topControl as VITeacherDoc).IDtoControl(9223372036854775810) as VCoreWnd;
							
								if(sq!=null)
								{
									sq.OnMouseMoveNA(sq.PointToClient(m_pt));
									return;
								}
							}

                            teacherGlobal.OnNcOver(this, pt);
						}
				}
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// <summary>
		/// Replays a teacher action: the real cursor is moved to the event's point before the
		/// matching handler runs. MouseUp is ignored, and FormClose closes the menu.
		/// </summary>
		public void Perform(ActionType actionType, System.EventArgs e)
		{
			if(e is Teacher.MouseEventArgs)
			{
				Teacher.MouseEventArgs ea = e as Teacher.MouseEventArgs;
				if(ea!=null)
				{
					Cursor.Position = PointToScreen(new Point(ea.X, ea.Y));
				}

				switch(actionType)
				{
				case ActionType.MouseUp: break;
				case ActionType.MouseDown:
					OnMouseDown(ea);
					break;
				case ActionType.MouseMove:
					OnMouseMove(ea);
					break;
				case ActionType.NcOver:
					Cursor = Cursors.Default;
					break;
				default:
					break;
				}
			}

			if(e is FormEventArgs)
			{
				switch(actionType)
				{
				case ActionType.FormClose: Close(); break;
				default: break;
				}
			}
		}
	}
}
