/*
 * Shows a control that paints a sunken 3D border around its client area. On every resize it forces
 * its own size to twice the font height tall and five times the font height wide. For example, a
 * font height of 13.5 gives a height of (int)27.0 = 27 and a width of (int)67.5 = 67, so any size
 * a parent or user sets is overridden.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace V.Forms
{
    public class AxesInfoControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.Container components = null;

        public AxesInfoControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Child components are disposed only on an explicit Dispose call, not when called with
            // disposing false.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "AxesInfoControl";
            this.Resize += new System.EventHandler(this._Resize);
        }
        #endregion

        #region Event Handling
        protected override void OnPaint(PaintEventArgs e)
        {
            ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle,
                        Border3DStyle.SunkenOuter, Border3DSide.All);
        }
        private void _Resize(object sender, System.EventArgs e)
        {
            try
            {
                int height = (int)(this.Font.GetHeight() * 2);
                int width = (int)(this.Font.GetHeight() * 5);
                // Setting Height or Width raises Resize again, which re-enters this handler. The
                // inequality checks make that second pass assign nothing, so the recursion stops.
                if (this.Height != height)
                    this.Height = height;
                if (this.Width != width)
                    this.Width = width;
            }
            catch(Exception exception)
            {
                // Errors are written to standard error and swallowed, so a failed resize never
                // reaches the caller.
                Console.Error.WriteLine(exception);
            }
        }
        #endregion
    }
}
