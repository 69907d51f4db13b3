/*
 * Records user input on forms as a list of typed actions, saves that list as XML, and starts
 * playback of such files through a TeacherForm. One Teacher instance, reached through
 * teacherGlobal, holds the recorder and player state. Event handlers elsewhere call its On...
 * methods; each does nothing unless recording is on, and otherwise appends an Action that carries
 * the control's ID, the current evaluation status and the ticks elapsed since the previous action.
 * Control IDs, reference controls and evaluation status come from the VITeacherDoc assigned to
 * teacherDoc, with fixed defaults while it is null. Recording and playing exclude each other, and
 * StartRecorder/StartPlayer handlers can veto a start; DemoLoop reads a list of files and plays
 * them one after another on a one-second timer.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Threading;
using System.ComponentModel;

namespace V.Forms {

  /// <summary>
  /// All recorder state lives in instance fields, but every Action constructor and DemoLoop reach
  /// the instance through the static teacherGlobal, so the instance that counts is whichever was
  /// constructed last.
  /// </summary>
  public class Teacher {

    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // GLOBAL
    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region GLOBAL

    //_static_variables
    static Teacher m_teacherGlobal;

    //_constructor
    static Teacher() {
      // Builds an instance so that teacherGlobal is non-null the first time the class is touched;
      // the result is discarded because the instance constructor stores itself.
      new Teacher();
    }
    /// <summary>
    /// Each construction overwrites m_teacherGlobal, so creating a second Teacher sends every later
    /// teacherGlobal user, Action constructors included, to the new object and its empty buffer.
    /// </summary>
    public Teacher() {
      m_teacherGlobal = this;
    }

    //_Properties
    static public Teacher teacherGlobal {
      get {
        return m_teacherGlobal;
      }
    }
    
    //_Properties
    public VITeacherDoc teacherDoc {
      get {
        return m_teacherDoc;
      }
      set {
        // Until this is set, IDs come back as 0, reference controls as null, evalStatus as 0.0 and
        // evalStopped as true.
        m_teacherDoc = value;
      }
    }

    //_Properties
    public IDataObject dragedObject {
      // Only stored here; Reset sets it back to null.
      get {
        return m_dragedObject;
      }
      set {
        m_dragedObject = value;
      }
    }

    //_Properties
    public string sampleDir {
      get {
        return m_sampleDir;
      }
      set {
        m_sampleDir = value;
      }
    }

    //_Properties
    public string initialDirectory {
      get {
        return m_initialDirectory;
      }
      set {
        m_initialDirectory = value;
      }
    }
    string m_sampleDir;
    /// <summary>
    /// Passed as InitialDirectory to both the recorder's save dialog and the player's open dialog.
    /// </summary>
    string m_initialDirectory = String.Empty;
    #endregion

    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // SHARED
    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region SHARED

    //_data_
    bool m_playerActive;
    bool m_recorderActive;
    /// <summary>
    /// The single recorder or player window; each mode change closes it before opening another, and
    /// the Closed handlers set it back to null.
    /// </summary>
    TeacherForm m_form;
    /// <summary>
    /// Recording buffer, filled by the On... methods in arrival order and serialized whole when
    /// recording stops; some methods replace the last entry instead of appending.
    /// </summary>
    ArrayList m_actions = new ArrayList();
    int m_playerSpeed = 1;
    /// <summary>
    /// DemoLoop turns this off for files marked fast.
    /// </summary>
    bool m_useSleep = true;
    /// <summary>
    /// Tick count at the previous read of sleep; it matters only once the buffer holds an entry.
    /// </summary>
    long m_lastTime;
    VITeacherDoc m_teacherDoc;
    IDataObject m_dragedObject;

    //_properties_
    public double evalStatus {
      get {
        // With no document nothing is being evaluated, so status reads 0.0 here and the stopped
        // flag below reads true.
        if (teacherDoc == null) {
          return 0.0;
        }
        return teacherDoc.evalStatus;
      }
    }
    public bool evalStopped {
      get {
        if (teacherDoc == null) {
          return true;
        }
        return teacherDoc.evalStopped;
      }
    }
    public int playerSpeed {
      set {
        m_playerSpeed = value;
      }
      get {
        return m_playerSpeed;
      }
    }
    public bool useSleep {
      set {
        m_useSleep = value;
      }
      get {
        return m_useSleep;
      }
    }
    protected long sleep {
      get {
        // Reading this has a side effect: it returns the ticks (100 ns units) since the previous
        // read and then moves m_lastTime to now. While the buffer is empty it returns 0, so the
        // first recorded action never waits. For example, an action recorded half a second after
        // the previous read gets 5,000,000. Callers read it as a constructor argument, so the read
        // happens before the new action is added.
        long diffTime = 0;
        long nowTime = DateTime.Now.Ticks;
        if (m_actions.Count > 0) {
          diffTime = nowTime - m_lastTime;
        }
        m_lastTime = nowTime;
        return diffTime;
      }
    }
    #endregion

    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // RECORDER/PLAYER
    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region RECORDER/PLAYER

    //_properties_
    //active
    public bool active {
      get {
        // True while either mode runs; DemoLoop polls this to wait for the current playback to
        // end.
        return recorderActive || playerActive;
      }
    }
    /// <summary>
    /// Setting this is refused while playing, and a repeat of the current value does nothing.
    /// Setting true clears the buffer and opens the recorder form. Setting false asks for a file,
    /// writes the actions as UTF-8 XML, then clears the buffer. A failed save is reported and the
    /// dialog is shown again until a save succeeds or it is cancelled. ChangeState is raised on
    /// every path that gets past the guards.
    /// </summary>
    public bool recorderActive {
      set {
        if (playerActive) {
          return;
        }
        if (m_recorderActive == value) {
          return;
        }
        // Any window left from a previous run is closed before the new state is applied.
        if (m_form != null) {
          m_form.Close();
        }
        if (value == true) {
          m_actions.Clear();
          // If a StartRecorder handler sets Cancel, the flag stays false and StopRecorder is still
          // raised.
          if (OnStartRecorder() == false) {
            m_recorderActive = false;
            OnStopRecorder();
          }
          else {
            // The flag is raised before the form is created and run, so On... calls made from
            // inside them are already recorded.
            m_recorderActive = true;
            try {
              m_form = new TeacherForm(false, false, null);
              m_form.Closed += new EventHandler(_recorder_Closed);
              m_form.Run();
            }
            catch (Exception e) {
              Console.Error.WriteLine(e);
              m_recorderActive = false;
              OnStopRecorder();
            }
          }
        }
        else {
          // The flag drops before the dialog opens, so input made while choosing the file is not
          // recorded.
          m_recorderActive = false;
          //_SAVE_FILE_DIALOG_
          SaveFileDialog dlg = new SaveFileDialog();
          dlg.Title = Language.languageGlobal.GetExpresion("dlg_save", "Save...");
          dlg.Filter = "xml files (*.xml)|*.xml";
          dlg.InitialDirectory = m_initialDirectory;
          // Each OK tries one write. Success breaks out of the loop, a failure shows the message
          // and reopens the dialog, and Cancel ends the loop without writing.
          while (dlg.ShowDialog() == DialogResult.OK) {
            Cursor.Current = Cursors.WaitCursor;
            try {
              // The extra types let the serializer write the object[] of mixed Action subclasses
              // as typed elements.
              XmlSerializer xs = new XmlSerializer(typeof(Actions), Actions.types);
              // The false argument truncates an existing file rather than appending to it.
              TextWriter tw = new StreamWriter(dlg.FileName, false, Encoding.UTF8);
              try {
                xs.Serialize(tw, new Actions(m_actions));
                tw.Flush();
              }
              finally {
                tw.Close();
              }
              Cursor.Current = Cursors.Default;
              break;
            }
            catch (Exception e) {
              Console.Error.WriteLine(e);
              Cursor.Current = Cursors.Default;
              MessageBox.Show(e.Message, dlg.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
          }
          // The buffer is emptied once the dialog is left, so cancelling after a write error drops the recording.
          m_actions.Clear();
        }
        OnChangeState();
      }
      get {
        return m_recorderActive;
      }
    }
    public bool playerActive {
      set {
        if (recorderActive) {
          return;
        }
        if (m_playerActive == value) {
          return;
        }
        if (m_form != null) {
          m_form.Close();
        }
        // Only a true value does real work here. For false the setter closes the window and raises
        // ChangeState but leaves m_playerActive unchanged; the flag drops in _player_Closed or in
        // the failure branches.
        if (value == true) {
          //_LOAD_FILE_DIALOG_
          OpenFileDialog dlg = new OpenFileDialog();
          dlg.Title = Language.languageGlobal.GetExpresion("dlg_open", "Open...");
          dlg.Filter = "xml files (*.xml)|*.xml";
          dlg.InitialDirectory = m_initialDirectory;
          // Cancelling the open dialog leaves the player off and raises ChangeState without
          // raising StartPlayer or StopPlayer.
          if (dlg.ShowDialog() != DialogResult.OK) {
            m_playerActive = false;
            OnChangeState();
            return;
          }
          // From here the flow matches Play, with the chosen file and voice capture off.
          if (OnStartPlayer() == false) {
            m_playerActive = false;
            OnStopPlayer();
          }
          else {
            m_playerActive = true;
            try {
              m_form = new TeacherForm(true, false, dlg.FileName);
              m_form.Closed += new EventHandler(_player_Closed);
              m_form.Run();
            }
            catch (Exception e) {
              Console.Error.WriteLine(e);
              m_playerActive = false;
              OnStopPlayer();
            }
          }
        }
        OnChangeState();
      }
      get {
        return m_playerActive;
      }
    }

    //_MESSAGE_KEYS_
    protected MouseEventArgs WrapMouseMsg(System.Windows.Forms.MouseEventArgs e) {
      // Builds the nested MouseEventArgs by sampling Ctrl, Alt and Shift when this runs; bit
      // 0x8000 of GetAsyncKeyState means the key is down now. param stays empty because callers
      // pass their own param to MouseAction separately. Inside Teacher the bare name
      // MouseEventArgs means the nested class, which is why parameters spell out the framework
      // type.
      return
        new MouseEventArgs(
        e.Button,
        e.Clicks,
        e.X,
        e.Y,
        e.Delta,
        (VCoreAPI.Win32.GetAsyncKeyState((int)Keys.ControlKey) & 0x8000) != 0,
        (VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Menu) & 0x8000) != 0,
        (VCoreAPI.Win32.GetAsyncKeyState((int)Keys.ShiftKey) & 0x8000) != 0,
        String.Empty);
    }

    //_MESSAGES_
    public void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
      // Each overload without a param forwards an empty string; the param overloads let callers
      // attach extra text that is stored in the XML.
      OnMouseDown(sender, e, String.Empty);
    }
    public void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e, string param) {
      if (recorderActive == false) return;
      // Every On... method logs exceptions to stderr and swallows them, so a failure to record
      // never reaches the caller's event handler.
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(e), ActionType.MouseDown, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
      OnMouseUp(sender, e, String.Empty);
    }
    public void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(e), ActionType.MouseUp, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
      OnMouseMove(sender, e, String.Empty);
    }
    public void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        MouseAction ma = new MouseAction(sender, WrapMouseMsg(e), ActionType.MouseMove, param, sleep);
        // A move equal to the previous action in form, position, delta, button bits, type and
        // param is dropped, because Equals ignores sleep and status. The dropped move's sleep has
        // already been read, so the next kept action's sleep counts only from that dropped move.
        if (m_actions.Count == 0 || ma.Equals(m_actions[m_actions.Count - 1]) == false) {
          m_actions.Add(ma);
        }
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnMouseMoveNA(object sender, Point pt) {
      if (recorderActive == false) return;
      try {
        // Takes a bare point, so it first builds a no-button event; the same repeat filter as
        // OnMouseMove applies, under its own action type.
        MouseAction ma = new MouseAction(sender, WrapMouseMsg(new System.Windows.Forms.MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0)), ActionType.MouseMoveNA, String.Empty, sleep);
        if (m_actions.Count == 0 || ma.Equals(m_actions[m_actions.Count - 1]) == false) {
          m_actions.Add(ma);
        }
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
      OnMouseWheel(sender, e, String.Empty);
    }
    public void OnMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        // Zero-delta wheel events are not recorded, and sleep is not read for them.
        if (e.Delta == 0) return;
        MouseAction ma = new MouseAction(sender, WrapMouseMsg(e), ActionType.MouseWheel, param, sleep);
        MouseAction pa = (m_actions.Count == 0) ? null : m_actions[m_actions.Count - 1] as MouseAction;
        // A wheel replaces a move recorded just before it at the same form, position and button
        // bits. For example, a MouseMove at (10,20) with button 0 followed by a wheel at (10,20)
        // leaves only the wheel; at (11,20) both stay.
        if (pa != null && pa.type == ActionType.MouseMove && pa.form == ma.form && pa.button == ma.button && pa.x == ma.x && pa.y == ma.y) {
          m_actions.RemoveAt(m_actions.Count - 1);
        }
        m_actions.Add(ma);
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnClick(object sender, System.Windows.Forms.MouseEventArgs e) {
      OnClick(sender, e, String.Empty);
    }
    public void OnClick(object sender, System.Windows.Forms.MouseEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(e), ActionType.Click, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnDblClick(object sender, System.Windows.Forms.MouseEventArgs e) {
      OnDblClick(sender, e, String.Empty);
    }
    public void OnDblClick(object sender, System.Windows.Forms.MouseEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(e), ActionType.DblClick, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnDragStart(object sender, System.Windows.Forms.DragEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        // Drag events have no button of their own, so each drag action is stored as a left-button
        // event built from the drag's X and Y.
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 0, e.X, e.Y, 0)), ActionType.DragStart, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    /// <summary>
    /// This and OnDragEnd, OnDragEnter and OnDragLeave have no param overload and always store an
    /// empty param.
    /// </summary>
    public void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 0, e.X, e.Y, 0)), ActionType.DragOver, String.Empty, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
      OnDragDrop(sender, e, String.Empty);
    }
    public void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 0, e.X, e.Y, 0)), ActionType.DragDrop, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnDragEnd(object sender, System.Windows.Forms.DragEventArgs e) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 0, e.X, e.Y, 0)), ActionType.DragEnd, String.Empty, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 0, e.X, e.Y, 0)), ActionType.DragEnter, String.Empty, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnDragLeave(object sender, System.Windows.Forms.DragEventArgs e) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 0, e.X, e.Y, 0)), ActionType.DragLeave, String.Empty, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnMouseEnter(object sender, System.Windows.Forms.MouseEventArgs e) {
      OnMouseEnter(sender, e, String.Empty);
    }
    public void OnMouseEnter(object sender, System.Windows.Forms.MouseEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(e), ActionType.MouseEnter, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnMouseHover(object sender, System.Windows.Forms.MouseEventArgs e) {
      OnMouseHover(sender, e, String.Empty);
    }
    public void OnMouseHover(object sender, System.Windows.Forms.MouseEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(e), ActionType.MouseHover, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnMouseLeave(object sender, System.Windows.Forms.MouseEventArgs e) {
      OnMouseLeave(sender, e, String.Empty);
    }
    public void OnMouseLeave(object sender, System.Windows.Forms.MouseEventArgs e, string param) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(e), ActionType.MouseLeave, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    /// <summary>
    /// Like OnMouseMoveNA it takes a point and stores a no-button event, but without the repeat
    /// filter.
    /// </summary>
    public void OnNcOver(object sender, Point pt) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new MouseAction(sender, WrapMouseMsg(new System.Windows.Forms.MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0)), ActionType.NcOver, String.Empty, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnFormSize(object sender, int x, int y, int sx, int sy) {
      if (recorderActive == false) return;
      try {
        // param packs position, size and the primary monitor's height as x;y;sx;sy;height, in the
        // order FormSizeIndex names. For example, an 800x600 window at 10,20 on a 1080-high screen
        // gives 10;20;800;600;1080.
        m_actions.Add(new FormAction(sender, ActionType.FormSize, String.Format("{0};{1};{2};{3};{4}", x, y, sx, sy, SystemInformation.PrimaryMonitorSize.Height), sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnFormOpen(object sender) {
      OnFormOpen(sender, string.Empty);
    }
    public void OnFormOpen(object sender, string param) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new FormAction(sender, ActionType.FormOpen, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnFormClose(object sender) {
      OnFormClose(sender, string.Empty);
    }
    public void OnFormClose(object sender, string param) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new FormAction(sender, ActionType.FormClose, param, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnFormPathSelect(object sender, string path) {
      if (recorderActive == false) return;
      try {
        // The selected path is stored unchanged as param.
        m_actions.Add(new FormAction(sender, ActionType.FormPathSelect, path, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnFormScroll(object sender, int x, int y) {
      if (recorderActive == false) return;
      try {
        // The scroll position is stored as x;y in param.
        m_actions.Add(new FormAction(sender, ActionType.FormScroll, String.Format("{0};{1}", x, y), sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnKeyDown(object sender, Keys key) {
      if (recorderActive == false) return;
      try {
        // keyChar is 0 for down and up actions; only KeyPress carries a character, and it stores
        // Keys.None instead.
        KeyAction ka = new KeyAction(sender, key, (char)0, ActionType.KeyDown, sleep);
        MouseAction pa = (m_actions.Count == 0) ? null : m_actions[m_actions.Count - 1] as MouseAction;
        // Drops a move just before on the same form whose button bits are all zero, meaning no
        // button and no modifier was held; a move with Ctrl down (bit 8) is kept. OnKeyUp applies
        // the same rule.
        if (pa != null && pa.type == ActionType.MouseMove && pa.form == ka.form && pa.button == 0) {
          m_actions.RemoveAt(m_actions.Count - 1);
        }
        m_actions.Add(ka);
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnKeyUp(object sender, Keys key) {
      if (recorderActive == false) return;
      try {
        KeyAction ka = new KeyAction(sender, key, (char)0, ActionType.KeyUp, sleep);
        MouseAction pa = (m_actions.Count == 0) ? null : m_actions[m_actions.Count - 1] as MouseAction;
        if (pa != null && pa.type == ActionType.MouseMove && pa.form == ka.form && pa.button == 0) {
          m_actions.RemoveAt(m_actions.Count - 1);
        }
        m_actions.Add(ka);
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnKeyPress(object sender, char keyChar) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new KeyAction(sender, Keys.None, keyChar, ActionType.KeyPress, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnPropertyEnter(object sender, string name, string text) {
      if (recorderActive == false) return;
      try {
        m_actions.Add(new PropertyAction(sender, name, text, ActionType.PropertyEnter, sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    public void OnSetTime(object sender, double time) {
      if (recorderActive == false) return;
      try {
        // time.ToString() formats with the current culture, so the decimal separator in the file
        // follows the recording machine's settings.
        m_actions.Add(new FormAction(sender, ActionType.FormSetTime, time.ToString(), sleep));
      }
      catch (Exception ex) {
        Console.Error.WriteLine(ex);
      }
    }
    #endregion

    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // PLAYER
    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region PLAYER

    //_EVENT_ handles "StartPlayer"/"StopPlayer"
    public event CancelEventHandler StartPlayer;
    /// <summary>
    /// Returns true when no handler is attached. All handlers share one CancelEventArgs, so the
    /// Cancel value left after the last handler runs decides the start.
    /// </summary>
    public bool OnStartPlayer() {
      if (StartPlayer != null) {
        CancelEventArgs e = new CancelEventArgs();
        StartPlayer(this, e);
        return !e.Cancel;
      }
      return true;
    }
    public event EventHandler StopPlayer;
    public void OnStopPlayer() {
      if (StopPlayer != null) {
        StopPlayer(this, EventArgs.Empty);
      }
    }

    //_METHODS
    public void Play(string path, bool captureVoice) {
      // Unlike the setters this checks the fields directly, and a call made while either mode is
      // active returns without raising ChangeState. DemoLoop calls it with a resolved path and
      // captureVoice false.
      if (m_recorderActive || m_playerActive) {
        return;
      }
      if (m_form != null) {
        m_form.Close();
      }
      if (OnStartPlayer() == false) {
        m_playerActive = false;
        OnStopPlayer();
      }
      else {
        m_playerActive = true;
        try {
          // The form is built in playback mode with the file path; if building or running it
          // fails, the flag is reset and StopPlayer is raised.
          m_form = new TeacherForm(true, captureVoice, path);
          m_form.Closed += new EventHandler(_player_Closed);
          m_form.Run();
        }
        catch (Exception e) {
          Console.Error.WriteLine(e);
          m_playerActive = false;
          OnStopPlayer();
        }
      }
      OnChangeState();
    }
    #endregion

    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // RESET
    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region RESET

    public void Reset() {
      // Only the drag data is cleared; the action buffer and the modes are untouched.
      try {
        m_dragedObject = null;
      }
      catch (Exception e) {
        Console.Error.WriteLine(e);
      }
    }
    #endregion

    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // ID
    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region ID

    public ulong ControlToID(object control) {
      // Returns 0 when no document is set, and Action constructors store that 0 as the form ID.
      if (teacherDoc == null) {
        return 0;
      }
      return teacherDoc.ControlToID(control);
    }
    public object IDtoControl(ulong id) {
      if (teacherDoc == null) {
        return null;
      }
      return teacherDoc.IDtoControl(id);
    }
    #endregion

    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // REFERENCE CONTROL
    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region REFERENCE CONTROL

    public Control ControlToReferenceControl(object control) {
      // MouseAction uses the returned control to re-express coordinates relative to it; null
      // leaves them in the sender's own coordinates.
      if (teacherDoc == null) {
        return null;
      }
      return teacherDoc.ControlToReferenceControl(control);
    }
    public Control IDtoReferenceControl(ulong id) {
      if (teacherDoc == null) {
        return null;
      }
      return teacherDoc.IDtoReferenceControl(id);
    }
    #endregion

    /// <summary>
    /// Runs when the recorder window closes, whatever closed it. It clears m_form so the next start
    /// does not close a finished window, then raises StopRecorder and ChangeState. It writes
    /// nothing; saving happens only when recorderActive is set false.
    /// </summary>
    private void _recorder_Closed(object sender, EventArgs e) {
      m_form = null;
      m_recorderActive = false;
      OnStopRecorder();
      OnChangeState();
    }
    /// <summary>
    /// Player counterpart of _recorder_Closed: clears the window reference and flag, then raises
    /// StopPlayer and ChangeState.
    /// </summary>
    private void _player_Closed(object sender, EventArgs e) {
      m_form = null;
      m_playerActive = false;
      OnStopPlayer();
      OnChangeState();
    }

    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // ARGS
    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region ARG's
    public class FormEventArgs : EventArgs {
      public readonly string param = String.Empty;
      public FormEventArgs(string param) {
        this.param = param;
      }
    }
    /// <summary>
    /// Extends the framework args with modifier flags and param. MouseAction reads the flags only
    /// from this subclass, so plain framework args record no modifiers.
    /// </summary>
    public class MouseEventArgs : System.Windows.Forms.MouseEventArgs {
      public bool ctrl;
      public bool alt;
      public bool shift;
      public string param = String.Empty;
      public MouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta, bool ctrl, bool alt, bool shift, string param)
        : base(button, clicks, x, y, delta) {
        this.ctrl = ctrl;
        this.alt = alt;
        this.shift = shift;
        this.param = param;
      }
    }
    public class DragEventArgs : System.Windows.Forms.DragEventArgs {
      public string param = String.Empty;
      /// <summary>
      /// With this constructor param stays empty.
      /// </summary>
      public DragEventArgs(IDataObject data, int keyState, int x, int y, DragDropEffects allowedEffect, DragDropEffects effect)
        : base(data, keyState, x, y, allowedEffect, effect) {
      }
      public DragEventArgs(IDataObject data, int keyState, int x, int y, DragDropEffects allowedEffect, DragDropEffects effect, string param)
        : base(data, keyState, x, y, allowedEffect, effect) {
        this.param = param;
      }
    }
    public class KeyEventArgs : System.Windows.Forms.KeyEventArgs {
      public KeyEventArgs(Keys keyData)
        : base(keyData) {
      }
    }
    public class KeyPressEventArgs : System.Windows.Forms.KeyPressEventArgs {
      public KeyPressEventArgs(char keyChar)
        : base(keyChar) {
      }
    }
    public class PropertyEventArgs : EventArgs {
      public readonly string name = String.Empty;
      public readonly string text = String.Empty;
      public PropertyEventArgs(string name, string text) {
        this.name = name;
        this.text = text;
      }
    }
    #endregion

    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    // RECORDER
    //++++++++++++++++++++++++++++++++++++++++++++++++++++++
    #region RECORDER

    //_EVENT_ handles "StartRecorder"/"StopRecorder"/"ChangeState"
    public event CancelEventHandler StartRecorder;
    /// <summary>
    /// Same veto rule as OnStartPlayer.
    /// </summary>
    public bool OnStartRecorder() {
      if (StartRecorder != null) {
        CancelEventArgs e = new CancelEventArgs();
        StartRecorder(this, e);
        return !e.Cancel;
      }
      return true;
    }
    public event EventHandler StopRecorder;
    public void OnStopRecorder() {
      if (StopRecorder != null) {
        StopRecorder(this, EventArgs.Empty);
      }
    }
    public event EventHandler ChangeState;
    /// <summary>
    /// Raised after every mode change that gets past the guards, including failed and cancelled
    /// ones, so listeners should reread recorderActive and playerActive instead of assuming a
    /// direction.
    /// </summary>
    public void OnChangeState() {
      if (ChangeState != null) {
        ChangeState(this, EventArgs.Empty);
      }
    }

    //_ENUM_
    /// <summary>
    /// Field positions in a FormSize action's "x;y;sx;sy;screenHeight" parameter.
    /// </summary>
    public enum FormSizeIndex { FSI_X, FSI_Y, FSI_WIDTH, FSI_HEIGHT, FSI_SENDER }

    /// <summary>
    /// Values are written to XML as ints through Action.XMLtype, so existing files depend on these
    /// numbers. The groups start at 1, 20, 30 and 40; MouseMoveNA is 17 and Reset is -1.
    /// </summary>
    public enum ActionType {
      Reset = -1,
      None = 0,
      MouseDown = 1,
      MouseUp,
      MouseMove,
      MouseWheel,
      MouseEnter,
      MouseHover,
      MouseLeave,
      Click,
      DblClick,
      DragStart,
      DragOver,
      DragDrop,
      DragEnd,
      DragEnter,
      DragLeave,
      NcOver,
      MouseMoveNA,
      FormSize = 20,
      FormOpen,
      FormClose,
      FormPathSelect,
      FormScroll,
      FormSetTime,
      KeyDown = 30,
      KeyUp,
      KeyPress,
      PropertyEnter = 40,
    };

    //_XML_
    [XmlType("Action")]
    public class Action {
      /// <summary>
      /// The enum is not serialized itself; XMLtype carries it as an int attribute.
      /// </summary>
      [XmlIgnore]
      public ActionType type;
      [XmlAttribute("form")]
      public ulong form;
      [XmlAttribute("sleep")]
      public long sleep;
      [XmlAttribute("status")]
      public double status;
      /// <summary>
      /// With DefaultValue("") the serializer omits the attribute for an empty param, and on
      /// reading a missing attribute leaves the initializer's empty string.
      /// </summary>
      [XmlAttribute("param")]
      [DefaultValue("")]
      public string param = String.Empty;
      /// <summary>
      /// XmlSerializer needs the parameterless constructor on each Action type to create objects
      /// when reading.
      /// </summary>
      public Action() {
      }
      /// <summary>
      /// Takes the control ID and evaluation status through teacherGlobal at creation time, so both
      /// reflect the document state when the event was recorded.
      /// </summary>
      public Action(object sender, ActionType type, long sleep) {
        this.type = type;
        this.sleep = sleep;
        form = teacherGlobal.ControlToID(sender);
        status = teacherGlobal.evalStatus;
      }
      [XmlAttribute("type")]
      public int XMLtype {
        get {
          return (int)type;
        }
        set {
          type = (ActionType)value;
        }
      }
    }
    /// <summary>
    /// Declares no fields of its own; because it is listed in Actions.types, the serializer accepts
    /// elements of this type.
    /// </summary>
    [XmlType("WebAction")]
    public class WebAction : Action {
      public WebAction() {
      }
    }
    [XmlType("MouseAction")]
    public class MouseAction : Action {
      [XmlAttribute("x")]
      public int x;
      [XmlAttribute("y")]
      public int y;
      [XmlAttribute("delta")]
      public int delta;
      [XmlAttribute("button")]
      public int button;
      public MouseAction() {
      }
      public MouseAction(object sender, System.Windows.Forms.MouseEventArgs e, ActionType type, string param, long sleep)
        : base(sender, type, sleep) {
        Point pt = new Point(e.X, e.Y);
        // When the document gives a reference control for the sender, the point goes from the
        // sender's client space through screen space into the reference control's client space;
        // otherwise the sender's own coordinates are kept.
        Control control = teacherGlobal.ControlToReferenceControl(sender);
        if (control != null && sender is Control) {
          pt = control.PointToClient((sender as Control).PointToScreen(pt));
        }
        x = pt.X;
        y = pt.Y;
        delta = e.Delta;
        // button packs flags: 1 left, 2 right, 8 Ctrl, 16 Shift, 32 Alt. For example, a left press
        // with Shift held gives 17. Other buttons, such as Middle, set no bit.
        if ((e.Button & MouseButtons.Left) != 0) {
          button |= 1;
        }
        if ((e.Button & MouseButtons.Right) != 0) {
          button |= 2;
        }
        if (e is MouseEventArgs) {
          if ((e as MouseEventArgs).ctrl) {
            button |= 8;
          }
          if ((e as MouseEventArgs).alt) {
            button |= 32;
          }
          if ((e as MouseEventArgs).shift) {
            button |= 16;
          }
        }
        this.param = param;
      }
      /// <summary>
      /// Compares every recorded field except sleep and status, so the same move repeated later is
      /// still equal; OnMouseMove and OnMouseMoveNA use this to drop repeats.
      /// </summary>
      public override bool Equals(object obj) {
        MouseAction ma = obj as MouseAction;
        return ma != null
          && form == ma.form
          && x == ma.x
          && y == ma.y
          && delta == ma.delta
          && button == ma.button
          && type == ma.type
          && param == ma.param;
      }
      public override int GetHashCode() {
        return base.GetHashCode();
      }
    }
    [XmlType("KeyAction")]
    public class KeyAction : Action {
      /// <summary>
      /// key and keyChar are written through the int properties below.
      /// </summary>
      [XmlIgnore]
      public Keys key;
      [XmlIgnore]
      public char keyChar;
      public KeyAction() {
      }
      public KeyAction(object sender, Keys key, char keyChar, ActionType type, long sleep)
        : base(sender, type, sleep) {
        this.key = key;
        this.keyChar = keyChar;
      }
      [XmlAttribute("key")]
      public int XMLkey {
        get {
          return (int)key;
        }
        set {
          key = (Keys)value;
        }
      }
      [XmlAttribute("keychar")]
      public int XMLkeyChar {
        // Stores the character's UTF-16 code as an int, which is 0 for down and up actions.
        get {
          return keyChar;
        }
        set {
          keyChar = (char)value;
        }
      }
    }
    [XmlType("FormAction")]
    public class FormAction : Action {
      public FormAction() {
      }
      public FormAction(object sender, Teacher.ActionType type, string param, long sleep)
        : base(sender, type, sleep) {
        this.param = param;
      }
    }
    [XmlType("PropertyAction")]
    public class PropertyAction : Action {
      [XmlAttribute("name")]
      public string name = String.Empty;
      [XmlAttribute("text")]
      public string text = String.Empty;
      public PropertyAction() {
      }
      public PropertyAction(object sender, string name, string text, ActionType type, long sleep)
        : base(sender, type, sleep) {
        this.name = name;
        this.text = text;
      }
    }
    /// <summary>
    /// Wraps the buffer for serialization as the root element.
    /// </summary>
    [XmlRoot("VCRASHteacher3")]
    public class Actions {
      [XmlIgnore]
      public ArrayList actions = new ArrayList();
      public Actions() {
      }
      /// <summary>
      /// Keeps the given list itself rather than a copy, so serialization sees the live buffer.
      /// </summary>
      public Actions(ArrayList actions) {
        this.actions = actions;
      }
      [XmlIgnore]
      public static Type[] types {
        // Returns a new array on each call. Every Action subclass that can appear in the buffer
        // has to be listed here, or the serializer cannot handle it inside the object[].
        get {
          return new Type[] {
                              typeof(MouseAction),
                              typeof(KeyAction),
                              typeof(FormAction),
                              typeof(PropertyAction),
                              typeof(WebAction)};
        }
      }
      [XmlElement("Action")]
      public object[] XMLactions {
        set {
          // The setter replaces the list's contents with the deserialized elements; the getter
          // below returns a new array built from the list.
          actions.Clear();
          if (value != null) {
            actions.AddRange(value);
          }
        }
        get {
          return actions.ToArray();
        }
      }
    }

    //_PERFOMACE_
    public delegate void PerformDelegate(Teacher.ActionType actionType, EventArgs e);

    //_INTERFACE_VIPerformAction
    public interface VIPerformAction {
      /// <summary>
      /// Receives an ActionType together with its EventArgs; PerformDelegate has the same
      /// signature.
      /// </summary>
      void Perform(Teacher.ActionType actionType, EventArgs e);
    }

    //_INTERFACE_VITeacherDoc
    public interface VITeacherDoc {
      double evalStatus {
        get;
      }
      bool evalStopped {
        get;
      }
      ulong ControlToID(object control);
      object IDtoControl(ulong id);
      Control ControlToReferenceControl(object control);
      Control IDtoReferenceControl(ulong id);
    }

    //_FORDEMOLOOP_
    [XmlRoot("VCRASHteacher3")]
    public class DemoLoop {
      /// <summary>
      /// Uses the same root element name as recorded files, but its children are File elements that
      /// name files to play.
      /// </summary>
      [XmlType("DemoFile")]
      public class DemoFile {
        [XmlAttribute("fast")]
        public int fast;
        [XmlAttribute("path")]
        public string path = String.Empty;
        public DemoFile() {
        }
      }
      /// <summary>
      /// Counts files started since Start; it is taken modulo the list length to pick the next
      /// file.
      /// </summary>
      protected int current;
      protected ArrayList files = new ArrayList();
      protected System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
      public DemoLoop() {
      }
      public DemoLoop(string fileName) {
        // Reads the list into a separate DemoLoop and keeps only its files; any read error is
        // logged and leaves the list empty.
        try {
          Cursor.Current = Cursors.WaitCursor;
          XmlSerializer xs = new XmlSerializer(typeof(DemoLoop), types);
          TextReader tr = new StreamReader(fileName, Encoding.UTF8);
          try {
            files = (xs.Deserialize(tr) as DemoLoop).files;
          }
          finally {
            tr.Close();
            Cursor.Current = Cursors.Default;
          }
          // The Tick handler is attached only when files were read, so with an empty list Start
          // runs a timer that does nothing.
          if (files.Count > 0) {
            timer.Enabled = false;
            // Ticks every 1000 ms, and each tick starts at most one file.
            timer.Interval = 1000;
            timer.Tick += new EventHandler(_timer_Tick);
          }
        }
        catch (Exception e) {
          Console.Error.WriteLine(e);
        }
      }
      [XmlIgnore]
      public static Type[] types {
        get {
          return new Type[] {
                              typeof(DemoFile)
                            };
        }
      }
      public void Start() {
        try {
          // Start always restarts from the first file.
          current = 0;
          if (timer != null) {
            timer.Start();
          }
        }
        catch (Exception e) {
          Console.Error.WriteLine(e);
        }
      }
      public void Stop() {
        try {
          if (timer != null) {
            timer.Stop();
          }
        }
        catch (Exception e) {
          Console.Error.WriteLine(e);
        }
      }
      private void _timer_Tick(object sender, EventArgs e) {
        try {
          // While a recording or playback runs the tick is skipped, so the next file begins on the
          // first tick after the current one ends.
          if (teacherGlobal.active) return;
          // Any nonzero GetAsyncKeyState result for Escape, meaning it is held now or was pressed
          // since the last query, stops the loop instead of starting a file.
          if (files.Count > 0 && VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Escape) == 0) {
            // Wraps around the list: with 3 files, current 4 plays index 1.
            DemoFile file = files[current % files.Count] as DemoFile;
            // fast = 0 keeps the recorded waits; any other value turns useSleep off.
            teacherGlobal.useSleep = (file.fast == 0);
            // A path that does not exist as given is resolved against the executable's directory;
            // Play returns at once if a mode is already active.
            teacherGlobal.Play((File.Exists(file.path)) ? file.path : Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), file.path), false);
            ++current;
          }
          else {
            Stop();
          }
        }
        catch (Exception ex) {
          Console.Error.WriteLine(ex);
        }
      }
      [XmlElement("File")]
      public object[] XMLfiles {
        set {
          // Replaces the list's contents on deserialization; the getter returns a new array built
          // from the list.
          files.Clear();
          if (value != null) {
            files.AddRange(value);
          }
        }
        get {
          return files.ToArray();
        }
      }
    }
    #endregion
  }
}
