/*
 * Owner-drawn scrollable list of check-box rows built on VScrollPanel, with items kept in m_items
 * and painted as fixed-height rows shifted by scrollPosition. Mouse and keyboard input move the
 * hover row (hit) and the selection, or toggle check marks, raising SelectedItemChange and
 * ItemChangeState. Every selection change calls UpdateValue, which writes the selected item's
 * value through m_wraper according to m_type and then raises VToolStripRenderer.OnUpdateUI. Input
 * is first reported to teacherGlobal with Y converted to content coordinates; during playback real
 * input is dropped and Perform replays recorded events after converting them back.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;


using static V.Forms.Teacher;
using static V.Forms.Language;

using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;

namespace V.Forms {
  // Scrollable list of check boxes
  public class VCheckedListBox : VScrollPanel, Teacher.VIPerformAction, VIToolStripControl {
    /// <summary>
    /// One row: data supplies the displayed text, value is what UpdateValue writes when the row is
    /// selected, and Checked holds the mark.
    /// </summary>
    public class Item {
      protected object m_data;
      protected object m_value;
      protected bool m_checked;

      public Item(object _data, object _value, bool _checked) {
        this.m_data = _data;
        this.m_value = _value;
        this.m_checked = _checked;
      }

      public bool Checked {
        get { return m_checked; }
        set { m_checked = value; }
      }
      public object data { get { return m_data; } }
      public object value { get { return m_value; } }

      /// <summary>
      /// Returns an empty string when data is null or its ToString throws.
      /// </summary>
      public override string ToString() {
        try {
          if (data != null) {
            return data.ToString();
          }
        } catch (Exception x) {
          System.Console.Error.WriteLine(x);
        }

        return string.Empty;
      }
    }

    protected bool m_useScrollBar = false;
    protected List<Item> m_items = new List<Item>();
    /// <summary>
    /// Row indexes, with -1 meaning none: m_hit is the hovered row and m_selected is the chosen
    /// row.
    /// </summary>
    protected int m_hit = -1;
    protected int m_selected = -1;
    /// <summary>
    /// Set to false between BeginUpdate and EndUpdate so that AddItem does not repaint for each
    /// item.
    /// </summary>
    protected bool m_update = true;
    /// <summary>
    /// Set by keyboard navigation so the next mouse move does not overwrite hit with the row under
    /// the pointer; that move clears it.
    /// </summary>
    protected bool m_keyPress = false;
    protected bool m_usecheckbox = true;
    protected bool m_capture = false;

    public event EventHandler ItemChangeState;

    public void OnItemChangeState(Item item) {
      // The sender passed is the Item itself (or null), not the control.
      if (ItemChangeState != null) ItemChangeState(item, EventArgs.Empty);
    }

    public event EventHandler SelectedItemChange;

    public void OnSelectedItemChange(Item item) {
      if (SelectedItemChange != null) SelectedItemChange(item, EventArgs.Empty);
    }

    protected ulong m_cid;
    protected int m_id;
    protected VIPropertyWraper m_wraper;
    protected int m_type;
    protected string m_langID;

    protected int m_dim;

    protected string m_text = string.Empty;
    protected int m_sizeXvalue;
    protected int m_sizeXtext;
    protected int m_sizeXuser = 150;

    protected int m_postID = -1;
    protected int m_group = -1;

    protected int m_height = 200;

    public VCheckedListBox()
      : base() {
      // Here both measured widths are 0, so the size is 150 x 200.
      this.Size = new System.Drawing.Size(m_sizeXtext + m_sizeXvalue + m_sizeXuser, m_height);
    }

    public VCheckedListBox(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID, int group)
      : base() {
      m_cid = cid;
      m_id = id;
      m_wraper = wraper;
      m_type = type;
      m_text = text;
      m_langID = langID;
      m_dim = dim;
      m_group = group;
      m_postID = postID;

      using (System.Drawing.Graphics graphics = this.CreateGraphics()) {
        // An empty label keeps the text width at 0; otherwise the translated label is measured.
        if (text.Length > 0)
          m_sizeXtext = (int)graphics.MeasureString(ToStringTranslated(), this.Font).Width;
      }

      this.Size = new System.Drawing.Size(m_sizeXtext + m_sizeXvalue + m_sizeXuser, m_height);

      UpdateValue(false, false);
    }

    public override string Text {
      get { return m_text; }
      set {
        if (m_text == value)
          return;
        m_text = value;
        try {
          using (System.Drawing.Graphics graphics = this.CreateGraphics()) {
            m_sizeXtext = (int)graphics.MeasureString(ToStringTranslated(), this.Font).Width;
          }

          this.Size = new System.Drawing.Size(m_sizeXtext + m_sizeXvalue + m_sizeXuser, m_height);
        } catch (Exception x) {
          System.Console.Error.WriteLine(x);
        }
        this.Invalidate();
      }
    }

    public virtual object State { get { return null; } set { } }

    public override bool capture {
      get {
        // During playback this reads m_capture, which OnMouseDown and OnMouseUp set; otherwise it
        // reads the control's real mouse capture. The setter writes only m_capture.
        return teacherGlobal.playerActive ? m_capture : this.Capture;
      }
      set { m_capture = value; }
    }

    public override int scrollSize {
      // Content height is row count times row height plus 1; for example, 10 items give 191.
      get { return itemHeight * m_items.Count + 1; }
    }

    public override int scrollPosition {
      get { return base.scrollPosition; }

      set {
        try {
          if (teacherGlobal.playerActive)
            return;

          // The offset is always between Height-scrollSize and 0. With Height 200 and scrollSize
          // 400 the range is [-200, 0], so 50 becomes 0; content shorter than the control forces
          // 0. The change is reported to the teacher, and the setter does nothing during playback.
          int scrollPos = Math.Min(Math.Max(value, this.Height - scrollSize), 0);
          if (m_scrollPosition != scrollPos) {
            m_scrollPosition = scrollPos;
            this.Refresh();
            teacherGlobal.OnFormScroll(this, 0, m_scrollPosition);
          }
        } catch (Exception x) {
          System.Console.Error.WriteLine(x);
        }
      }
    }

    [System.ComponentModel.Browsable(false)]
    public virtual int itemHeight { get { return 19; } }
    [System.ComponentModel.Browsable(false)]
    public virtual int hit {
      get { return m_hit; }
      set {
        if (m_hit == value) return;
        m_hit = value;
        this.Invalidate();
      }
    }
    [System.ComponentModel.Browsable(false)]
    public virtual int selected {
      get { return m_selected; }
      set {
        if (m_selected == value)
          return;
        m_selected = value;
        this.Invalidate();
        try {
          // Raised with null when the selection is out of range, for example -1.
          OnSelectedItemChange((m_selected > -1 && m_selected < m_items.Count) ? m_items[m_selected] : null);
        } catch (Exception x) {
          System.Console.Error.WriteLine(x);
        }
        // Every selection change, whether from mouse, keyboard or code, pushes the selected value
        // to the wrapper.
        UpdateValue(true, true);
      }
    }
    [System.ComponentModel.Browsable(false)]
    public virtual bool useCheckBox {
      get { return m_usecheckbox; }
      set {
        if (m_usecheckbox == value) return;
        m_usecheckbox = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// Appends the post ID when it is 0 or more, so text "Mode" with postID 2 gives "Mode 2".
    /// GetHashCode uses this string, so equal labels hash equally.
    /// </summary>
    public override string ToString() { return m_text == null ? string.Empty : m_text + ((m_postID > -1) ? " " + m_postID : string.Empty); }
    public virtual string ToStringTranslated() { return languageGlobal.GetPropertyText(m_langID, m_text) + ((m_postID > -1) ? " " + m_postID : string.Empty); }

    public override int GetHashCode() { return ToString().GetHashCode(); }

    public Item AddItem(object data, object value) {
      return AddItem(data, value, false);
    }

    public Item AddItem(object data, object value, bool bChecked) {
      Item item = null;
      try {
        // Returns null if adding the item throws.
        m_items.Add(item = new Item(data, value, bChecked));
        if (m_update)
          this.Invalidate();
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }

      return item;
    }

    public void BeginUpdate() {
      m_update = false;
    }

    public void EndUpdate() {
      m_update = true;
      this.Invalidate();
    }

    protected override void OnPaintBackground(PaintEventArgs e) {
      base.OnPaintBackground(e);
      try {
        e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.windowBrush, this.DisplayRectangle);
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
    }

    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
      base.OnPaint(e);
      try {       
        // Rows start at the display top shifted by scrollPosition, which is 0 or less, so rows
        // above the view get negative Y values.
        Rectangle rcItem = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y + scrollPosition, DisplayRectangle.Width, itemHeight);
        Rectangle rcBox = rcItem;
        Rectangle rcText = rcItem;

        // The check box is a square as tall as the row, inset by 3 px, which gives 13 px for a 19
        // px row; the text takes the remaining width.
        rcBox.Width = rcBox.Height;
        rcText.Width -= rcBox.Width;
        rcText.X += rcBox.Width;
        rcBox.Inflate(-3, -3);

        using (StringFormat g = new StringFormat(StringFormatFlags.NoWrap)) {
          g.Alignment = StringAlignment.Near;
          g.LineAlignment = StringAlignment.Center;
          g.Trimming = StringTrimming.EllipsisCharacter;

          for (int i = 0, cnt = m_items.Count; i < cnt; i++) {
            try {
              // Rows entirely above the top are skipped, and the loop stops once a row's top
              // passes the bottom.
              if (rcItem.Bottom > DisplayRectangle.Top) {
                // The hovered row is drawn pushed, and a selected row that is not hovered is drawn
                // flat and checked.
                if (hit == i || selected == i)
                  VToolStripRenderer.toolStripRenderer.DrawButton(e.Graphics, rcItem, (hit == i) ? System.Windows.Forms.ButtonState.Pushed : System.Windows.Forms.ButtonState.Flat | System.Windows.Forms.ButtonState.Checked);

                if (useCheckBox) {
                  e.Graphics.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rcBox);
                  if (m_items[i].Checked) {
                    // The check mark is drawn as an X across the inner box.
                    e.Graphics.DrawLine(VToolStripRenderer.toolStripRenderer.windowTextPen, rcBox.Left + 3, rcBox.Top + 3, rcBox.Right - 3, rcBox.Bottom - 3);
                    e.Graphics.DrawLine(VToolStripRenderer.toolStripRenderer.windowTextPen, rcBox.Right - 3, rcBox.Top + 3, rcBox.Left + 3, rcBox.Bottom - 3);
                  }
                }

                if (rcText.Width > 0)
                  e.Graphics.DrawString(m_items[i].ToString(), this.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rcText, g);
              }
            } catch (Exception x) {
              System.Console.Error.WriteLine(x);
            }

            rcItem.Y += itemHeight;
            rcBox.Y += itemHeight;
            rcText.Y += itemHeight;
            if (rcItem.Y > DisplayRectangle.Bottom)
              break;
          }
        }
        Rectangle rc = DisplayRectangle;
        e.Graphics.DrawRectangle(VToolStripRenderer.toolStripRenderer.groupBoxBorderPen, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
    }

    protected virtual int HitTest(System.Drawing.Point pt) {
      try {
        // Maps a view Y to a row by removing the scroll offset, for example (30 - (-38)) / 19 = 3.
        // Results outside the list give -1.
        int i = (pt.Y - scrollPosition) / itemHeight;
        if (i > -1 && i < m_items.Count)
          return i;
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }

      return -1;
    }

    public void ScrollTo(int item, int oldScrollY) {
      // Picks an offset that keeps the row visible: no more than the row's top, no less than its
      // bottom minus Height, and otherwise the old offset. For example, item 20 with Height 200
      // and oldScrollY 100 gives max(min(100,380), 399-200) = 199, so the position is -199, which
      // the setter then clamps.
      scrollPosition = -Math.Max(Math.Min(oldScrollY, item * itemHeight), (item + 1) * itemHeight - this.Height);
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
        return;

      // Recorded with Y in content coordinates so replay does not depend on the scroll position.
      teacherGlobal.OnMouseDown(this, WrapMouseMsg(e));

      if (!this.Focused)
        this.Focus();

      capture = true;
      try {
        int i = HitTest(e.Location);
        // The else branch runs only for a click on a row, left of the scroll bar, within the first
        // itemHeight pixels (the check-box column); it selects and toggles. Any other click
        // selects the hit row and passes the event to the base panel, and the flag then routes
        // later moves to the base as well.
        if (m_useScrollBar = (!(i >= 0 && scrollBarRectangle.Left > e.X) || e.X > itemHeight)) {
          if (i > -1) selected = i;
          base.OnMouseDown(e);
        } else {
          // m_useScrollBar is true if I want this control to handle the message
          this.Cursor = Cursors.Default;
          
          if (i > -1) {
            selected = i;
            if (useCheckBox) {
              m_items[i].Checked = !m_items[i].Checked;
              this.Invalidate();
              OnItemChangeState(m_items[i]);
            }
          }
        }
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
    }

    protected override void OnMouseUp(MouseEventArgs e) {
      if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
        return;

      teacherGlobal.OnMouseUp(this, WrapMouseMsg(e));

      base.OnMouseUp(e);
      // Cleared so that moves after release no longer go to the base panel.
      m_useScrollBar = false;

      capture = false;
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
        return;

      teacherGlobal.OnMouseMove(this, WrapMouseMsg(e));

      try {
        // Hover follows the pointer unless capture is held or the last change came from the
        // keyboard.
        if (!capture && !m_keyPress)
          hit = HitTest(e.Location);

        m_keyPress = false;

        // m_useScrollBar is true if I want this control to handle the message
        if (m_useScrollBar)
          base.OnMouseMove(e);
        else if (!capture)
          this.Cursor = !(scrollBarRectangle.Left > e.X && scrollSize > this.Height && e.X > itemHeight) ? Cursors.Default : Cursors.Hand;
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
    }

    protected override void OnMouseWheel(MouseEventArgs e) {
      if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
        return;

      teacherGlobal.OnMouseWheel(this, WrapMouseMsg(e));
      base.OnMouseWheel(e);
    }

    /// <summary>
    /// Treating every key as an input key lets arrows, Home/End and PageUp/PageDown reach OnKeyDown
    /// instead of being used for focus navigation.
    /// </summary>
    protected override bool IsInputKey(Keys keyData) { return true; }

    protected override void OnKeyDown(KeyEventArgs e) {
      if (teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs))
        return;

      teacherGlobal.OnKeyDown(this, e.KeyCode);

      try {
        if (m_items.Count == 0)
          return;

        // The start may be -1 (no selection); Down then moves to 0, and Up is clamped to 0.
        int i = selected;
        int scrollPos = -scrollPosition;
        if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right) {
          i = Math.Min(Math.Max(i + 1, 0), m_items.Count - 1);
          m_keyPress = true;
        }

        if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Left) {
          i = Math.Min(Math.Max(i - 1, 0), m_items.Count - 1);
          m_keyPress = true;
        }

        if (e.KeyCode == Keys.Home) {
          i = 0;
          m_keyPress = true;
        }

        if (e.KeyCode == Keys.End) {
          i = m_items.Count - 1;
          m_keyPress = true;
        }

        // Space toggles the current row without setting m_keyPress, so it neither moves the
        // selection nor scrolls.
        if (e.KeyCode == Keys.Space && useCheckBox && i > -1 && i < m_items.Count) {
          m_items[i].Checked = !m_items[i].Checked;
          this.Invalidate();
          OnItemChangeState(m_items[i]);
        }

        if (itemHeight > 0) {
          if (e.KeyCode == Keys.Next) {
            // Page keys move by the number of whole rows that fit, for example 200 / 19 = 10.
            i = Math.Min(Math.Max(i + this.Height / itemHeight, 0), m_items.Count - 1);
            m_keyPress = true;
          }

          if (e.KeyCode == Keys.Prior) {
            i = Math.Min(Math.Max(i - this.Height / itemHeight, 0), m_items.Count - 1);
            m_keyPress = true;
          }
        }

        if (m_keyPress) {
          // Setting selected raises SelectedItemChange and UpdateValue, and the scroll uses the
          // offset taken before the key was handled.
          ScrollTo(hit = selected = i, scrollPos);
        }
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
    }

    protected MouseEventArgs WrapMouseMsg(MouseEventArgs e) {
      try {
        // Converts view Y to content Y; since scrollPosition is 0 or less, y 10 at -38 becomes 48.
        // The original event is returned on failure.
        return new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y - scrollPosition, e.Delta);
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
      return e;
    }

    protected Teacher.MouseEventArgs UnWrapMouseMsg(Teacher.MouseEventArgs e) {
      try {
        // Inverse of WrapMouseMsg, turning recorded content Y back into view Y for replay.
        if (e != null)
          return new Teacher.MouseEventArgs(e.Button, e.Clicks, e.X, e.Y + scrollPosition, e.Delta, e.ctrl, e.alt, e.shift, e.param);
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }
      return e;
    }

    #region VIPerformAction Members

    /// <summary>
    /// Replays a recorded action. Mouse events are converted back to view coordinates, the real
    /// cursor is moved there, and the event is sent through the normal handlers, which accept it
    /// because it is a Teacher event.
    /// </summary>
    public void Perform(Teacher.ActionType actionType, System.EventArgs e) {
      if (e is Teacher.MouseEventArgs) {
        Teacher.MouseEventArgs mouseEvent = e as Teacher.MouseEventArgs;
        mouseEvent = UnWrapMouseMsg(mouseEvent);

        if (mouseEvent != null)
          Cursor.Position = this.PointToScreen(new System.Drawing.Point(mouseEvent.X, mouseEvent.Y));

        switch (actionType) {
          case ActionType.MouseDown:
            OnMouseDown(mouseEvent);
            break;
          case ActionType.MouseUp:
            OnMouseUp(mouseEvent);
            break;
          case ActionType.MouseMove:
            OnMouseMove(mouseEvent);
            break;
          case ActionType.MouseWheel:
            OnMouseWheel(mouseEvent);
            break;
        }
      }

      if (e is FormEventArgs) {
        FormEventArgs formEvent = e as FormEventArgs;

        switch (actionType) {
          case ActionType.FormClose:
            if (this.Parent is Form)
              (this.Parent as Form).Close();

            break;
          case ActionType.FormScroll:
            // Takes the second ';'-separated field of param as the offset, clamped like the
            // scrollPosition setter. It is assigned directly because that setter ignores writes
            // during playback, and it is not reported again.
            int sp = Math.Min(Math.Max(int.Parse(formEvent.param.Split(';')[1]), this.Height - scrollSize), 0);
            if (m_scrollPosition != sp) {
              m_scrollPosition = sp;
              this.Refresh();
            }
            break;
        }
      }

      if ((e is KeyEventArgs) && (actionType == ActionType.KeyDown))
        OnKeyDown(e as KeyEventArgs);

      if (e is PropertyEventArgs) {
        PropertyEventArgs propEvent = e as PropertyEventArgs;
        // Writes the recorded text to the wrapper according to m_type; ttime and unknown types
        // write nothing. UpdateUI is still raised if parsing throws.
        if (actionType == ActionType.PropertyEnter && m_wraper != null && propEvent.name == "value") {
          try {
            switch ((VCoreAPI.ParamType)m_type) {
              case VCoreAPI.ParamType.ttime: break;
              case VCoreAPI.ParamType.tstring: m_wraper.SetValueString(m_cid, m_id, propEvent.text); break;
              case VCoreAPI.ParamType.tdouble: m_wraper.SetValueReal(m_cid, m_id, double.Parse(propEvent.text)); break;
              case VCoreAPI.ParamType.tint: m_wraper.SetValueInt(m_cid, m_id, int.Parse(propEvent.text)); break;
              default: break;
            }
          } finally {
            VToolStripRenderer.OnUpdateUI();
          }
        }
      }
    }

    #endregion

    #region VIToolStripControl Members

    public virtual ulong cid {
      get { return m_cid; }
      set { m_cid = value; }
    }

    public virtual int id {
      get { return m_id; }
      set { m_id = value; }
    }

    public virtual int type { get { return m_type; } }

    public virtual int sizeXtext {
      get { return m_sizeXtext; }
      // Both setters rebuild the width as text + value + user width, with the height fixed at
      // m_height.
      set { this.Size = new System.Drawing.Size((m_sizeXtext = value) + m_sizeXvalue + m_sizeXuser, m_height); }
    }

    public virtual int sizeXvalue {
      get { return m_sizeXvalue; }
      set { this.Size = new System.Drawing.Size(m_sizeXtext + (m_sizeXvalue = value) + m_sizeXuser, m_height); }
    }

    public virtual void Rebuild() { }

    /// <summary>
    /// Only a true bSet does anything, and it is skipped during playback. The selected value is
    /// recorded as a "value" PropertyEnter, then converted by m_type and written. OnUpdateUI runs
    /// in the finally block even if parsing fails, and the exception is then logged.
    /// </summary>
    public virtual void UpdateValue(bool bSet, bool bRefresh) {
      try {
        if (bSet) {
          if (teacherGlobal.playerActive)
            return;

          if (m_wraper != null) {
            try {
              if (m_selected > -1 && m_selected < m_items.Count) {
                teacherGlobal.OnPropertyEnter(this, "value", m_items[m_selected].value.ToString());

                switch ((VCoreAPI.ParamType)m_type) {
                  case VCoreAPI.ParamType.ttime: break;
                  case VCoreAPI.ParamType.tstring: m_wraper.SetValueString(m_cid, m_id, m_items[m_selected].value.ToString()); break;
                  case VCoreAPI.ParamType.tdouble: m_wraper.SetValueReal(m_cid, m_id, double.Parse(m_items[m_selected].value.ToString())); break;
                  case VCoreAPI.ParamType.tint: m_wraper.SetValueInt(m_cid, m_id, int.Parse(m_items[m_selected].value.ToString())); break;
                  default: break;
                }
              }
            } finally {
              VToolStripRenderer.OnUpdateUI();
            }
          }
        }
      } catch (Exception x) {
        System.Console.Error.WriteLine(x);
      }

    }

    #endregion
  }
}
