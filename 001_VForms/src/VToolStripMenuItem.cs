/*
 * A menu item bound to a VCoreAPI tool by class ID, built either from the tool table by index or
 * from explicit text, shortcut and image. Its mouse input is reported to Teacher.teacherGlobal,
 * and while playerActive is set only replayed events arriving through Perform drive it. A click
 * passes through OnClick into ToolClick, which by tool type clicks the tool, opens a file dialog
 * or opens a save dialog before Click handlers run. UpdateCheck sets Checked from the group ID or
 * the tool flags, and hovering puts description on the status bar.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;

namespace V.Forms
{
    public class VToolStripMenuItem : ToolStripMenuItem, VIProperty, Teacher.VIPerformAction, VIShortcut
    {
        /// <summary>
        /// Tool class ID; the top byte is masked off before it is passed to VCoreAPI tool calls.
        /// </summary>
        protected UInt64 m_cid = 0;
        protected UInt64 m_gid = 0;
        /// <summary>
        /// Replay hover state, set by Perform on MouseEnter and MouseLeave; Selected returns it
        /// while playerActive is set.
        /// </summary>
        protected bool m_selected;
        /// <summary>
        /// Stays userbutton when the item is not built from a tool entry, which makes UpdateCheck
        /// compare class and group IDs.
        /// </summary>
        protected VCoreAPI.ToolType m_tooltype = VCoreAPI.ToolType.userbutton;
        /// <summary>
        /// Status-bar text, set on hover and cleared on leave.
        /// </summary>
        protected string m_desc = string.Empty;

        public VToolStripMenuItem() : base() 
        {
            Margin = new Padding(0, 0, 1, 1);
        }
        /// <summary>
        /// Reads everything from the tool table at index tool; any failure is logged and leaves the
        /// item partly set up.
        /// </summary>
        public VToolStripMenuItem(int tool, VShortcutManager sman)
        {
            Margin = new Padding(0, 0, 1, 1);
            try
            {
                m_cid = VCoreAPI.tools_ClassID(tool);
                m_gid = VCoreAPI.tools_GroupID(tool);
                m_tooltype = (VCoreAPI.ToolType)VCoreAPI.tools_Type(tool);
                // langID is kept for the tooltip lookup at the end of the constructor.
                string langID = Marshal.PtrToStringAuto(VCoreAPI.tools_TextLangID(tool));
                Text = Language.languageGlobal.GetMenuItem(langID, Marshal.PtrToStringAuto(VCoreAPI.tools_Text(tool)));
                string sIcon = Marshal.PtrToStringAuto(VCoreAPI.tools_IconPath(tool));
                // PtrToStringAuto gives null for a null pointer, so a tool with no icon path gets
                // no image.
                if (sIcon != null)
                {
                    Image img = null;
                    // The icon path is relative to the executable's directory; a load failure
                    // falls back to Resources.none.
                    try { img = VToolStripRenderer.ImageFromFile(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), sIcon)); }
                    catch (Exception e) { Console.Error.WriteLine(e); img = V.Forms.Properties.Resources.none; }
                    // Assigns Image and picks the scaling in one step: None keeps a loaded image
                    // at its native size.
                    ImageScaling = (Image = img) != null ? ToolStripItemImageScaling.None : ToolStripItemImageScaling.SizeToFit;
                }
                if (sman != null)
                {
                    string langShc = Marshal.PtrToStringAuto(VCoreAPI.tools_Shortcut(tool));
                    // RegisterShortcut returns the text shown beside the item.
                    ShortcutKeyDisplayString = sman.RegisterShortcut(langShc, this, null);
                }
                // sIcon is reused here to hold the translated menu path.
                sIcon = Language.languageGlobal.GetMenuItem(Marshal.PtrToStringAuto(VCoreAPI.tools_MenuPathLangID(tool)), Marshal.PtrToStringAuto(VCoreAPI.tools_MenuPath(tool)));
                // Example: menu path "File::Export", text "PNG" and shortcut "Ctrl+E" give "File -
                // Export : PNG Ctrl+E\n " followed by the tooltip.
                description = sIcon != null ? sIcon.Replace("::", " - ") : string.Empty;
                description += " : " + Text + " " + ShortcutKeyDisplayString + "\n " + Language.languageGlobal.GetToolTip(langID, string.Empty);
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }
        public VToolStripMenuItem(UInt64 cid, UInt64 gid, string text, string langID, string shortcut, VShortcutManager sman, Image image, EventHandler onClick) : base(text, image, onClick)
        {
            Margin = new Padding(0, 0, 1, 1);
            try
            {
                m_cid = cid;
                m_gid = gid;
                Text = Language.languageGlobal.GetMenuItem(langID, text);
                ImageScaling = Image != null ? ToolStripItemImageScaling.None : ToolStripItemImageScaling.SizeToFit;
                if (sman != null)
                {
                    ShortcutKeyDisplayString = sman.RegisterShortcut(shortcut, this, null);
                }
                // There is no menu path here, so the description starts with " : ".
                description = " : " + Text + " " + ShortcutKeyDisplayString + "\n " + Language.languageGlobal.GetToolTip(langID, string.Empty);
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }
        public VToolStripMenuItem(UInt64 cid, UInt64 gid, string text, string langID, string shortcut, VShortcutManager sman) : base(text)
        {
            Margin = new Padding(0, 0, 1, 1);
            try
            {
                m_cid = cid;
                m_gid = gid;
                Text = Language.languageGlobal.GetMenuItem(langID, text);
                ImageScaling = ToolStripItemImageScaling.SizeToFit;
                if (sman != null)
                {
                    ShortcutKeyDisplayString = sman.RegisterShortcut(shortcut, this, null);
                }
                description = " : " + Text + " " + ShortcutKeyDisplayString + "\n " + Language.languageGlobal.GetToolTip(langID, string.Empty);
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }

        public VToolStripMenuItem(UInt64 cid, UInt64 gid, string text, string langID, string addInfo, string shortcut, VShortcutManager sman, Image image, EventHandler onClick) : base(text, image, onClick)
        {
            Margin = new Padding(0, 0, 1, 1);
            try
            {
                m_cid = cid;
                m_gid = gid;
                // For example, "Open" with addInfo "x" becomes "Open [ x ]", while a null addInfo
                // adds nothing; the description then uses the suffixed text.
                Text = Language.languageGlobal.GetMenuItem(langID, text) + (addInfo != null ? " [ " + addInfo + " ]" : "");
                ImageScaling = Image != null ? ToolStripItemImageScaling.None : ToolStripItemImageScaling.SizeToFit;
                if (sman != null)
                {
                    ShortcutKeyDisplayString = sman.RegisterShortcut(shortcut, this, null);
                }
                description = " : " + Text + " " + ShortcutKeyDisplayString + "\n " + Language.languageGlobal.GetToolTip(langID, string.Empty);
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }

        public override bool Selected
        {
            // During replay, hover is driven only by Perform, not by where the real mouse is.
            get { return Teacher.teacherGlobal.playerActive ? m_selected : base.Selected; }
        }

        public override int GetHashCode()
        {
            // Casting the ulong to int keeps its low 32 bits in the default unchecked context.
            return (int)classID;
        }

        #region VToolStripDropDownMenu
        protected override ToolStripDropDown CreateDefaultDropDown()
        {
            // Submenus use VToolStripDropDownMenu, linked back to this item through OwnerItem.
            return new VToolStripDropDownMenu { OwnerItem = this };
        }
        #endregion VToolStripDropDownMenu

        #region Mouse
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // While playerActive is set, real mouse input is dropped and only
            // Teacher.MouseEventArgs get through.
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            // The event is reported before the base handler runs, so the recorder sees it before
            // the item reacts.
            Teacher.teacherGlobal.OnMouseDown(this, e);
            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            Teacher.teacherGlobal.OnMouseMove(this, e);
            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            Teacher.teacherGlobal.OnMouseUp(this, e);
            base.OnMouseUp(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            try
            {
                Point Loc = Parent.PointToClient(Cursor.Position);
                // Converts to coordinates relative to the item: with Bounds.X = 10 and the cursor
                // at parent x = 25, Loc.X is 15.
                Loc.X -= Bounds.X;
                Loc.Y -= Bounds.Y;
                Teacher.teacherGlobal.OnMouseEnter(this, new MouseEventArgs(MouseButtons.None, 0, Loc.X, Loc.Y, 0));
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            base.OnMouseEnter(e);
            // Only set after the playerActive check, so ordinary hovering during replay does not
            // change the status bar.
            VCoreAPI.statusBarText = description;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;

            try
            {
                Point Loc = Parent.PointToClient(Cursor.Position);
                Loc.X -= Bounds.X;
                Loc.Y -= Bounds.Y;
                Teacher.teacherGlobal.OnMouseLeave(this, new MouseEventArgs(MouseButtons.None, 0, Loc.X, Loc.Y, 0));
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            base.OnMouseLeave(e);
            VCoreAPI.statusBarText = string.Empty;
        }
        #endregion Mouse

        #region Click
        protected override void OnClick(EventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            // A nonzero hold_Holding blocks every click.
            if (VCoreAPI.hold_Holding() != 0) return;
            // When ToolClick returns false, the save check has declined and no Click handler runs.
            if (!ToolClick(this, classID, m_tooltype)) return;

            // Click handlers run only after the tool's own action in ToolClick.
            base.OnClick(e);
        }

        /// <summary>
        /// Runs the tool behind a menu item or a strip button. Returns false when the save check
        /// stops the click.
        /// </summary>
        internal static bool ToolClick(ToolStripItem item, UInt64 classID, VCoreAPI.ToolType m_tooltype)
        {
            try
            {
                Point Loc = Point.Empty;
                // Loc stays (0, 0) when the item has no current parent.
                if (item.GetCurrentParent() != null)
                {
                    Loc = item.GetCurrentParent().PointToClient(Cursor.Position);
                    Loc.X -= item.Bounds.X;
                    Loc.Y -= item.Bounds.Y;
                }
                Teacher.teacherGlobal.OnClick(item, new MouseEventArgs(MouseButtons.None, 0, Loc.X, Loc.Y, 0));

                // Example: 0xAB00000000001234 becomes 0x0000000000001234.
                UInt64 _classID = classID & 0x00FFFFFFFFFFFFFF; //Teacher-playman manager may write bad class IDs, so they are corrected here
                // When the tool's flags have the 512 bit set, CheckForSave must return true or the
                // click is stopped.
                if ((VCoreAPI.tools_Flags(_classID) & 512) != 0 && !VCoreAPI.CheckForSave()) return false;


                // A standard button just clicks the tool and refreshes the UI.
                if (m_tooltype == VCoreAPI.ToolType.stdbutton) { VCoreAPI.tools_Click(_classID); VToolStripRenderer.OnUpdateUI(); }

                // Skipped while playerActive is set; during replay the file comes from Perform's
                // PropertyEnter "0x01", which this branch records at the end.
                if (m_tooltype == VCoreAPI.ToolType.fileopenbutton && !Teacher.teacherGlobal.playerActive)
                {
                    // Property 0 holds the dialog filter, and the value "GMaps2D" sends the click
                    // to HtmlForm.ShowGMapDlg instead of a file dialog.
                    string sFilter = Marshal.PtrToStringAuto(VCoreAPI.tools_GetProperty(_classID, 0));
                    if (sFilter == "GMaps2D")
                    {
                       HtmlForm.ShowGMapDlg(_classID);
                    }
                    else 
                    { 
                    OpenFileDialog OpenDlg = new OpenFileDialog();

                    OpenDlg.Title = Language.languageGlobal.GetExpresion("dlg_open", "Open...");
                    OpenDlg.Filter = sFilter;
                    OpenDlg.Multiselect = true;
                    // FileOk writes the 1-based FilterIndex to property 1. If the tool answers 0
                    // and more than one file is selected, a warning is shown and the dialog stays
                    // open.
                    OpenDlg.FileOk += delegate(object sender, System.ComponentModel.CancelEventArgs eargs)
                    {
                        if (VCoreAPI.tools_SetProperty(_classID, 1, OpenDlg.FilterIndex.ToString()) == 0 && OpenDlg.FileNames.Length > 1)
                        {
                            MessageBox.Show(Language.languageGlobal.GetExpresion("dlg_open_nomultiselect", "Please select only one file!"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            eargs.Cancel = true;
                        }
                    };

                    if (OpenDlg.ShowDialog() == DialogResult.OK)
                    {
                        // Several files are joined with ';', for example "a.obj;b.obj", while a
                        // single file uses FileName.
                        string files = OpenDlg.FileNames.Length > 1 ? string.Join(";", OpenDlg.FileNames) : OpenDlg.FileName;
                        // Short-circuit order: the import options form is shown only when
                        // props_GetImpParams returns nonzero and teacherGlobal.active is false.
                        // Otherwise the files go straight to property 0.
                        if (VCoreAPI.props_GetImpParams(files, 1) == 0 || Teacher.teacherGlobal.active || new ImpExpForm(true, files).ShowDialog() == DialogResult.OK)
                        {
                            VCoreAPI.tools_SetProperty(_classID, 0, files);
                            // Records only the first FileName, lowercased and with the
                            // executable's folder prefix removed: with the exe in c:\app,
                            // c:\app\data\x.obj becomes data\x.obj.
                            Teacher.teacherGlobal.OnPropertyEnter(item, "0x01", OpenDlg.FileName.ToLower().Replace(Path.GetDirectoryName(Application.ExecutablePath).ToLower() + Path.DirectorySeparatorChar, ""));
                        }
                    }
                    }
                    VToolStripRenderer.OnUpdateUI();
                }

                // Skipped while teacherGlobal.active is set, so no save dialog appears then.
                if (m_tooltype == VCoreAPI.ToolType.filesavebutton && !Teacher.teacherGlobal.active)
                {
                    // Only when clearing property 0 returns 0 is the dialog shown; any other
                    // result skips it.
                    if (VCoreAPI.tools_SetProperty(_classID, 0, null) == 0)
                    {
                        SaveFileDialog SaveDlg = new SaveFileDialog();

                        SaveDlg.Title = Language.languageGlobal.GetExpresion("dlg_save", "Save...");
                        // The filter is read from property 0 after it was cleared above, and the
                        // chosen name is then written back to that same property.
                        SaveDlg.Filter = Marshal.PtrToStringAuto(VCoreAPI.tools_GetProperty(_classID, 0));
                        if (SaveDlg.ShowDialog() == DialogResult.OK)
                        {
                            VCoreAPI.tools_SetProperty(_classID, 0, SaveDlg.FileName);
                        }
                    }
                    VToolStripRenderer.OnUpdateUI();
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            // Exceptions are logged and true is still returned, so the click goes on to the Click
            // handlers.
            return true;
        }
        #endregion Click

        #region VIProperty
        public UInt64 classID { get { return m_cid; } set { m_cid = value; } }
        public UInt64 groupID { get { return m_gid; } set { m_gid = value; } }
        /// <summary>
        /// Fixed at 0, and the setter ignores its value.
        /// </summary>
        public int propID { get { return 0; } set { } }
        public int propType { get { return (int)m_tooltype; } set { m_tooltype = (VCoreAPI.ToolType)value; } }
        public string description { get { return m_desc; } set { m_desc = value; } }
        public void UpdateValue() { }
        public bool UpdateCheck()
        {
            // A standard button is never checked and leaves Checked untouched.
            if (m_tooltype == VCoreAPI.ToolType.stdbutton) return false;

			bool bval = false;
			if(m_tooltype == VCoreAPI.ToolType.userbutton)
            { 
				// A user button is checked when the masked class and group IDs are equal, for
				// example 0x..05 and 0x..05.
				bval = (classID & 0x00FFFFFFFFFFFFFF) == (groupID & 0x00FFFFFFFFFFFFFF);
            }
            else
            {
                int nflag = VCoreAPI.tools_Flags(classID & 0x00FFFFFFFFFFFFFF);

			    // Other tool types take the checked state from bit 1 of the tool flags.
			    bval = (nflag & 1) != 0;
            }
			// Assigned only on a change, so Checked is not set again when the state is the same.
			if(Checked != bval)	Checked = bval;
			
			return bval;
        }
        #endregion VIProperty

        #region VIPerformAction
        public void Perform(Teacher.ActionType actionType, EventArgs e)
        {
            // Reset clears replay hover, resets child items in turn, and closes an open dropdown.
            if (actionType == Teacher.ActionType.Reset)
            {
                m_selected = false;
                if (DropDown != null)
                {
                    foreach (ToolStripItem item in DropDown.Items)
                        if (item is Teacher.VIPerformAction)
                            (item as Teacher.VIPerformAction).Perform(actionType, e);
                    if (DropDown.Visible) HideDropDown();
                }
                return;
            }
            if (e is Teacher.MouseEventArgs)
            {
                Teacher.MouseEventArgs arg = e as Teacher.MouseEventArgs;
                // Replayed coordinates are relative to the item, so Bounds is added before moving
                // the real cursor on screen.
                if (Parent != null) Cursor.Position = Parent.PointToScreen(new Point(Bounds.X + (int)arg.X, Bounds.Y + (int)arg.Y));
                switch (actionType)
                {
                    case Teacher.ActionType.MouseDown: OnMouseDown(arg); break;
                    case Teacher.ActionType.MouseMove: OnMouseMove(arg); break;
                    case Teacher.ActionType.MouseUp: OnMouseUp(arg); break;
                    // Replayed enter and leave only toggle m_selected and repaint; OnMouseEnter is
                    // not called, so the status bar is not touched.
                    case Teacher.ActionType.MouseEnter:
                        m_selected = true;
                        Invalidate();
                        break;
                    case Teacher.ActionType.MouseLeave:
                        m_selected = false;
                        Invalidate();
                        break;
                    // OnClick gets the Teacher args, so it passes the playerActive check and runs
                    // ToolClick.
                    case Teacher.ActionType.Click: OnClick(arg); break;
                }
            }
            if (e is Teacher.FormEventArgs)
            {
                switch (actionType)
                {
                    // Children are reset before the dropdown opens, so none keeps an old replay
                    // hover.
                    case Teacher.ActionType.FormOpen:
                        if (DropDown != null && !DropDown.Visible)
                        {
                            foreach (ToolStripItem item in DropDown.Items)
                                if (item is Teacher.VIPerformAction)
                                    (item as Teacher.VIPerformAction).Perform(Teacher.ActionType.Reset, EventArgs.Empty);
                            ShowDropDown();
                        }
                        break;
                    case Teacher.ActionType.FormClose:
                        if (DropDown != null && DropDown.Visible) HideDropDown();
                        break;
                }
            }
            if (e is Teacher.PropertyEventArgs)
            {
                Teacher.PropertyEventArgs arg = e as Teacher.PropertyEventArgs;
                if (actionType == Teacher.ActionType.PropertyEnter &&
                    arg.name == "0x01" &&
                    arg.text != null)
                {
                    // Replay counterpart of the OnPropertyEnter recording in ToolClick: the path
                    // goes through CheckPath, is lowercased and is written to property 0.
                    VCoreAPI.tools_SetProperty(classID & 0x00FFFFFFFFFFFFFF, 0, VCoreAPI.CheckPath(arg.text).ToLower());
                    VToolStripRenderer.OnUpdateUI();
                }
            }
        }
        #endregion VIPerformAction

        #region VIShortcut
        public void VIEvalShortcut(object data)
        {
            // PerformClick raises OnClick with plain EventArgs, so while playerActive is set the
            // shortcut is dropped by the first check there.
            PerformClick();
        }
        #endregion VIShortcut

        #region overloads
        /// <summary>
        /// Explicit implementation mapping VIProperty.Checked onto the menu item's own Checked.
        /// </summary>
        bool VIProperty.Checked { get { return Checked; } set { Checked = value; } }
        #endregion overloads
    }
}
