/*
 * Builds a small fixed-border tool window without a control box that stacks track controls, list
 * controls, buttons and an optional delete button top to bottom. Each new control is placed at the
 * bottom of the last one, and alignLabels then gives all rows a shared label width and height and
 * resizes the form to fit. Child control events are passed on through the form's own events. The
 * delete button raises DeleteClick with ItemTag as sender and then closes the form. CloseForm and
 * deactivation close the form unless vc22_w.a().t() is true, first calling vc22_w.a().b(this) and
 * handing focus back to the owner.
 */
#region Using Directives

using System;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using V.Lang;

#endregion

namespace V.Forms
{
	public class TrackBarListForm : Form, vc22_w.ae
	{
		//*****************************************************************************
		#region Private Fields

		Container components = null;
		ToolTip tooltip = null;

		/// <summary>
		/// Null means no delete button is shown, which is what ShowDeleteButton's getter reports.
		/// </summary>
		vc22_a deleteButton = null;

		/// <summary>
		/// Passed as the sender to DeleteClick handlers in place of the form itself.
		/// </summary>
		object mTag = null;

		public delegate void TrackControlHandler(object sender, vc22_i control);
		TrackControlHandler mOnValueChange = null;
		TrackControlHandler mOnClickChange = null;

		public delegate void ListControlHandler(object sender, vc22_k control);
		ListControlHandler mOnListChange = null;
		ListControlHandler mOnClick = null;

		EventHandler mOnDelete = null;

		#endregion

		//*****************************************************************************
		#region "Built-In Members"

		/// <summary>
		/// Initializes a new instance of the TrackBarListForm class.
		/// </summary>
		public TrackBarListForm(int x, int y, double opacity)
		{
			InitializeComponent();

			BackColor = vc22_u.e();

			// The form opens 50 pixels right of and below the given point. Opacity has a floor of
			// 0.25, so a value of 0.1 becomes 0.25.
			this.Location = new System.Drawing.Point(x + 50, y + 50);
			this.Opacity = Math.Max(opacity, 0.25);
		}

		/// <summary>
		/// The 14x14 client size is only a starting size; alignLabels resizes the form once
		/// controls are added.
		/// </summary>
		void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			tooltip = new System.Windows.Forms.ToolTip(components);

			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(14, 14);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TrackBarListForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
		}

		#endregion

		//*****************************************************************************
		#region "Event Handling"

		public event EventHandler DeleteClick
		{
			add	{ mOnDelete += value; }
			remove { mOnDelete -= value; }
		}
		public void RaiseDelete()
		{
			// Handlers receive the item tag rather than this form, so they can tell which item is
			// being deleted.
			if (mOnDelete != null) mOnDelete(mTag, EventArgs.Empty);
		}

		public event TrackControlHandler ValueChange
		{
			add	{ mOnValueChange += value; }
			remove { mOnValueChange -= value; }
		}
		public void RaiseValueChange(vc22_i control)
		{
			if (mOnValueChange != null) mOnValueChange(this, control);
		}

		public event TrackControlHandler ClickChange
		{
			add	{ mOnClickChange += value; }
			remove { mOnClickChange -= value; }
		}
		public void RaiseClickChange(vc22_i control)
		{
			if (mOnClickChange != null) mOnClickChange(this, control);
		}

		public event ListControlHandler ListChange
		{
			add	{ mOnListChange += value; }
			remove { mOnListChange -= value; }
		}
		public void RaiseListChange(vc22_k control)
		{
			if (mOnListChange != null) mOnListChange(this, control);
		}

		public event ListControlHandler ListClick
		{
			add	{ mOnClick += value; }
			remove { mOnClick -= value; }
		}
		public void RaiseListClick(vc22_k control)
		{
			if (mOnClick != null) mOnClick(this, control);
		}

		#endregion

		//*****************************************************************************
		#region "Default Series Properties"

		public object ItemTag
		{
			get { return mTag; }
			set { mTag = value; }
		}

		//*****************************************************************************
		#region "Special Locals"

