/*
 * Lists the subtypes reported by VCoreAPI in a toolbar drop-down, and the button shows the image
 * and description of the current level. UpdateItems reconciles the menu with the core's list and
 * runs again when the global UpdateUI event fires with the value-8 bit of the core update flag
 * set. Clicking an item sets that level through VCoreAPI and raises UpdateUI. While Teacher's
 * player is active, only Teacher's own event types are handled, Selected comes from m_selected,
 * and Perform replays moves and opens or closes the menu.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using static V.Forms.Teacher;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace V.Forms
{
	public class VSubTypesDropDownButton : ToolStripDropDownButton, VIProperty, VIPerformAction
	{
		protected ulong m_cid, m_gid;
		protected string m_desc = String.Empty;
		protected bool m_selected;

		public VSubTypesDropDownButton (ulong cid, ulong gid)
		{
			m_cid = cid;
			m_gid = gid;

			this.Margin = new Padding (0, 1, 1, 1);
			this.AutoToolTip = false;

			// Subscribes to a static event, which Dispose undoes so the static handler list no
			// longer references this button.
			VToolStripRenderer.UpdateUI += new EventHandler (_updateUI);
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing)
				VToolStripRenderer.UpdateUI -= new EventHandler (_updateUI);
			base.Dispose (disposing);
		}

		public override bool Selected {
			get {
				// Outside playback the normal hover state is used; during playback only Perform's
				// MouseEnter, MouseLeave and Reset actions change it.
				if (!teacherGlobal.playerActive)
					return base.Selected;
				return m_selected;
			}
		}

		protected override ToolStripDropDown CreateDefaultDropDown ()
		{
			return new VToolStripDropDownMenu { OwnerItem = this };
		}

		protected override void OnMouseDown (MouseEventArgs e)
		{
			// Check if not repeated
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			// Invoke
			Teacher.teacherGlobal.OnMouseDown (this, e);

			// Process event
			base.OnMouseDown (e);
		}

		protected override void OnMouseMove (MouseEventArgs e)
		{
			// Check if not repeated
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			// Invoke
			Teacher.teacherGlobal.OnMouseMove (this, e);

			// Process event
			base.OnMouseMove (e);
		}

		protected override void OnMouseUp (MouseEventArgs e)
		{
			// Check if not repeated
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			// Invoke
			Teacher.teacherGlobal.OnMouseUp (this, e);

			// Process event
			base.OnMouseUp (e);
		}

		protected override void OnMouseEnter (EventArgs e)
		{
			// Invoke
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;
			try {
				// The cursor is converted to the owner's client coordinates and then made relative
				// to this item's bounds, which Perform reverses when replaying.
				Point mouse = this.Parent.PointToClient (Cursor.Position);
				mouse.X = mouse.X - this.Bounds.X;
				mouse.Y = mouse.Y - this.Bounds.Y;
				Teacher.teacherGlobal.OnMouseEnter (this, new MouseEventArgs (MouseButtons.None, 0, mouse.X, mouse.Y, 0));
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}

			// Process event
			base.OnMouseEnter (e);
			VCoreAPI.statusBarText = description;
			// Hover opens the menu only when the item is not in the overflow, playback and design
			// time are off, and the owning form is the active one.
			if (this.Placement == ToolStripItemPlacement.Overflow)
				return;
			if (teacherGlobal.playerActive)
				return;
			if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
				return;
			if (this.Owner.TopLevelControl == Form.ActiveForm)
				this.ShowDropDown ();
		}

		protected override void OnMouseLeave (EventArgs e)
		{
			// Invoke
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;
			try {
				Point mouse = this.Parent.PointToClient (Cursor.Position);
				mouse.X = mouse.X - this.Bounds.X;
				mouse.Y = mouse.Y - this.Bounds.Y;
				Teacher.teacherGlobal.OnMouseLeave (this, new MouseEventArgs (MouseButtons.None, 0, mouse.X, mouse.Y, 0));
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}

			// Process event
			base.OnMouseLeave (e);
			VCoreAPI.statusBarText = string.Empty;
			if (teacherGlobal.playerActive)
				return;
			if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
				return;
			try {
				// Leaving the button toward its open menu keeps the menu open; it is hidden only
				// when the cursor is outside the menu's client area.
				if (this.DropDown != null && this.DropDown.Visible) {
					if (this.DropDown.ClientRectangle.Contains (this.DropDown.PointToClient (Cursor.Position)))
						return;
					this.HideDropDown ();
				}
			}
			catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		/// <summary>
		/// Reconciles the menu by mark and sweep: every int tag is negated to mark its item stale.
		/// Each subtype either finds its item by translated text and absolute index or gets a new
		/// one, and its tag is reset to the positive index. Items left negative are hidden; an
		/// index-0 item stays 0 when negated, so this pass never hides it. The owner's layout is
		/// resumed even if an exception escapes.
		/// </summary>
		public void UpdateItems (Control parent)
		{
			try {
				// Suspend layout
				if (this.Owner != null)
					this.Owner.SuspendLayout ();

				// Prepare items
				foreach (ToolStripItem item in this.DropDown.Items)
					if (item.Tag is int)
						item.Tag = -Math.Abs ((int)item.Tag);

				// Add new subtypes
				int level = VCoreAPI.subtypes_GetLevel ();
				// The walk runs while subtypes_First and then subtypes_Next return nonzero; errors
				// are caught per entry, so one bad entry does not stop the rest.
				if (VCoreAPI.subtypes_First () != 0)
					do
						try {
							IntPtr img = IntPtr.Zero, name = IntPtr.Zero, langID = IntPtr.Zero, data = IntPtr.Zero;
							int index = 0;
							if (VCoreAPI.subtypes_Info (out img, out name, out langID, out data, out index) != 0) {
								string name_ = Language.languageGlobal.GetMenuItem (Marshal.PtrToStringAuto (langID), Marshal.PtrToStringAuto (name));

								// Find existing item
								VToolStripMenuItem item = null;
								foreach (VToolStripMenuItem subitem in this.DropDown.Items) {
									if (name_ != subitem.Text)
										continue;
									if (!(subitem.Tag is int) || index != Math.Abs ((int)subitem.Tag))
										continue;
									item = subitem;
									break;
								}

								// Add missing new item
								if (item == null) {
									// Get image
									Image imgObj;
									// A missing image name gives no image, and a failed load falls
									// back to the bundled none resource.
									string imgName = Marshal.PtrToStringAuto (img);
									try {
										if (imgName != null)
											imgObj = VToolStripRenderer.ImageFromFile (Path.Combine (Path.GetDirectoryName (Application.ExecutablePath), imgName));
										else
											imgObj = null;
									} catch (Exception exception) {
										Console.Error.WriteLine (exception);
										imgObj = Forms.Properties.Resources.none;
									}

									// Prepare item
									if ((item = new VToolStripMenuItem (this.groupID | (ulong)index, this.groupID, name_, null, Marshal.PtrToStringAuto (data), parent != null ? parent.TopLevelControl as VShortcutManager : null, imgObj, _item_Click)) != null)
										this.DropDown.Items.Add (item);
								}

								// Finalize
								if (item != null)
									if (((item.Tag = index) as int? ?? -1) == level) {
										// Writing the tag restores it to the non-negative index.
										// When that index equals the core's current level, the
										// button takes over the item's class ID, description and
										// image; an item made for group 0x100 and index 3 carries
										// class ID 0x103. Image scaling is None with an image and
										// SizeToFit without one.
										classID = item.classID;
										description = item.description;
										this.ImageScaling = ((this.Image = item.Image) != null ? ToolStripItemImageScaling.None : ToolStripItemImageScaling.SizeToFit);
									}
							}
						} catch (Exception exception) {
							Console.Error.WriteLine (exception);
						} while (VCoreAPI.subtypes_Next () != 0);

				// Finalize items
				foreach (ToolStripItem item in this.DropDown.Items)
					if (item.Tag is int)
						item.Visible = (int)item.Tag >= 0;
			} finally {
				if (this.Owner != null)
					this.Owner.ResumeLayout ();
			}
		}

		private void _updateUI (object sender, EventArgs e)
		{
			try {
				// The menu is rebuilt only when the value-8 bit is set in core_UpdateFlag(0);
				// other UpdateUI events leave it untouched.
				if ((VCoreAPI.core_UpdateFlag (0) & 8) != 0)
					this.UpdateItems (this.Parent);
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		private void _item_Click (object sender, EventArgs e)
		{
			try {
				VToolStripMenuItem item = sender as VToolStripMenuItem;
				if (item != null && item.Tag is int) {
					// The absolute value of the tag is sent, so an item still marked stale selects
					// the same index.
					VCoreAPI.subtypes_SetLevel (Math.Abs ((int)item.Tag));
					VToolStripRenderer.OnUpdateUI ();
				}
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		public ulong classID {
			get { return this.m_cid; }
			set { this.m_cid = value; }
		}

		public ulong groupID {
			get { return this.m_gid; }
			set { this.m_gid = value; }
		}

		/// <summary>
		/// Fixed values of the property interface; the setters discard what they are given.
		/// </summary>
		public int propID {
			get { return 0; }
			set { }
		}

		public int propType {
			get { return 1000; }
			set { }
		}

		public bool Checked {
			get { return false; }
			set { }
		}

		public string description {
			get { return this.m_desc; }
			set { this.m_desc = value; }
		}

		public void UpdateValue ()
		{
		}

		public bool UpdateCheck ()
		{
			return false;
		}

		public void Perform (ActionType actionType, EventArgs e)
		{
			// Reset clears the replayed hover, resets every replay-capable item and hides an open
			// menu.
			if (actionType == ActionType.Reset) {
				this.m_selected = false;
				if (this.DropDown != null) {
					foreach (ToolStripItem item in this.DropDown.Items)
						if (item is VIPerformAction)
							(item as VIPerformAction).Perform (actionType, e);
					if (this.DropDown.Visible) {
						this.HideDropDown ();
						return;
					}
				}
			} else {
				if (e is Teacher.MouseEventArgs) {
					Teacher.MouseEventArgs me = e as Teacher.MouseEventArgs;
					// Recorded positions are relative to this item's bounds, so Bounds is added
					// back before converting to screen coordinates.
					if (this.Parent != null)
						Cursor.Position = this.Parent.PointToScreen (new Point (this.Bounds.X + me.X, this.Bounds.Y + me.Y));
					switch (actionType) {
					case ActionType.MouseDown :
						this.OnMouseDown (me);
						break;
					case ActionType.MouseMove :
						this.OnMouseMove (me);
						break;
					case ActionType.MouseUp :
						this.OnMouseUp (me);
						break;
					case ActionType.MouseEnter :
						this.m_selected = true;
						this.Invalidate ();
						break;
					case ActionType.MouseLeave :
						this.m_selected = false;
						this.Invalidate ();
						break;
					}
				}
				if (e is FormEventArgs) {
					switch (actionType) {
					// Opening resets every replay-capable item before the menu is shown.
					case ActionType.FormOpen :
						if (this.DropDown != null && !this.DropDown.Visible) {
							foreach (ToolStripItem item in this.DropDown.Items)
								if (item is VIPerformAction)
									(item as VIPerformAction).Perform (ActionType.Reset, EventArgs.Empty);
							this.ShowDropDown ();
						}
						break;
					case ActionType.FormClose :
						if (this.DropDown != null && this.DropDown.Visible)
							this.HideDropDown ();
						break;
					}
				}
			}
		}
	}
}
