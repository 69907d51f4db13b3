using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using static V.Forms.Teacher;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using KeyPressEventArgs = System.Windows.Forms.KeyPressEventArgs;
namespace V.Forms
{
   /// <summary>
   /// This C# class extends <see cref="SplitContainer"/> providing VStudio 2005-like look. 
   /// </summary>
   public class VSplitContainer : SplitContainer, VIPerformAction
   {
      /// <summary>
      /// True if a a background pattern should be drawn
      /// </summary>
      protected bool m_drawBkg = false;
      /// <summary>
      /// True when arrow-in-the-middle-of-splitter widget is pressed.
      /// </summary>
      protected bool m_hitArrow = false;
      /// <summary>
      /// True if the controlled panel is collapsed.
      /// </summary>
      protected bool m_collapsed = false;
      /// <summary>
      /// Stores the SplitterDistance when the controlled panel is collapsed.
      /// </summary>
      protected int m_splitterDistance = 0;
      /// <summary>
      /// It is used for using relative coordinates (relative to the VSplitConfainer position).
      /// Stores the reference (x) when the action log is recorded.
      /// </summary>
      protected int m_refsx = 0;
      /// <summary>
      /// It is used to storing current reference (y).
      /// </summary>
      protected int m_refsy = 0;
      /// <summary>
      /// True if the company logo should be drawn (in the background).
      /// </summary>
      protected bool m_drawLogo = true;
      /// <summary>
      /// Min pane size when FixedPanel is splitter is dragged or SplitterDistance is changed...
      /// </summary>
      protected int m_minSize = 25;
      /// <summary>
      /// Default constructor.
      /// </summary>
      public VSplitContainer()
      {
         // allow double-buffering...
         SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
         // Both minimum sizes are zero so a fixed panel can be collapsed to a splitter distance of
         // 0 or size minus SplitterWidth; m_minSize limits dragging instead.
         SplitterWidth = VToolStripRenderer.toolStripRenderer.splitterWidth;
         Panel1MinSize = 0;
         Panel2MinSize = 0;
         AllowDrop = true;
      }
      /// <summary>
      /// Is is true if a a background pattern should be drawn
      /// </summary>
      public bool drawBkg { get { return m_drawBkg; } set { m_drawBkg = value; } }
      /// <summary>
      /// True if the company logo should be drawn (in the background).
      /// </summary>
      public bool drawLogo { get { return m_drawLogo; } set { m_drawLogo = value; } }
      /// <summary>
      /// Returns the arrow-in-the-middle-of-splitter widget rectangle (for hit-test).
      /// </summary>
      [Browsable(false)]
      public Rectangle arrowRect
      {
         get
         {
            try
            {
               // A square two splitter widths wide, centred along the splitter; with Panel2 fixed
               // it is shifted one width toward Panel1. Example: a vertical splitter at X=200,
               // height 400, width 6, Panel1 fixed gives (200, 194, 12, 12).
               return Orientation == Orientation.Vertical ?
                  new Rectangle(SplitterRectangle.X - (FixedPanel == FixedPanel.Panel2 ? SplitterWidth : 0 ),
                  SplitterRectangle.Y + SplitterRectangle.Height / 2 - SplitterWidth,
                  SplitterWidth * 2,
                  SplitterWidth * 2) :
                     new Rectangle(SplitterRectangle.X + SplitterRectangle.Width / 2 - SplitterWidth,
                  SplitterRectangle.Y - (FixedPanel == FixedPanel.Panel2 ? SplitterWidth : 0 ), 
                  SplitterWidth * 2, 
                  SplitterWidth * 2);
            }
            catch (Exception ex)
            {
               Console.Error.WriteLine(ex);
            }
            return Rectangle.Empty;
         }
      }
      /// <summary>
      /// Gets or sets weather the controlled panel is collapsed.
      /// </summary>
      [Browsable(false)]
      public bool collapsed
      {
         get
         {
            return m_collapsed;
         }
         set
         {
            try
            {
               // Collapsing needs a fixed panel to know which side to fold; with FixedPanel None
               // the setter does nothing.
               if (FixedPanel != FixedPanel.None)
               {
                  if (m_collapsed == value)
                     return;
                  // The assignment inside the condition updates state before the tutorial recorder
                  // is notified of open (collapse) or close (expand).
                  if ( (m_collapsed = value) ) 
                     teacherGlobal.OnFormOpen(this);
                  else
                     teacherGlobal.OnFormClose(this);
                  int size = Orientation == Orientation.Vertical ? Width : Height;
                  if (m_collapsed)
                  {
                     // Stores the fixed panel's size, not the raw distance, so restoring after a
                     // resize keeps that panel's size. Example: Width 800, Panel2 fixed, distance
                     // 600, width 6 gives 200; expanding at Width 1000 sets the distance to 800.
                     m_splitterDistance = FixedPanel == FixedPanel.Panel1 ? Math.Max(SplitterDistance, m_minSize) : Math.Max(size - SplitterDistance, SplitterWidth + m_minSize);
                     // Panel1 collapses to zero width; Panel2 collapses by pushing the splitter to
                     // the far edge.
                     SplitterDistance = FixedPanel == FixedPanel.Panel1 ? 0 : size - SplitterWidth;
                  }
                  else
                  {
                     SplitterDistance = FixedPanel == FixedPanel.Panel1 ? m_splitterDistance : size - m_splitterDistance;
                  }
                  Refresh();

               }

            }
            catch (Exception ex)
            {
               Console.Error.WriteLine(ex);
            }
         }

      }
      /// <summary>
      /// Generating resize event.
      /// </summary>
      /// <param name="e">Event info.</param>
      protected override void OnResize(EventArgs e)
      {
         base.OnResize (e);
         // Reports the new size to the recorder so playback can scale pointer positions recorded
         // at a different size.
         teacherGlobal.OnFormSize(this, 0, 0, Width, Height);
      }

