/*
 * Shows a borderless, always-on-top window whose shape and picture are built from stacked embedded
 * images, and replays a recorded list of input actions into the application's forms while
 * mirroring key and button states in that picture. The constructor loads the action list from an
 * XML script and cuts the window outline from image alpha. It also starts either sound playback or
 * recording through the native SoundLibrary. j() runs RunPlayback on a separate thread, which
 * invokes each action on its target control's thread, updates the state properties that repaint
 * the window, and waits between steps. The stopRequested flag is shared by the loop,
 * WaitAndCheckAbort and OnClosing, so closing the window, pressing a mouse button or key 27 ends
 * playback, after which Dispose saves or discards the recording.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using V.Lang;
using shell;

namespace V.Forms
{
  public class vc22_x : Form
  {
    private IContainer components;
    /// <summary>
    /// Flips indicatorVisible on every tick so the status layer in OnPaint blinks.
    /// </summary>
    private System.Windows.Forms.Timer blinkTimer;
    /// <summary>
    /// Window outline made of the opaque pixels of images[0], plus those of images[12] when the
    /// constructor's record argument is true.
    /// </summary>
    private Region baseRegion;
    /// <summary>
    /// Same outline as baseRegion plus the opaque pixels of images[4]; WheelDelta switches to it
    /// while the delta is positive.
    /// </summary>
    private Region wheelRegion;
    /// <summary>
    /// Fourteen layers loaded from embedded resources; OnPaint picks indices 0 to 13, so the array
    /// size and the load loop must stay at 14.
    /// </summary>
    private Bitmap[] images;
    private string leftClickSound;
    private string rightClickSound;
    private string buttonSound;
    private string scrollSound;
    private string scriptPath;
    /// <summary>
    /// Point inside the window where the mouse was pressed, kept so dragging holds that point under
    /// the cursor.
    /// </summary>
    private int dragOffsetX;
    private int dragOffsetY;
    private bool controlDown;
    private bool altDown;
    private bool shiftDown;
    private bool leftButtonDown;
    private bool rightButtonDown;
    private int wheelDelta;
    /// <summary>
    /// Deserialized script; only entries of type vc22_w.an are replayed, and it stays null when the
    /// form is not in playback mode.
    /// </summary>
    private ArrayList actions;
    private bool playback;
    /// <summary>
    /// True only once the native library has started recording, which also silences the click
    /// sounds in the state setters.
    /// </summary>
    private bool recording;
    private bool playingSound;
    /// <summary>
    /// Toggled by key 19 during playback; while set, the loop keeps retrying the same action.
    /// </summary>
    private bool paused;
    private bool indicatorVisible;
    /// <summary>
    /// Written on the UI thread by OnClosing and read by the playback thread after every wait and
    /// every action.
    /// </summary>
    private bool stopRequested;
    private Thread playbackThread;

    public vc22_x(bool playback, bool record, string scriptPath)
    {
      this.components = null;
      this.blinkTimer = null;
      this.baseRegion = null;
      this.wheelRegion = null;
      this.images = new Bitmap[14];
      this.leftClickSound = Path.Combine(V.Forms.vc22_w.a().m(), "Sound\\lclick.wav");
      this.rightClickSound = Path.Combine(V.Forms.vc22_w.a().m(), "Sound\\rclick.wav");
      this.buttonSound = Path.Combine(V.Forms.vc22_w.a().m(), "Sound\\button.wav");
      this.scrollSound = Path.Combine(V.Forms.vc22_w.a().m(), "Sound\\scroll.wav");
      this.scriptPath = string.Empty;
      this.dragOffsetX = 0;
      this.dragOffsetY = 0;
      this.controlDown = false;
      this.altDown = false;
      this.shiftDown = false;
      this.leftButtonDown = false;
      this.rightButtonDown = false;
      this.wheelDelta = 0;
      this.actions = null;
      this.playback = true;
      this.recording = false;
      this.playingSound = false;
      this.paused = false;
      this.indicatorVisible = true;
      this.stopRequested = false;
      this.playbackThread = null;
      // The script's directory is handed to vc22_w.a().a(...) for the life of the form, and
      // Dispose passes null to the same call.
      V.Forms.vc22_w.a().a(Path.GetDirectoryName(this.scriptPath = scriptPath));
      // The assignment inside the condition stores the flag, so the script is read only in
      // playback mode; otherwise actions stays null and j() returns at once.
      if (this.playback = playback)
      {
        Cursor.Current = Cursors.WaitCursor;
        // The extra type list lets the serializer read the derived action classes held in the
        // actions list.
        XmlSerializer xmlSerializer = new XmlSerializer(typeof (vc22_w.at), vc22_w.at.types);
        StreamReader streamReader = new StreamReader(scriptPath, Encoding.UTF8);
        try
        {
          this.actions = ((vc22_w.at) xmlSerializer.Deserialize(streamReader)).actions;
        }
        finally
        {
          streamReader.Close();
          Cursor.Current = Cursors.Default;
        }
      }
      this.InitializeComponent();
      this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.Opaque | ControlStyles.UserPaint, true);
      // Each image is read from a resource named with its index, for example
      // V.Forms.Images.mouse3.png for index 3.
      for (int index = 0; index < 14; ++index)
        this.images[index] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("V.Forms.Images.mouse{0}.png", (object) index)));
      this.baseRegion = new Region(Rectangle.Empty);
      this.wheelRegion = new Region(Rectangle.Empty);
      // Scans every pixel of images[0]'s area, adding a 1x1 rectangle for each pixel whose alpha
      // is above 222; images[4] and images[12] are read at the same coordinates, so they must be
      // at least that large.
      for (int y = 0; y < this.images[0].Height; ++y)
      {
        for (int x = 0; x < this.images[0].Width; ++x)
        {
          if (this.images[0].GetPixel(x, y).A > (byte) 222)
          {
            this.baseRegion.Union(new Rectangle(x, y, 1, 1));
            this.wheelRegion.Union(new Rectangle(x, y, 1, 1));
          }
          if (this.images[4].GetPixel(x, y).A > (byte) 222)
            this.wheelRegion.Union(new Rectangle(x, y, 1, 1));
          // The layer in images[12] is added to both outlines only when recording was asked for,
          // so that OnPaint can draw it without it being clipped.
          if (record && this.images[12].GetPixel(x, y).A > (byte) 222)
          {
            this.baseRegion.Union(new Rectangle(x, y, 1, 1));
            this.wheelRegion.Union(new Rectangle(x, y, 1, 1));
          }
        }
      }
      this.Size = this.images[0].Size;
      // Starts the window in the top-right corner of the working area.
      this.Location = new Point(SystemInformation.WorkingArea.Right - this.Width, SystemInformation.WorkingArea.Top);
      this.Show();
      // The form gets a clone, so baseRegion and wheelRegion stay available for WheelDelta to
      // clone again and are disposed separately in Dispose.
      this.Region = this.baseRegion.Clone();
      Window.AsyncKeyState(27);
      Window.AsyncKeyState(19);
      try
      {
        // Narration is recorded only when both playback and record are set, into wav.tmp beside
        // the script; Dispose converts that file to the final wave.
        if (playback && record)
        {
          if (vc22_x.SoundLibrary.Init(this.Handle) != 0)
          {
            vc22_x.SoundLibrary.Record(Path.Combine(Path.GetDirectoryName(scriptPath), "wav.tmp"));
            this.recording = true;
          }
        }
        else if (playback)
        {
          string localizedWave = Path.Combine(Path.GetDirectoryName(scriptPath), Path.ChangeExtension(Path.GetFileNameWithoutExtension(scriptPath) + "_" + vc22_b.a().f(), ".wav"));
          string cueFile = Path.ChangeExtension(localizedWave, ".wsn");
          if (System.IO.File.Exists(localizedWave) && System.IO.File.Exists(cueFile) && vc22_x.SoundLibrary.Init(this.Handle) != 0)
          {
            vc22_x.SoundLibrary.Play(localizedWave, 2);
            this.playingSound = true;
          }
          else
          {
            // The fallback is the unsuffixed pair, such as demo.wav with demo.wsn; both files must
            // exist and Init must return nonzero before playback starts.
            string wave = Path.ChangeExtension(scriptPath, ".wav");
            cueFile = Path.ChangeExtension(scriptPath, ".wsn");
            if (System.IO.File.Exists(wave) && System.IO.File.Exists(cueFile) && vc22_x.SoundLibrary.Init(this.Handle) != 0)
            {
              vc22_x.SoundLibrary.Play(wave, 2);
              this.playingSound = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Sound failures are only logged, so the window still runs without narration.
        Console.Error.WriteLine((object) ex);
      }
    }

    /// <summary>
    /// Releases images and regions, then ends any native recording or playback; recording is
    /// stopped and converted before Done is called, and the temporary file is removed afterwards.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          this.blinkTimer.Stop();
          for (int index = 0; index < this.images.Length; ++index)
          {
            if (this.images[index] != null)
              this.images[index].Dispose();
          }
          if (this.actions != null)
            this.actions.Clear();
          this.baseRegion.Dispose();
          this.wheelRegion.Dispose();
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine((object) ex);
        }
        if (this.components != null)
          this.components.Dispose();
        V.Forms.vc22_w.a().a((string) null);
        try
        {
          if (this.recording)
          {
            vc22_x.SoundLibrary.RecordStop();
            string tempWave = Path.Combine(Path.GetDirectoryName(this.scriptPath), "wav.tmp");
            string language = vc22_b.a().f();
            // Trims and lowercases the value, so "English " maps to the unsuffixed name demo.wav,
            // matching the fallback file the constructor plays, while "X" gives demo_X.wav.
            if (language.Trim().ToLower() == "english")
              language = string.Empty;
            string path;
            if (language != null && language.Length > 0)
              path = Path.Combine(Path.GetDirectoryName(this.scriptPath), Path.ChangeExtension(Path.GetFileNameWithoutExtension(this.scriptPath) + "_" + language, ".wav"));
            else
              path = Path.ChangeExtension(this.scriptPath, ".wav");
            // An existing target is replaced only when the user answers Yes; answering No keeps
            // the old file, but the temporary recording is still deleted below.
            if (!System.IO.File.Exists(path) || MessageBox.Show(string.Format(vc22_b.a().c("questreplace", "[{0}] already exists. Do you want to replace it?"), (object) path), Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
              Cursor.Current = Cursors.WaitCursor;
              try
              {
                vc22_x.SoundLibrary.Transform(tempWave, path);
              }
              catch (Exception ex)
              {
                Console.Error.WriteLine((object) ex);
              }
              Cursor.Current = Cursors.Default;
            }
            vc22_x.SoundLibrary.Done();
            if (System.IO.File.Exists(tempWave))
              System.IO.File.Delete(tempWave);
          }
          // Playback started in the constructor is stopped and the library released.
          if (this.playingSound)
          {
            vc22_x.SoundLibrary.PlayStop();
            vc22_x.SoundLibrary.Done();
          }
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine((object) ex);
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The 150x200 client size is replaced in the constructor by the size of images[0]; the timer
    /// runs from creation at 500 ms.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      this.blinkTimer = new System.Windows.Forms.Timer(this.components);
      this.blinkTimer.Enabled = true;
      this.blinkTimer.Interval = 500;
      this.blinkTimer.Tick += new EventHandler(this.blinkTimer_Tick);
      this.AutoScaleBaseSize = new Size(5, 13);
      this.BackColor = Color.White;
      this.ClientSize = new Size(150, 200);
      this.FormBorderStyle = FormBorderStyle.None;
      this.Name = "TeacherForm";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.Manual;
      this.TopMost = true;
      this.MouseDown += new MouseEventHandler(this.TeacherForm_MouseDown);
      this.MouseMove += new MouseEventHandler(this.TeacherForm_MouseMove);
    }

    [DllImport("winmm.dll", CharSet = CharSet.Auto)]
    public static extern bool PlaySound(string A_0, IntPtr A_1, uint A_2);

    /// <summary>
    /// All five state setters follow the same pattern: they do nothing when the value is unchanged,
    /// repaint to show the new layer, and play a sound unless recording.
    /// </summary>
    protected bool ControlDown
    {
      get
      {
        return this.controlDown;
      }
      set
      {
        if (this.controlDown == value)
          return;
        this.controlDown = value;
        this.Invalidate();
        if (this.recording)
          return;
        vc22_x.PlaySound(this.buttonSound, IntPtr.Zero, 139265U);
      }
    }

    protected bool AltDown
    {
      get
      {
        return this.altDown;
      }
      set
      {
        if (this.altDown == value)
          return;
        this.altDown = value;
        this.Invalidate();
        if (this.recording)
          return;
        vc22_x.PlaySound(this.buttonSound, IntPtr.Zero, 139265U);
      }
    }

    protected bool ShiftDown
    {
      get
      {
        return this.shiftDown;
      }
      set
      {
        if (this.shiftDown == value)
          return;
        this.shiftDown = value;
        this.Invalidate();
        if (this.recording)
          return;
        vc22_x.PlaySound(this.buttonSound, IntPtr.Zero, 139265U);
      }
    }

    protected bool LeftButtonDown
    {
      get
      {
        return this.leftButtonDown;
      }
      set
      {
        if (this.leftButtonDown == value)
          return;
        this.leftButtonDown = value;
        this.Invalidate();
        if (this.recording)
          return;
        vc22_x.PlaySound(this.leftClickSound, IntPtr.Zero, 139265U);
      }
    }

    protected bool RightButtonDown
    {
      get
      {
        return this.rightButtonDown;
      }
      set
      {
        if (this.rightButtonDown == value)
          return;
        this.rightButtonDown = value;
        this.Invalidate();
        if (this.recording)
          return;
        vc22_x.PlaySound(this.rightClickSound, IntPtr.Zero, 139265U);
      }
    }

    /// <summary>
    /// The scroll sound depends on the value held before the assignment, so setting 120 over 0 is
    /// silent while setting 0 over 120 plays it. A positive delta selects wheelRegion, and zero or
    /// a negative delta selects baseRegion.
    /// </summary>
    protected int WheelDelta
    {
      get
      {
        return this.wheelDelta;
      }
      set
      {
        if (this.wheelDelta != 0 && !this.recording)
          vc22_x.PlaySound(this.scrollSound, IntPtr.Zero, 139265U);
        if (this.wheelDelta == value)
          return;
        this.wheelDelta = value;
        try
        {
          this.Region = (this.wheelDelta > 0 ? this.wheelRegion : this.baseRegion).Clone();
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine((object) ex);
        }
        this.Invalidate();
      }
    }

    /// <summary>
    /// Returns true when the native Test entry returns nonzero; any failure, such as the library
    /// failing to load, is logged and reported as false.
    /// </summary>
    public static bool a()
    {
      try
      {
        return vc22_x.SoundLibrary.Test() != 0;
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine((object) ex);
      }
      return false;
    }

    /// <summary>
    /// Layers are drawn in a fixed order over images[0], so later ones cover earlier ones. The gray
    /// fill comes first because the Opaque style leaves the background unpainted.
    /// </summary>
    protected override void OnPaint(PaintEventArgs A_0)
    {
      try
      {
        A_0.Graphics.FillRectangle(Brushes.LightGray, this.ClientRectangle);
        A_0.Graphics.DrawImageUnscaled((Image) this.images[0], 0, 0);
        if (this.rightButtonDown)
          A_0.Graphics.DrawImageUnscaled((Image) this.images[2], 0, 0);
        if (this.wheelDelta != 0)
        {
          A_0.Graphics.DrawImageUnscaled((Image) this.images[3], 0, 0);
          A_0.Graphics.DrawImageUnscaled((Image) this.images[this.wheelDelta < 0 ? 5 : 4], 0, 0);
        }
        if (this.leftButtonDown)
          A_0.Graphics.DrawImageUnscaled((Image) this.images[1], 0, 0);
        if (this.shiftDown)
          A_0.Graphics.DrawImageUnscaled((Image) this.images[6], 0, 0);
        if (this.altDown)
          A_0.Graphics.DrawImageUnscaled((Image) this.images[7], 0, 0);
        if (this.controlDown)
          A_0.Graphics.DrawImageUnscaled((Image) this.images[8], 0, 0);
        if (this.indicatorVisible)
          A_0.Graphics.DrawImageUnscaled((Image) this.images[this.playback && !this.recording ? (this.paused ? 11 : 9) : 10], 0, 0);
        if (this.recording)
          A_0.Graphics.DrawImageUnscaled((Image) this.images[12], 0, 0);
        if (!this.playingSound)
          return;
        A_0.Graphics.DrawImageUnscaled((Image) this.images[13], 0, 0);
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine((object) ex);
      }
    }

    /// <summary>
    /// Sleeps in slices of at most 500 ms and returns true as soon as a stop is requested, a mouse
    /// button is held or key 27 reads nonzero. For example, 1200 ms sleeps 500, 500 and 200,
    /// checking after each slice. A value of zero or less skips sleeping and makes one check.
    /// </summary>
    protected bool WaitAndCheckAbort(int milliseconds)
    {
      for (; milliseconds > 0; milliseconds -= 500)
      {
        Thread.Sleep(Math.Min(500, milliseconds));
        if (this.stopRequested || Control.MouseButtons != MouseButtons.None || Window.AsyncKeyState(27) != 0)
          return true;
      }
      if (!this.stopRequested && Control.MouseButtons == MouseButtons.None)
        return Window.AsyncKeyState(27) != 0;
      return true;
    }

    /// <summary>
    /// Runs on the thread started by j() and replays actions in order until the list ends or an
    /// abort is detected. The finally block always sets stopRequested and then closes the form,
    /// which OnClosing then lets through.
    /// </summary>
    protected void RunPlayback()
    {
      try
      {
        try
        {
          for (int index = 0; index < this.actions.Count; ++index)
          {
            try
            {
              if (this.playback && !this.recording)
              {
                if (Window.AsyncKeyState(19) != 0)
                  this.paused = !this.paused;
                if (this.paused)
                {
                  // While paused, each pass waits 500 ms and decrements index so the same action
                  // is retried after the loop increments it.
                  if (this.WaitAndCheckAbort(500))
                    break;
                  --index;
                  try
                  {
                    vc22_x.SoundLibrary.Synchronise(-1);
                  }
                  catch (Exception)
                  {
                  }
                }
              }
              // The native sound position is synchronised to the action index before each action;
              // failures here are ignored so that playback continues.
              if (!this.paused && this.actions[index] is vc22_w.an)
              {
                try
                {
                  vc22_x.SoundLibrary.Synchronise(index);
                }
                catch (Exception)
                {
                }
                vc22_w.an action = this.actions[index] as vc22_w.an;
                Point clientPoint = Point.Empty;
                Point screenPoint = Point.Empty;
                // Skips the action when its form id is from 22 to 29 and vc22_w.a().d() is null,
                // or when it targets ReportForm or ReportControl and vc22_w.a().j() is null.
                if ((int) action.form >= 22 && (int) action.form < 30 && V.Forms.vc22_w.a().d() == null || (action.form == vc22_w.FormID.ReportForm || action.form == vc22_w.FormID.ReportControl) && V.Forms.vc22_w.a().j() == null)
                  continue;
                // While s() exists, s().b() is false and s().a() is below the action's status, the
                // same action is retried after a 1 ms wait.
                if (V.Forms.vc22_w.a().s() != null && !V.Forms.vc22_w.a().s().b() && V.Forms.vc22_w.a().s().a() < action.status)
                {
                  if (this.WaitAndCheckAbort(1))
                    break;
                  --index;
                }
                else
                {
                  // Actions of type ao carry client coordinates of their form, which are converted
                  // to screen coordinates here; other actions look up their control with
                  // Point.Empty.
                  if (action is vc22_w.ao)
                  {
                    vc22_w.ao ao = action as vc22_w.ao;
                    clientPoint = new Point(ao.x, ao.y);
                    screenPoint = V.Forms.vc22_w.a().a(action.form).PointToScreen(clientPoint);
                  }
                  Control control = V.Forms.vc22_w.a().a(action.form, screenPoint);
                  // Controls of type ae receive the event through Control.Invoke, which runs the
                  // handler on the control's own thread rather than the playback thread.
                  if (control is vc22_w.ae)
                  {
                    if (action is vc22_w.ar)
                      control.Invoke((Delegate) new vc22_w.ag(((vc22_w.ae) control).a), (object) action.type, (object) new vc22_w.am((action as vc22_w.ar).name, (action as vc22_w.ar).text));
                    if (action is vc22_w.aq)
                      control.Invoke((Delegate) new vc22_w.ag(((vc22_w.ae) control).a), (object) action.type, (object) new vc22_w.ah((action as vc22_w.aq).param));
                    if (action is vc22_w.ap)
                    {
                      // Modifier keys also update the overlay: KeyDown sets the flag, and any
                      // other action type clears it.
                      if ((action as vc22_w.ap).key == Keys.ControlKey)
                        this.ControlDown = action.type == vc22_w.ActionType.KeyDown;
                      if ((action as vc22_w.ap).key == Keys.Menu)
                        this.AltDown = action.type == vc22_w.ActionType.KeyDown;
                      if ((action as vc22_w.ap).key == Keys.ShiftKey)
                        this.ShiftDown = action.type == vc22_w.ActionType.KeyDown;
                      vc22_w.ag handler = new vc22_w.ag(((vc22_w.ae) control).a);
                      object[] arguments = new object[2];
                      arguments[0] = (object) action.type;
                      object argument;
                      // KeyPress actions send the stored character; every other key action sends
                      // the key code.
                      if (action.type != vc22_w.ActionType.KeyPress)
                        argument = (object) new vc22_w.ak((action as vc22_w.ap).key);
                      else
                        argument = (object) new vc22_w.al((action as vc22_w.ap).keyChar);
                      arguments[1] = argument;
                      control.Invoke((Delegate) handler, arguments);
                    }
                    if (action is vc22_w.ao)
                    {
                      // Wheel actions keep the current button states. For other actions, bit 1 of
                      // button drives the left state and bit 2 the right, so a value of 3 shows
                      // both held.
                      if (action.type != vc22_w.ActionType.MouseWheel)
                      {
                        this.LeftButtonDown = ((action as vc22_w.ao).button & 1) != 0;
                        this.RightButtonDown = ((action as vc22_w.ao).button & 2) != 0;
                      }
                      this.WheelDelta = (action as vc22_w.ao).delta;
                      clientPoint = control.PointToClient(screenPoint);
                      // The screen point is converted back to the target control's client
                      // coordinates, and the buttons and modifiers shown in the overlay are passed
                      // with it.
                      control.Invoke((Delegate) new vc22_w.ag(((vc22_w.ae) control).a), (object) action.type, (object) new vc22_w.aj((this.LeftButtonDown ? MouseButtons.Left : MouseButtons.None) | (this.RightButtonDown ? MouseButtons.Right : MouseButtons.None), 0, clientPoint.X, clientPoint.Y, (action as vc22_w.ao).delta, this.ControlDown, this.AltDown, this.ShiftDown, (action as vc22_w.ao).param));
                    }
                  }
                  else if (action is vc22_w.ao)
                    Cursor.Position = screenPoint;
                  // The recorded delay in ticks is converted to milliseconds and clamped to 0 to
                  // 1000, then scaled by vc22_w.a().v() unless recording. For example, 25,000,000
                  // ticks gives 2500 ms, clamped to 1000 and doubled to 2000 if v() returns 2.
                  if (this.WaitAndCheckAbort(Math.Min(Math.Max((int) TimeSpan.FromTicks(action.sleep).TotalMilliseconds, 0), 1000) * (this.recording ? 1 : V.Forms.vc22_w.a().v())))
                    break;
                }
              }
            }
            catch (Exception ex)
            {
              // An exception in one action is logged and the loop moves on to the next action.
              Console.Error.WriteLine((object) ex);
            }
            if (this.stopRequested || Control.MouseButtons != MouseButtons.None || Window.AsyncKeyState(27) != 0)
              break;
          }
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine((object) ex);
        }
      }
      finally
      {
        this.stopRequested = true;
        this.Close();
      }
    }

    /// <summary>
    /// Starts replay only in playback mode, on a new thread at highest priority; the constructor
    /// must have run first so that actions is loaded.
    /// </summary>
    public void j()
    {
      if (!this.playback)
        return;
      this.playbackThread = new Thread(new ThreadStart(this.RunPlayback));
      this.playbackThread.Priority = ThreadPriority.Highest;
      this.playbackThread.Start();
    }

    protected override void OnClosing(CancelEventArgs A_0)
    {
      // When the user closes the overlay, the playback loop is signalled and this close is
      // cancelled; RunPlayback closes the form itself when it ends.
      if (!this.stopRequested && this.playbackThread != null && this.playbackThread.IsAlive)
      {
        this.stopRequested = true;
        A_0.Cancel = true;
        return;
      }
      base.OnClosing(A_0);
    }

    /// <summary>
    /// Stores the press point in client coordinates for use in TeacherForm_MouseMove.
    /// </summary>
    private void TeacherForm_MouseDown(object sender, MouseEventArgs e)
    {
      this.dragOffsetX = e.X;
      this.dragOffsetY = e.Y;
    }

    private void TeacherForm_MouseMove(object sender, MouseEventArgs e)
    {
      try
      {
        if (!this.Capture)
          return;
        // Keeps the press point under the cursor while clamping the window inside the working
        // area; with a right edge of 1920 and a width of 150, x can be at most 1770.
        this.Location = new Point(Math.Min(Math.Max(Cursor.Position.X - this.dragOffsetX, SystemInformation.WorkingArea.Left), SystemInformation.WorkingArea.Right - this.Width), Math.Min(Math.Max(Cursor.Position.Y - this.dragOffsetY, SystemInformation.WorkingArea.Top), SystemInformation.WorkingArea.Bottom - this.Height));
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine((object) ex);
      }
    }

    private void blinkTimer_Tick(object sender, EventArgs e)
    {
      this.indicatorVisible = !this.indicatorVisible;
      this.Invalidate();
    }

    /// <summary>
    /// Native sound entry points, used in the order Init, then Play or Record, then PlayStop or
    /// RecordStop and Transform, then Done. Nonzero results from Test and Init are treated as
    /// success.
    /// </summary>
    protected class SoundLibrary
    {
      [DllImport("sound.dll", EntryPoint = "Test", CharSet = CharSet.Auto)]
      public static extern int Test();

      [DllImport("sound.dll", EntryPoint = "Init", CharSet = CharSet.Auto)]
      public static extern int Init(IntPtr A_0);

      [DllImport("sound.dll", EntryPoint = "Done", CharSet = CharSet.Auto)]
      public static extern int Done();

      [DllImport("sound.dll", EntryPoint = "Play", CharSet = CharSet.Auto)]
      public static extern int Play(string A_0, int A_1);

      [DllImport("sound.dll", EntryPoint = "PlayStop", CharSet = CharSet.Auto)]
      public static extern void PlayStop();

      [DllImport("sound.dll", EntryPoint = "Record", CharSet = CharSet.Auto)]
      public static extern int Record(string A_0);

      [DllImport("sound.dll", EntryPoint = "RecordStop", CharSet = CharSet.Auto)]
      public static extern void RecordStop();

      [DllImport("sound.dll", EntryPoint = "IsPlaying", CharSet = CharSet.Auto)]
      public static extern int IsPlaying();

      [DllImport("sound.dll", EntryPoint = "IsRecording", CharSet = CharSet.Auto)]
      public static extern int IsRecording();

      [DllImport("sound.dll", EntryPoint = "Synchronise", CharSet = CharSet.Auto)]
      public static extern void Synchronise(int A_0);

      [DllImport("sound.dll", EntryPoint = "Transform", CharSet = CharSet.Auto)]
      public static extern int Transform(string A_0, string A_1);
    }
  }
}
