/*
 * Builds a menu strip from a core tool table. Add splits a "::" path into submenu names, reuses or
 * creates each submenu level and inserts the tool item, with separators chosen by its tool flags.
 * A static renderer UpdateUI event triggers a recursive refresh of leaf items' check state when
 * the core update flags match toolsUpdateFlag. Items are found by classID with a depth-first
 * search. Mouse and drag events go to the teacher recorder, and live input is ignored during
 * playback.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace V.Forms
{
	public class VMenuStrip : MenuStrip, Teacher.VIPerformAction
	{
		protected VCoreAPI.UpdateFlag m_toolsUpdateFlag = VCoreAPI.UpdateFlag.tools;
		public VMenuStrip()
		{
			Padding = new Padding(2, 2, 2, 0);
			// The handler is on a static event, so Dispose removes it; otherwise the event would
			// keep the strip referenced.
			VToolStripRenderer.UpdateUI += _updateUI;
			AllowDrop = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) VToolStripRenderer.UpdateUI -= _updateUI;
			base.Dispose(disposing);
		}

		public VCoreAPI.UpdateFlag toolsUpdateFlag
		{
			get { return m_toolsUpdateFlag; }
			set { m_toolsUpdateFlag = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The shared renderer is reapplied at paint time in case the Renderer was replaced.
			if (Renderer != VToolStripRenderer.toolStripRenderer) Renderer = VToolStripRenderer.toolStripRenderer;
			base.OnPaint(e);
		}

		protected override ToolStripItem CreateDefaultItem(string text, System.Drawing.Image image, EventHandler onClick)
		{
			// Items added by text become VToolStripMenuItem, with the top-level control as
			// shortcut manager, or null when it is not one.
			return new VToolStripMenuItem(0, 0, text, null, null, TopLevelControl as VShortcutManager, image, onClick);
		}

		protected ToolStripItem FindItemByClassID(ToolStripItemCollection items, ulong classID)
		{
			try
			{
				foreach (ToolStripItem i in items)
				{
					// Depth-first in item order; the first match at any depth is returned.
					if (i is VIProperty && (i as VIProperty).classID == classID) return i;
					else if (i is ToolStripDropDownItem && (i as ToolStripDropDownItem).DropDown != null)
					{
						ToolStripItem iFind = FindItemByClassID((i as ToolStripDropDownItem).DropDown.Items, classID);
						if (iFind != null) return iFind;
					}
				}
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
			return null;
		}

		public ToolStripItem FindItemByClassID(ulong classID) { return FindItemByClassID(Items, classID); }

		protected void UpdateItems(ToolStripItemCollection items)
		{
			try
			{
				foreach (ToolStripItem i in items)
				{
					try
					{
						ToolStripDropDownItem ddi = i as ToolStripDropDownItem;
						// Items with children are only descended into; only leaf VIProperty items
						// get UpdateCheck. The inner try keeps one failing item from stopping the
						// rest.
						if (ddi != null && ddi.HasDropDownItems) UpdateItems(ddi.DropDown.Items);
						else if (i is VIProperty) (i as VIProperty).UpdateCheck();
					}
					catch (Exception ex) { Console.Error.WriteLine(ex); }
				}
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
		}

		public void UpdateItems() { UpdateItems(Items); }

		protected void Add(string[] path, string[] pathLocalized, ToolStripItem item)
		{
			try
			{
				if (path == null || item == null) return;
				// When the localized path is missing or has a different number of parts, the raw
				// names are shown.
				if (pathLocalized == null || pathLocalized.Length != path.Length) pathLocalized = path;
				ToolStripItemCollection iic = Items;
				for (int i = 0; i < path.Length; i++)
				{
					ToolStripMenuItem msi = null;
					// Levels are matched by displayed text; a match that is not a
					// ToolStripMenuItem leaves msi null, so a new submenu is added.
					foreach (ToolStripItem j in iic) { if (j.Text == pathLocalized[i]) { msi = j as ToolStripMenuItem; break; } }
					// The new submenu's classID keeps the 0x90 top bits and takes its lower 56
					// bits from the hash of the unlocalized name.
					if (msi == null) iic.Add(msi = new VToolStripMenuItem(0x9000000000000000 | (ulong)path[i].GetHashCode() & 0x00ffffffffffffff, 0, pathLocalized[i], null, null, null));
					if (msi != null) iic = msi.DropDown.Items;
				}
				if (item is VIProperty)
				{
					(item as VIProperty).classID |= 0x9000000000000000;
					int flags = VCoreAPI.tools_Flags((item as VIProperty).classID & 0x00ffffffffffffff);
					if ((flags & 0x40) != 0) iic.Add(new VToolStripSeparator());
					iic.Add(item);
					if ((flags & 0x80) != 0) iic.Add(new VToolStripSeparator());
				}
				else iic.Add(item);
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
		}

		public void Add(string path, string pathLocalized, ToolStripItem item)
		{
			try
			{
				if (path != null)
				{
					// "File::Export::" yields two parts, because empty entries are dropped.
					string[] ps = path.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
					string[] pls = pathLocalized != null ? pathLocalized.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries) : null;
					Add(ps, pls, item);
				}
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
		}

		public void Add(int tool)
		{
			try
			{
				// The path comes from a native string pointer; a null path adds nothing.
				string path = Marshal.PtrToStringAuto(VCoreAPI.tools_MenuPath(tool));
				string pathLocalized = Language.languageGlobal.GetMenuItem(Marshal.PtrToStringAuto(VCoreAPI.tools_MenuPathLangID(tool)), path);
				if (path != null)
				{
					VToolStripMenuItem msei = new VToolStripMenuItem(tool, TopLevelControl as VShortcutManager);
					if (msei != null) Add(path, pathLocalized, msei);
				}
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
		}

		protected override void OnItemClicked(ToolStripItemClickedEventArgs e)
		{
			VCoreAPI.quickMenu = null;
			if (!Focused) Focus();
			base.OnItemClicked(e);
		}

		protected override void OnClick(EventArgs e)
		{
			VCoreAPI.quickMenu = null;
			if (!Focused) Focus();
			base.OnClick(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			Teacher.teacherGlobal.OnMouseMove(this, e);
			base.OnMouseMove(e);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
			try
			{
				Point p = PointToClient(new Point(e.X, e.Y));
				Teacher.teacherGlobal.OnDragOver(this, new DragEventArgs(e.Data, e.KeyState, p.X, p.Y, e.AllowedEffect, e.Effect));
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
			base.OnDragOver(e);
		}

		private void _updateUI(object sender, EventArgs e)
		{
			try
			{
				if (!IsHandleCreated || !Visible) return;
				// Skipped while there is no handle or the strip is hidden; otherwise the items
				// refresh only when the core flags share a bit with toolsUpdateFlag.
				if (((int)VCoreAPI.core_UpdateFlag(0) & (int)toolsUpdateFlag) != 0) UpdateItems();
			}
			catch (Exception ex) { Console.Error.WriteLine(ex); }
		}

		//V.Teacher.VIPerformAction インタフェース関数//////////////////////////////
		public void Perform(Teacher.ActionType actionType, EventArgs e)
		{
			if (actionType == Teacher.ActionType.Reset)
			{
				// Reset is forwarded to top-level items only, not to submenu items.
				foreach (ToolStripItem i in this.Items) { if (i is Teacher.VIPerformAction) (i as Teacher.VIPerformAction).Perform(actionType, e); }
				this.Cursor = Cursors.Default;
				return;
			}
			if (e is Teacher.MouseEventArgs)
			{
				Teacher.MouseEventArgs me = e as Teacher.MouseEventArgs;
				// A replayed drag shows the No cursor, and other replayed actions show the default
				// cursor.
				this.Cursor = actionType == Teacher.ActionType.DragOver ? Cursors.No : Cursors.Default;
				if (me != null) Cursor.Position = this.PointToScreen(new Point(me.X, me.Y));
			}
		}
	}
}
