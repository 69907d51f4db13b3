/*
 * Implements a labelled slider item whose value is read from and written to a VIPropertyWraper: as
 * a real number when m_type is 4, or as an integer when it is 2. Rebuild loads min, max and step
 * from the wrapper. UpdateValue writes m_value back and rereads it, so the shown value is whatever
 * the wrapper returned. Dragging, the wheel and keys change m_value and then call
 * UpdateValue(true, true); Return or a click on the value area opens an inline TextBox whose text
 * is parsed on commit. Each input handler first reports the event to teacherGlobal with X measured
 * from textRect.Right, and while playerActive is set ignores events not of Teacher's own argument
 * types; Perform replays such events, adding that offset back.
 */
using System;
using System.Drawing;
using System.Data.Common;
using System.Globalization;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using static V.Forms.Teacher;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using DragEventArgs = System.Windows.Forms.DragEventArgs;

namespace V.Forms
{
	public class VSliderControl : VToolStripControl, VIPerformAction
	{
		#region Class variables
		/// <summary>
		/// Pairs a from/to range with a text, exposed read-only through properties.
		/// </summary>
		public class IntervalTooltip
		{
			protected double m_from;
			protected double m_to;
			protected string m_text = string.Empty;
			
			public IntervalTooltip(double from, double to, string text)
			{
				m_from = from;
				m_to = to;
				m_text = text;
			}
			
			public double from { get { return m_from; }}
			public double to { get { return m_to; }}
			public string text { get { return m_text; }}
		}
		
		/// <summary>
		/// Snapshot of the value and interaction flags used by the State property; range, step and
		/// m_valid are not part of it.
		/// </summary>
		public class VSliderState
		{
			public double m_value = 0;
			public bool m_over = false;
			public bool m_slider = false;
			public bool m_move = false;
			public int m_firstX = 0;
			public int m_firstY = 0;
		
			public VSliderState(double v, bool over, bool slider, bool move, int firstX, int firstY)
			{
				m_value = v;
				m_over = over;
				m_slider = slider;
				m_move = move;
				m_firstX = firstX;
				m_firstY = firstY;
			}
		}

		/// <summary>
		/// Range and increment; Rebuild overwrites them for types 4 and 2, and these defaults stay
		/// for any other type.
		/// </summary>
		protected double m_max = 1;
		protected double m_min = 0;
		protected double m_step = 0.01;

		protected double m_value = 0;
		protected bool m_over = false;
		protected bool m_slider = false;
		protected bool m_move = false;
		/// <summary>
		/// False when the last wrapper read or write failed; OnPaint then shows the dimension name
		/// without a number.
		/// </summary>
		protected bool m_valid = true;
		protected int m_firstX = 0;
		protected int m_firstY = 0;
		
		/// <summary>
		/// Inline editor placed over valueRect; it stays null when the control is built with empty
		/// text, which disables editing by Return or by click.
		/// </summary>
		protected TextBox m_edit = null;
		
		protected System.Collections.ArrayList m_intervals = new System.Collections.ArrayList();
		#endregion Class variables
		
		public VSliderControl(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID, int group) :
			base(cid, id, wraper, type, dim, text, langID, postID, group)
		{
			MouseMove += new MouseEventHandler(_MouseMove);
			MouseEnter += new EventHandler(_MouseEnter);
			MouseLeave += new EventHandler(_MouseLeave);
			MouseDown += new MouseEventHandler(_MouseDown);
			DragOver += new DragEventHandler(_DragOver);
			KeyDown += new KeyEventHandler(_KeyDown);
			GotFocus += new EventHandler(_GotFocus);
			LostFocus += new EventHandler(_LostFocus);
			MouseWheel += new MouseEventHandler(_MouseWheel);
			
			// Rebuild must run before UpdateValue so the range is known. The value area's width is
			// measured from a sample digit string ("000,000" for the real type, "000" otherwise)
			// plus the dimension name.
			Rebuild();
			
			if (text.Length > 0)
			{
				using (Graphics g = CreateGraphics())
				{
					m_sizeXtext = (int)g.MeasureString(ToStringTranslated(), Font).Width;
					m_sizeXvalue = (int)g.MeasureString(
						(m_type == 4 ? "000,000" : "000") +
						Marshal.PtrToStringAuto(VCoreAPI.dim_Name(m_dim)) ,
						Font).Width;
				}

				if ((m_edit = new TextBox()) != null)
				{
					m_edit.Location = valueRect.Location;
					m_edit.Size = valueRect.Size;
					m_edit.BorderStyle = BorderStyle.FixedSingle;
					m_edit.Visible = false;
					m_edit.LostFocus += new EventHandler(_edit_LostFocus);
					m_edit.KeyDown += new KeyEventHandler(_edit_KeyDown);
					Controls.Add(m_edit);
				}
			}

			Size = new Size(m_sizeXtext + m_sizeXvalue + m_sizeXuser, m_height);
			
			// Reads the initial value without writing it or forcing an immediate paint.
			UpdateValue(false, false);
		}

