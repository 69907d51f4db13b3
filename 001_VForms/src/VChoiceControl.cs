/*
 * Shows a label followed by the current value of an integer choice property, which is read and
 * written through the property wrapper. The user steps through the choices with clicks, the wheel
 * and arrow or page keys. Each input handler steps m_value, wraps it with CheckInterval and calls
 * UpdateValue(true, true), which writes the value, reads back the stored one, looks up its name
 * and image and repaints. Input is reported to the global Teacher with X measured from
 * textRect.Right, and Perform adds that offset back when replaying.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using static V.Forms.Teacher;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;

namespace V.Forms
{
	public class VChoiceControl : VToolStripControl, VIPerformAction
	{
		protected bool m_over;
		protected bool m_move;
		protected int m_firstX, m_firstY;

		/// <summary>
		/// Cached current value; a negative value means none, and then the name, language ID and
		/// image are cleared.
		/// </summary>
		protected int m_value = -1;
		protected string m_valueLangID;
		protected string m_valueName = String.Empty;
		protected Image m_valueImg;

		public VChoiceControl (ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID, int group) : base (cid, id, wraper, type, dim, text, langID, postID, group)
		{
			// Register user interface events
			this.MouseMove += new MouseEventHandler (_MouseMove);
			this.MouseEnter += new EventHandler (_MouseEnter);
			this.MouseLeave += new EventHandler (_MouseLeave);
			this.MouseDown += new MouseEventHandler (_MouseDown);
			this.DragOver += new DragEventHandler (_DragOver);
			this.KeyDown += new KeyEventHandler (_KeyDown);
			this.GotFocus += new EventHandler (_GotFocus);
			this.LostFocus += new EventHandler (_LostFocus);
			this.MouseWheel += new MouseEventHandler (_MouseWheel);

			// Initialize control
			if (text.Length > 0) {
				// The label width comes from the translated text, and the value area is a square
				// as wide as the control is high; without text both widths are left as they are.
				using (Graphics graphics = this.CreateGraphics ())
					this.m_sizeXtext = (int)graphics.MeasureString (this.ToStringTranslated (), this.Font).Width;
				this.m_sizeXvalue = this.m_height;
			}

			this.Size = new Size (m_sizeXtext + m_sizeXvalue + m_sizeXuser, m_height);
			this.UpdateValue (false, false);
		}

		public override void UpdateValue (bool bSet, bool bRefresh)
		{
			try {
				// Get value index
				int value = -1;
				string imgName, name, langID, valueDesc;
				int index, itemValue;
				if (m_wraper != null) {
					// When setting, the cached m_value is written first, so the read below returns
					// what the wrapper stored.
					if (bSet)
						m_wraper.SetValueInt (m_cid, m_id, m_value);
					// Choices are enumerated by index until ChoiceIntParams returns false. The
					// first choice whose item value equals the stored value supplies the display
					// name, language ID and image.
					if (m_wraper.GetValueInt (m_cid, m_id, out value))
						for (index = 0; m_wraper.ChoiceIntParams (m_cid, m_id, index, out imgName, out name, out langID, out valueDesc, out itemValue); index++)
							if (value == itemValue) {
								// On a plain refresh with an unchanged value the method returns
								// before repainting.
								if (!bSet && m_value == value)
									return;
								m_valueName = name;
								m_valueLangID = langID;
								m_valueImg = null;
								try {
									// The image path is taken relative to the executable's folder;
									// a load failure leaves the image null.
									if (imgName != null)
										m_valueImg = VToolStripRenderer.ImageFromFile (Path.Combine (Path.GetDirectoryName (Application.ExecutablePath), imgName));
								} catch (Exception) {
								}
								break;
							}
				}

				// Only a write raises the global UpdateUI notification, so listeners hear of user
				// changes but not of plain reads.
				if (bSet)
					VToolStripRenderer.OnUpdateUI ();

				// Cache
				this.m_value = value;
				if (value < 0) {
					m_valueName = String.Empty;
					m_valueLangID = String.Empty;
					m_valueImg = null;
				}

				this.Invalidate ();
				if (bRefresh)
					this.Update ();
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		protected override bool IsInputKey (Keys keyData)
		{
			// Right, Left, PageDown (Next) and PageUp (Prior) are claimed as input keys, so they
			// reach _KeyDown instead of being used for focus navigation.
			return keyData == Keys.Right || keyData == Keys.Left || keyData == Keys.Next || keyData == Keys.Prior;
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			try {
				// Draw background
				VToolStripRenderer.toolStripRenderer.DrawItemBackground (e.Graphics, this.ClientRectangle, this.Focused, m_over, false);

				// Draw text
				using (StringFormat sf = new StringFormat ()) {
					sf.LineAlignment = StringAlignment.Center;
					sf.Alignment = StringAlignment.Near;
					sf.Trimming = StringTrimming.Character;
					sf.FormatFlags = StringFormatFlags.NoWrap;
					e.Graphics.DrawString (ToStringTranslated (), this.Font, m_over ? VToolStripRenderer.toolStripRenderer.highlightTextBrush : VToolStripRenderer.toolStripRenderer.menuItemTextBrush, textRect, sf);
					sf.Alignment = StringAlignment.Center;
					e.Graphics.DrawString (Language.languageGlobal.GetMenuItem (m_valueLangID, m_valueName), this.Font, m_over ? VToolStripRenderer.toolStripRenderer.highlightTextBrush : VToolStripRenderer.toolStripRenderer.menuItemTextBrush, userRect, sf);
					if (m_valueImg != null) {
						// The image is a square at the right of valueRect with a 3-pixel gap. For
						// a 24-pixel-high rect ending at 124, it spans 97 to 121.
						Rectangle imgRect = valueRect;
						imgRect.X = imgRect.Right - imgRect.Height - 3;
						imgRect.Width = imgRect.Height;
						e.Graphics.DrawImage (m_valueImg, imgRect);
					}
				}
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		/// <summary>
		/// Wraps an index into 0 to ChoiceCount-1. With 3 choices, -1 gives 2, 3 gives 0 and 1 is
		/// unchanged; with no choices a negative value gives 0. Without a wrapper, or on error, the
		/// value passes through as is.
		/// </summary>
		protected int CheckInterval (int value)
		{
			try {
				if (m_wraper != null) {
					int count = m_wraper.ChoiceCount (m_cid, m_id);
					if (value < 0)
						return Math.Max (count - 1, 0);
					if (value >= count)
						return 0;
				}
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
			return value;
		}

		private void _LostFocus (object sender, EventArgs e)
		{
			this.Invalidate ();
		}

		private void _GotFocus (object sender, EventArgs e)
		{
			this.Invalidate ();
		}

		/// <summary>
		/// A press within 5 pixels either side of userRect steps to the next choice, wrapping to
		/// the first after the last.
		/// </summary>
		private void _MouseDown (object sender, MouseEventArgs e)
		{
			// Check if not repeated
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			// Invoke
			Teacher.teacherGlobal.OnMouseDown (this, new MouseEventArgs (e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));

			// Process event
			try {
				// Focus control
				if (! this.Focused)
					this.Focus ();

				// Process clicking on dropdown
				if (Rectangle.Inflate (userRect, 5, 0).Contains (e.X, e.Y)) {
					m_value = this.CheckInterval (m_value + 1);
					this.UpdateValue (true, true);
				}

				// Process moving within context menu
				if (m_move = (e.X < textRect.Right && this.Parent is VContextMenuStrip && (this.Parent as VContextMenuStrip).movable)) {
					// m_move is set only for a press on the label part of a movable
					// VContextMenuStrip. The press point is kept so later moves can shift the menu
					// by the drag distance.
					m_firstX = e.X;
					m_firstY = e.Y;
				}
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		private void _MouseMove (object sender, MouseEventArgs e)
		{
			// Check if not repeated
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			// Invoke
			Teacher.teacherGlobal.OnMouseMove (this, new MouseEventArgs (e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));

			// Process event
			try {
				if ((e.Button & MouseButtons.Left) != 0) {
					// The control moves with its parent, so e.X - m_firstX is the distance since
					// the last shift, and the menu follows the pointer step by step.
					if (m_move)
						this.Parent.Location = new Point (this.Parent.Left + e.X - m_firstX, this.Parent.Top + e.Y - m_firstY);
				} else
					this.Cursor = (e.X < textRect.Right && this.Parent is VContextMenuStrip && (this.Parent as VContextMenuStrip).movable ? Cursors.SizeAll : Cursors.Default);
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		private void _MouseWheel (object sender, MouseEventArgs e)
		{
			// Check if not repeated
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;

			// Invoke
			Teacher.teacherGlobal.OnMouseWheel (this, new MouseEventArgs (e.Button, e.Clicks, e.X - textRect.Right, e.Y, e.Delta));

			// Process event
			try {
				// A positive delta steps forward; a zero or negative delta steps back, and both
				// wrap.
				m_value = CheckInterval (e.Delta > 0 ? m_value + 1 : m_value - 1);
				this.UpdateValue (true, true);
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		private void _MouseEnter (object sender, EventArgs e)
		{
			m_over = true;
			this.Invalidate ();
		}

		private void _MouseLeave (object sender, EventArgs e)
		{
			m_over = false;
			this.Invalidate ();
		}

		private void _DragOver (object sender, DragEventArgs e)
		{
			// Check if not repeated
			if (teacherGlobal.playerActive && !(e is Teacher.DragEventArgs))
				return;

			// Invoke
			try {
				Point p = this.PointToClient (new Point (e.X, e.Y));
				teacherGlobal.OnDragOver (this, new DragEventArgs (e.Data, e.KeyState, p.X - textRect.Right, p.Y, e.AllowedEffect, e.Effect));
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		private void _KeyDown (object sender, KeyEventArgs e)
		{
			// Check if not repeated
			if (teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs))
				return;

			// Invoke
			Teacher.teacherGlobal.OnKeyDown (this, e.KeyCode);

			// Process event
			try {
				// Right or PageDown steps forward and Left or PageUp steps back. UpdateValue(true,
				// true) runs for any key, writing the current value even when no step was taken.
				if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Next)
					m_value = this.CheckInterval (m_value + 1);
				if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Prior)
					m_value = this.CheckInterval (m_value - 1);
				this.UpdateValue (true, true);
			} catch (Exception exception) {
				Console.Error.WriteLine (exception);
			}
		}

		public void Perform (ActionType actionType, EventArgs e)
		{
			if (e is Teacher.MouseEventArgs) {
				Teacher.MouseEventArgs me = e as Teacher.MouseEventArgs;
				// Recorded X was relative to textRect.Right, so it is shifted back to control
				// coordinates before the real cursor is moved and the handler runs. The handler
				// subtracts the offset again when reporting.
				me = new Teacher.MouseEventArgs (me.Button, me.Clicks, me.X + textRect.Right, me.Y, me.Delta, me.ctrl, me.alt, me.shift, me.param);
				if (me != null)
					Cursor.Position = this.PointToScreen (new Point (me.X, me.Y));
				switch (actionType) {
				case ActionType.MouseDown :
					this._MouseDown (this, me);
					break;
				case ActionType.MouseMove :
					this._MouseMove (this, me);
					break;
				case ActionType.MouseWheel :
					this._MouseWheel (this, me);
					break;
				case ActionType.DragOver :
					Cursor = Cursors.No;
					break;
				}
			}
			if (e is KeyEventArgs) {
				switch (actionType) {
				case ActionType.KeyDown :
					this._KeyDown (this, e as KeyEventArgs);
					break;
				}
			}
		}
	}
}
