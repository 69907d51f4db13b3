using System;
using System.Windows.Forms;

using System.Diagnostics;
using System.Drawing;
namespace V.Forms
{
   /// <summary>
   /// Control displaing information about memory consumption.
   /// </summary>
   public partial class VMemoryInfoControl : UserControl     
   {
      /// <summary>
      /// Memory use value. 
      /// </summary>
      protected float m_memVal = 0.0f;
      /// <summary>
      /// When true, text and frame are black-over-color
      /// Otherwise are color-over-black.
      /// </summary>
      protected bool m_pulse = false;
      /// <summary>
      /// Timer for updating the info.
      /// </summary>
      protected Timer m_timer = new Timer();
      /// <summary>
      /// Text format providing alignment.
      /// </summary>
      protected StringFormat m_fmt = new StringFormat();
      /// <summary>
      /// Default constructor.
      /// </summary>
      public VMemoryInfoControl()
      {
         InitializeComponent();
         try
         {
            if (m_fmt != null)
            {
               m_fmt.Alignment = StringAlignment.Center;
               m_fmt.LineAlignment = StringAlignment.Center;
               m_fmt.Trimming = StringTrimming.EllipsisCharacter;

            }
            // Refreshes ten times a second; the property setters invalidate only when a value
            // changes.
            m_timer.Enabled = true;
            m_timer.Interval = 100;
            m_timer.Tick += _timer_Tick;
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
         AllowDrop = true;
      }
      /// <summary>
      /// Callback for retrieving memory info every tick...
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void _timer_Tick(object sender, EventArgs e)
      {
         try
         {
            
            long ws = Process.GetCurrentProcess().WorkingSet64;
            // Working set is shifted into MiB and divided by 3072, so 1.0 means 3 GB. Example:
            // 1536 MiB gives 0.5. Above 0.9 the pulse flips each tick to flash the text; otherwise
            // it stays off.
            pulse = (memVal = (((ws < 0 ? (0xfffffffeu + ws) : ws) >> 20) / (float)3072)) > 0.9f ? !pulse : false;
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }

      }

      /// <summary>
      /// Current memory use.
      /// </summary>
      protected float memVal { get { return m_memVal; } set { if (m_memVal == value) return; m_memVal = value; Invalidate(); } }

      /// <summary>
      /// When true, text and frame are black-over-color
      /// Otherwise are color-over-black.
      /// </summary>
      protected bool pulse { get { return m_pulse; } set { if (m_pulse == value) return; m_pulse = value; Invalidate(); } }
      /// <summary>
      /// Text rectangle inside client rectangle.
      /// </summary>
      protected Rectangle textRect
      {
         get
         {
            try
            {
               Rectangle rect = ClientRectangle;
               // The text area starts at Y+8, under the 7-pixel bar.
               return new Rectangle(rect.X + 1, rect.Y + 8, rect.Width - 1, rect.Height - 8);
            }
            catch (Exception ex)
            {
               Console.Error.WriteLine(ex);
            }
            return Rectangle.Empty;
         }
      }
      /// <summary>
      /// Rectangle where the use bar-graph is drawn.
      /// </summary>
      protected Rectangle stateRect
      {
         get
         {
            try
            {
               Rectangle rect = ClientRectangle;
               return new Rectangle(rect.X + 1, rect.Y, rect.Width - 2, 7);
            }
            catch (Exception ex)
            {
               Console.Error.WriteLine(ex);
            }
            return Rectangle.Empty;
         }

      }

      /// <summary>
      /// Renders background.
      /// </summary>
      /// <param name="e"></param>
      protected override void OnPaintBackground(PaintEventArgs e)
      {
         try
         {
            e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.statusBarBkgBrush, e.ClipRectangle);
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
      }
      /// <summary>
      /// Draw info in the control's client rectangle.
      /// </summary>
      /// <param name="e"></param>

      protected override void OnPaint(PaintEventArgs e)
      {
         try
         {
            Rectangle srect = stateRect;
            // Clamped to 0..1 for the bar width; the text shows the unclamped value.
            float val = Math.Min(Math.Max(memVal, 0.0f), 1.0f);
            e.Graphics.DrawRectangle(VToolStripRenderer.toolStripRenderer.statusBarForePen, srect);
            e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.statusBarForeBrush,
               srect.X + 2,
               srect.Y + 2,
               (val * (srect.Width - 3)),
               srect.Height - 3);
            // Above 90% the text area is filled, so the pulsing text alternates between the two
            // status-bar brushes.
            if (memVal > 0.9f)
            {
               e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.statusBarForeBrush, textRect);
            }
            // Shows GB used: memVal times 3.072 gives GB. Example: 0.5 shows "1.54 [3GB]". The
            // percentage passed as argument 1 is not used by the format.
            e.Graphics.DrawString(string.Format("{0} [3GB]",
               (memVal * 3.072f).ToString("f2"),
               (val * 100.0f).ToString("f1")), Font, pulse ? VToolStripRenderer.toolStripRenderer.statusBarBkgBrush :
                  VToolStripRenderer.toolStripRenderer.statusBarForeBrush, textRect, m_fmt);
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
      }


   }
}
