using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace V.Forms
{
    /// <summary>
    /// Strip button built from a native tool definition: the ToolStripButton twin of
    /// VToolStripMenuItem, with the same tool click, check state and tutorial replay.
    /// </summary>
    public class VToolStripButton : ToolStripButton, VIProperty, Teacher.VIPerformAction, VIShortcut
    {
        protected UInt64 m_cid = 0;
        protected UInt64 m_gid = 0;
        protected bool m_selected;
        protected VCoreAPI.ToolType m_tooltype = VCoreAPI.ToolType.userbutton;
        protected string m_desc = string.Empty;

        public VToolStripButton() : base()
        {
            Margin = new Padding(0, 1, 1, 1);
            AutoToolTip = false;
        }
        /// <summary>
        /// Reads the tool definition from the native core by index, as VToolStripMenuItem does.
        /// </summary>
        public VToolStripButton(int tool, VShortcutManager sman) : this()
        {
            VToolStripMenuItem item = new VToolStripMenuItem(tool, null);
            m_cid = item.classID;
            m_gid = item.groupID;
            m_tooltype = (VCoreAPI.ToolType)item.propType;
            Text = item.Text;
            Image = item.Image;
            ImageScaling = item.ImageScaling;
            DisplayStyle = ToolStripItemDisplayStyle.Image;
            description = item.description;
            ToolTipText = Text + " " + (sman != null ? sman.RegisterShortcut(Marshal.PtrToStringAuto(VCoreAPI.tools_Shortcut(tool)), this, null) : null);
            item.Image = null;
            item.Dispose();
        }
        public VToolStripButton(UInt64 cid, UInt64 gid, string text, string langID, string shortcut, VShortcutManager sman, Image image, EventHandler onClick) : base(text, image, onClick)
        {
            Margin = new Padding(0, 1, 1, 1);
            AutoToolTip = false;
            try
            {
                m_cid = cid;
                m_gid = gid;
                Text = Language.languageGlobal.GetMenuItem(langID, text);
                ToolTipText = Text;
                if (image != null) DisplayStyle = ToolStripItemDisplayStyle.Image;
                string shortcutText = sman != null ? sman.RegisterShortcut(shortcut, this, null) : null;
                description = " : " + Text + " " + shortcutText + "\n " + Language.languageGlobal.GetToolTip(langID, string.Empty);
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }

        public override bool Selected
        {
            get { return Teacher.teacherGlobal.playerActive ? m_selected : base.Selected; }
        }

        #region Mouse
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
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
            base.OnMouseEnter(e);
            VCoreAPI.statusBarText = description;
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            base.OnMouseLeave(e);
            VCoreAPI.statusBarText = string.Empty;
        }
        #endregion Mouse

        protected override void OnClick(EventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            if (VCoreAPI.hold_Holding() != 0) return;
            if (!VToolStripMenuItem.ToolClick(this, classID, m_tooltype)) return;
            base.OnClick(e);
        }

        #region VIProperty
        public UInt64 classID { get { return m_cid; } set { m_cid = value; } }
        public UInt64 groupID { get { return m_gid; } set { m_gid = value; } }
        public int propID { get { return 0; } set { } }
        public int propType { get { return (int)m_tooltype; } set { m_tooltype = (VCoreAPI.ToolType)value; } }
        public string description { get { return m_desc; } set { m_desc = value; } }
        public void UpdateValue() { }
        /// <summary>
        /// Syncs Checked with the core, by the rules of VToolStripMenuItem.UpdateCheck.
        /// </summary>
        public bool UpdateCheck()
        {
            if (m_tooltype == VCoreAPI.ToolType.stdbutton) return false;
            bool bval = m_tooltype == VCoreAPI.ToolType.userbutton
                ? (classID & 0x00FFFFFFFFFFFFFF) == (groupID & 0x00FFFFFFFFFFFFFF)
                : (VCoreAPI.tools_Flags(classID & 0x00FFFFFFFFFFFFFF) & 1) != 0;
            if (Checked != bval) Checked = bval;
            return bval;
        }
        #endregion VIProperty

        #region VIPerformAction
        public void Perform(Teacher.ActionType actionType, EventArgs e)
        {
            if (actionType == Teacher.ActionType.Reset) { m_selected = false; Invalidate(); return; }
            if (e is Teacher.MouseEventArgs)
            {
                Teacher.MouseEventArgs arg = e as Teacher.MouseEventArgs;
                if (Parent != null) Cursor.Position = Parent.PointToScreen(new Point(Bounds.X + (int)arg.X, Bounds.Y + (int)arg.Y));
                switch (actionType)
                {
                    case Teacher.ActionType.MouseDown: OnMouseDown(arg); break;
                    case Teacher.ActionType.MouseMove: OnMouseMove(arg); break;
                    case Teacher.ActionType.MouseUp: OnMouseUp(arg); break;
                    case Teacher.ActionType.MouseEnter: m_selected = true; Invalidate(); break;
                    case Teacher.ActionType.MouseLeave: m_selected = false; Invalidate(); break;
                    case Teacher.ActionType.Click: OnClick(arg); break;
                }
            }
            Teacher.PropertyEventArgs prop = e as Teacher.PropertyEventArgs;
            if (prop != null && actionType == Teacher.ActionType.PropertyEnter && prop.name == "0x01" && prop.text != null)
            {
                VCoreAPI.tools_SetProperty(classID & 0x00FFFFFFFFFFFFFF, 0, VCoreAPI.CheckPath(prop.text).ToLower());
                VToolStripRenderer.OnUpdateUI();
            }
        }
        #endregion VIPerformAction

        #region VIShortcut
        public void VIEvalShortcut(object data)
        {
            PerformClick();
        }
        #endregion VIShortcut
    }
}
