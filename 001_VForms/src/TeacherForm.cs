/*
 * Shows a small borderless, topmost picture of a mouse and modifier keys while replaying a
 * recorded action list. In player mode the constructor deserializes an Actions list from UTF-8
 * XML, and Run starts a high-priority worker thread running ExecuteActions. That thread hands each
 * action to the UI thread with Invoke, and ExecuteAction forwards it to the target control through
 * VIPerformAction or moves the cursor. ExecuteAction also sets the ctrl, alt, shift and mouse
 * properties, which repaint the picture and play click sounds unless voice capture is on. When the
 * loop ends the worker closes the form; if the form closes first, OnClosing sets m_stop and joins
 * the worker.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using static V.Forms.Teacher;
using V.Forms.Properties;

namespace V.Forms
{
	public class TeacherForm : Form
	{
		private int m_firstX;

		private int m_firstY;

		/// <summary>
		/// The sound paths are built from teacherGlobal.initialDirectory when the form is created,
		/// pointing one folder up into Sound.
		/// </summary>
		private string m_lbuttonSound = Path.Combine(teacherGlobal.initialDirectory, "..\\Sound\\lclick.wav");

		private string m_rbuttonSound = Path.Combine(teacherGlobal.initialDirectory, "..\\Sound\\rclick.wav");

		private string m_keySound = Path.Combine(teacherGlobal.initialDirectory, "..\\Sound\\button.wav");

		private string m_scrollSound = Path.Combine(teacherGlobal.initialDirectory, "..\\Sound\\scroll.wav");

		private string m_fileName = string.Empty;

		/// <summary>
		/// When false the form only displays, Run starts nothing, and m_actions stays null.
		/// </summary>
		private bool m_player = true;

		/// <summary>
		/// Flipped by the 500 ms timer so the play, pause or record icon blinks.
		/// </summary>
		private bool m_drawPlayOrRec = true;

		private bool m_ctrl;

		private bool m_alt;

		private bool m_shift;

		private bool m_mouseLeft;

		private bool m_mouseRight;

		/// <summary>
		/// The wheel delta of the last mouse action; its sign picks both the window region and the
		/// wheel image drawn.
		/// </summary>
		private int m_mouseDelta;

		/// <summary>
		/// m_region0 is the base window shape and m_region1 adds the wheel-highlight pixels; the
		/// mouseDelta setter swaps between them.
		/// </summary>
		private Region m_region0;

		private Region m_region1;

		private bool m_captureVoice;

		private bool m_playVoice;

		private bool m_pause;

		private bool m_stop;

		/// <summary>
		/// Set at the start of OnClosing so the worker's finally block does not call Close again on
		/// a form that is already closing.
		/// </summary>
		private bool m_closing;

		private Thread m_thread;

		private ArrayList m_actions;

		private IContainer components;

		private System.Windows.Forms.Timer m_timer;

		public delegate void ExecuteActionDelegate(Teacher.Action action);

		/// <summary>
		/// An unchanged value returns early, so repeating the same state causes no repaint or
		/// sound; a change repaints and plays the key sound unless voice is being captured. The alt
		/// and shift setters follow the same pattern.
		/// </summary>
		protected bool ctrl
		{
			get
			{
				return this.m_ctrl;
			}
			set
			{
				if (this.m_ctrl == value)
				{
					return;
				}
				this.m_ctrl = value;
				base.Invalidate();
				if (!this.m_captureVoice)
				{
					VCoreAPI.Win32.PlaySound(this.m_keySound, IntPtr.Zero, 139265u);
				}
			}
		}

		protected bool alt
		{
			get
			{
				return this.m_alt;
			}
			set
			{
				if (this.m_alt == value)
				{
					return;
				}
				this.m_alt = value;
				base.Invalidate();
				if (!this.m_captureVoice)
				{
					VCoreAPI.Win32.PlaySound(this.m_keySound, IntPtr.Zero, 139265u);
				}
			}
		}

		protected bool shift
		{
			get
			{
				return this.m_shift;
			}
			set
			{
				if (this.m_shift == value)
				{
					return;
				}
				this.m_shift = value;
				base.Invalidate();
				if (!this.m_captureVoice)
				{
					VCoreAPI.Win32.PlaySound(this.m_keySound, IntPtr.Zero, 139265u);
				}
			}
		}

		/// <summary>
		/// Works like ctrl, but plays the left-click sound.
		/// </summary>
		protected bool mouseLeft
		{
			get
			{
				return this.m_mouseLeft;
			}
			set
			{
				if (this.m_mouseLeft == value)
				{
					return;
				}
				this.m_mouseLeft = value;
				base.Invalidate();
				if (!this.m_captureVoice)
				{
					VCoreAPI.Win32.PlaySound(this.m_lbuttonSound, IntPtr.Zero, 139265u);
				}
			}
		}

		protected bool mouseRight
		{
			get
			{
				return this.m_mouseRight;
			}
			set
			{
				if (this.m_mouseRight == value)
				{
					return;
				}
				this.m_mouseRight = value;
				base.Invalidate();
				if (!this.m_captureVoice)
				{
					VCoreAPI.Win32.PlaySound(this.m_rbuttonSound, IntPtr.Zero, 139265u);
				}
			}
		}

		protected int mouseDelta
		{
			get
			{
				return this.m_mouseDelta;
			}
			// The scroll sound depends on the previous delta and is checked before the equality
			// test, so a run of equal nonzero wheel deltas keeps clicking. A positive delta uses
			// m_region1 and zero or negative uses m_region0. A clone is assigned so the stored
			// regions remain available for later swaps and for Dispose.
			set
			{
				if (this.m_mouseDelta != 0 && !this.m_captureVoice)
				{
					VCoreAPI.Win32.PlaySound(this.m_scrollSound, IntPtr.Zero, 139265u);
				}
				if (this.m_mouseDelta == value)
				{
					return;
				}
				this.m_mouseDelta = value;
				try
				{
					base.Region = ((this.m_mouseDelta > 0) ? this.m_region1.Clone() : this.m_region0.Clone());
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex);
				}
				base.Invalidate();
			}
		}

		/// <summary>
		/// The directory of fileName becomes teacherGlobal.sampleDir, which Dispose clears. In
		/// player mode the whole file is read up front under a wait cursor, and a read or parse
		/// error leaves the constructor after the reader is closed.
		/// </summary>
		public TeacherForm(bool player, bool captureVoice, string fileName)
		{
			this.m_captureVoice = captureVoice;
			teacherGlobal.sampleDir = Path.GetDirectoryName(this.m_fileName = fileName);
			if (this.m_player = player)
			{
				Cursor.Current = Cursors.WaitCursor;
				// Actions.types is passed as the serializer's extra types so the derived action
				// classes in the file can be deserialized.
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(Actions), Actions.types);
				TextReader textReader = new StreamReader(fileName, Encoding.UTF8);
				try
				{
					this.m_actions = ((Actions)xmlSerializer.Deserialize(textReader)).actions;
				}
				finally
				{
					textReader.Close();
					Cursor.Current = Cursors.Default;
				}
			}
			this.InitializeComponent();
			VToolStripRenderer.ChangeRenderer += this._ChangeRenderer;
			base.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.m_region0 = new Region(Rectangle.Empty);
			this.m_region1 = new Region(Rectangle.Empty);
			Bitmap mousem = Resources.mousem;
			Bitmap mouse = Resources.mouse4;
			Bitmap mouse2 = Resources.mouse12;
			// Builds the window shape one pixel at a time. Every visible pixel of mousem goes into
			// both regions, pixels of mouse4 with alpha above 222 go only into region1, and those
			// of mouse12 go into both when capturing voice. The loops use mousem's size for all
			// three bitmaps.
			for (int i = 0; i < mousem.Height; i++)
			{
				for (int j = 0; j < mousem.Width; j++)
				{
					if (mousem.GetPixel(j, i).A > 0)
					{
						this.m_region0.Union(new Rectangle(j, i, 1, 1));
						this.m_region1.Union(new Rectangle(j, i, 1, 1));
					}
					if (mouse.GetPixel(j, i).A > 222)
					{
						this.m_region1.Union(new Rectangle(j, i, 1, 1));
					}
					if (captureVoice && mouse2.GetPixel(j, i).A > 222)
					{
						this.m_region0.Union(new Rectangle(j, i, 1, 1));
						this.m_region1.Union(new Rectangle(j, i, 1, 1));
					}
				}
			}
			base.Size = mousem.Size;
			// Starts at the top-right corner of the working area; after that the user can drag it.
			this.Location = new Point(SystemInformation.WorkingArea.Right - base.Width, SystemInformation.WorkingArea.Top);
			base.Show();
			base.Region = this.m_region0.Clone();
			// These reads discard earlier presses, because GetAsyncKeyState's low bit reports a
			// press since the previous call, and later checks treat any nonzero result as pressed.
			VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Escape);
			VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Pause);
			// Returns activation to the document form after Show, so input is not left on this
			// overlay.
			if (teacherGlobal.teacherDoc is Form)
			{
				(teacherGlobal.teacherDoc as Form).Activate();
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				createParams.ClassStyle |= 131072;
				return createParams;
			}
		}

		/// <summary>
		/// The images are stacked at the origin over the renderer's back brush, so later layers
		/// cover earlier ones. In pure playback the status icon is mouse9, or mouse11 when paused;
		/// otherwise it is mouse10, and it is drawn only on the timer's on phase.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.backBrush, base.ClientRectangle);
				e.Graphics.DrawImageUnscaled(Resources.mouse0, 0, 0);
				if (this.m_mouseRight)
				{
					e.Graphics.DrawImageUnscaled(Resources.mouse2, 0, 0);
				}
				if (this.m_mouseDelta != 0)
				{
					e.Graphics.DrawImageUnscaled(Resources.mouse3, 0, 0);
					e.Graphics.DrawImageUnscaled((this.m_mouseDelta < 0) ? Resources.mouse5 : Resources.mouse4, 0, 0);
				}
				if (this.m_mouseLeft)
				{
					e.Graphics.DrawImageUnscaled(Resources.mouse1, 0, 0);
				}
				if (this.m_shift)
				{
					e.Graphics.DrawImageUnscaled(Resources.mouse6, 0, 0);
				}
				if (this.m_alt)
				{
					e.Graphics.DrawImageUnscaled(Resources.mouse7, 0, 0);
				}
				if (this.m_ctrl)
				{
					e.Graphics.DrawImageUnscaled(Resources.mouse8, 0, 0);
				}
				if (this.m_drawPlayOrRec)
				{
					e.Graphics.DrawImageUnscaled(((this.m_player && !this.m_captureVoice) ? (this.m_pause ? Resources.mouse11 : Resources.mouse9) : Resources.mouse10), 0, 0);
				}
				if (this.m_captureVoice)
				{
					e.Graphics.DrawImageUnscaled(Resources.mouse12, 0, 0);
				}
				if (this.m_playVoice)
				{
					e.Graphics.DrawImageUnscaled(Resources.mouse13, 0, 0);
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		/// <summary>
		/// Waits in slices of at most 500 ms and checks the stop conditions after each slice; it
		/// returns true when playback should end. Example: 1200 ms sleeps 500, 500, then 200.
		/// Without teacherGlobal.useSleep the loop only counts down and checks. Zero or less yields
		/// once and still checks.
		/// </summary>
		protected bool Pause(int milliseconds)
		{
			if (milliseconds > 0)
			{
				while (milliseconds > 0)
				{
					if (teacherGlobal.useSleep)
					{
						Thread.Sleep(Math.Min(500, milliseconds));
					}
					milliseconds -= 500;
					if (this.m_stop || Control.MouseButtons != MouseButtons.None || 0 != VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Escape))
					{
						return true;
					}
				}
			}
			else
			{
				Thread.Sleep(0);
			}
			return this.m_stop || Control.MouseButtons != MouseButtons.None || 0 != VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Escape);
		}

		/// <summary>
		/// Runs on the UI thread through Invoke. Exceptions are logged so one bad action does not
		/// end playback.
		/// </summary>
		protected void ExecuteAction(Teacher.Action action)
		{
			try
			{
				Point point = Point.Empty;
				Point screenPoint = Point.Empty;
				object obj = null;
				if (action is WebAction)
				{
					string param = (action as WebAction).param;
					Uri uri;
					// Only a non-empty absolute URI is opened, with embedded quotes escaped as %22
					// so the quoted argument stays intact.
					if (param != null && param.Length > 0 && Uri.TryCreate(param.Trim(), UriKind.Absolute, out uri))
					{
						System.Diagnostics.Process.Start("IExplore.exe", "\"" + uri.AbsoluteUri.Replace("\"", "%22") + "\"");
					}
				}
				// Mouse coordinates are relative to the reference control for action.form; without
				// one they are used as screen coordinates.
				if (action is MouseAction)
				{
					point = new Point(((MouseAction)action).x, ((MouseAction)action).y);
					Control control = teacherGlobal.IDtoReferenceControl(action.form);
					if (control != null)
					{
						screenPoint = control.PointToScreen(point);
					}
					else
					{
						screenPoint = point;
					}
				}
				obj = teacherGlobal.IDtoControl(action.form);
				if (obj is VIPerformAction)
				{
					if (action is PropertyAction)
					{
						((VIPerformAction)obj).Perform(action.type, new PropertyEventArgs(((PropertyAction)action).name, ((PropertyAction)action).text));
					}
					if (action is FormAction)
					{
						((VIPerformAction)obj).Perform(action.type, new FormEventArgs(((FormAction)action).param));
					}
					if (action is KeyAction)
					{
						if (((KeyAction)action).key == Keys.ControlKey)
						{
							this.ctrl = (action.type == ActionType.KeyDown);
						}
						if (((KeyAction)action).key == Keys.Menu)
						{
							this.alt = (action.type == ActionType.KeyDown);
						}
						if (((KeyAction)action).key == Keys.ShiftKey)
						{
							this.shift = (action.type == ActionType.KeyDown);
						}
						((VIPerformAction)obj).Perform(action.type, (action.type != ActionType.KeyPress) ? (EventArgs)new Teacher.KeyEventArgs(((KeyAction)action).key) : new Teacher.KeyPressEventArgs(((KeyAction)action).keyChar));
					}
					if (action is MouseAction)
					{
						// Button state changes only for action types outside the MouseWheel to
						// MouseHover range of the enum, so wheel and hover actions keep the
						// previous buttons.
						if (action.type < ActionType.MouseWheel || action.type > ActionType.MouseHover)
						{
							this.mouseLeft = ((((MouseAction)action).button & 1) != 0);
							this.mouseRight = ((((MouseAction)action).button & 2) != 0);
						}
						// The button bits read here are 1 left, 2 right, 8 ctrl, 16 shift and 32
						// alt; for example, 9 means left plus ctrl.
						this.ctrl = ((((MouseAction)action).button & 8) != 0);
						this.alt = ((((MouseAction)action).button & 32) != 0);
						this.shift = ((((MouseAction)action).button & 16) != 0);
						this.mouseDelta = ((MouseAction)action).delta;
						if (obj is Control)
						{
							// The screen point is converted to the target's client coordinates,
							// because the target may differ from the reference control.
							point = (obj as Control).PointToClient(screenPoint);
						}
						else
						{
							point = screenPoint;
						}
						((VIPerformAction)obj).Perform(action.type, new Teacher.MouseEventArgs((this.mouseLeft ? MouseButtons.Left : MouseButtons.None) | (this.mouseRight ? MouseButtons.Right : MouseButtons.None), 0, point.X, point.Y, ((MouseAction)action).delta, this.ctrl, this.alt, this.shift, ((MouseAction)action).param));
					}
				}
				else
				{
					// A target without VIPerformAction gets nothing; only mouse actions still have
					// an effect, by moving the real cursor.
					if (action is MouseAction)
					{
						Cursor.Position = screenPoint;
					}
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		/// <summary>
		/// Runs on the worker thread. Each action's handling is wrapped in its own try, so one
		/// failure is logged and the loop continues to the stop check.
		/// </summary>
		protected void ExecuteActions()
		{
			try
			{
				for (int i = 0; i < this.m_actions.Count; i++)
				{
					try
					{
						if (this.m_player && !this.m_captureVoice)
						{
							// Pausing applies only in pure playback. Each press of the Pause key
							// toggles it, and while paused i is decremented, so the same action is
							// retried after each 500 ms wait.
							if (0 != VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Pause))
							{
								this.m_pause = !this.m_pause;
							}
							if (this.m_pause)
							{
								if (this.Pause(500))
								{
									break;
								}
								i--;
							}
						}
						if (!this.m_pause && this.m_actions[i] is Teacher.Action)
						{
							Teacher.Action action = this.m_actions[i] as Teacher.Action;
							// While evaluation is running and its status is below the action's
							// status, the same action is polled every 10 ms until the status
							// catches up.
							if (!teacherGlobal.evalStopped && teacherGlobal.evalStatus < action.status)
							{
								if (this.Pause(10))
								{
									break;
								}
								i--;
								continue;
							}
							else
							{
								base.Invoke(new TeacherForm.ExecuteActionDelegate(this.ExecuteAction), new object[]
								{
									action
								});
								// The recorded ticks are converted to ms, clamped to 0..1000 and
								// scaled by playerSpeed unless capturing voice. Example:
								// 25,000,000 ticks is 2500 ms, clamped to 1000, then times 2 gives
								// 2000 ms.
								if (this.Pause(Math.Min(Math.Max((int)TimeSpan.FromTicks(action.sleep).TotalMilliseconds, 0), 1000) * (this.m_captureVoice ? 1 : teacherGlobal.playerSpeed)))
								{
									break;
								}
							}
						}
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine(ex);
					}
					if (this.m_stop || Control.MouseButtons != MouseButtons.None || 0 != VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Escape))
					{
						break;
					}
				}
			}
			catch (Exception ex2)
			{
				Console.Error.WriteLine(ex2);
			}
			finally
			{
				// Marks playback finished for OnClosing and closes the form on the UI thread,
				// unless closing is already under way.
				this.m_stop = true;
				if (!this.m_closing)
				{
					base.Invoke(new MethodInvoker(base.Close));
				}
			}
		}

		/// <summary>
		/// Does nothing unless the form is a player; the thread's reference is kept so OnClosing
		/// can join it.
		/// </summary>
		public void Run()
		{
			if (this.m_player)
			{
				Thread thread = this.m_thread = new Thread(new ThreadStart(this.ExecuteActions));
				thread.Priority = ThreadPriority.Highest;
				thread.Start();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Setting m_closing first stops the worker's finally block from calling Close a second
			// time. The worker gets about 10 s, 200 joins of 50 ms, before it is aborted.
			this.m_closing = true;
			if (!this.m_stop && this.m_thread != null && this.m_thread.IsAlive)
			{
				this.m_stop = true;
				// Messages keep flowing while waiting, so calls the worker makes on the UI thread
				// can finish.
				int waited = 0;
				while (!this.m_thread.Join(50))
				{
					Application.DoEvents();
					waited += 50;
					if (waited >= 10000)
					{
						this.m_thread.Abort();
						break;
					}
				}
			}
			base.OnClosing(e);
		}

		/// <summary>
		/// Repaints for the new renderer colours, but only once the window handle exists.
		/// </summary>
		private void _ChangeRenderer(object sender, EventArgs e)
		{
			try
			{
				if (base.IsHandleCreated)
				{
					base.Invalidate();
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		/// <summary>
		/// Remembers where inside the form the press happened, so the drag keeps that grab point
		/// under the cursor.
		/// </summary>
		private void _MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.m_firstX = e.X;
			this.m_firstY = e.Y;
		}

		private void _MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				// While the mouse is captured, the form follows the cursor minus the grab offset,
				// clamped so it stays fully inside the working area.
				if (base.Capture)
				{
					this.Location = new Point(Math.Min(Math.Max(Cursor.Position.X - this.m_firstX, SystemInformation.WorkingArea.Left), SystemInformation.WorkingArea.Right - base.Width), Math.Min(Math.Max(Cursor.Position.Y - this.m_firstY, SystemInformation.WorkingArea.Top), SystemInformation.WorkingArea.Bottom - base.Height));
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		private void _timer_Tick(object sender, EventArgs e)
		{
			this.m_drawPlayOrRec = !this.m_drawPlayOrRec;
			base.Invalidate();
		}

		/// <summary>
		/// Unsubscribing from the static ChangeRenderer event stops it from holding on to this
		/// form; sampleDir, set in the constructor, is cleared here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.m_timer.Stop();
					if (this.m_actions != null)
					{
						this.m_actions.Clear();
					}
					this.m_region0.Dispose();
					this.m_region1.Dispose();
					VToolStripRenderer.ChangeRenderer -= this._ChangeRenderer;
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex);
				}
				if (this.components != null)
				{
					this.components.Dispose();
				}
				teacherGlobal.sampleDir = null;
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.m_timer = new System.Windows.Forms.Timer(this.components);
			base.SuspendLayout();
			this.m_timer.Enabled = true;
			this.m_timer.Interval = 500;
			this.m_timer.Tick += new EventHandler(this._timer_Tick);
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.White;
			base.ClientSize = new Size(150, 200);
			base.FormBorderStyle = FormBorderStyle.None;
			base.Name = "TeacherForm";
			this.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.Manual;
			this.Text = "TeacherForm";
			base.TopMost = true;
			base.MouseDown += new MouseEventHandler(this._MouseDown);
			base.MouseMove += new MouseEventHandler(this._MouseMove);
			base.ResumeLayout(false);
		}
	}
}