		public bool ShowDeleteButton
		{
			get
			{
				return deleteButton != null;
			}
			set
			{
				// Only true is acted on: it builds the button, loads its image from the embedded
				// resource, places it below the last control and wires its Click. Any failure,
				// such as a missing resource, is written to the error stream.
				try
				{
					if (value)
					{
						deleteButton = new vc22_a();
						deleteButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
						deleteButton.Size = new System.Drawing.Size(24, 24);
						deleteButton.a((System.Drawing.Bitmap)System.Drawing.Image.FromStream(
							Assembly.GetExecutingAssembly().GetManifestResourceStream("V.Forms.Images.Delete.png")));
						deleteButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
						tooltip.SetToolTip(deleteButton, vc22_b.a().a("del", "Delete"));
						deleteButton.Location = new System.Drawing.Point(0,
							Controls.Count > 0 ? Controls[Controls.Count - 1].Bottom : 0);
						Controls.Add(deleteButton);

						deleteButton.Click += new EventHandler(deleteButton_Click);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
			}
		}

		/// <summary>
		/// Positions are 1-based, so a control that is not on the form gives 0 because IndexOf
		/// returns -1.
		/// </summary>
		public int IndexOfControl(Control value)
		{
			return Controls.IndexOf(value) + 1;
		}
		public Control ControlAt(int value)
		{
			// Zero or any out-of-range position returns the form itself instead of throwing.
			if (value < 1 || value > Controls.Count) return this;
			else return Controls[value - 1];
		}

		#region (aa) alignLabels

		/// <summary>
		/// Runs three passes. The first finds the largest label width and row height among track
		/// and list controls. The second applies them to those controls. The third stretches every
		/// other control to the row width.
		/// </summary>
		protected void alignLabels()
		{
			try
			{
				int maxLabelWidth = 0;
				int maxHeight = 0;

				foreach (Control C in Controls)
				{
					if (C is vc22_i)
					{
						maxLabelWidth = Math.Max(maxLabelWidth, (C as vc22_i).e());
						maxHeight = Math.Max(maxHeight, (C as vc22_i).j());
					}
					if (C is vc22_k)
					{
						maxLabelWidth = Math.Max(maxLabelWidth, (C as vc22_k).e());
						maxHeight = Math.Max(maxHeight, (C as vc22_k).f());
					}
				}

				int maxWidth = 0;
				foreach (Control C in Controls)
				{
					if (C is vc22_i)
					{
						(C as vc22_i).a(maxLabelWidth);
						(C as vc22_i).c(maxHeight);
						// maxWidth takes the width of the last track or list control reached, plus
						// a 2-pixel margin, not the widest one.
						maxWidth = (C as vc22_i).Size.Width + 2;
					}
					if (C is vc22_k)
					{
						(C as vc22_k).a(maxLabelWidth);
						(C as vc22_k).b(maxHeight);
						maxWidth = (C as vc22_k).Size.Width + 2;
					}
				}

				foreach (Control C in Controls)
				{
					if ((!(C is vc22_i)) && (!(C is vc22_k)))
					{
						C.Size = new System.Drawing.Size(maxWidth - 2, C.Height);
					}
				}

				if ((maxWidth > 0) && (Controls.Count > 0))
				{
					// The height follows the last control, so a last bottom of 120 gives a form
					// height of 122.
					this.Size = new System.Drawing.Size(maxWidth,
						Controls[Controls.Count - 1].Bottom + 2);
				}

				// Unless vc22_w.a().u() is true, the form is pulled back inside the working area.
				// For example, with the right edge at 1920, a width of 200 and X at 1800, X
				// becomes 1720.
				if (!vc22_w.a().u())
				{
					this.Location = new System.Drawing.Point(
						Math.Min(this.Location.X, SystemInformation.WorkingArea.Right - this.Size.Width),
						Math.Min(this.Location.Y, SystemInformation.WorkingArea.Bottom - this.Size.Height));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		#endregion

		public void AddTrackControl(object owner, string label, double value_val,
			double min_val, double max_val, string format, string data, params vc22_i.bl[] items)
		{
			// Uses index 0 when no index is given.
			AddTrackControl(owner, label, value_val, min_val, max_val, format, data, 0, items);
		}
		public void AddTrackControl(object owner, string label, double value_val,
			double min_val, double max_val, string format, string data, int index, params vc22_i.bl[] items)
		{
			try
			{
				vc22_i c = new vc22_i(owner, label, value_val, min_val, max_val, format, data, index);
				// Track control events are routed to handlers that re-raise them as this form's
				// ValueChange and ClickChange.
				c.c(new System.EventHandler(trackControl_OnValueChange));
				c.d(new System.EventHandler(trackControl_OnClickChange));
				c.Location = new System.Drawing.Point(0,
					Controls.Count > 0 ? Controls[Controls.Count - 1].Bottom : 0);
				Controls.Add(c);

				c.a(tooltip);
				c.a(items);

				// Layout is redone after every add, so the label widths always reflect all current
				// rows.
				alignLabels();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		public void AddListControl(object owner, string label, string data)
		{
			try
			{
				vc22_k listControl = new vc22_k(owner, label, data);
				listControl.c(new System.EventHandler(listControl_OnListChange));
				listControl.d(new System.EventHandler(listControl_OnClick));
				listControl.Location = new System.Drawing.Point(0,
					Controls.Count > 0 ? Controls[Controls.Count - 1].Bottom : 0);
				Controls.Add(listControl);

				alignLabels();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public vc22_a AddButton(string text, object tag, string toolTipText)
		{
			try
			{
				// Buttons are 19x19 here, but alignLabels later stretches them to the row width.
				vc22_a val = new vc22_a();
				val.Text = text;
				val.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				val.Size = new System.Drawing.Size(19, 19);
				val.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
				val.Tag = tag;
				// Any change to the button text resets every track control.
				val.TextChanged += new System.EventHandler(button_OnValueChange);
				tooltip.SetToolTip(val, toolTipText);
				val.Location = new System.Drawing.Point(0,
					Controls.Count > 0 ? Controls[Controls.Count - 1].Bottom : 0);
				Controls.Add(val);

				alignLabels();
				return val;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			// Null is returned only when building the button threw.
			return null;
		}

		public void ResetControls()
		{
			try
			{
				foreach (Control C in Controls)
				{
					if (C is vc22_i)
					{
						(C as vc22_i).a(false, true);
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		#endregion

		//*****************************************************************************
		#region "Delegate Functions"

		public void CloseForm()
		{
			// While vc22_w.a().t() is true, the form stays open.
			if (vc22_w.a().t()) return;

			vc22_w.a().b(this);

			if (Owner != null)
				if (!Owner.Focused) Owner.Focus();
			Close();
		}

		void deleteButton_Click(object sender, System.EventArgs e)
		{
			RaiseDelete();
			CloseForm();
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);

			// The t() flag blocks closing unless the args are a vc22_w.ah, which forces the close
			// through.
			if (vc22_w.a().t() && !(e is vc22_w.ah)) return;

			vc22_w.a().b(this);

			if (Owner != null)
				if (!Owner.Focused) Owner.Focus();
			Close();
		}

		void trackControl_OnValueChange(object sender, System.EventArgs e)
		{
			RaiseValueChange(sender as vc22_i);
		}
		void trackControl_OnClickChange(object sender, System.EventArgs e)
		{
			// Track controls are reset first; the grouping step below then runs on the reset
			// state.
			ResetControls();

			try
			{
				vc22_i temp_control = sender as vc22_i;
				if (temp_control == null) return;
				// A group of 0 means the control is ungrouped, so nothing is marked, although the
				// finally block still raises ClickChange.
				if (temp_control.l() == 0) return;

				foreach (Control c in Controls)
				{
					vc22_i temp_checked_control = c as vc22_i;
					if (temp_checked_control == null) continue;
					// Controls are matched by the absolute value of l(), so both 3 and -3 count as
					// group 3.
					if (Math.Abs(temp_checked_control.l()) != Math.Abs(temp_control.l())) continue;

					temp_checked_control.b(Math.Abs(temp_checked_control.l()));
				}
				// Every control in the group is set positive and the clicked one negative. For
				// example, with a clicked group of 3, peers get 3 and the clicked control gets -3.
				temp_control.b(-temp_control.l());
			}
			catch (Exception c)
			{
				Console.WriteLine(c);
			}
			finally
			{
				RaiseClickChange(sender as vc22_i);
			}
		}

		void listControl_OnListChange(object sender, System.EventArgs e)
		{
			RaiseListChange(sender as vc22_k);
		}
		void listControl_OnClick(object sender, System.EventArgs e)
		{
			RaiseListClick(sender as vc22_k);
		}

		void button_OnValueChange(object sender, System.EventArgs e)
		{
			ResetControls();
		}

		/// <summary>
		/// Only FormClose is handled, and it calls Close directly without the t() check or the
		/// b(this) call.
		/// </summary>
		public void OnAction(vc22_w.ActionType action, EventArgs args)
		{
			if (action == vc22_w.ActionType.FormClose)
				Close();
		}

		#endregion

		#endregion
	}
}
