/*
 * A one-row slider that edits a double property of another object through reflection, drawn as a
 * caption, a horizontal track with a round knob, and a value readout with a unit suffix. Dragging
 * on the track, the wheel, the keys, or typing into a TextBox shown over the readout changes the
 * value; each change is clamped to min–max and pushed to the property by a(true,true), which
 * raises both change events. a(false,…) pulls the property's value back in. Input is first
 * forwarded to vc22_w.a() with X measured from the caption's right edge, and a(ActionType,
 * EventArgs) replays such events, adding that offset back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace V.Forms {

	public class vc22_i : UserControl, vc22_w.ae {

		/// <summary>
		/// i() raises ValueChanged just before the value is written to the bound property.
		/// </summary>
		public void c( EventHandler A_0 ) { EVT_ValueChanged += A_0; } event EventHandler EVT_ValueChanged = null; public void a( EventHandler A_0 ) { EVT_ValueChanged -= A_0; } public void i() { if( EVT_ValueChanged != null ) EVT_ValueChanged( this, EventArgs.Empty ); }
		/// <summary>
		/// f() raises ScaleChanged right after the property write.
		/// </summary>
		public void d( EventHandler A_0 ) { EVT_ScaleChanged += A_0; } event EventHandler EVT_ScaleChanged = null; public void b( EventHandler A_0 ) { EVT_ScaleChanged -= A_0; } public void f() { if( EVT_ScaleChanged != null ) EVT_ScaleChanged( this, EventArgs.Empty ); }

		private TextBox m_TextBox = new TextBox();
		/// <summary>
		/// Supplied by a(ToolTip); while null, q() does nothing and the range list has no effect.
		/// </summary>
		private ToolTip mToolTip = null;
		/// <summary>
		/// q() checks these in order and the first containing range wins, so overlapping entries
		/// resolve to the earliest added.
		/// </summary>
		private List<bl> m_ToolTips = new List<bl>();
		/// <summary>
		/// Only its sign is used here: a negative value paints the caption in square brackets.
		/// </summary>
		private int m_ValueExpValueMinMax = 0;

		private int mX = 0;
		private int mY = 0;

		/// <summary>
		/// An inclusive value range and the tooltip text shown while the value lies in it.
		/// </summary>
		public class bl {
			protected double m_Min = 0;
			protected double m_Max = 0;
			protected string m_Text = string.Empty;
			public bl( double A_0, double A_1, string A_2 ) { m_Min = A_0; m_Max = A_1; m_Text = A_2; }
			public double c() { return( m_Min ); }
			public double b() { return( m_Max ); }
			public string a() { return( m_Text ); }
		}

		private double m_Value = 0;
		private double m_Min = 0;
		private double m_Max = 1;
		private double m_Step = .01;
		private object m_Object = null;
		private string m_VariableName = string.Empty;
		private string m_Text = string.Empty;
		private string m_ValueExp = string.Empty;
		/// <summary>
		/// True while the pointer is over the control and selects the highlight colours; keyboard
		/// focus is read from Focused instead.
		/// </summary>
		private bool m_Focused = false;
		/// <summary>
		/// Set at mouse-down when the press hit the track widened 5 px each side, so later drags
		/// move the value.
		/// </summary>
		private bool m_Remote = false;
		/// <summary>
		/// Set at mouse-down when the press hit the caption inside a vc22_q parent, so later drags
		/// move that form.
		/// </summary>
		private bool m_Opened = false;
		private int m_Width = 150;
		private int m_ValueMinMaxWidth = 0;
		private int m_TextWidth = 0;

		public vc22_i( object A_0, string A_1, double A_2, double A_3, double A_4, string A_5, string A_6, int A_7 ) {
			InitializeComponent();
			// With UserPaint and Opaque nothing erases the background, so OnPaintCaption fills the
			// whole client area on each paint.
			SetStyle( ControlStyles.AllPaintingInWmPaint|ControlStyles.SupportsTransparentBackColor|ControlStyles.Opaque|ControlStyles.UserPaint,true );
			m_Min = A_2;
			m_Max = A_3;
			m_Step = A_4;
			m_Object = A_0;
			m_VariableName = A_1;
			m_Text = A_5;
			m_ValueExp = A_6;
			m_ValueExpValueMinMax = A_7;
			GotFocus += OnFocus;
			LostFocus += OnFocus;
			MouseWheel += M_MouseWheel;
			using( var M_G = CreateGraphics() ) {
				m_TextWidth = (int)M_G.MeasureString( m_Text, Font ).Width;
				// Sized from a six-digit sample plus the unit, so the width stays fixed as the
				// value changes.
				m_ValueMinMaxWidth = (int)M_G.MeasureString( "000,000 "+m_ValueExp,Font ).Width;
			}
			// Example: caption 40 px and readout 60 px give a width of 40+60+150 = 250 and a fixed
			// height of 19.
			Size = new Size( m_TextWidth+m_ValueMinMaxWidth+m_Width,19 );
			// m() reads ClientRectangle, so this must come after Size is set.
			m_TextBox.Location = m().Location;
			m_TextBox.Size = m().Size;
			m_TextBox.BorderStyle = BorderStyle.FixedSingle;
			m_TextBox.Visible = false;
			m_TextBox.LostFocus += new EventHandler( m_TextBox_LostFocus );
			m_TextBox.KeyDown += new KeyEventHandler( m_TextBox_KeyDown );
			Controls.Add( m_TextBox );
			// Pulls the initial value without forcing a synchronous repaint.
			a( false,false );
		}
		private void InitializeComponent() {
			Name = "TrackBar";
			MouseMove += M_MouseMove;
			MouseEnter += OnMouseEnter;
			MouseLeave += OnMouseLeave;
			MouseDown += M_MouseDown;
			DragOver += M_DragOver;
			KeyDown += M_KeyDown;
			AllowDrop = true;
		}

		public void a( params bl[] A_0 ) {
			try {
				if( A_0==null ) return;
				m_ToolTips.AddRange( A_0 );
				q();
			} catch( Exception E ) {
				Console.Error.WriteLine( E );
			}
		}
		public void k() {
			try {
				m_ToolTips.Clear();
				q();
			} catch( Exception E ) {
				Console.Error.WriteLine( E );
			}
		}
		public void a( ToolTip A_0 ) {
			mToolTip = A_0;
			q();
		}
		public void q() {
			try {
	    		if( mToolTip!=null ) {
					foreach( var M_TIP in m_ToolTips ) if( m_Value>=M_TIP.c() && m_Value<=M_TIP.b() ) {
						// Comparing first avoids resetting the tooltip when the text is unchanged.
						if( mToolTip.GetToolTip( this )!=M_TIP.a() ) mToolTip.SetToolTip( this,M_TIP.a() );
						return;
					}
					if( mToolTip.GetToolTip( this )!=null ) mToolTip.SetToolTip( this,null );
	    		}
			} catch( Exception E ) {
				Console.Error.WriteLine( E );
			}
		}
		/// <summary>
		/// A_0 true pushes m_Value to the property; false pulls it and returns early, without
		/// repainting, when it already matches. A_1 forces a synchronous repaint. Failures are
		/// logged to stderr and swallowed.
		/// </summary>
		public void a( bool A_0, bool A_1 ) {
			try {
				if( m_Object!=null ) {
					if( A_0 ) {

						i();
						m_Object.GetType().InvokeMember( m_VariableName,BindingFlags.SetProperty,null,m_Object,new object[] { m_Value } );
						f();

					}
					else {
						// The unboxing cast needs the property to return a double; any other type
						// throws InvalidCastException, caught below.
						double M_Value = (double)m_Object.GetType().InvokeMember( m_VariableName,BindingFlags.GetProperty,null,m_Object,null );
						if( m_Value==M_Value ) return;
						m_Value = M_Value;
					}
					Invalidate();
					if( A_1 ) Update();
					q();
				}
			} catch( Exception E ) {
				Console.Error.WriteLine( E );
			}
		}
		public object b() { return( m_Object ); }
		public void a( object A_0 ) {
			if( m_Object==A_0 ) return;
			m_Object = A_0;
			a( false,true );
			Invalidate();
		}
		public string c() { return( m_VariableName ); }
		public double d() { return( m_Min ); }
		/// <summary>
		/// m_Value is not re-clamped here; the knob position is clamped at paint time.
		/// </summary>
		public void a( double A_0 ) {
			if( m_Min==A_0 ) return;
			m_Min = A_0;
			a( false,true );
			Invalidate();
		}
		public double g() { return( m_Max ); }
		public void b( double A_0 ) {
			if( m_Max==A_0 ) return;
			m_Max = A_0;
			a( false,true );
			Invalidate();
		}
		public override string Text {
			get { return( p() ); }
			set { a( value ); }
		}
		public string p() { return( m_Text ); }
		public void a( string A_0 ) {
			if( m_Text.CompareTo( A_0 )==0 ) return;
			m_Text = A_0;
			try {
				using( var M_G = CreateGraphics() ) m_TextWidth = (int)M_G.MeasureString( m_Text,Font ).Width;
				Size = new Size( m_TextWidth+m_ValueMinMaxWidth+m_Width,Height );
			} catch( Exception E ) {
				Console.Error.WriteLine( E );
			}
			Invalidate();
		}
		public string n() { return( m_ValueExp ); }
		public void b( string A_0 ) {
			if( m_ValueExp.CompareTo( A_0 )==0 ) return;
			m_ValueExp = A_0;
			try {
				using( var M_G = CreateGraphics() ) m_ValueMinMaxWidth = (int)M_G.MeasureString( "000,000 "+m_ValueExp,Font ).Width;
				Size = new Size( m_TextWidth+m_ValueMinMaxWidth+m_Width,Height );
			} catch( Exception E ) {
				Console.Error.WriteLine( E );
			}
			Invalidate();
		}
		public int l() { return( m_ValueExpValueMinMax ); }
		public void b( int A_0 ) {
			if( m_ValueExpValueMinMax==A_0 ) return;
			m_ValueExpValueMinMax = A_0;
			Invalidate();
		}
		public int e() { return( m_TextWidth ); }
		public void a( int A_0 ) { Size = new Size( (m_TextWidth=A_0)+m_ValueMinMaxWidth+m_Width,19 ); }
		public int j() { return( m_ValueMinMaxWidth ); }
		public void c( int A_0 ) { Size = new Size( m_TextWidth+(m_ValueMinMaxWidth=A_0)+m_Width,19 ); }

		public Rectangle o() {
			return( new Rectangle( ClientRectangle.X+3,ClientRectangle.Y,m_TextWidth+6,ClientRectangle.Height ) );
		}
		public Rectangle m() {
			return( new Rectangle( ClientRectangle.Width-m_ValueMinMaxWidth-3,ClientRectangle.Y,m_ValueMinMaxWidth+3,ClientRectangle.Height ) );
		}
		/// <summary>
		/// Track between caption and readout with 10 px gaps. In the 250 px example, caption right
		/// is 3+46 = 49 and readout left 187, so the track starts at 59 and is 187-49-20 = 118 px
		/// wide.
		/// </summary>
		public Rectangle h() {
			return( new Rectangle( o().Right+10,ClientRectangle.Y,m().Left-o().Right-20,ClientRectangle.Height ) );
		}
		/// <summary>
		/// These keys reach KeyDown instead of being used for dialog navigation.
		/// </summary>
		protected override bool IsInputKey( Keys keyData ) {
			switch( keyData ) {
			case Keys.Enter:
			case Keys.Right:
			case Keys.Left:
			case Keys.Home:
			case Keys.End:
			case Keys.PageDown:
			case Keys.PageUp:
				return( true );
			}
			return( false );
		}
		protected override void OnPaint( PaintEventArgs e ) {
			OnPaintCaption( e );
			OnPaintValue( e );
		}
		protected void OnPaintCaption( PaintEventArgs A_0 ) {
			try {
				using( Brush M_Brush = new SolidBrush( m_Focused?vc22_u.d():BackColor ) ) A_0.Graphics.FillRectangle( M_Brush,ClientRectangle );
				using( Pen M_Pen = new Pen( m_Focused?vc22_u.c():BackColor ) ) A_0.Graphics.DrawRectangle( M_Pen,ClientRectangle.Left,ClientRectangle.Top,ClientRectangle.Width-1,ClientRectangle.Height-1 );
				if( Focused ) ControlPaint.DrawFocusRectangle( A_0.Graphics,ClientRectangle,SystemColors.ControlText,vc22_u.e() );
				using( var M_String = new StringFormat() ) {
					M_String.LineAlignment = StringAlignment.Center;
					M_String.Alignment = StringAlignment.Near;
					M_String.Trimming = StringTrimming.Character;
					M_String.FormatFlags = StringFormatFlags.NoWrap;
					A_0.Graphics.DrawString( m_ValueExpValueMinMax<0?"[ "+m_Text+" ]":m_Text,Font,SystemBrushes.ControlText,o(),M_String );
				}
			} catch( Exception E ) {
				Console.Error.WriteLine( E );
			}
		}
		protected void OnPaintValue( PaintEventArgs A_0 ) {
			try {
				var M_Rectangle = h();
				using( Pen M_Pen = new Pen( SystemColors.MenuText,1 ) ) A_0.Graphics.DrawLine( M_Pen,M_Rectangle.Left,(M_Rectangle.Top+M_Rectangle.Bottom)/2,M_Rectangle.Right,(M_Rectangle.Top+M_Rectangle.Bottom)/2 );
				// Knob offset is the clamped value's fraction of the range times track width.
				// Example: range 0–1, value 0.25, width 118 gives (int)29.5 = 29, so the circle's
				// left edge is 29+59-5 = 83.
				using( Brush M_Brush = new SolidBrush( vc22_u.b() ) ) A_0.Graphics.FillEllipse( M_Brush,(int)(M_Rectangle.Width*(Math.Min(Math.Max(m_Value,m_Min),m_Max)-m_Min)/(m_Max-m_Min))+M_Rectangle.Left-5,(M_Rectangle.Top+M_Rectangle.Bottom)/2-5,10,10 );
				using( Pen M_Pen = new Pen( SystemColors.MenuText,1 ) ) A_0.Graphics.DrawEllipse( M_Pen,(int)(M_Rectangle.Width*(Math.Min(Math.Max(m_Value,m_Min),m_Max)-m_Min)/(m_Max-m_Min))+M_Rectangle.Left-5,(M_Rectangle.Top+M_Rectangle.Bottom)/2-5,10,10 );
				using( var M_String = new StringFormat() ) {
					M_String.LineAlignment = StringAlignment.Center;
					M_String.Alignment = StringAlignment.Near;
					M_String.Trimming = StringTrimming.Character;
					M_String.FormatFlags = StringFormatFlags.NoWrap;
					// f3 uses the current culture, so the separator may be a comma; the text-box
					// commit accepts either.
					A_0.Graphics.DrawString( m_Value.ToString( "f3" )+" "+m_ValueExp,Font,SystemBrushes.ControlText,m(),M_String );
				}
			} catch( Exception E ) {
				Console.Error.WriteLine( E );
			}
		}

		void OnFocus( object A_0, EventArgs A_1 ) {
			Invalidate();
		}
		void M_MouseDown( object A_0, MouseEventArgs A_1 ) {
			// When t() on vc22_w.a() is true, only vc22_w.aj arguments, as built by the replay
			// entry point, get through.
			if( vc22_w.a().t() && !(A_1 is vc22_w.aj) ) return;

			vc22_w.a().b( this,new MouseEventArgs( A_1.Button,A_1.Clicks,A_1.X-o().Right,A_1.Y,A_1.Delta ) );
			if( !Focused ) Focus();
			// A press on the readout opens the editor by simulating Enter, through the same key
			// filter.
			if( m().Contains( A_1.X,A_1.Y ) ) M_KeyDown( m_TextBox,new KeyEventArgs( Keys.Enter ) );
			m_Remote = Rectangle.Inflate( h(),5,0 ).Contains( A_1.X,A_1.Y );
			// The anchor stays valid while dragging because the control moves with the form,
			// keeping the pointer's offset inside it.
			if( (m_Opened=A_1.X<o().Right&&ParentForm is vc22_q)==true ) { mX = A_1.X; mY = A_1.Y; }
		}
		void M_MouseMove( object A_0, MouseEventArgs A_1 ) {
			if( vc22_w.a().t() && !(A_1 is vc22_w.aj) ) return;

			vc22_w.a().d( this,new MouseEventArgs( A_1.Button,A_1.Clicks,A_1.X-o().Right,A_1.Y,A_1.Delta ) );
			if( (A_1.Button&MouseButtons.Left)!=0 ) {
				if( m_Remote ) {
					var M_Rectangle = h();
					// Example: track left 59, width 118, range 0–1 and X 88 give 29/118 ≈ 0.246.
					m_Value = Math.Min( Math.Max( (A_1.X-M_Rectangle.Left)*(m_Max-m_Min)/M_Rectangle.Width+m_Min,m_Min ),m_Max );
					a( true,true );
				}
				else if( m_Opened ) ParentForm.Location = new Point( ParentForm.Left+A_1.X-mX,ParentForm.Top+A_1.Y-mY );
			}
			else Cursor = A_1.X<o().Right&&ParentForm is vc22_q?Cursors.SizeAll:Cursors.Default;
		}
		void M_MouseWheel( object A_0, MouseEventArgs A_1 ) {
			if( vc22_w.a().t() && !(A_1 is vc22_w.aj) ) return;

			vc22_w.a().c( this,new MouseEventArgs( A_1.Button,A_1.Clicks,A_1.X-o().Right,A_1.Y,A_1.Delta ) );
			// One step per wheel event in the direction of Delta's sign, whatever its size.
			m_Value = Math.Min( Math.Max( m_Value+(A_1.Delta>0?m_Step:-m_Step),m_Min ),m_Max );
			a( true,true );
		}
		void OnMouseEnter( object A_0, EventArgs A_1 ) {
			m_Focused = true;
			Invalidate();
		}
		void OnMouseLeave( object A_0, EventArgs A_1 ) {
			m_Focused = false;
			Invalidate();
		}
		void M_DragOver( object A_0, DragEventArgs A_1 ) {
			vc22_w.a().b( this,new DragEventArgs( A_1.Data,A_1.KeyState,A_1.X-o().Right,A_1.Y,A_1.AllowedEffect,A_1.Effect ) );
		}
		void M_KeyDown( object A_0, KeyEventArgs A_1 ) {
			// Same replay rule as the mouse, with vc22_w.ak as the admitted type.
			if( vc22_w.a().t() && !(A_1 is vc22_w.ak) ) return;

			vc22_w.a().a( this,A_1.KeyCode );
			if( A_1.KeyCode==Keys.Enter ) {
				var M_Rectangle = m();
				m_TextBox.Location = M_Rectangle.Location;
				m_TextBox.Size = M_Rectangle.Size;
				m_TextBox.Text = m_Value.ToString( "f3" );
				m_TextBox.SelectAll();
				m_TextBox.Show();
				if( !m_TextBox.Focused ) m_TextBox.Focus();
			}
			else {
				if( A_1.KeyCode==Keys.Right ) m_Value += m_Step;
				if( A_1.KeyCode==Keys.Left ) m_Value -= m_Step;
				// PageDown adds ten steps and PageUp subtracts ten.
				if( A_1.KeyCode==Keys.PageDown ) m_Value += m_Step*10;
				if( A_1.KeyCode==Keys.PageUp ) m_Value -= m_Step*10;
				if( A_1.KeyCode==Keys.Home ) m_Value = m_Min;
				if( A_1.KeyCode==Keys.End ) m_Value = m_Max;
				m_Value = Math.Min( Math.Max( m_Value,m_Min ),m_Max );
				a( true,true );
			}
		}
		void m_TextBox_LostFocus( object A_0, EventArgs A_1 ) {
			if( vc22_w.a().t() && !(A_1 is vc22_w.am) ) return;

			try {
				vc22_w.a().a( this,string.Empty,m_TextBox.Text );
				// Commas become points and parse invariantly, so "0,5" and "0.5" both give 0.5;
				// unparsable text throws, is swallowed and leaves the value unchanged, and the
				// editor still hides.
				m_Value = Math.Min( Math.Max( double.Parse( m_TextBox.Text.Replace( ",","." ),CultureInfo.InvariantCulture ),m_Min ),m_Max );
				a( true,true );
			} catch( Exception ) {}
			m_TextBox.Hide();
			if( !Focused ) Focus();
		}
		void m_TextBox_KeyDown( object A_0, KeyEventArgs A_1 ) {
			if( A_1.KeyCode==Keys.Enter ) m_TextBox_LostFocus( A_0,EventArgs.Empty );
		}

		/// <summary>
		/// Mouse arguments get o().Right added back to X, reversing the forwarding offset, pass
		/// through the normal handlers, and move the system cursor to that point.
		/// </summary>
		public void a( vc22_w.ActionType A_0, EventArgs A_1 ) {
			if( A_1 is vc22_w.aj ) {
				var M_T = A_1 as vc22_w.aj;
				M_T = new vc22_w.aj( M_T.Button,M_T.Clicks,M_T.X+o().Right,M_T.Y,M_T.Delta,M_T.ctrl,M_T.alt,M_T.shift,M_T.param );
				switch( A_0 ) {
				case vc22_w.ActionType.MouseDown: M_MouseDown( this,M_T ); break;
				case vc22_w.ActionType.MouseMove: M_MouseMove( this,M_T ); break;
				case vc22_w.ActionType.MouseWheel: M_MouseWheel( this,M_T ); break;
				case vc22_w.ActionType.DragOver: Cursor = Cursors.No; break;
				}
				if( M_T!=null ) Cursor.Position = PointToScreen( new Point( M_T.X,M_T.Y ) );
			}
			if( A_1 is KeyEventArgs ) switch( A_0 ) {
			case vc22_w.ActionType.KeyDown: M_KeyDown( this,A_1 as KeyEventArgs ); break;
			}
			if( A_1 is vc22_w.am ) switch( A_0 ) {
			case vc22_w.ActionType.PropertyEnter:
				// Replayed typed text is put in the TextBox and committed as if focus had left it.
				m_TextBox.Text = (A_1 as vc22_w.am).text;
				m_TextBox_LostFocus( this,A_1 );
				break;
			}
		}
	}
}
