/*
 * Shows one small progress bar per active background worker and polls the core for worker state
 * whenever VToolStripRenderer.UpdateUI fires. _updateUI reads the states and OR-ed flags, resizes
 * and shows or hides the control, and then starts a one-shot timer. _timer_Tick stops that timer,
 * hands the collected flags to core_SetUpdateFlag and raises UpdateUI again, so polling continues
 * while workers are active or flags are pending. Mouse and drag input is reported to
 * teacherGlobal, and Perform replays recorded actions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using static V.Forms.Teacher;

using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using DragEventArgs = System.Windows.Forms.DragEventArgs;

namespace V.Forms {
  public partial class VBkgWorkerInfoControl : UserControl, VIPerformAction {
    protected Timer m_timer = new System.Windows.Forms.Timer();
    protected List<double> m_states = new List<double>();
    /// <summary>
    /// Flags OR-ed from every worker over successive polls; cleared only after the timer tick
    /// passes them to core_SetUpdateFlag.
    /// </summary>
    protected int m_updateFlag = 0;

    public VBkgWorkerInfoControl()
      : base() {
      this.InitializeComponent();

      try {
        VToolStripRenderer.UpdateUI += new EventHandler(this._updateUI);

        m_timer.Enabled = false;
        m_timer.Interval = 1000;
        m_timer.Tick += new EventHandler(this._timer_Tick);
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }

      this.AllowDrop = true;
    }

    protected override void OnPaintBackground(PaintEventArgs e) {
      try {
        e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.statusBarBkgBrush, e.ClipRectangle);
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
    }

    protected override void OnPaint(PaintEventArgs e) {
      try {
        Rectangle rc = this.ClientRectangle;
        rc.Width--;
        rc.Height--;

        for (int i = 0, cnt = m_states.Count; i < cnt; i++) {
          // Bars are drawn right to left, each 4 px wide with a 1 px gap; height is the state
          // clamped to [0,1] times (Height-3). For example, a client height of 20 gives rc.Height
          // 19, and a state of 0.5 gives an 8 px bar.
          e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.statusBarForeBrush, rc.Right - (i + 1) * 5, 2, 4, (int)(Math.Min(Math.Max(m_states[i], 0.0), 1.0) * (rc.Height - 3)));
        }

        e.Graphics.DrawRectangle(VToolStripRenderer.toolStripRenderer.statusBarForePen, rc);
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      // While the player is replaying, only Teacher-created events pass, so real user input is
      // ignored.
      if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
        return;

      teacherGlobal.OnMouseMove(this, e);

      base.OnMouseMove(e);
    }

    protected override void OnDragOver(DragEventArgs e) {
      if (teacherGlobal.playerActive && !(e is Teacher.DragEventArgs))
        return;
      try {
        // Drag coordinates arrive in screen space and are converted to client space before being
        // recorded.
        Point pt = this.PointToClient(new Point(e.X, e.Y));
        teacherGlobal.OnDragOver(this, new DragEventArgs(e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect));
      } catch(Exception x){
        System.Console.Error.WriteLine(x);
      }
      base.OnDragOver(e);
    }

    #region Update

    private void _updateUI(object sender, EventArgs e) {
      try {
        int iMin = 0;
        m_states.Clear();
        // Worker indices are queried in order until core_BkgWorkerState returns 0.
        for (int i = 0; ; i++) {
          int iFlag = 0;
          int iActive = 0;
          double rState = 0.0;

          if (VCoreAPI.core_BkgWorkerState(i, out iFlag, out iActive, out rState) == 0)
            break;

          m_updateFlag |= iFlag;
          if (iActive > 0) {
            // iMin keeps the smallest positive active value, which becomes the timer interval in
            // ms; for example, 500 and 200 give 200.
            iMin = (iMin > 0) ? Math.Min(iMin, iActive) : iActive;
            m_states.Add(rState);
          }    
        }

        if (iMin > 0) {
          // 5 px per bar plus 3 px, matching the layout in OnPaint; three workers give a width of
          // 18.
          int cx = m_states.Count * 5 + 3;
          if(this.Width != cx)
            this.Width = cx;
          if (!this.Visible)
            this.Show();
          this.Refresh();

          m_timer.Interval = iMin;
          m_timer.Start();
        } else {
          if (this.Visible)
            this.Hide();
          // With no active worker but pending flags, a 100 ms tick still delivers those flags.
          if (m_updateFlag != 0) {
            m_timer.Interval = 100;
            m_timer.Start();
          }
        }
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
    }

    private void _timer_Tick(object sender, EventArgs e) {
      try {
        // Stopping first makes the timer one-shot; the next start is decided by the _updateUI that
        // OnUpdateUI triggers.
        m_timer.Stop();
        VCoreAPI.core_SetUpdateFlag(m_updateFlag);
        m_updateFlag = 0;
        VToolStripRenderer.OnUpdateUI();
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
    }

    #endregion

    #region VIPerformAction Members

    /// <summary>
    /// Reset restores the default cursor. Other actions carrying a mouse event move the real cursor
    /// to the recorded point; MouseMove is replayed through OnMouseMove, while DragOver only sets
    /// the drag-copy cursor.
    /// </summary>
    public void Perform(Teacher.ActionType actionType, System.EventArgs e) {
      switch (actionType) {
        case ActionType.Reset: this.Cursor = Cursors.Default; break;
        default:
          if (e is MouseEventArgs) {
            MouseEventArgs mouseEvent = e as MouseEventArgs;
            if (mouseEvent != null)
              Cursor.Position = this.PointToScreen(new System.Drawing.Point(mouseEvent.X, mouseEvent.Y));

            switch (actionType) {
              case ActionType.MouseMove: OnMouseMove(mouseEvent); break;
              case ActionType.DragOver: this.Cursor = VCoreWnd.cursorDragCopy; break;
            }
          }
          break;
      }
    }

    #endregion
  }
}
