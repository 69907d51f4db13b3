/*
 * A toolbar drop-down button that sends its mouse events to `teacherGlobal` and runs native tool
 * commands through `VCoreAPI`. While `teacherGlobal.playerActive` is true, real input is ignored.
 * Only `Teacher.MouseEventArgs` passed in through `Perform` get through, and they reach the same
 * `On*` overrides as live input. Each mouse handler first reports a point relative to the button
 * to `teacherGlobal`, then calls the base class. `OnClick` branches on `m_tooltype` to run a
 * command, pick a file to open, or pick a save target. `UpdateCheck` copies the checked state from
 * native tool flags.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using System.ComponentModel;
using System.Runtime.InteropServices;

using static V.Forms.Teacher;

using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace V.Forms
{
	public class VToolStripDropDownButton : ToolStripDropDownButton, VIProperty, VIPerformAction
	{
		/// <summary>
		/// Tool identifier; only its low 56 bits are passed to `VCoreAPI` calls.
		/// </summary>
		protected ulong m_cid = 0;
		protected ulong m_gid = 0;
		protected bool m_checked = false;
        /// <summary>
        /// Highlight state used only while playback is active; `Perform` sets it on `MouseEnter`,
        /// and `MouseLeave` or `Reset` clear it.
        /// </summary>
        protected bool m_selected = false;

        /// <summary>
        /// Chooses which `OnClick` branch runs and whether `UpdateCheck` reads native flags;
        /// exposed as `propType`.
        /// </summary>
        protected VCoreAPI.ToolType m_tooltype = VCoreAPI.ToolType.userbutton;
		protected string m_desc = string.Empty;

        public VToolStripDropDownButton()
        {
            this.Margin = new Padding( 0, 1, 1, 1 );
            this.AutoToolTip = false;
        }
		public VToolStripDropDownButton(ulong cid, ulong gid)
		{
			m_cid = cid;
			m_gid = gid;

			this.Margin = new Padding( 0, 1, 1, 1 );
            this.AutoToolTip = false;
		}
		/// <summary>
		/// During playback the real hover state is ignored, so the highlight comes only from
		/// `m_selected`.
		/// </summary>
		public override bool Selected { get { return teacherGlobal.playerActive ? m_selected : base.Selected; } }

		/// <summary>
		/// Drop-down menus for this button are `VToolStripDropDownMenu` instances owned by it.
		/// </summary>
		protected override ToolStripDropDown CreateDefaultDropDown()
		{
			return new VToolStripDropDownMenu { OwnerItem = this };
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Real mouse input is dropped during playback; only replayed `Teacher.MouseEventArgs`
			// continue.
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			teacherGlobal.OnMouseDown(this, e);
			base.OnMouseDown(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			teacherGlobal.OnMouseMove(this, e);
			base.OnMouseMove(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			teacherGlobal.OnMouseUp(this, e);
			base.OnMouseUp(e);
		}
		protected override void OnMouseEnter(EventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			
            try
            {
                // Converts the screen cursor into button-relative coordinates: parent client point
                // minus the item's `Bounds` origin. For example, with `Bounds.X` = 40 and the
                // cursor at parent X = 52, `mp.X` becomes 12.
                Point mp = this.Parent.PointToClient(Cursor.Position);
                mp.X -= this.Bounds.X;
                mp.Y -= this.Bounds.Y;
                teacherGlobal.OnMouseEnter(this, new MouseEventArgs(MouseButtons.None, 0, mp.X, mp.Y, 0));
            }
            catch (Exception exc)
            {
                // A failure here, such as a missing `Parent`, is only logged, and base handling
                // still runs.
                Console.Error.WriteLine(exc);
            }
			base.OnMouseEnter(e);
			VCoreAPI.statusBarText = description;

			// Hovering opens the drop-down, except for overflow items, during playback, in the
			// designer, or when the owning form is not the active form.
			if(this.Placement==ToolStripItemPlacement.Overflow) return;
			if(teacherGlobal.playerActive) return;
			if( LicenseManager.UsageMode == LicenseUsageMode.Designtime )
				return;
            if( this.Owner.TopLevelControl == Form.ActiveForm )
                this.ShowDropDown();
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            try
            {
                Point mp = this.Parent.PointToClient(Cursor.Position);
                mp.X -= this.Bounds.X;
                mp.Y -= this.Bounds.Y;
                teacherGlobal.OnMouseLeave(this, new MouseEventArgs(MouseButtons.None, 0, mp.X, mp.Y, 0));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
			base.OnMouseLeave(e);
			VCoreAPI.statusBarText = string.Empty;

			if(teacherGlobal.playerActive) return;
			if( LicenseManager.UsageMode == LicenseUsageMode.Designtime )
				return;
            try
            {
                // The drop-down stays open if the cursor has moved onto it, so the user can move
                // from the button into the menu.
                if (this.DropDown != null && this.DropDown.Visible)
                {
                    if (this.DropDown.ClientRectangle.Contains(this.DropDown.PointToClient(Cursor.Position)))
                        return;
                    this.HideDropDown();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
		}
		protected override void OnClick(EventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			// While `hold_Holding` is nonzero, clicks are ignored entirely, including
			// `base.OnClick`.
			if (VCoreAPI.hold_Holding() != 0) return;
            try
            {
                Point mp = this.Parent.PointToClient(Cursor.Position);
                mp.X -= this.Bounds.X;
                mp.Y -= this.Bounds.Y;
                teacherGlobal.OnClick(this, new MouseEventArgs(MouseButtons.None, 0, mp.X, mp.Y, 0));

                // The mask keeps the low 56 bits, so `0x0100000000000005` becomes 5.
                ulong cid = classID & 0xffffffffffffff;
                // Tools with flag 512 proceed only if `CheckForSave` returns true; returning here
                // also skips `base.OnClick`.
                if (((VCoreAPI.tools_Flags(cid) & 512) != 0) && !VCoreAPI.CheckForSave())
                    return;
                if (m_tooltype == VCoreAPI.ToolType.stdbutton)
                {
                    VCoreAPI.tools_Click(cid);
                    VToolStripRenderer.OnUpdateUI();
                }
                if (m_tooltype == VCoreAPI.ToolType.fileopenbutton && !teacherGlobal.playerActive)
                {
                    // Property 0 holds the dialog filter string; the value `"GMaps2D"` opens a map
                    // dialog instead of a file dialog.
                    string filter = Marshal.PtrToStringAuto(VCoreAPI.tools_GetProperty(cid, 0));
                    if (filter == "GMaps2D")
                        HtmlForm.ShowGMapDlg(cid);
                    else
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        ofd.Title = Language.languageGlobal.GetExpresion("dlg_open", "Open...");
                        ofd.Filter = filter;
                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            // The import form appears only when `props_GetImpParams` is nonzero
                            // and `teacherGlobal.active` is false; otherwise the file is accepted
                            // directly.
                            if (VCoreAPI.props_GetImpParams(ofd.FileName, 1) == 0 || teacherGlobal.active ||
                                new ImpExpForm(true, ofd.FileName).ShowDialog() == DialogResult.OK)
                            {
                                VCoreAPI.tools_SetProperty(cid, 0, ofd.FileName);
                                // Reports the path lowercased and relative to the executable's
                                // folder: with the exe in `C:\App`, `C:\App\Data\x.dat` becomes
                                // `data\x.dat`. `Perform` handles the same `"0x01"` name when this
                                // is replayed.
                                teacherGlobal.OnPropertyEnter(this, "0x01",
                                    ofd.FileName.ToLower().Replace(Path.GetDirectoryName(Application.ExecutablePath).ToLower() + Path.DirectorySeparatorChar, ""));
                            }
                        }
                    }
                    VToolStripRenderer.OnUpdateUI();
                }
                // The save branch is skipped while `teacherGlobal.active` is true.
                if (m_tooltype == VCoreAPI.ToolType.filesavebutton && !teacherGlobal.active)
                {
                    // The save dialog opens only when setting property 0 to null returns 0.
                    if (VCoreAPI.tools_SetProperty(cid, 0, null) == 0)
                    {
                        SaveFileDialog sfd = new SaveFileDialog();
                        sfd.Title = Language.languageGlobal.GetExpresion("dlg_save", "Save...");
                        sfd.Filter = Marshal.PtrToStringAuto(VCoreAPI.tools_GetProperty(cid, 0));
                        if (sfd.ShowDialog() == DialogResult.OK)
                        {
                            VCoreAPI.tools_SetProperty(cid, 0, sfd.FileName);
                        }
                    }
                    VToolStripRenderer.OnUpdateUI();
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
			base.OnClick(e);
		}
        #region VIProperty Implementation
        public ulong classID { get { return m_cid; } set { m_cid = value; } }
        public ulong groupID { get { return m_gid; } set { m_gid = value; } }
        /// <summary>
        /// Always 0; assignments are ignored.
        /// </summary>
        public int propID { get { return 0; } set { } }
        public int propType { get { return (int)m_tooltype; } set { m_tooltype = (VCoreAPI.ToolType)value; } }
        public bool Checked
        {
            get { return m_checked; }
            set
            {
                // Repaints only when the value actually changes.
                if (m_checked == value) return;
                m_checked = value;
                this.Invalidate();
            }
        }
        public string description { get { return m_desc; } set { m_desc = value; } }

        public void UpdateValue() { }
        /// <summary>
        /// Only tool types other than `stdbutton` and `userbutton` read native flags. Flag 4 means
        /// the tool reports a check state, and flag 1 gives that state. For example, flags 5 gives
        /// checked and flags 4 gives unchecked; any other case returns false and leaves `Checked`
        /// unchanged.
        /// </summary>
        public bool UpdateCheck()
        {
            if (m_tooltype != VCoreAPI.ToolType.stdbutton)
            {
                if (m_tooltype != VCoreAPI.ToolType.userbutton)
                {
                    int flags = VCoreAPI.tools_Flags(classID & 0xffffffffffffff);
                    if ((flags & 4) != 0)
                    {
                        bool check = (flags & 1) != 0 ? true : false;
                        if (this.Checked != check) this.Checked = check;
                        return check;
                    }
                }
            }
            return false;
        }
		#endregion
		#region VIPerformAction Implementation
        /// <summary>
        /// Applies a replayed action to this button, using the same paths as live input where
        /// possible.
        /// </summary>
        public void Perform(ActionType actionType, EventArgs e)
        {
            if (actionType == ActionType.Reset)
            {
                // `Reset` clears the highlight, resets every child item that supports actions, and
                // closes an open drop-down.
                m_selected = false;
                if (this.DropDown != null)
                {
                    foreach (ToolStripItem t in this.DropDown.Items)
                        if (t is VIPerformAction)
                            (t as VIPerformAction).Perform(actionType, e);
                    if (this.DropDown.Visible) this.HideDropDown();
                }
            }
            else
            {
                if (e is Teacher.MouseEventArgs)
                {
                    Teacher.MouseEventArgs mea = (e as Teacher.MouseEventArgs);
                    // Moves the real cursor to the replayed point so that handlers reading
                    // `Cursor.Position` compute the same relative coordinates that were reported.
                    if (this.Parent!=null)
                        Cursor.Position = this.Parent.PointToScreen( new Point( this.Bounds.X + mea.X, this.Bounds.Y + mea.Y));

                    switch (actionType)
                    {
                        case ActionType.MouseDown:
                            this.OnMouseDown(mea);
                            break;
                        case ActionType.MouseMove:
                            this.OnMouseMove(mea);
                            break;
                        case ActionType.MouseUp:
                            this.OnMouseUp(mea);
                            break;
                        case ActionType.MouseEnter:
                            // Enter and leave only toggle the highlight; `OnMouseEnter` is not
                            // called, so no hover auto-open happens during replay.
                            m_selected = true;
                            this.Invalidate();
                            break;
                        case ActionType.MouseLeave:
                            m_selected = false;
                            this.Invalidate();
                            break;
                        case ActionType.Click:
                            // Replayed clicks go through `OnClick`, which admits them because
                            // `mea` is a `Teacher.MouseEventArgs`.
                            this.OnClick(mea);
                            break;
                    }
                }
                if (e is FormEventArgs)
                {
                    switch (actionType)
                    {
                        case ActionType.FormOpen:
                            // Children are reset before showing, so the menu opens without
                            // leftover highlights.
                            if (this.DropDown != null && !this.DropDown.Visible)
                            {
                                foreach (ToolStripItem t in this.DropDown.Items)
                                    if (t is VIPerformAction)
                                        (t as VIPerformAction).Perform(ActionType.Reset, EventArgs.Empty);
                                this.ShowDropDown();
                            }
                            break;
                        case ActionType.FormClose:
                            // `FormClose` only hides a visible drop-down; a hidden one is left
                            // alone.
                            if (this.DropDown != null && this.DropDown.Visible)
                                this.HideDropDown();
                            break;
                    }
                }
                if (e is Teacher.PropertyEventArgs)
                {
                    PropertyEventArgs pea = (e as Teacher.PropertyEventArgs);
                    // Replays a file choice recorded under `"0x01"`, passing the text through
                    // `CheckPath` and lowercasing it before storing it as property 0.
                    if (actionType == ActionType.PropertyEnter && pea.name == "0x01" && pea.text != null)
                    {
                        VCoreAPI.tools_SetProperty(classID & 0xffffffffffffff, 0, VCoreAPI.CheckPath(pea.text).ToLower());
                        VToolStripRenderer.OnUpdateUI();
                    }
                }
            }
        }
        #endregion
    }
}