      /// <summary>
      /// Renders the background.
      /// </summary>
      /// <param name="e">Gixing graphics to render.</param>
      protected override void OnPaintBackground(PaintEventArgs e)
      {
         try
         {
            e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.backBrush, e.ClipRectangle);
            if(drawLogo)
               VToolStripRenderer.toolStripRenderer.DrawLogo(e.Graphics, this);
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
      }
      /// <summary>
      /// Draws splitter's looks.
      /// </summary>
      /// <param name="e">Graphics to render.</param>
      protected override void OnPaint(PaintEventArgs e)
      {
         try
         {
            VToolStripRenderer.toolStripRenderer.DrawSplitter(e.Graphics, this, true);
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
      }
      /// <summary>
      /// Handles mouse down event.
      /// </summary>
      /// <param name="e">MouseEventArg info.</param>
      protected override void OnMouseDown(MouseEventArgs e)
      {
         // While a tutorial plays, only synthetic Teacher events are handled, so real user input
         // cannot interfere with playback.
         if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
            return;
         teacherGlobal.OnMouseDown(this, e);
         {
            // The hit state is taken at press time; the mouse-up toggle and the drag code both
            // depend on it.
            Cursor = ( m_hitArrow = arrowRect.Contains(e.X, e.Y) ) ? Cursors.Hand : collapsed ? Cursors.Arrow : Orientation == Orientation.Vertical ? Cursors.VSplit : Cursors.HSplit;
         }
      
      }
      /// <summary>
      /// Handles when mouse goes up.
      /// </summary>
      /// <param name="e">MouseEventArgas info.</param>
      protected override void OnMouseUp(MouseEventArgs e)
      {
         if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
            return;
         teacherGlobal.OnMouseUp(this, e);
         {
            // A press on the arrow toggles the collapse state instead of starting a drag.
            if (m_hitArrow)
               collapsed = !collapsed;
         }
      }
      /// <summary>
      /// Handles when mouse is moving.
      /// </summary>
      /// <param name="e">MouseEventArgs info with the mouse position.</param>
      protected override void OnMouseMove(MouseEventArgs e)
      {
         if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
            return;
         teacherGlobal.OnMouseMove(this, e);
         try
         {
            // Capture is true while a button held over the control is down, so this branch covers
            // only hover.
            if (!Capture)
            {
               // cusor is hand when is over arrow-widget... Otherwise is arrow, splitter-cross or no-resize depending splitter orientation and collapse state...
               Cursor = arrowRect.Contains(e.X, e.Y) ? Cursors.Hand : collapsed ? Cursors.Arrow : Orientation == Orientation.Vertical ? Cursors.VSplit : Cursors.HSplit;
            }
            else // while mouse is down (captured)...
            {
               // when the controlled panel is not collapsed we adjust the SplitterDistance to fit the mouse move...
               if (!m_hitArrow && !collapsed && !IsSplitterFixed)
               {
                  // Centres the splitter on the pointer and keeps at least m_minSize on both
                  // sides. Example: Width 500, width 6, min 25 limits the distance to 25..469.
                  SplitterDistance = Orientation == Orientation.Vertical ? 
                     Math.Min(Math.Max(e.X - SplitterWidth / 2, m_minSize), Width - m_minSize - SplitterWidth) :
                        Math.Min(Math.Max(e.Y - SplitterWidth / 2, m_minSize), Height - m_minSize - SplitterWidth);

                  // The size recorded is the fixed panel's size, matching how the FormSize replay
                  // in Perform converts it back.
                  teacherGlobal.OnFormSize(this, FixedPanel == FixedPanel.Panel2 ? (Orientation == Orientation.Vertical ? Width : Height) - SplitterDistance : SplitterDistance, 
                     0, Width, Height);

                  Refresh();
               }
            }

        
      }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
      }
      /// <summary>
      /// Handles when rwhen another element is draggend over this
      /// </summary>
      /// <param name="e"></param>
      protected override void OnDragOver(DragEventArgs e)
      {
         if (teacherGlobal.playerActive && !(e is Teacher.DragEventArgs))
            return;

         try
         {
            // Drag coordinates arrive in screen space; the recorder gets client coordinates.
            Point pointOnPanel = PointToClient(new Point(e.X, e.Y));

            teacherGlobal.OnDragOver(this, new DragEventArgs(e.Data, e.KeyState, pointOnPanel.X, pointOnPanel.Y, e.AllowedEffect, e.Effect));

         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
         // Runs whether or not recording failed, so drop effects are still set.
         base.OnDragOver(e);
      }
      /// <summary>
      /// Avoiding Key events (very important!) 
      /// </summary>
      /// <param name="e">Event info</param>
      protected override void OnKeyDown(KeyEventArgs e)
      {
      }
      /// <summary>
      /// Avoiding key events (very important!) 
      /// </summary>
      /// <param name="e">Event info</param>
      protected override void OnKeyUp(KeyEventArgs e)
      {
      }
      /// <summary>
      /// Avoiding key events (very important!) 
      /// </summary>
      /// <param name="e">Event info</param>
      protected override void OnKeyPress(KeyPressEventArgs e)
      {
      }
      /// <summary>
      /// Replays a recorded action; pointer positions are scaled from the recorded size to the
      /// current one, and the axis across the splitter is snapped onto its centre line.
      /// </summary>
      public void Perform(ActionType actionType, EventArgs e)
      {
         if (actionType == ActionType.Reset)
         {
            Cursor = Cursors.Default;
            return;
         }
         // handle mouse events...
         if (e is MouseEventArgs)
         {
            MouseEventArgs mouseEventArgs = e as MouseEventArgs;
            Cursor = actionType == ActionType.DragOver ? Cursors.No : collapsed ? Cursors.Arrow : Orientation == Orientation.Vertical ? Cursors.VSplit : Cursors.HSplit;
            if (mouseEventArgs != null)
            {
               // The m_refsx and m_refsy guards fall back to unscaled coordinates until a FormSize
               // action has set a reference size. Example: X 100 recorded at width 400, now 800,
               // gives 200.
               Cursor.Position = PointToScreen(new Point(
               Orientation == Orientation.Vertical ? SplitterDistance + SplitterWidth / 2 : m_refsx > 0 ? (mouseEventArgs.X * Width) / m_refsx : mouseEventArgs.X, 
               Orientation != Orientation.Vertical ? SplitterDistance + SplitterWidth / 2 : m_refsy > 0 ? (mouseEventArgs.Y * Height) / m_refsy : mouseEventArgs.Y
               )
               );
            }
         }
         // handle form actions...
         if (e is FormEventArgs)
         {
            FormEventArgs fe = e as FormEventArgs;
            switch (actionType)
            {
               case ActionType.FormOpen:
                  collapsed = true;
                  break;
               case ActionType.FormClose:
                  collapsed = false;
                  break;

               case ActionType.FormSize:
                  // parse the param string. It stores the SplitterDistance (first field) and
                  // the reference width and height (third and fourth fields) when the action was recorded.
                  string[] ar = fe.param == null ? null : fe.param.Split(';');
                  // The param string needs at least four ';'-separated fields; field 2 is not
                  // read.
                  if (ar != null && ar.Length > 3)
                  {
                     int splitterDistance = int.Parse(ar[0] );
                     // Zero or negative distances keep the current splitter but still update the
                     // reference size.
                     if (splitterDistance > 0)
                        SplitterDistance = FixedPanel == FixedPanel.Panel2 ? (Orientation == Orientation.Vertical ? Width : Height) - splitterDistance : splitterDistance;

                     m_refsx = int.Parse(ar[2]);
                     m_refsy = int.Parse(ar[3]);
                     Refresh();
                  }
                  break;
            }
         }

      }
   }
}
