using System.Windows.Forms;

namespace V.Forms
{
    /// <summary>
    /// Wraps a control as a tool strip item and forwards the property members to it when it
    /// implements VIToolStripControl; otherwise getters return empty, null or zero and setters do
    /// nothing.
    /// </summary>
    public class VToolStripControlHost : ToolStripControlHost, VIProperty
    {
        public VToolStripControlHost(Control control)
            : base(control)
        {
            // A one-pixel right and bottom margin leaves a gap between adjacent hosted controls.
            Margin = new Padding(0, 0, 1, 1);
            // Turning off AutoSize keeps the hosted control's own size instead of letting the tool
            // strip resize the item.
            this.AutoSize = false;
            // Mono's menus and strips have a larger font than the one the hosted editors measure
            // their labels with in their constructors, so under Mono an editor keeps its own.
            if (System.Type.GetType("Mono.Runtime") != null) control.Font = control.Font;
        }

        // Mono's host keeps its own size when the hosted control resizes; as on .NET, it follows
        // the control, so the strip lays the widened editors out again.
        protected override void OnHostedControlResize(System.EventArgs e)
        {
            base.OnHostedControlResize(e);
            Size = Control.Size;
        }

        // Mono's strip layout sizes every item by its preferred size, which a UserControl reports
        // as 0x0; without AutoSize the preferred size is the item's own size.
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            return AutoSize ? base.GetPreferredSize(constrainingSize) : Size;
        }

        public override string Text
        {
            get { if (Control is VIToolStripControl) return (Control as VIToolStripControl).Text; else return string.Empty; }
            set { if (Control is VIToolStripControl) (Control as VIToolStripControl).Text = value; }
        }
        public object State
        {
            get {if(Control is VIToolStripControl) return (Control as VIToolStripControl).State; else return null;}
            set { if (Control is VIToolStripControl) (Control as VIToolStripControl).State = value; }
        }
        public int sizeXtext
        {
            get { if (Control is VIToolStripControl) return (Control as VIToolStripControl).sizeXtext; else return 0; }
            set { if (Control is VIToolStripControl) (Control as VIToolStripControl).sizeXtext = value; }
        }
        public int sizeXvalue
        {
            get { if (Control is VIToolStripControl) return (Control as VIToolStripControl).sizeXvalue; else return 0; }
            set { if (Control is VIToolStripControl) (Control as VIToolStripControl).sizeXvalue = value; }
        }
        /// <summary>
        /// The hash follows the hosted control, so two hosts of the same control hash alike; with
        /// no control the hash is 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (Control == null) return 0;
            else return Control.GetHashCode();
        }

        public void Rebuild()
        {
            if (Control is VIToolStripControl)
                (Control as VIToolStripControl).Rebuild();
        }

        #region VIProperty Members

        public ulong classID
        {
            get { if (Control is VIToolStripControl) return (Control as VIToolStripControl).cid; else return 0; }
            set { if (Control is VIToolStripControl) (Control as VIToolStripControl).cid = value; }
        }

        /// <summary>
        /// Group ID is not forwarded: it always reads 0 and writes are dropped.
        /// </summary>
        public ulong groupID
        {
            get { return 0; }
            set { }
        }

        public int propID
        {
            get { if (Control is VIToolStripControl) return (Control as VIToolStripControl).id; else return 0; }
            set { if (Control is VIToolStripControl) (Control as VIToolStripControl).id = value; }
        }

        /// <summary>
        /// The type can be read from the control but never set through the host.
        /// </summary>
        public int propType
        {
            get { if (Control is VIToolStripControl) return (Control as VIToolStripControl).type; else return 0; }
            set { }
        }

        /// <summary>
        /// Checked, description and UpdateCheck are fixed stubs that report false or empty,
        /// whatever the hosted control holds.
        /// </summary>
        public bool Checked
        {
            get { return false; }
            set { }
        }

        public virtual string description
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// Reads the value back without writing (bSet false) and repaints at once (bRefresh true).
        /// </summary>
        public void UpdateValue()
        {
            if (Control is VIToolStripControl)
                (Control as VIToolStripControl).UpdateValue(false, true);
        }

        public bool UpdateCheck()
        {
            return false;
        }

        #endregion
    }
}
