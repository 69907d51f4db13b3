/*
 * Records user input from the application's windows as typed action objects, saves them to UTF-8
 * XML, and starts playback of saved XML files through a separate teach window. One shared
 * instance, reached through Instance, holds the registered window references, the recording and
 * playing flags, and the list of recorded actions. The On... handler methods append an action only
 * while recording, and each action is stamped with the ticks since the previous one through the
 * Sleep property. GetFormID maps a control to a FormID for storage, and GetFormControl and
 * GetRelatedControl map an id back to a window. Starting through isRecording, isPlaying or
 * PlayActions first asks cancellable handlers and afterwards raises change events, while DemoList
 * plays a list of files in turn on a one-second timer.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Text;

namespace V.Forms
{
	/// ========================================================================
	/// <summary>
	/// Teach manager: records and plays user actions
	/// </summary>
	/// ========================================================================
	public class vc22_w
	{
		/// --------------------------------------------------------------------
		/// <summary> Handlers asked before playing starts </summary>
		/// --------------------------------------------------------------------
		private CancelEventHandler m_PlayStarting;
		
		/// --------------------------------------------------------------------
		/// <summary> Handlers asked before recording starts </summary>
		/// --------------------------------------------------------------------
		private CancelEventHandler m_RecordStarting;
		
		/// --------------------------------------------------------------------
		/// <summary> Handlers for playing state change </summary>
		/// --------------------------------------------------------------------
		private EventHandler m_PlayingChanged;
		
		/// --------------------------------------------------------------------
		/// <summary> Handlers for recording state change </summary>
		/// --------------------------------------------------------------------
		private EventHandler m_RecordingChanged;
		
		/// --------------------------------------------------------------------
		/// <summary> Handlers for state change </summary>
		/// --------------------------------------------------------------------
		private EventHandler m_StateChanged;
		
		/// --------------------------------------------------------------------
		/// <summary> Playing is asked event </summary>
		/// --------------------------------------------------------------------
		public event CancelEventHandler PlayStarting
		{
			// Handlers are combined into m_PlayStarting, and CanStartPlaying is the only place in
			// this class that invokes them.
			add { m_PlayStarting += value; }
			remove { m_PlayStarting -= value; }
		}
		
		/// --------------------------------------------------------------------
		/// <summary>
		/// Playing is asked
		/// </summary>
		/// --------------------------------------------------------------------
		public bool CanStartPlaying()
		{
			// With no handler attached, playing is allowed.
			if (m_PlayStarting != null)
			{
				// One CancelEventArgs is passed along the whole handler chain, so the result is
				// the last value of Cancel: a handler can veto, and a later handler could set it
				// back to false.
				CancelEventArgs qe = new CancelEventArgs();
				m_PlayStarting(this, qe);
				return !qe.Cancel;
			}
			return true;
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Recording is asked event </summary>
		/// --------------------------------------------------------------------
		public event CancelEventHandler RecordStarting
		{
			add { m_RecordStarting += value; }
			remove { m_RecordStarting -= value; }
		}
		
		/// --------------------------------------------------------------------
		/// <summary>
		/// Recording is asked
		/// </summary>
		/// --------------------------------------------------------------------
		public bool CanStartRecording()
		{
			// With no handler attached, recording is allowed.
			if (m_RecordStarting != null)
			{
				// One shared CancelEventArgs runs through every handler, so any handler that
				// leaves Cancel set to true refuses recording.
				CancelEventArgs qe = new CancelEventArgs();
				m_RecordStarting(this, qe);
				return !qe.Cancel;
			}
			return true;
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Playing state is changed event </summary>
		/// --------------------------------------------------------------------
		public event EventHandler PlayingChanged
		{
			add { m_PlayingChanged += value; }
			remove { m_PlayingChanged -= value; }
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Playing state is changed event occur</summary>
		/// --------------------------------------------------------------------
		public void OnPlayingChanged()
		{
			// Within this class PlayingChanged is raised when a start is refused or throws, and
			// when the teach window closes; a successful start through isPlaying or PlayActions
			// raises only StateChanged.
			if (m_PlayingChanged != null)
				m_PlayingChanged(this, EventArgs.Empty);
		}
		
		
		
		/// --------------------------------------------------------------------
		/// <summary> Recording state is changed event </summary>
		/// --------------------------------------------------------------------
		public event EventHandler RecordingChanged
		{
			add { m_RecordingChanged += value; }
			remove { m_RecordingChanged -= value; }
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Recording state is changed event occur</summary>
		/// --------------------------------------------------------------------
		public void OnRecordingChanged()
		{
			// Within this class RecordingChanged is raised when a start is refused or throws, and
			// from OnRecordingClosed; starting or stopping through the setter otherwise raises
			// only StateChanged.
			if (m_RecordingChanged != null)
				m_RecordingChanged(this, EventArgs.Empty);
		}
		
		
		
		/// --------------------------------------------------------------------
		/// <summary> State is changed event </summary>
		/// --------------------------------------------------------------------
		public event EventHandler StateChanged
		{
			add { m_StateChanged += value; }
			remove { m_StateChanged -= value; }
		}
		
		/// --------------------------------------------------------------------
		/// <summary> State is changed event occur</summary>
		/// --------------------------------------------------------------------
		public void OnStateChanged()
		{
			// StateChanged is raised at the end of each isRecording or isPlaying setter pass that
			// gets past the early returns, by PlayActions, and when the teach window closes.
			if (m_StateChanged != null)
				m_StateChanged(this, EventArgs.Empty);
		}
		
		
		
		/// --------------------------------------------------------------------
		/// <summary> Static instance </summary>
		/// --------------------------------------------------------------------
		static private vc22_w m_Instance = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Static constructor : creates the instance </summary>
		/// --------------------------------------------------------------------
		static vc22_w()
		{
			// The instance created here stores itself in m_Instance from its own constructor, so
			// Instance is already set the first time the class is used.
			new vc22_w();
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Constructor </summary>
		/// --------------------------------------------------------------------
		public vc22_w()
		{
			// Every construction overwrites m_Instance, so a later new vc22_w() replaces the
			// shared instance and the state of the earlier one can no longer be reached through
			// Instance.
			m_Instance = this;
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Get static instance </summary>
		/// --------------------------------------------------------------------
		static public vc22_w Instance
		{
			// The nested action classes and DemoList read the window references and the indicator
			// through this property, so the values they see depend on the instance stored last.
			get { return m_Instance; }
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Indicator string</summary>
		/// --------------------------------------------------------------------
		private string m_MainStatus = null;
		
		/// --------------------------------------------------------------------
		/// <summary> accessors </summary>
		/// --------------------------------------------------------------------
		public string MainStatus { get { return m_MainStatus; } set { m_MainStatus = value; } }
		
		
		
		/// --------------------------------------------------------------------
		/// <summary> Main window </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Form m_FormMain = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Time control window </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Control m_FormTimeControl = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Vehicle list window </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Control m_FormVehicleList = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Object list window </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Control m_FormObjectList = null;
		
		/// --------------------------------------------------------------------
		/// <summary> 2D view window </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Control m_FormView2D = null;
		
		/// --------------------------------------------------------------------
		/// <summary> 3D view window </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Control m_FormView3D = null;
		
		/// --------------------------------------------------------------------
		/// <summary> ShapeList window </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Control m_FormShapeList = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Report form </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Form m_FormReport = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Main diagram form </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Form m_FormDiagram = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Quick menu form </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.Form m_FormQuickMenu = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Status indicator </summary>
		/// --------------------------------------------------------------------
		private IIndicator m_Indicator = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Drag source </summary>
		/// --------------------------------------------------------------------
		private System.Windows.Forms.IDataObject m_DragSource = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Current directory </summary>
		/// --------------------------------------------------------------------
		private String m_CurrentDirectory = String.Empty;
		
		
		
		/// --------------------------------------------------------------------
		/// <summary> List of actions </summary>
		/// --------------------------------------------------------------------
		private ArrayList m_ListOfActions = new ArrayList();
		
		/// --------------------------------------------------------------------
		/// <summary> Indicator : Playing now </summary>
		/// --------------------------------------------------------------------
		private bool m_IsPlaying = false;
		
		/// --------------------------------------------------------------------
		/// <summary> Indicator : Recording now </summary>
		/// --------------------------------------------------------------------
		private bool m_IsRecording = false;
		
		/// --------------------------------------------------------------------
		/// <summary> Teach window </summary>
		/// --------------------------------------------------------------------
		private vc22_x m_FormTeach = null;
		
		/// --------------------------------------------------------------------
		/// <summary> Prev Ticks </summary>
		/// --------------------------------------------------------------------
		private long m_PrevTicks = 0;
		
		/// --------------------------------------------------------------------
		/// <summary> Realtime per virtualtime </summary>
		/// --------------------------------------------------------------------
		private int m_RealtimePerVirtualtime = 1;
		
		
		
		/// --------------------------------------------------------------------
		/// <summary> accessors </summary>
		/// --------------------------------------------------------------------
		public System.Windows.Forms.Form FormMain { get { return m_FormMain; } set { m_FormMain = value; } }
		/// <summary>
		/// These references are compared by identity in GetFormID and returned directly by
		/// GetFormControl; a control that is not registered here is recorded as FormID.MainForm.
		/// </summary>
		public System.Windows.Forms.Control FormTimeControl { get { return m_FormTimeControl; } set { m_FormTimeControl = value; } }
		public System.Windows.Forms.Control FormVehicleList { get { return m_FormVehicleList; } set { m_FormVehicleList = value; } }
		public System.Windows.Forms.Control FormShapeList { get { return m_FormShapeList; } set { m_FormShapeList = value; } }
		public System.Windows.Forms.Control FormView2D { get { return m_FormView2D; } set { m_FormView2D = value; } }
		public System.Windows.Forms.Control FormView3D { get { return m_FormView3D; } set { m_FormView3D = value; } }
		public System.Windows.Forms.Form FormReport { get { return m_FormReport; } set { m_FormReport = value; } }
		public System.Windows.Forms.Form FormDiagram { get { return m_FormDiagram; } set { m_FormDiagram = value; } }
		public System.Windows.Forms.Form FormQuickMenu { get { return m_FormQuickMenu; } set { m_FormQuickMenu = value; } }
		public System.Windows.Forms.Control FormObjectList { get { return m_FormObjectList; } set { m_FormObjectList = value; } }
		/// <summary>
		/// When set, the indicator's GetValue result is copied into the status field of every
		/// action constructed while recording.
		/// </summary>
		public IIndicator Indicator { get { return m_Indicator; } set { m_Indicator = value; } }
		/// <summary>
		/// CloseQuickMenu sets the drag source back to null.
		/// </summary>
		public System.Windows.Forms.IDataObject DragSource { get { return m_DragSource; } set { m_DragSource = value; } }
		/// <summary>
		/// Used as the starting folder for both the save dialog and the open dialog; the folder a
		/// user picks there is not written back.
		/// </summary>
		public String CurrentDirectory { get { return m_CurrentDirectory; } set { m_CurrentDirectory = value; } }
		public int RealtimePerVirtualtime { get { return m_RealtimePerVirtualtime; } set { m_RealtimePerVirtualtime = value; } }
		
		
		
		/// ====================================================================
		/// <summary>
		/// Object is able to accept teach interface
		/// </summary>
		/// ====================================================================
		public interface ITeach
		{
			/// <summary>
			/// p_Param is typed as EventArgs, so any of the parameter classes declared below can be
			/// passed, and a UserAction delegate has the same signature.
			/// </summary>
			void OnAction(ActionType p_Action, EventArgs p_Param);
		}
		
		/// ====================================================================
		/// <summary>
		/// Delegate method for action
		/// This is compatible ITeach interface
		/// </summary>
		/// ====================================================================
		public delegate void UserAction(ActionType p_Action, EventArgs p_Param);
		
		/// ====================================================================
		/// <summary>
		/// Interface for status indicator
		/// </summary>
		/// ====================================================================
		public interface IIndicator
		{
			/// <summary>
			/// GetValue is read once per recorded action and stored in Action.status, or 0 is
			/// stored when no indicator is set.
			/// </summary>
			double GetValue();
			bool IsVisible();
		}
		
		/// ====================================================================
		/// <summary>
		/// Parameter class for only string
		/// </summary>
		/// ====================================================================
		public class UserParam : EventArgs
		{
			/// ----------------------------------------------------------------
			/// <summary> public field : String parameter </summary>
			/// ----------------------------------------------------------------
			public readonly String param = String.Empty;
			
			/// ----------------------------------------------------------------
			/// <summary> Constructor </summary>
			/// ----------------------------------------------------------------
			public UserParam(String p_Param)
			{
				// param is readonly, so this constructor is the only place it can be set.
				param = p_Param;
			}
		}
		
		/// ====================================================================
		/// <summary>
		/// Parameter class for mouse
		/// </summary>
		/// ====================================================================
		public class MouseParam : MouseEventArgs
		{
			/// ----------------------------------------------------------------
			/// <summary> public field : modifier of Ctrl key </summary>
			/// ----------------------------------------------------------------
			public bool ctrl = false;
			
			/// ----------------------------------------------------------------
			/// <summary> public field : modifier of Alt key </summary>
			/// ----------------------------------------------------------------
			public bool alt = false;

			/// ----------------------------------------------------------------
			/// <summary> public field : modifier of Shift key </summary>
			/// ----------------------------------------------------------------
			public bool shift = false;
			
			/// ----------------------------------------------------------------
			/// <summary> public field : parameter </summary>
			/// ----------------------------------------------------------------
			public string param = string.Empty;

			/// ----------------------------------------------------------------
			/// <summary> Constructor </summary>
			/// ----------------------------------------------------------------
			public MouseParam(MouseButtons button, int clicks, int x, int y, int delta, bool Ctrl, bool Alt, bool Shift, String p_Param) : base(button, clicks, x, y, delta)
			{
				// The button, clicks, position and delta go to MouseEventArgs unchanged; only the
				// three modifier flags and the string are added here.
				ctrl = Ctrl;
				alt = Alt;
				shift = Shift;
				param = p_Param;
			}
		}
		
		/// ====================================================================
		/// <summary>
		/// Parameter class for key
		/// </summary>
		/// ====================================================================
		public class KeyParam : KeyEventArgs
		{
			/// ----------------------------------------------------------------
			/// <summary> Constructor </summary>
			/// ----------------------------------------------------------------
			public KeyParam(Keys p_KeyData) : base(p_KeyData)
			{

			}
		}
		
		/// ====================================================================
		/// <summary>
		/// Parameter class for key press
		/// </summary>
		/// ====================================================================
		public class KeyPressParam : KeyPressEventArgs
		{
			/// ----------------------------------------------------------------
			/// <summary> Constructor </summary>
			/// ----------------------------------------------------------------
			public KeyPressParam(char p_KeyChar) : base(p_KeyChar)
			{

			}
		}
		
		/// ====================================================================
		/// <summary>
		/// Parameter class for Property changing
		/// </summary>
		/// ====================================================================
		public class PropertyParam : EventArgs
		{
			/// ----------------------------------------------------------------
			/// <summary> public field : changed name </summary>
			/// ----------------------------------------------------------------
			public readonly string name = String.Empty;

			/// ----------------------------------------------------------------
			/// <summary> public field : changed text </summary>
			/// ----------------------------------------------------------------
			public readonly string text = String.Empty;

			/// ----------------------------------------------------------------
			/// <summary> Constructor </summary>
			/// ----------------------------------------------------------------
			public PropertyParam(String p_Name, String p_Text)
			{
				// Both fields are readonly and are set only here.
				name = p_Name;
				text = p_Text;
			}
		}
		
		/// ====================================================================
		/// <summary>
		/// Form identity numbers
		/// </summary>
		/// ====================================================================
		public enum FormID : int
		{
			/// <summary>
			/// The fixed windows take 0 to 6 in declaration order: MainForm 0, TimeControl 1,
			/// VehicleList 2, View2D 3, View3D 4, ShapeList 5, ObjectList 6.
			/// </summary>
			MainForm,
			TimeControl,
			VehicleList,
			View2D,
			View3D,
			ShapeList,
			ObjectList,
			
			/// <summary>
			/// ReportForm is 20 and ReportControl follows as 21; GetFormID gives 21 to the report
			/// form itself and 20 to any control inside it.
			/// </summary>
			ReportForm = 20,
			ReportControl,
			
			/// <summary>
			/// GetFormID adds a control's index within the diagram form to 22, so index 3 is stored
			/// as 25, and GetFormControl treats 22 to 29 as the diagram range.
			/// </summary>
			DiagramForm = 22,
			
			/// <summary>
			/// GetFormID adds a control's index within the quick menu to 30, so index 2 is stored
			/// as 32; GetFormControl reads every value of 30 or more as a quick-menu index.
			/// </summary>
			QuickMenu = 30,
		}
		
		/// ====================================================================
		/// <summary>
		/// Action types
		/// </summary>
		/// ====================================================================
		public enum ActionType : int
		{
			/// <summary>
			/// Saved files hold these values as integers through Action.XMLtype, so the numbers
			/// assigned here decide how existing files are read back.
			/// </summary>
			None,
			
			MouseDown,
			MouseUp,
			MouseMove,
			MouseWheel,
			DblClick,
			
			DragStart,
			DragOver,
			DragDrop,
			DragEnd,
			
			/// <summary>
			/// Form actions run from 19 to 26; FormScroll is written both by OnFormScroll and by
			/// OnFormZoom.
			/// </summary>
			FormTabSelect = 19,
			FormClose,
			FormScroll,
			FormOpenBitmap,
			FormOpenProject,
			FormNewProject,
			FormPathSelect,
			FormUser,
			
			/// <summary>
			/// Keyboard actions are 30 to 32: KeyDown and KeyUp carry a Keys value, and KeyPress
			/// carries a character.
			/// </summary>
			KeyDown = 30,
			KeyUp,
			KeyPress,
			
			/// <summary>
			/// Written by OnPropertyEnter as a PropertyAction.
			/// </summary>
			PropertyEnter = 40,
		}
		
		/// ====================================================================
		/// <summary>
		/// Base class for each action
		/// </summary>
		/// ====================================================================
		[XmlTypeAttribute("Action")]
		public class Action
		{
			/// ----------------------------------------------------------------
			/// <summary> public field : action type </summary>
			/// ----------------------------------------------------------------
			[XmlIgnore]
			public ActionType type = ActionType.None;

			/// ----------------------------------------------------------------
			/// <summary> public field : form id </summary>
			/// ----------------------------------------------------------------
			[XmlIgnore]
			public FormID form = FormID.MainForm;
			
			/// ----------------------------------------------------------------
			/// <summary> public field : sleep time (ticks) </summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("sleep")]
			public long sleep = 0;

			/// ----------------------------------------------------------------
			/// <summary> public field : status value (double)</summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("status")]
			public double status = 0;

			/// ----------------------------------------------------------------
			/// <summary> public field : parameter (string)</summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("param")]
			[DefaultValue("")]
			public string param = string.Empty;

			/// ----------------------------------------------------------------
			/// <summary> Constructor </summary>
			/// ----------------------------------------------------------------
			public Action()
			{

			}

			/// ----------------------------------------------------------------
			/// <summary> Constructor </summary>
			/// ----------------------------------------------------------------
			public Action(object p_Control, ActionType p_Type, long p_Sleep)
			{
				// The form id comes from GetFormID on the sender cast to Control; a sender that is
				// not a Control gives null there and is recorded as MainForm.
				type = p_Type;
				sleep = p_Sleep;
				// GetFormID catches its own errors and falls back to MainForm, so this line does
				// not throw for unregistered controls.
				form = Instance.GetFormID(p_Control as Control);
				// status is 0 whenever no indicator is registered at the time the action is
				// created.
				status = Instance.m_Indicator != null ? Instance.m_Indicator.GetValue() : 0;
			}

			/// ----------------------------------------------------------------
			/// <summary> public accessor : action type as int </summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("type")]
			public int XMLtype { get { return (int)type; } set { type = (ActionType)value; } }

			/// ----------------------------------------------------------------
			/// <summary> public accessor : form id as int </summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("form")]
			public int XMLform { get { return (int)form; } set { form = (FormID)value; } }
		}
		
		/// ====================================================================
		/// <summary>
		/// Class for Mouse Actions
		/// </summary>
		/// ====================================================================
		[XmlTypeAttribute("MouseAction")]
		public class MouseAction : Action
		{
			/// ----------------------------------------------------------------
			/// <summary> public field : pointer's X-posision </summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("x")]
			public int x = 0;
			
			/// ----------------------------------------------------------------
			/// <summary> public field : pointer's Y-posision </summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("y")]
			public int y = 0;
			
			/// ----------------------------------------------------------------
			/// <summary> public field : delta value of scroll wheel </summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("delta")]
			public int delta = 0;
			
			/// ----------------------------------------------------------------
			/// <summary> public field : attribute of mouse buttons </summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("button")]
			public int button = 0;
			
			/// ----------------------------------------------------------------
			/// <summary> default Constructor </summary>
			/// ----------------------------------------------------------------
			public MouseAction()
			{
			}
			
			/// ----------------------------------------------------------------
			/// <summary> Constructor with parameters </summary>
			/// ----------------------------------------------------------------
			public MouseAction(object p_Control, MouseEventArgs p_Args, ActionType p_Type, string p_Param, long p_Sleep) : base(p_Control, p_Type, p_Sleep)
			{
				// The event position is relative to the sender; it is converted to screen
				// coordinates and then to the client area of the related window (diagram, report
				// or main). For example, if the sender's client origin is at screen (100,50) and
				// the main form's client origin is at (10,30), the event point (5,5) becomes
				// screen (105,55) and is stored as (95,25). A sender that is not a Control throws
				// here, and the calling handler then logs the exception and records nothing.
				Point pt = Instance.GetRelatedControl(p_Control as Control).PointToClient((p_Control as Control).PointToScreen(new Point(p_Args.X, p_Args.Y)));
				x = pt.X;
				y = pt.Y;
				// The wheel delta is copied unchanged; OnMouseWheel later drops actions whose
				// delta is 0.
				delta = p_Args.Delta;
				// Only the left and right buttons are kept, as bit flags: left gives 1, right
				// gives 2, both give 3, and middle or extra buttons alone give 0.
				button =
					(((int)p_Args.Button & (int)MouseButtons.Left) == 0 ? 0 : 1) |
					(((int)p_Args.Button & (int)MouseButtons.Right) == 0 ? 0 : 2)
				;
				// param replaces the base default of an empty string; the drag handlers pass their
				// own text here.
				param = p_Param;
			}
			
			/// ----------------------------------------------------------------
			/// <summary> Equals(Object) is overrided </summary>
			/// ----------------------------------------------------------------
			public override bool Equals(object p_Prev)
			{
				// Every stored field except sleep and status is compared, so two moves at the same
				// place that differ only in timing or indicator value count as equal; a null or
				// non-MouseAction argument gives false.
				MouseAction m = p_Prev as MouseAction;
				return 
				(
					m != null &&
					form == m.form &&
					x == m.x &&
					y == m.y &&
					delta == m.delta &&
					button == m.button &&
					type == m.type &&
					param == m.param
				);
			}
			
			/// ----------------------------------------------------------------
			/// <summary> GetHashCode(Ojbject) is overrided </summary>
			/// ----------------------------------------------------------------
			public override int GetHashCode()
			{
				// The hash comes from the base Object implementation and does not use the fields
				// compared in Equals.
				return base.GetHashCode();
			}
		}
		
		/// ====================================================================
		/// <summary>
		/// Class for Key actions
		/// </summary>
		/// ====================================================================
		[XmlTypeAttribute("KeyAction")]
		public class KeyAction : Action
		{
			/// ----------------------------------------------------------------
			/// <summary> public field : key </summary>
			/// ----------------------------------------------------------------
			[XmlIgnore]
			public Keys key = (Keys)0;
			
			/// ----------------------------------------------------------------
			/// <summary> public field : keyChar </summary>
			/// ----------------------------------------------------------------
			[XmlIgnore]
			public char keyChar = (char)0;
			
			
			/// ----------------------------------------------------------------
			/// <summary> default constructor </summary>
			/// ----------------------------------------------------------------
			public KeyAction()
			{
			}
			
			/// ----------------------------------------------------------------
			/// <summary> Constructor with parameters </summary>
			/// ----------------------------------------------------------------
			public KeyAction(object p_Control, Keys p_Key, char p_keyChar, ActionType p_Type, long p_Sleep) : base(p_Control, p_Type, p_Sleep)
			{
				// key and keyChar are XmlIgnore and reach the XML as int attributes through XMLkey
				// and XMLkeyChar; key handlers fill one of them and pass 0 for the other.
				key = p_Key;
				keyChar = p_keyChar;
			}
			
			/// ----------------------------------------------------------------
			/// <summary> accessor: key as int: for XML</summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("key")]
			public int XMLkey { get { return (int)key; } set { key = (Keys)value; } }

			/// ----------------------------------------------------------------
			/// <summary> accessor: keyChar as int: for XML</summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("keychar")]
			public int XMLkeyChar { get { return (int)keyChar; } set { keyChar = (char)value; } }
		}
		
		/// ====================================================================
		/// <summary>
		/// Class for Form actions
		/// </summary>
		/// ====================================================================
		[XmlTypeAttribute("FormAction")]
		public class FormAction : Action
		{
			/// ----------------------------------------------------------------
			/// <summary> default constructor </summary>
			/// ----------------------------------------------------------------
			public FormAction() : base()
			{
			}
			
			/// ----------------------------------------------------------------
			/// <summary> Constructor with parameters </summary>
			/// ----------------------------------------------------------------
			public FormAction(object p_Control, ActionType p_Type, String p_Param, long p_Sleep) : base(p_Control, p_Type, p_Sleep)
			{
				// param holds the type-specific text, for example a tab index "2", a scroll
				// "10;20", or a path.
				param = p_Param;
			}
		}
		
		
		/// ====================================================================
		/// <summary>
		/// Class for Property actions
		/// </summary>
		/// ====================================================================
		[XmlTypeAttribute("PropertyAction")]
		public class PropertyAction : Action
		{
			/// ----------------------------------------------------------------
			/// <summary> public field : name </summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("name")]
			public string name = String.Empty;

			/// ----------------------------------------------------------------
			/// <summary> public field : new text </summary>
			/// ----------------------------------------------------------------
			[XmlAttribute("text")]
			public string text = String.Empty;

			/// ----------------------------------------------------------------
			/// <summary> default constructor </summary>
			/// ----------------------------------------------------------------
			public PropertyAction() : base()
			{
			}
			
			/// ----------------------------------------------------------------
			/// <summary> Constructor with parameters </summary>
			/// ----------------------------------------------------------------
			public PropertyAction(object p_Control, String p_Name, String p_Text, ActionType p_Type, long p_Sleep) : base(p_Control, p_Type, p_Sleep)
			{
				// name and text are written as XML attributes of the same element.
				name = p_Name;
				text = p_Text;
			}
		}

		
		/// ====================================================================
		/// <summary>
		/// XML Root Element for saving
		/// </summary>
		/// ====================================================================
		[XmlRootAttribute("VCRASHteacher2")]
		public class ActionList
		{
			/// ----------------------------------------------------------------
			/// <summary> Array of actions (not serialize) </summary>
			/// ----------------------------------------------------------------
			[XmlIgnore]
			public ArrayList actions = new ArrayList();

			/// ----------------------------------------------------------------
			/// <summary> default Constructor </summary>
			/// ----------------------------------------------------------------
			public ActionList()
			{
			}
			
			/// ----------------------------------------------------------------
			/// <summary> Constructor with array of actions </summary>
			/// ----------------------------------------------------------------
			public ActionList(ArrayList p_Actions)
			{
				// The list is stored by reference, so serializing wraps the live recording list
				// without copying it, and actions are written in recorded order.
				actions = p_Actions;
			}

			/// ------------------------------------------------------------
			/// <summary> Array of actions for XML (serialize) </summary>
			/// ------------------------------------------------------------
			[XmlElement("Action")]  
			public object[] XMLactions 
			{
				get
				{
					// ToArray gives a new array on each read; each element is written as an
					// "Action" element, and the extra types in ActionList.types let the serializer
					// record and restore each element's concrete class.
					return actions.ToArray();
				}
				set
				{
					// The old contents are cleared first, so a null value leaves an empty list
					// rather than keeping earlier actions.
					actions.Clear();
					if (value != null)
						actions.AddRange(value);
				}
			}
			
			/// ------------------------------------------------------------
			/// <summary> array of types </summary>
			/// ------------------------------------------------------------ 
			[XmlIgnore]
			static public Type[] types
			{
				get
				{
					// A new array is returned on each call; any Action subclass stored in the list
					// must appear here, otherwise XmlSerializer rejects it when writing or
					// reading.
					return new Type[]
					{
						typeof(MouseAction),
						typeof(KeyAction),
						typeof(FormAction),
						typeof(PropertyAction)
					};
				}
			}
		}
		
		/// ====================================================================
		/// <summary>
		/// XML Root Element for Demo
		/// </summary>
		/// ====================================================================
		[XmlRootAttribute("VCRASHteacher2")]
		public class DemoList
		{
			/// ====================================================================
			/// <summary>
			/// Demo File Element
			/// </summary>
			/// ====================================================================
			[XmlTypeAttribute("DemoFile")]
			public class DemoFile
			{
				/// ----------------------------------------------------------------
				/// <summary> public field : path (to XML playfile)</summary>
				/// ----------------------------------------------------------------
				[XmlAttribute("path")]
				public string path = String.Empty;
				
				/// ----------------------------------------------------------------
				/// <summary> public field : fast ratio </summary>
				/// ----------------------------------------------------------------
				[XmlAttribute("fast")]
				public int fast = 0;
			}

			/// ----------------------------------------------------------------
			/// <summary> Array of files (not serialize) </summary>
			/// ----------------------------------------------------------------
			protected ArrayList m_Files = new ArrayList();

			/// ----------------------------------------------------------------
			/// <summary> Timer for play </summary>
			/// ----------------------------------------------------------------
			protected System.Windows.Forms.Timer m_Timer = new System.Windows.Forms.Timer();

			/// ----------------------------------------------------------------
			/// <summary> current index </summary>
			/// ----------------------------------------------------------------
			protected int m_Index = 0;

			/// ----------------------------------------------------------------
			/// <summary> default Constructor </summary>
			/// ----------------------------------------------------------------
			public DemoList()
			{
			}
			
			/// ----------------------------------------------------------------
			/// <summary> Constructor with file path </summary>
			/// ----------------------------------------------------------------
			public DemoList(String p_Path)
			{
				// Any error while reading or parsing is written to the error stream, m_Files stays
				// empty and no Tick handler is attached.
				try
				{
					// The wait cursor is reset in the finally block below, even when parsing
					// fails.
					Cursor.Current = Cursors.WaitCursor;

					// DemoList.types adds DemoFile, so each File element can be read back as a
					// DemoFile.
					XmlSerializer serializer = new XmlSerializer(typeof(DemoList), types);
					TextReader reader = new StreamReader(p_Path, Encoding.UTF8);
					try
					{
						// The reader is set to refuse any DTD and to have no XmlResolver, so the
						// document cannot pull in external content.
						XmlReaderSettings settings = new XmlReaderSettings();
						settings.DtdProcessing = DtdProcessing.Prohibit;
						settings.XmlResolver = null;
						// Deserializing builds a separate DemoList through the parameterless
						// constructor; only its file list is taken, and its own timer is left
						// unused.
						m_Files = ((DemoList)serializer.Deserialize(XmlReader.Create(reader, settings))).m_Files;
					}
					finally
					{
						// Closing the reader and restoring the cursor happen here whether or not
						// deserialization succeeded.
						reader.Close();
						Cursor.Current = Cursors.Default;
					}

					// The timer is wired only when at least one file was read; it stays disabled
					// until StartPlaying and then ticks once a second.
					if (m_Files.Count > 0)
					{
						m_Timer.Enabled = false;
						m_Timer.Interval = 1000;
						// The Tick handler is attached once per DemoList built with a path.
						m_Timer.Tick += new EventHandler(OnPlayTick);
					}
				}
				catch (System.Exception ex)
				{
					// The failure is only logged, so the caller receives a DemoList whose file
					// list may be empty.
					System.Console.Error.WriteLine(ex);
				}
			}

			/// ------------------------------------------------------------
			/// <summary> Array of files for XML (serialize) </summary>
			/// ------------------------------------------------------------
			[XmlElement("File")]  
			public object[] XMLfiles 
			{
				get
				{
					// A new array is returned on each read, in stored order.
					return m_Files.ToArray();
				}
				set
				{
					// The list is cleared before adding, so a null value leaves no files.
					m_Files.Clear();
					if (value != null)
						m_Files.AddRange(value);
				}
			}
			
			/// ------------------------------------------------------------
			/// <summary> array of types </summary>
			/// ------------------------------------------------------------ 
			[XmlIgnore]
			static public Type[] types
			{
				get
				{
					// Only DemoFile is needed as an extra type for the File elements.
					return new Type[]
					{
						typeof(DemoFile)
					};
				}
			}
			
			/// ----------------------------------------------------------------
			/// <summary> StartPlaying </summary>
			/// ----------------------------------------------------------------
			public void StartPlaying()
			{
				try
				{
					// Each start begins again from the first file, and the index is not kept from
					// an earlier run.
					m_Index = 0;
					if (m_Timer != null)
						m_Timer.Start();
				}
				catch(System.Exception ex)
				{
					System.Console.Error.WriteLine(ex);
				}
			}
			
			/// ----------------------------------------------------------------
			/// <summary> StopPlaying </summary>
			/// ----------------------------------------------------------------
			public void StopPlaying()
			{
				try
				{
					// The index is left as it is; a later StartPlaying resets it to 0 anyway.
					if (m_Timer != null)
						m_Timer.Stop();
				}
				catch(System.Exception ex)
				{
					System.Console.Error.WriteLine(ex);
				}
			}

			/// ----------------------------------------------------------------
			/// <summary> Timer event </summary>
			/// ----------------------------------------------------------------
			private void OnPlayTick(object sender, EventArgs e)
			{
				try
				{
					// While the shared instance is recording or playing, the tick does nothing, so
					// the next file starts on the first tick after OnPlayingClosed clears the
					// playing flag.
					if (vc22_w.Instance.isProceeding)
						return;

					// Play continues only while shell.Window.AsyncKeyState(27) returns 0; any
					// other result, or an empty list, stops the timer.
					if (m_Files.Count > 0 && (shell.Window.AsyncKeyState(27) == 0))
					{
						// The index wraps with modulo: with 3 files, indices 0, 1, 2, 3, 4 pick
						// files 0, 1, 2, 0, 1, so the list repeats until the timer is stopped.
						DemoFile file = m_Files[m_Index % m_Files.Count] as DemoFile;

						// A path that exists as given is used directly; otherwise it is combined
						// with the folder of the executable. Demo files are always played with
						// p_IsFast false.
						Instance.PlayActions(System.IO.File.Exists(file.path) ? file.path : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), file.path), false); 
				        
						// The index advances even when PlayActions refuses to start, so a vetoed
						// file is skipped on the next tick.
						m_Index ++;
					}
					else
					{
						StopPlaying();
					}
				}
				catch(System.Exception ex)
				{
					System.Console.Error.WriteLine(ex);
				}
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Elapsed ticks since the previous action </summary>
		/// --------------------------------------------------------------------
		protected long Sleep
		{
			get
			{
				// The first action of a recording gets 0, because the list is empty when it is
				// taken.
				long sleep = 0;

				// DateTime ticks are 100-nanosecond units: reads at 10,000,000 and 15,000,000 give
				// 5,000,000, that is half a second.
				long tick = System.DateTime.Now.Ticks;
				if (m_ListOfActions.Count > 0)
				{
					sleep = tick - m_PrevTicks;
				}
				// Every read moves m_PrevTicks forward, so the property must be read exactly once
				// per event. An event whose action is then dropped, such as a repeated move, still
				// resets the clock, and the next stored sleep counts from that dropped event.
				m_PrevTicks = tick;

				return sleep;
			}
		}

		/// ====================================================================
		/// <summary>
		/// Playing or recording now
		/// </summary>
		/// ====================================================================
		public bool isProceeding
		{
			// DemoList checks this before each tick, so a new file never starts over a running
			// recording or playback.
			get { return isRecording || isPlaying; }
		}

		/// ====================================================================
		/// <summary>
		/// Recording mode (true starts, false stops and saves)
		/// </summary>
		/// ====================================================================
		public bool isRecording
		{
			get { return m_IsRecording; }
			
			set
			{
				// While playing, any change to the recording flag is ignored and no events are
				// raised.
				if (isPlaying)
					return;

				// Setting the current value again does nothing and raises no events.
				if (m_IsRecording == value) 
					return;
				
				// Any existing teach window is closed before either branch, and its Closed handler
				// is what sets m_FormTeach back to null.
				if (m_FormTeach != null)
					m_FormTeach.Close();
				
				if (value)
				{
					// The list is cleared before the veto is asked, so even a refused start
					// discards leftover actions.
					m_ListOfActions.Clear();

					// A refused start leaves the flag false and raises RecordingChanged, followed
					// by StateChanged at the end.
					if (!CanStartRecording())
					{
						m_IsRecording = false;
						OnRecordingChanged();
					}
					else
					{
						// The flag is set before the teach window is built, so the On... methods
						// record from this point; if construction or Start throws, the flag is
						// reset and RecordingChanged is raised.
						m_IsRecording = true;
						try
						{
							m_FormTeach = new vc22_x(false, false, null);
							// When the teach window closes, OnRecordingClosed clears the flag and
							// the window reference.
							m_FormTeach.Closed += new EventHandler(OnRecordingClosed);
							m_FormTeach.Start();
						}
						catch(System.Exception ex)
						{
							System.Console.Error.WriteLine(ex);
							m_IsRecording = false;
							OnRecordingChanged();
						}
					}
				}
				else
				{
					// The flag is cleared before the dialog opens, so no further actions are
					// appended while the file name is chosen.
					m_IsRecording = false;

					SaveFileDialog sd = new SaveFileDialog();
					sd.Title = Lang.vc22_b.GetInstance().GetString("saveproject", "Save...");
					sd.Filter = "xml files (*.xml)|*.xml";
					// The dialog opens in CurrentDirectory.
					sd.InitialDirectory = m_CurrentDirectory;

					// Cancelling the dialog discards the recording, because the list is cleared
					// below either way. A failed write is reported and the dialog shown again.
					while (sd.ShowDialog() == DialogResult.OK)
					{
						// The wait cursor is reset on both the success path and the failure path
						// below.
						Cursor.Current = Cursors.WaitCursor;
						try
						{
							// ActionList.types is passed so that the four Action subclasses in the
							// list can be serialized.
							XmlSerializer serializer = new XmlSerializer(typeof(ActionList), ActionList.types);
							// An existing file is overwritten (append is false), and the file is
							// written as UTF-8.
							TextWriter writer = new StreamWriter(sd.FileName, false, Encoding.UTF8);
							try
							{
								// Actions are written in the order they were recorded, each with
								// its sleep in ticks.
								serializer.Serialize(writer, new ActionList(m_ListOfActions));
								writer.Flush();
							}
							finally
							{
								// The writer is closed in finally whether or not serialization
								// threw.
								writer.Close();
							}
							Cursor.Current = Cursors.Default;
							// Only a successful write leaves the loop without the user cancelling.
							break;
						}
						catch(System.Exception ex)
						{
							System.Console.Error.WriteLine(ex);
							Cursor.Current = Cursors.Default;
							// After the error box the loop shows the save dialog again.
							MessageBox.Show(ex.Message, sd.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				     
					// Whether the list was saved or the dialog was cancelled, the recording is
					// discarded here.
					m_ListOfActions.Clear();
				}
				
				// Both a start attempt and a stop end here with StateChanged.
				OnStateChanged();
			}
		}

		/// ====================================================================
		/// <summary>
		/// Playing mode (true asks for a file and plays it)
		/// </summary>
		/// ====================================================================
		public bool isPlaying
		{
			get { return m_IsPlaying; }
			
			set
			{
				// While recording, any change to the playing flag is ignored and no events are
				// raised.
				if (isRecording)
					return;
		
				// Setting the current value again does nothing and raises no events.
				if (m_IsPlaying == value) 
					return;

				// For a value of false this close is the only step; m_IsPlaying is then cleared by
				// OnPlayingClosed, not by the setter itself.
				if (m_FormTeach != null) 
					m_FormTeach.Close();
				
				if (value)
				{
					// The file is chosen before the veto is asked, so handlers run only after the
					// user has picked a file.
					OpenFileDialog od = new OpenFileDialog();
					od.Title = Lang.vc22_b.GetInstance().GetString("openproject", "Open...");
					od.Filter = "xml files (*.xml)|*.xml";
					od.InitialDirectory = m_CurrentDirectory;

					// A cancelled dialog raises StateChanged once and returns, skipping the
					// StateChanged call at the end of the setter.
					if (od.ShowDialog() != DialogResult.OK)
					{
						m_IsPlaying = false;
						OnStateChanged();
						return;
					}

					// A refused start raises PlayingChanged here and then StateChanged at the end.
					if (!CanStartPlaying())
					{
						m_IsPlaying = false;
						OnPlayingChanged();
					}
					else
					{
						// The flag is set before the teach window is built; if construction or
						// Start throws, it is reset and PlayingChanged is raised.
						m_IsPlaying = true;
						try
						{
							// The teach window is built with the chosen file; PlayActions builds
							// it the same way but passes its own fast flag.
							m_FormTeach = new vc22_x(true, false, od.FileName);
							// OnPlayingClosed clears the flag when the teach window closes, and
							// that is what lets DemoList move on to the next file.
							m_FormTeach.Closed += new EventHandler(OnPlayingClosed);
							m_FormTeach.Start();
						}
						catch(System.Exception ex)
						{
							System.Console.Error.WriteLine(ex);
							m_IsPlaying = false;
							OnPlayingChanged();
						}
					}
				}

				// Reached after a start, a refused start, a failed start, or a request to stop.
				OnStateChanged();
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Mouse Down </summary>
		/// --------------------------------------------------------------------
		public void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Like every On... recorder below, this returns at once unless recording; an exception
			// while building the action is logged, that one action is lost, and recording goes on.
			if (!m_IsRecording)
				return;
			
			try
			{
				// Sleep is read as an argument before the constructor runs, so the time is taken
				// even when the constructor then throws.
				m_ListOfActions.Add(new MouseAction(sender, e, ActionType.MouseDown, String.Empty, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Mouse Up </summary>
		/// --------------------------------------------------------------------
		public void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// Recorded with an empty param, like MouseDown.
				m_ListOfActions.Add(new MouseAction(sender, e, ActionType.MouseUp, String.Empty, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Mouse Move </summary>
		/// --------------------------------------------------------------------
		public void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// The action, and with it a new Sleep reading, is built before the duplicate check
				// below.
				MouseAction action = new MouseAction(sender, e, ActionType.MouseMove, String.Empty, Sleep);
				// Only a move equal to the last stored entry is skipped; moves A, B, A are all
				// kept, because the second A differs from B.
				if (m_ListOfActions.Count == 0 || !action.Equals(m_ListOfActions[m_ListOfActions.Count - 1]))
					m_ListOfActions.Add(action);
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Mouse Wheel </summary>
		/// --------------------------------------------------------------------
		public void OnMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// The wheel position is converted the same way as in the other mouse actions, so
				// the position check below compares like coordinates.
				MouseAction action = new MouseAction(sender, e, ActionType.MouseWheel, String.Empty, Sleep);
				
				// drop a preceding MouseMove action at the same position
				MouseAction prev = m_ListOfActions.Count == 0 ? null : m_ListOfActions[m_ListOfActions.Count - 1] as MouseAction;
				// A move at the same form, button state and position as the wheel is replaced by
				// the wheel. Its delay is dropped with it: if the move came 300 ms after the
				// previous action and the wheel 50 ms after the move, the stored wheel waits only
				// 50 ms.
				if (prev != null && prev.type == ActionType.MouseMove && prev.form == action.form && prev.button == action.button && prev.x == action.x && prev.y == action.y)
				{
					m_ListOfActions.RemoveAt(m_ListOfActions.Count - 1);
				}

				// A zero delta is not recorded, but a matching move before it has still been
				// removed.
				if (e.Delta != 0)
				{
					m_ListOfActions.Add(action);
				}
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Event : Mouse Double Click </summary>
		/// --------------------------------------------------------------------
		public void OnMouseDblClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// Recorded like MouseDown, with the sender's position converted to the related
				// window.
				m_ListOfActions.Add(new MouseAction(sender, e, ActionType.DblClick, String.Empty, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Drag Start </summary>
		/// --------------------------------------------------------------------
		public void OnDragStart(object sender, System.Windows.Forms.DragEventArgs e, string param)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// DragEventArgs positions are in screen coordinates, so they are first made
				// client-relative to the sender, and MouseAction then converts them to the related
				// window. The left button is assumed, so the stored button value is always 1.
				Point pt = (sender as Control).PointToClient(new Point(e.X, e.Y));
				// Only DragStart passes the caller's param; the other drag actions store an empty
				// string.
				m_ListOfActions.Add(new MouseAction(sender, new MouseEventArgs(MouseButtons.Left, 0, pt.X, pt.Y, 0), ActionType.DragStart, param, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Event : Drag Over </summary>
		/// --------------------------------------------------------------------
		public void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (!m_IsRecording)
				return;

			try
			{
				Point pt = (sender as Control).PointToClient(new Point(e.X, e.Y));
				// Same conversion as DragStart, with an empty param.
				m_ListOfActions.Add(new MouseAction(sender, new MouseEventArgs(MouseButtons.Left, 0, pt.X, pt.Y, 0), ActionType.DragOver, String.Empty, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Event : Drag Drop </summary>
		/// --------------------------------------------------------------------
		public void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (!m_IsRecording)
				return;

			try
			{
				Point pt = (sender as Control).PointToClient(new Point(e.X, e.Y));
				// Same conversion as DragStart, with an empty param.
				m_ListOfActions.Add(new MouseAction(sender, new MouseEventArgs(MouseButtons.Left, 0, pt.X, pt.Y, 0), ActionType.DragDrop, String.Empty, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Event : Drag End </summary>
		/// --------------------------------------------------------------------
		public void OnDragEnd(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (!m_IsRecording)
				return;

			try
			{
				Point pt = (sender as Control).PointToClient(new Point(e.X, e.Y));
				// Same conversion as DragStart, with an empty param.
				m_ListOfActions.Add(new MouseAction(sender, new MouseEventArgs(MouseButtons.Left, 0, pt.X, pt.Y, 0), ActionType.DragEnd, String.Empty, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : form changing tab </summary>
		/// --------------------------------------------------------------------
		public void OnFormTabSelect(object sender, int p_Index)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// The tab index is stored as decimal text in param, for example "2".
				m_ListOfActions.Add(new FormAction(sender, ActionType.FormTabSelect, p_Index.ToString(), Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Event : Form Close event </summary>
		/// --------------------------------------------------------------------
		public void OnFormClose(object sender)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// Only the form id and the timing are stored; param is empty.
				m_ListOfActions.Add(new FormAction(sender, ActionType.FormClose, String.Empty, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Form Scroll event </summary>
		/// --------------------------------------------------------------------
		public void OnFormScroll(object sender, int p_X, int p_Y)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// Stored as "x;y", for example "10;20".
				m_ListOfActions.Add(new FormAction(sender, ActionType.FormScroll, 
					string.Format("{0};{1}", p_X, p_Y),
					Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Form Zoom control event </summary>
		/// --------------------------------------------------------------------
		public void OnFormZoom(object sender, float p_BackX, float p_BackY, float p_NowX, float p_NowY, float p_Scale, float p_Refer)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// Zoom is stored under the same FormScroll type as OnFormScroll and differs only
				// by having six semicolon-separated fields; the floats are formatted with the
				// current culture, so 1.5 may be written as "1.5" or "1,5".
				m_ListOfActions.Add(new FormAction(sender, ActionType.FormScroll, 
					string.Format("{0};{1};{2};{3};{4};{5}", p_BackX, p_BackY, p_NowX, p_NowY, p_Scale, p_Refer),
					Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Form User Action </summary>
		/// --------------------------------------------------------------------
		public void OnFormUserAction(object sender, string param)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// param is stored exactly as given.
				m_ListOfActions.Add(new FormAction(sender, ActionType.FormUser, param, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Form Action event </summary>
		/// --------------------------------------------------------------------
		public void OnFormOpenBitmap(object sender, string p_Path, double p_X, double p_Y)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// Stored as "x;y;path", with the path after the two numbers; the doubles use the
				// current culture format.
				m_ListOfActions.Add(new FormAction(sender, ActionType.FormOpenBitmap, string.Format("{0};{1};{2}", p_X, p_Y, p_Path), Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Form Action event </summary>
		/// --------------------------------------------------------------------
		public void OnFormOpenProject(object sender, String p_Path)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// The path is stored unchanged in param.
				m_ListOfActions.Add(new FormAction(sender, ActionType.FormOpenProject, p_Path, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Form Action event </summary>
		/// --------------------------------------------------------------------
		public void OnFormNewProject(object sender)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// Only the form id and the timing are stored.
				m_ListOfActions.Add(new FormAction(sender, ActionType.FormNewProject, String.Empty, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Form Action event </summary>
		/// --------------------------------------------------------------------
		public void OnFormPathSelect(object sender, String p_Path)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// The path is stored unchanged in param.
				m_ListOfActions.Add(new FormAction(sender, ActionType.FormPathSelect, p_Path, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Key Down </summary>
		/// --------------------------------------------------------------------
		public void OnKeyDown(object sender, System.Windows.Forms.Keys keyData)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// KeyDown stores the Keys value with keyChar 0.
				KeyAction action = new KeyAction(sender, keyData, (char)0, ActionType.KeyDown, Sleep);

				// drop a preceding MouseMove action without buttons
				MouseAction prev = m_ListOfActions.Count == 0 ? null : m_ListOfActions[m_ListOfActions.Count - 1] as MouseAction;
				// Unlike the wheel check, any buttonless move in the same form is dropped,
				// whatever its position, so idle pointer motion just before a key does not appear
				// in the recording.
				if (prev != null && prev.type == ActionType.MouseMove && prev.form == action.form && prev.button == 0)
				{
					m_ListOfActions.RemoveAt(m_ListOfActions.Count - 1);
				}
				
				m_ListOfActions.Add(action);
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Event : Key Up </summary>
		/// --------------------------------------------------------------------
		public void OnKeyUp(object sender, System.Windows.Forms.Keys keyData)
		{
			if (!m_IsRecording)
		        return;

			try
			{
				// KeyUp stores the Keys value with keyChar 0.
				KeyAction action = new KeyAction(sender, keyData, (char)0, ActionType.KeyUp, Sleep);

				// drop a preceding MouseMove action without buttons
				MouseAction prev = m_ListOfActions.Count == 0 ? null : m_ListOfActions[m_ListOfActions.Count - 1] as MouseAction;
				// A buttonless move in the same form just before the key is dropped, as in
				// OnKeyDown.
				if (prev != null && prev.type == ActionType.MouseMove && prev.form == action.form && prev.button == 0)
				{
					m_ListOfActions.RemoveAt(m_ListOfActions.Count - 1);
				}
				
				m_ListOfActions.Add(action);
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Event : Key Press </summary>
		/// --------------------------------------------------------------------
		public void OnKeyPress(object sender, char keyChar)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// KeyPress stores the character with key 0, and no move is dropped before it.
				m_ListOfActions.Add(new KeyAction(sender, (Keys)0, keyChar, ActionType.KeyPress, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Event : Property changing </summary>
		/// --------------------------------------------------------------------
		public void OnPropertyEnter(object sender, String p_Name, String p_Text)
		{
			if (!m_IsRecording)
				return;

			try
			{
				// The property name and the entered text become XML attributes of the action.
				m_ListOfActions.Add(new PropertyAction(sender, p_Name, p_Text, ActionType.PropertyEnter, Sleep));
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Method : Play Actions from path </summary>
		/// --------------------------------------------------------------------
		public void PlayActions(String p_Path, bool p_IsFast)
		{
			// Unlike the isPlaying setter, no dialog is shown; if recording or already playing,
			// this returns with no events.
			if (isRecording || m_IsPlaying)
				return;

			// Any existing teach window is closed before the veto is asked.
			if (m_FormTeach != null)
				m_FormTeach.Close();
			
			// A refused start raises PlayingChanged and then StateChanged.
			if (!CanStartPlaying())
			{
				m_IsPlaying = false;
				OnPlayingChanged();
			}
			else
			{
				// The flag is set before the window is built; if construction or Start throws, it
				// is reset and PlayingChanged is raised.
				m_IsPlaying = true;
				try
				{
					m_FormTeach = new vc22_x(true, p_IsFast, p_Path);
					m_FormTeach.Closed += new EventHandler(OnPlayingClosed);
					m_FormTeach.Start();
				}
				catch(System.Exception ex)
				{
					System.Console.Error.WriteLine(ex);
					m_IsPlaying = false;
					OnPlayingChanged();
				}
			}

			// Every path past the first check ends with StateChanged.
			OnStateChanged();
		}

		/// --------------------------------------------------------------------
		/// <summary> Method : Close the quick menu and forget the drag source </summary>
		/// --------------------------------------------------------------------
		public void CloseQuickMenu()
		{
		    try
		    {
				// If Close throws, the catch skips both resets, and the references are kept.
				if (FormQuickMenu != null)
		        FormQuickMenu.Close();

			    FormQuickMenu = null;
			    m_DragSource = null;
		    }
		    catch(System.Exception ex)
		    {
			    System.Console.Error.WriteLine(ex);
			}
		}

		/// --------------------------------------------------------------------
		/// <summary> Method : Get FormID value by specified form control </summary>
		/// --------------------------------------------------------------------
		public FormID GetFormID(Control p_Control)
		{
		    // Errors are logged and the result falls back to MainForm.
		    try
		    {
			    if (p_Control != null)
			    {
					// The top-level window is checked first, so any control inside the report,
					// quick menu or diagram is classified by that window before the identity
					// checks below.
					Control cTop = p_Control.TopLevelControl;
				    if (cTop != null)
				    {
					    if (cTop == m_FormReport)
					    {
						    // The report form itself gives ReportControl (21) and any control
						    // inside it gives ReportForm (20), matching GetFormControl, which
						    // returns the report form directly for 21.
						    return cTop == p_Control ? FormID.ReportControl : FormID.ReportForm;
					    }
					    if (cTop == m_FormQuickMenu)
					    {
						    // The control's index in the quick menu is added to 30; if the quick
						    // menu is not a vc22_q, the cast gives null, the call throws, and the
						    // result is MainForm.
						    return (FormID)((cTop as vc22_q).IndexOf(p_Control) + (int)FormID.QuickMenu);
					    }
					    if (cTop == m_FormDiagram)
					    {
						    // The control's index in the diagram is added to 22, so index 0 gives
						    // DiagramForm itself.
						    return (FormID)((cTop as vc22_y).IndexOf(p_Control) + (int)FormID.DiagramForm);
					    }
					}
				
					// These checks match only the registered control itself, not its children,
					// which fall through to MainForm.
					if (p_Control == m_FormView2D)
					{
						return FormID.View2D;
					}
					else if (p_Control == m_FormView3D)
					{
						return FormID.View3D;
					}
					else if (p_Control == m_FormTimeControl)
					{
						return FormID.TimeControl;
					}
					else if (p_Control == m_FormVehicleList)
					{
						return FormID.VehicleList;
					}
					else if (p_Control == m_FormShapeList)
					{
						return FormID.ShapeList;
					}
					else if (p_Control == m_FormObjectList)
					{
			            return FormID.ObjectList;
				    }
				}
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		
			// Reached for null, for unregistered controls and after an exception.
			return FormID.MainForm;
		}

		/// --------------------------------------------------------------------
		/// <summary> Method : Get form control by specifed form ID value </summary>
		/// --------------------------------------------------------------------
		public System.Windows.Forms.Control GetFormControl(FormID p_FormID, Point pt)
		{
			// Both start at the main form, which is the window searched by point when no other
			// rule applies.
			Control cResult = m_FormMain;
			Control cPoint = m_FormMain;
			try
			{
				// The fixed windows are returned directly, ignoring pt, and may be null if they
				// were never registered.
				if (p_FormID == FormID.ObjectList)
					return m_FormObjectList;

				if (p_FormID == FormID.ShapeList)
					return m_FormShapeList;

				if (p_FormID == FormID.VehicleList)
					return m_FormVehicleList;
				
				if (p_FormID == FormID.TimeControl)
					return m_FormTimeControl;

				if (p_FormID == FormID.View2D)
		            return m_FormView2D;

				if (p_FormID == FormID.View3D)
		            return m_FormView3D;

				// Ids of 30 and above become a quick-menu index, for example 32 becomes
				// GetControlAt(2); with no quick menu, the id falls through to the point search
				// from the main form.
				if ((int)p_FormID >= (int)FormID.QuickMenu && m_FormQuickMenu != null)
				{
				    return (m_FormQuickMenu as vc22_q).GetControlAt((int)p_FormID - (int)FormID.QuickMenu);
				}
				
				// Ids 23 to 29 return the diagram control at id minus 22, for example 25 gives
				// GetControlAt(3), while 22 itself searches by point inside the diagram.
				if ((int)p_FormID >= (int)FormID.DiagramForm && (int)p_FormID < (int)FormID.QuickMenu && m_FormDiagram != null)
				{
					cResult = m_FormDiagram;
					cPoint = m_FormDiagram;
					if (p_FormID > FormID.DiagramForm)
			            return (m_FormDiagram as vc22_y).GetControlAt((int)p_FormID - (int)FormID.DiagramForm);
				}
				
				// ReportControl returns the report form at once, while ReportForm searches by
				// point from the report form; with no report form, both search from the main form.
				if (p_FormID == FormID.ReportForm || p_FormID == FormID.ReportControl)
				{
					if (m_FormReport != null)
					{
						cResult = m_FormReport;
						cPoint = m_FormReport;
						if (p_FormID == FormID.ReportControl)
							return cResult;
					}
				}
				
			    // The walk goes down one level at a time to the child under the screen point pt,
			    // or to the selected page of a TabControl whatever pt is. It stops when no child
			    // is found or the child is the same control, for example main form, then panel,
			    // then button, then null, which returns the button.
			    do
			    {
				    cResult = cPoint;
				    cPoint = cResult is TabControl ? (cResult as TabControl).SelectedTab : cResult.GetChildAtPoint(cResult.PointToClient(pt));
			    }
			    while (cPoint != null && cPoint != cResult);
			}
			catch(System.Exception ex)
			{
				System.Console.Error.WriteLine(ex);
			}
		    // After an exception, the last control reached is returned.
		    return cResult;
		}

		/// --------------------------------------------------------------------
		/// <summary> Method : Get related window (for cursor) by specifed sender's control </summary>
		/// --------------------------------------------------------------------
		public System.Windows.Forms.Control GetRelatedControl(System.Windows.Forms.Control p_Control)
		{
			// No null check is made, so a null control throws to the caller; in MouseAction's
			// constructor this means the action is not recorded.
			if (p_Control.TopLevelControl == m_FormDiagram && m_FormDiagram != null)
			{
				return m_FormDiagram;
			}
			
			if (p_Control.TopLevelControl == m_FormReport && m_FormReport != null)
			{
				return m_FormReport;
			}
			
			// Every control outside the diagram and the report uses main-form coordinates,
			// including controls in the quick menu.
			return m_FormMain;
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Method : Get related window (for cursor) by specifed FormID value </summary>
		/// --------------------------------------------------------------------
		public System.Windows.Forms.Control GetRelatedControl(FormID p_FormID)
		{
			// The ranges match GetFormControl: 22 to 29 give the diagram and 20 or 21 the report,
			// while all other ids, including quick-menu ids, give the main form.
			if ((int)p_FormID >= (int)FormID.DiagramForm && (int)p_FormID < (int)FormID.QuickMenu)
			{
				return m_FormDiagram;
			}
			
			if (p_FormID == FormID.ReportForm || p_FormID == FormID.ReportControl)
			{
				return m_FormReport;
			}
			
			return m_FormMain;
		}
		
		/// --------------------------------------------------------------------
		/// <summary> Method : Called after recording teach is closed(event handler) </summary>
		/// --------------------------------------------------------------------
		private void OnRecordingClosed(object sender, System.EventArgs e)
		{
			// Clearing the flag here bypasses the isRecording setter, so no save dialog is shown
			// on this path.
			m_FormTeach = null;
			m_IsRecording = false;
			OnRecordingChanged();
			OnStateChanged();
		}

		/// --------------------------------------------------------------------
		/// <summary> Method : Called after playing teach is closed(event handler) </summary>
		/// --------------------------------------------------------------------
		private void OnPlayingClosed(object sender, System.EventArgs e)
		{
			// Clearing the flag lets isProceeding become false, so PlayActions and the next
			// DemoList tick can start again.
			m_FormTeach = null;
			m_IsPlaying = false;
			OnPlayingChanged();
			OnStateChanged();
		}
	}
}