		#region State
		public override object State
		{
			get
			{
				try
				{
					return new VSliderState(m_value, m_over, m_slider, m_move, m_firstX, m_firstY);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
      	return null;
			}
			
			// Anything other than a VSliderState is ignored; the restored value is not written to
			// the wrapper and no repaint is requested.
			set
			{
				try
				{
					VSliderState state = value as VSliderState;
					
					if (state != null)
					{
						m_value = state.m_value;
						m_over = state.m_over;
						m_slider = state.m_slider;
						m_move = state.m_move;
						m_firstX = state.m_firstX;
						m_firstY = state.m_firstY;
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
			}
		}
		#endregion

		public bool EditMode
		{
			get { try {	return m_edit != null ? m_edit.Visible : false;	} catch (Exception e ) { Console.Error.WriteLine( e ); } return false; }
		}

		public override void Rebuild()
		{
			try
			{
				if (m_wraper != null)
				{
					if (m_type == 4)
					{
						// Real ranges go straight into the fields; the integer form goes through
						// locals because out arguments must match the parameter type exactly.
						m_wraper.SliderRealParams(m_cid, m_id, out m_min, out m_max, out m_step);
					}
					if (m_type == 2)
					{
						int min = 0, max = 0, step = 0;
						m_wraper.SliderIntParams(m_cid, m_id, out min, out max, out step);
						m_min = min; m_max = max; m_step = step;
					}
					Invalidate();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		
		/// <summary>
		/// With bSet, writes m_value and reads it back, so m_value ends up as the wrapper's stored
		/// value; m_valid is false if either call fails. Without bSet it only reads. A repaint is
		/// queued when writing or when the read value differs, and bRefresh makes it paint at once
		/// via Update.
		/// </summary>
		public override void UpdateValue(bool bSet, bool bRefresh)
		{
			try
			{
				double v = 0;
				
				if (bSet)
				{
					try
					{
						if (m_wraper != null)
						{
							if (m_type == 4)
							{
								m_valid = m_wraper.SetValueReal(m_cid, m_id, m_value) && m_wraper.GetValueReal(m_cid, m_id, out v);
							}
							if (m_type == 2)
							{
								int value = 0;
								m_valid = m_wraper.SetValueInt(m_cid, m_id, (int)m_value) && m_wraper.GetValueInt(m_cid, m_id, out value);
								v = value;
							}
						}
					}
					finally
					{
						// Runs even when the wrapper throws, so every write attempt is followed by
						// the renderer's OnUpdateUI call.
						VToolStripRenderer.OnUpdateUI();
					}
				}
				else
				{
					if (m_wraper != null)
					{
						if (m_type == 4)
						{
							m_valid = m_wraper.GetValueReal(m_cid, m_id, out v);
						}
						if (m_type == 2)
						{
							int value = 0;
							m_valid = m_wraper.GetValueInt(m_cid, m_id, out value);
							v = value;
						}
					}
				}
				
				if (bSet || m_value != v)
				{
					m_value = v;
					Invalidate();
					
					if (bRefresh) Update();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
		        // Declares these keys as input so they arrive at KeyDown instead of moving focus;
		        // Up and Down are not included.
		        switch (keyData)
		        {
		                case Keys.Return:
		                case Keys.Right:
		                case Keys.Left:
		                case Keys.Home:
		                case Keys.End:
		                case Keys.PageUp:
		                case Keys.PageDown:
		                        return true;
		        }
		        return false;
		}

                protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				VToolStripRenderer.toolStripRenderer.DrawItemBackground(
					e.Graphics, ClientRectangle, Focused, m_over, false); 
				string val = string.Empty;
				if (m_valid)
				{
					if (m_type == 4)
					{
						val = VCoreAPI.dim_Convert(m_dim, m_value).ToString("f3");
					}
					if (m_type == 2)
					{
						val = ((int)VCoreAPI.dim_Convert(m_dim, m_value)).ToString();
					}
				}

				// The slider position is the clamped value's fraction of the range: min 0, max 10
				// and value 12.5 give 1. Equal min and max give 0, which avoids dividing by zero.
				// A negative m_group wraps the label in brackets.
				VToolStripRenderer.toolStripRenderer.DrawSlider(e.Graphics,
					userRect, textRect, valueRect, Font,
					(m_max != m_min) ? ((Math.Min(Math.Max(m_value, m_min), m_max) - m_min) / (m_max - m_min)) : 0, 
					(m_group < 0 ? "[ " + ToStringTranslated() + " ]" : ToStringTranslated()) ,
					val + Marshal.PtrToStringAuto(VCoreAPI.dim_Name(m_dim)),
					m_over, false
				);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		
		private void _LostFocus(object sender, EventArgs e)
		{
			Invalidate();
		}

		private void _GotFocus(object sender, EventArgs e)
		{
			Invalidate();
		}


		private void _MouseDown(object sender, MouseEventArgs e)
		{
      // While playerActive is set, only replayed Teacher.MouseEventArgs get through and real mouse
      // input stops here; every event that passes is reported with X relative to textRect.Right.
      if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
      teacherGlobal.OnMouseDown(this, new MouseEventArgs(
        e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));
			
			try
			{
				if (!Focused) Focus();
				
				if (valueRect.Contains(e.X, e.Y))
				{
					_KeyDown(m_edit, new KeyEventArgs(Keys.Return));
				}
				
				// The hit area is widened by 5 pixels on each side, so a press just outside the
				// track still grabs it.
				m_slider = Rectangle.Inflate(userRect, 5, 0).Contains(e.X, e.Y);
				
				// A press left of textRect.Right on a movable VContextMenuStrip starts dragging
				// the whole menu; the press point is kept as the origin for MouseMove.
				if ((m_move = e.X < textRect.Right && Parent is VContextMenuStrip && (Parent as VContextMenuStrip).movable))
				{
					m_firstX = e.X;
					m_firstY = e.Y;
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		
		private void _MouseMove(object sender, MouseEventArgs e)
		{
      if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
      teacherGlobal.OnMouseMove(this, new MouseEventArgs(
        e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));
			
			try
			{
				if ((e.Button & MouseButtons.Left) != 0)
				{
					if (m_slider)
					{
						Rectangle slider = userRect;
						// Maps the pointer linearly onto the range and clamps it. For example, a
						// track starting at 100 with width 200, range 0 to 1 and X 150 gives 50 *
						// 1 / 200 + 0 = 0.25.
						m_value = Math.Min(Math.Max((e.X - slider.Left) * (m_max - m_min) / slider.Width + m_min, m_min), m_max);
						UpdateValue(true, true);
					}
					else if (m_move)
					{
						// Moves the parent by the pointer's offset from the press point; because
						// this control moves with its parent, that origin stays valid between
						// moves.
						Parent.Location = new Point(Parent.Left + e.X - m_firstX, Parent.Top + e.Y - m_firstY);
					}
				}
				else
				{
					// With no left button down, only updates the cursor to show where a menu drag
					// would start.
					Cursor = e.X < textRect.Right && Parent is VContextMenuStrip && (Parent as VContextMenuStrip).movable ? Cursors.SizeAll : Cursors.Default;
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		private void _MouseWheel(object sender, MouseEventArgs e)
		{
      if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
      teacherGlobal.OnMouseWheel(this, new MouseEventArgs(
        e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));

			try
			{
				// Moves one step per wheel event in the direction of Delta, whatever its size; no
				// clamping is done here.
				m_value += e.Delta > 0 ? m_step : -m_step;
				UpdateValue(true, true);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		
		private void _MouseEnter(object sender, EventArgs e)
		{
			m_over = true;
			Invalidate();
		}
		
		private void _MouseLeave(object sender, EventArgs e)
		{
			m_over = false;
			Invalidate();
		}

		private void _DragOver(object sender, DragEventArgs e)
		{
      if (teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
			
			try
			{
				// Only reports the drag to teacherGlobal, converting screen coordinates to client
				// ones first; the value is not changed.
				Point p = PointToClient(new Point(e.X, e.Y));
				
        teacherGlobal.OnDragOver(this, new DragEventArgs(
          e.Data, e.KeyState, p.X - textRect.Right, p.Y, e.AllowedEffect, e.Effect));
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		private void _KeyDown(object sender, KeyEventArgs e)
		{
      if (teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs)) return;
      teacherGlobal.OnKeyDown(this, e.KeyCode);

			try
			{
				// Return opens the editor filled with the converted display value and returns
				// before any value update.
				if (e.KeyCode == Keys.Return && m_edit != null)
				{
					m_edit.Location = valueRect.Location;
					m_edit.Size = valueRect.Size;
					if (m_type == 4)
					{
						m_edit.Text = VCoreAPI.dim_Convert(m_dim, m_value).ToString("f3");
					}
					if (m_type == 2)
					{
						m_edit.Text = ((int)VCoreAPI.dim_Convert(m_dim, m_value)).ToString();
					}
					m_edit.SelectAll();
					m_edit.Show();
					if (!m_edit.Focused) m_edit.Focus();
					return;
				}
				
				if (e.KeyCode == Keys.Right) m_value += m_step;
				if (e.KeyCode == Keys.Left) m_value -= m_step;
				// Keys.Next and Keys.Prior are PageDown and PageUp, which move ten steps. Any
				// other key leaves m_value unchanged but still writes it again through
				// UpdateValue.
				if (e.KeyCode == Keys.Next) m_value += m_step * 10;
				if (e.KeyCode == Keys.Prior) m_value -= m_step * 10;
				if (e.KeyCode == Keys.Home) m_value = m_min;
				if (e.KeyCode == Keys.End) m_value = m_max;
				
				UpdateValue(true, true);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		private void _edit_LostFocus(object sender, EventArgs e)
		{
      // During playback only PropertyEventArgs commit, so pressing Return in the editor, which
      // passes EventArgs.Empty, does nothing then.
      if (teacherGlobal.playerActive && !(e is PropertyEventArgs)) return;

			try
			{
        teacherGlobal.OnPropertyEnter(this, string.Empty, m_edit.Text);

				try
				{
					// Accepts a comma or a dot as the decimal separator ("1,5" parses as 1.5),
					// then applies dim_UnConvert to undo the dim_Convert used for display. A parse
					// failure is swallowed and the old value kept, but the editor is still hidden.
					m_value = VCoreAPI.dim_UnConvert(m_dim, double.Parse(m_edit.Text.Replace(",", "."), CultureInfo.InvariantCulture));
					UpdateValue(true, true);
				}
				catch (Exception) {}
				m_edit.Hide();
				if (!Focused) Focus();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		private void _edit_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return) _edit_LostFocus(sender, EventArgs.Empty);
		}
		
		public void Perform(ActionType actionType, EventArgs e)
		{
      if (e is Teacher.MouseEventArgs)
			{
				Teacher.MouseEventArgs me = e as Teacher.MouseEventArgs;
        // Adds textRect.Right back, reversing the offset subtracted when the event was reported,
        // and moves the screen cursor to that point.
        me = new Teacher.MouseEventArgs(
          me.Button, me.Clicks, me.X + textRect.Right, me.Y, me.Delta, me.ctrl, me.alt, me.shift, me.param);

				if (me != null)
				{
					Cursor.Position = PointToScreen(new Point(me.X, me.Y));
				}
				
				switch (actionType)
        {
          case ActionType.MouseDown: _MouseDown(this, me); break;
          case ActionType.MouseMove: _MouseMove(this, me); break;
          case ActionType.MouseWheel: _MouseWheel(this, me); break;
          // Replayed drags are not carried out; only the cursor changes.
          case ActionType.DragOver: Cursor = Cursors.No; break;
        }
			}

			if (e is KeyEventArgs)
      {
        switch (actionType)
        {
          case ActionType.KeyDown: _KeyDown(this, e as KeyEventArgs); break;
        }
      }

      if (e is PropertyEventArgs)
      {
        switch (actionType)
        {
          // Puts the recorded text into the editor and commits it through the same path as losing
          // focus.
          case ActionType.PropertyEnter: m_edit.Text = (e as PropertyEventArgs).text; _edit_LostFocus(this, e); break;
        }
      }
    }
	}
}
