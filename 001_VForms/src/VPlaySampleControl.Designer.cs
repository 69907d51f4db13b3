using System;
using System.Windows.Forms;
using System.Drawing;
using static V.Forms.Teacher;
namespace V.Forms {
    public class VPlaySampleControl : UserControl, VIPerformAction {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // VPlaySampleControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "VPlaySampleControl";
            this.Size = new System.Drawing.Size(260, 103);
            this.ResumeLayout(false);
        }
        #endregion
        #region CLASS METHODS
        public enum SpeedType { normal, slow, fast }

        private EventHandler m_playSampleClick;

        public event EventHandler PlaySampleClick {
            add { m_playSampleClick += value; }
            remove { m_playSampleClick -= value; }
        }

        public void OnPlaySampleClick() { if (m_playSampleClick != null) m_playSampleClick(this, EventArgs.Empty); }

        public VPlaySampleControl() {
            InitializeComponent();
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.AllowDrop = true;
            Reload();
        }
        #endregion
        #region PROPERTIES

        protected bool m_overPlay;
        public bool overPlay {
            get { return m_overPlay; }
            set { if (m_overPlay == value) return; m_overPlay = value; Invalidate(playBtnRectangle); }
        }

        protected bool m_overSpeed;
        public bool overSpeed {
            get { return m_overSpeed; }
            set { if (m_overSpeed == value) return; m_overSpeed = value; Invalidate(speedBtnRectangle); }
        }

        protected bool m_pressPlay;
        public bool pressPlay {
            get { return m_pressPlay; }
            set { if (m_pressPlay == value) return; m_pressPlay = value; Invalidate(playBtnRectangle); }
        }

        protected bool m_pressSpeed;
        public bool pressSpeed {
            get { return m_pressSpeed; }
            set { if (m_pressSpeed == value) return; m_pressSpeed = value; Invalidate(speedBtnRectangle); }
        }

        protected SpeedType m_speedType;
        public SpeedType speedType {
            get { return m_speedType; }
            set { if (m_speedType == value) return; m_speedType = value; Invalidate(speedBtnRectangle); }
        }

        protected bool m_validPath;
        public bool validPath { get { return m_validPath; } }

        protected string m_path;
        public string path {
            get { return m_path; }
            set {
                if (m_path == value) return;
                m_path = value;
                m_validPath = (m_path != null && m_path.Length > 0 && System.IO.File.Exists(m_path));
                Invalidate(ClientRectangle);
            }
        }
        
        public virtual Rectangle playBtnRectangle {
            get {
                if (!validPath) return Rectangle.Empty;
                Rectangle cr = ClientRectangle; cr.Inflate(-2, -2);
                cr.X = cr.Right - cr.Height;
                cr.Width = cr.Height;
                return cr;
            }
        }

        public virtual Rectangle speedBtnRectangle {
            get { Rectangle cr = ClientRectangle; cr.Inflate(-2, -2); if (validPath) cr.Width -= cr.Height; return cr; }
        }
        #endregion
        #region EVENTS

        protected System.Drawing.Image m_playImg;

        public void Reload() {
            try {
                m_playImg = VToolStripRenderer.ImageFrom(Properties.Resources.help_play);
            } catch (Exception x) { Console.Error.WriteLine(x); }
        }

        protected string SpeedToStringTranslated() {
            if (speedType == SpeedType.normal) return Language.languageGlobal.GetExpresion("playerspeed_normal", "player speed: normal");
            if (speedType == SpeedType.slow) return Language.languageGlobal.GetExpresion("playerspeed_slow", "player speed: slow");
            if (speedType == SpeedType.fast) return Language.languageGlobal.GetExpresion("playerspeed_fast", "player speed: fast");
            return string.Empty;
        }

        protected override void OnPaint(PaintEventArgs e) {
            try {
                e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.toolStripBkgBrush, ClientRectangle);
                Rectangle cr;

                cr = playBtnRectangle;
                if (cr.Width > 0) {
                    VToolStripRenderer.toolStripRenderer.DrawItemBackground(e.Graphics, cr, false, overPlay, pressPlay);
                    if (m_playImg != null) e.Graphics.DrawImage(m_playImg, cr);
                }

                cr = speedBtnRectangle;
                if (cr.Width > 0) {
                    VToolStripRenderer.toolStripRenderer.DrawItemBackground(e.Graphics, cr, false, overSpeed, pressSpeed);
                    using (System.Drawing.StringFormat sf = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap)) {
                        sf.LineAlignment = System.Drawing.StringAlignment.Center;
                        sf.Alignment = System.Drawing.StringAlignment.Near;
                        sf.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
                        cr.Inflate(-4, 0);
                        if (cr.Width > 0)
                            e.Graphics.DrawString(SpeedToStringTranslated(), this.Font, VToolStripRenderer.toolStripRenderer.menuItemTextBrush, cr, sf);
                    }
                }

            } catch (Exception x) { Console.Error.WriteLine(x); }
        }

        protected override void OnMouseEnter(EventArgs e) {
            try {
                Point p = this.PointToClient(System.Windows.Forms.Cursor.Position);
                overPlay = playBtnRectangle.Contains(p);
                overSpeed = speedBtnRectangle.Contains(p);
            }
            catch (Exception x) { Console.Error.WriteLine(x); }
        }

        protected override void OnMouseLeave(EventArgs e) {
            overPlay = false;
            overSpeed = false;
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
            if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            teacherGlobal.OnMouseMove(this, e);
            try {
                System.Drawing.Point p = (e is Teacher.MouseEventArgs ? (e as Teacher.MouseEventArgs).Location : e.Location);
                overPlay = playBtnRectangle.Contains(p);
                overSpeed = speedBtnRectangle.Contains(p);
            }
            catch (Exception x) { Console.Error.WriteLine(x); }
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
            try {
                if (playBtnRectangle.Contains(e.Location)) {
                    pressPlay = true;
                    this.Update();
                    System.Threading.Thread.Sleep(75);
                    pressPlay = false;
                    this.Update();
                }
                if (speedBtnRectangle.Contains(e.Location)) {
                    pressSpeed = true;
                    this.Update();
                    System.Threading.Thread.Sleep(75);
                    pressSpeed = false;
                    this.Update();
                }
            }
            catch (Exception x) { Console.Error.WriteLine(x); }
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
            try {
                if (playBtnRectangle.Contains(e.Location))
                    OnPlaySampleClick();
                if (speedBtnRectangle.Contains(e.Location)) {
                    switch (speedType) {
                        case SpeedType.normal: speedType = SpeedType.slow; break;
                        case SpeedType.slow: speedType = SpeedType.fast; break;
                        case SpeedType.fast: speedType = SpeedType.normal; break;
                    }
                }
            }
            catch (Exception x) { Console.Error.WriteLine(x); }
        }
        #endregion

        #region VIPerformAction Members

        public void Perform(ActionType actionType, System.EventArgs e) {
            if (actionType == ActionType.Reset) {
                overPlay = false;
                overSpeed = false;
                pressPlay = false;
                pressSpeed = false;
                return;
            }
            if (e is System.Windows.Forms.MouseEventArgs) {
                System.Windows.Forms.MouseEventArgs args = e as System.Windows.Forms.MouseEventArgs;
                if (args != null) {
                    System.Windows.Forms.Cursor.Position = PointToScreen(new Point(args.X, args.Y));
                }
                if (actionType == ActionType.MouseMove) {
                    OnMouseMove(args);
                }
            }
        }

        #endregion
    }
}
