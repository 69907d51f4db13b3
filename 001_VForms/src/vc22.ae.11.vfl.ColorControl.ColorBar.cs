/*
 * A user control that edits one Color property of any object, found by name through reflection, by
 * letting the user click or drag over a hue/saturation/value gradient. The layout is a label on
 * the left, the gradient in the middle and a swatch of the current color on the right. The label
 * and swatch widths come from measured text, and the gradient is 150 pixels. Mouse handlers turn a
 * point into a color with colorFromHSV, store it in m_color and call Update(true, ...), which
 * writes it to the object and raises ValueChanged and ValueFinished. Update(false, ...) goes the
 * other way and pulls the property into m_color. Mouse and drag events are also passed to
 * ClipboardControl with X measured from the label's right edge, and events handed back through
 * VHandleEvent are shifted back before reuse.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace V.Forms
{
	/// <summary>
	/// ColorBar
	/// </summary>
	public class ColorBar : UserControl, ClipboardControl.IClipboard
	{
		// ------------------------------------------------------------------
		public event EventHandler ValueChanged;
		public event EventHandler ValueFinished;
		// ------------------------------------------------------------------
		public void NotifyValueChanged()
		{
			if ( ValueChanged != null )
				ValueChanged( this, EventArgs.Empty );
		}
		// ------------------------------------------------------------------
		public void NotifyValueFinished()
		{
			if ( ValueFinished != null )
				ValueFinished( this, EventArgs.Empty );
		}
		// ------------------------------------------------------------------
		public ColorBar( object _object, string _property, string _label  )
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// UserPaint with Opaque means the system does not erase the background, so
			// DrawBackground must fill the whole client area on every full repaint.
			SetStyle( ControlStyles.AllPaintingInWmPaint|ControlStyles.SupportsTransparentBackColor|ControlStyles.UserPaint|ControlStyles.Opaque, true);

			m_object		   = _object;
			m_property   = _property;
			m_label	 = _label;
			
			this.GotFocus  += new System.EventHandler(OnGetFocus);
			this.LostFocus += new System.EventHandler(OnLostFocus);

			// Label and value widths come from measuring text with the current font; the value
			// area reserves the width of the fixed sample string.
			using ( Graphics g = this.CreateGraphics() )
			{
				m_label_width = (int) g.MeasureString( m_label, this.Font ).Width;
				m_value_width = (int) g.MeasureString( "000,000 ", this.Font ).Width;
			}
			// Example: a label of 40 and a value of 50 pixels give a 240 by 30 control.
			this.Size = new Size( m_label_width + m_value_width + m_button_width, 30 );

			CreateImage();
			
			// Reads the bound property once so the swatch starts with the object's color; no
			// events are raised and no immediate repaint is forced.
			this.Update( false, false );

		}
		private bool	 m_mouse_over   = false;
		private object m_object		  = null;
		private string m_property = string.Empty;

		private string m_label = string.Empty;
		private int	m_button_width  = 150;
		private int	m_value_width   = 0;
		private int	m_label_width   = 0;

		private Color m_color = Color.White;
		/// <summary>
		/// True only while the last mouse press landed inside the gradient; it gates drag picking
		/// in OnMouseMove.
		/// </summary>
		private bool	 m_within_button = false;
		// ------------------------------------------------------------------
		public object get_object()
		{
			return m_object;
		}
		// ------------------------------------------------------------------
		public void set_object( object _object )
		{
			// Same reference means no work; otherwise the new object's property is read into
			// m_color and the control is repainted.
			if ( m_object == _object )
				return;
			m_object = _object;
			this.Update( false, true );
			Invalidate();
		}
		// ------------------------------------------------------------------
		public virtual string get_label()
		{
			return m_label;
		}
		// ------------------------------------------------------------------
		public virtual void set_label( string _value )
		{
			// An equal label skips re-measuring. The new width resizes the control but keeps its
			// height; measuring errors go to the error stream.
			if ( m_label.CompareTo( _value ) == 0 )
				return;
			m_label = _value;

			try
			{
				using ( Graphics g = this.CreateGraphics() )
				{
					m_label_width = (int) g.MeasureString( m_label, this.Font ).Width;
				}
				this.Size = new Size( m_label_width + m_value_width + m_button_width, this.Height );
			}
			catch( Exception e ) { System.Console.Error.WriteLine( e ); }

			Invalidate();
		}
		// ------------------------------------------------------------------
		public int get_label_width()
		{
			return m_label_width;
		}
		// ------------------------------------------------------------------
		public void set_label_width( int _value )
		{
			// Stores the width and resizes in one step; unlike set_label this resets the height to
			// 30.
			this.Size = new Size( (m_label_width = _value) + m_value_width + m_button_width, 30 );
		}
		// ------------------------------------------------------------------
		public int get_value_width()
		{
			return m_value_width;
		}
		// ------------------------------------------------------------------
		public void set_value_width( int _value )
		{
			this.Size = new Size( m_label_width + (m_value_width = _value) + m_button_width, 30 );
		}
		// ------------------------------------------------------------------
		public Rectangle get_label_rect()
		{
			// Label area starts 3 pixels in and is 6 wider than the text. Example: label width 40
			// gives X 3, width 46, Right 49.
			return new Rectangle( this.ClientRectangle.X + 3, this.ClientRectangle.Y, m_label_width + 6, this.ClientRectangle.Height );
		}
		// ------------------------------------------------------------------
		public Rectangle get_value_rect()
		{
			// Swatch hugs the right edge with a 3-pixel margin. Example: client width 240 and
			// value width 50 give X 187, width 53.
			return new Rectangle( this.ClientRectangle.Width-m_value_width-3, this.ClientRectangle.Y, m_value_width + 3, this.ClientRectangle.Height );
		}
		// ------------------------------------------------------------------
		public Rectangle get_button_rect()
		{
			// Gradient fills the space between label and swatch with a 10-pixel gap on each side.
			// Example with the numbers above: X 59, width 187 - 49 - 20 = 118.
			return new Rectangle( get_label_rect().Right + 10, this.ClientRectangle.Y, get_value_rect().Left - get_label_rect().Right - 20, this.ClientRectangle.Height );
		}
		// ------------------------------------------------------------------
		private void InitializeComponent(){
			this.Name = "ColorBar";
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.MouseEnter += new System.EventHandler(this.OnMouseEnter);
			this.MouseLeave += new System.EventHandler(this.OnMouseLeave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
			this.AllowDrop = true;
		}

		/// <summary>
		/// Standard HSV to RGB: hue in degrees picks one of six 60-degree sectors, f is the
		/// position within it, and p, q, t are the low, falling and rising channels; saturation and
		/// value run 0 to 1. Example: hue 120, s 1, v 1 gives hi 2, f 0, p 0, t 0, so (0, 255, 0).
		/// A hue outside 0 to under 360 matches no case and yields black, so callers clamp hue to
		/// 359.
		/// </summary>
		public static Color colorFromHSV( double hue, double saturation, double value )
		{
			int hi		  = (int) Math.Floor( hue = hue/60.0 );
			double f	   = hue - (int) Math.Floor( hue );
			double p		 = value * (1 - saturation);
			double q		 = value * (1 - f*saturation);
			double t		 = value * (1 - (1 - f) * saturation );
			double red = 0, green = 0, blue = 0;
			switch( hi )
			{
				case 0: red = value; green = t; blue = p; break;
				case 1: red = q; green = value; blue = p; break;
				case 2: red = p; green = value; blue = t; break;
				case 3: red = p; green = q; blue = value; break;
				case 4: red = t; green = p; blue = value; break;
				case 5: red = value; green = p; blue = q; break;
			}
			return Color.FromArgb( (int) (red*255), (int) (green*255), (int) (blue*255) );
		}

		/// <summary>
		/// Builds the shared gradient once for all instances; each column is one hue degree, 0 to
		/// 359.
		/// </summary>
		protected void CreateImage()
		{
			try 
			{
				if ( m_image != null )	return;
				if ( (m_image = new Bitmap( 360, 64, System.Drawing.Imaging.PixelFormat.Format24bppRgb )) == null )
					return;

				for ( int hue = 0; hue < m_image.Width; hue++ )
				{
					// Top half: row j has saturation j/32 at full value, so the first row is white
					// and saturation rises toward the middle.
					for ( int j = 0; j < m_image.Height/2; j++ )
						m_image.SetPixel( hue, j, colorFromHSV( (double) hue, j/32.0, 1.0 ) );
					// Bottom half is filled from the last row upward at full saturation with value
					// j/32, so the bottom row is black and brightness rises toward the middle
					// where it meets the pure hue.
					for ( int j = 0; j < m_image.Height/2; j++ )
						m_image.SetPixel( hue, m_image.Height-1-j, colorFromHSV( (double) hue, 1.0, j/32.0 ) );
				}
			}
			catch ( Exception e ) { System.Console.WriteLine( e ); }
		}

		/// <summary>
		/// Static, so every ColorBar draws the same bitmap and CreateImage builds it only once.
		/// </summary>
		private static Bitmap m_image = null;

		/// <summary>
		/// Loaded from an embedded resource when the class is first used; set as the cursor on each
		/// mouse move over the control.
		/// </summary>
		public static Cursor cursorColorPick   = new Cursor( Assembly.GetExecutingAssembly().GetManifestResourceStream( "V.Forms.Images.ColorPick.cur"   ) );

		// ------------------------------------------------------------------
		protected override void OnPaint( PaintEventArgs e )
		{
			// A clip rectangle exactly equal to the swatch, as produced by
			// Invalidate(get_value_rect()) in Update, repaints only the value; anything else
			// redraws background and label first.
			if ( !e.ClipRectangle.Equals( get_value_rect() ) )
				DrawBackground( e );
			DrawValue( e );
		}
		// ------------------------------------------------------------------
		protected void DrawBackground( PaintEventArgs e )
		{
			try {
				// Hover swaps both fill and border; otherwise the border matches BackColor and
				// does not show.
				using ( Brush b = new SolidBrush( m_mouse_over ? Colors.MouseOverActiveColor : this.BackColor ) )
					e.Graphics.FillRectangle( b, this.ClientRectangle );
				using ( Pen p = new Pen( m_mouse_over ? Colors.MouseOverBorderColor : this.BackColor ) )
					e.Graphics.DrawRectangle( p, this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Width-1, this.ClientRectangle.Height-1 );
				if ( this.Focused )
					ControlPaint.DrawFocusRectangle( e.Graphics, ClientRectangle, SystemColors.ControlText, Colors.BackColor ); 
				using ( StringFormat f = new StringFormat() ) {
					f.LineAlignment = StringAlignment.Center;
					f.Alignment		= StringAlignment.Near;
					f.Trimming		= StringTrimming.Character;
					f.FormatFlags	= StringFormatFlags.NoWrap;
					// Label is vertically centred, kept on one line and cut at a character if its
					// rectangle is too narrow.
					e.Graphics.DrawString( m_label, Font, SystemBrushes.ControlText, get_label_rect(), f );
				}
			}
			catch( Exception x ) { System.Console.Error.WriteLine(x); }
		}
		// ------------------------------------------------------------------
		protected void DrawValue( PaintEventArgs e )
		{
			try
			{
				// The gradient is stretched into the button rectangle inset 2 pixels top and
				// bottom, then the swatch beside it is filled with m_color.
				if ( m_image != null )
					e.Graphics.DrawImage( m_image, get_button_rect().X, get_button_rect().Y+2, get_button_rect().Width, get_button_rect().Height-4 );
				using ( Brush b = new SolidBrush( m_color ) )
					e.Graphics.FillRectangle( b, get_value_rect().X, get_value_rect().Y+2, get_value_rect().Width-2, get_value_rect().Height-4 );
				using ( Pen p = new Pen( SystemColors.MenuText, 1 ) ) {
					e.Graphics.DrawRectangle( p, get_button_rect().X, get_button_rect().Y+2, get_button_rect().Width, get_button_rect().Height-4 );
					e.Graphics.DrawRectangle( p, get_value_rect().X, get_value_rect().Y+2, get_value_rect().Width-2, get_value_rect().Height-4 );
				}
			}
			catch( Exception x ) { System.Console.Error.WriteLine(x); }
		}
		// ------------------------------------------------------------------
		private void OnGetFocus( object sender, System.EventArgs e )    { Invalidate(); }
		// ------------------------------------------------------------------
		private void OnLostFocus( object sender, System.EventArgs e )   { Invalidate(); }
		// ------------------------------------------------------------------
		private void OnMouseDown( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			// While the clipboard control's entered flag is set, only events it hands back as
			// VMouseEventArgs are handled. Each handled press is forwarded with X measured from
			// the label's right edge.
			if ( ClipboardControl.cbcontrol().entered && !(e is ClipboardControl.VMouseEventArgs) )
				return;
			ClipboardControl.cbcontrol().event_MouseDown( this, new MouseEventArgs( e.Button, e.Clicks, e.X - get_label_rect().Right, e.Y, e.Delta ) );

			if ( !this.Focused )
				this.Focus();
			// Remembered so later moves keep picking only when the drag began on the gradient.
			m_within_button = get_button_rect().Contains( e.X, e.Y );
			if ( ((int)e.Button & (int)MouseButtons.Left) != 0 && m_within_button) {
				// Maps the point to match the gradient: X gives hue 0 to 359 across the width, the
				// upper half ramps saturation 0 to 1 from the top, the lower half ramps value from
				// 1 down to 0 at the bottom. Example: height 30 and Y 7.5 below the top give
				// saturation 0.5 and value 22.5 * 2 / 30 = 1.5, clamped to 1.
				m_color = colorFromHSV(  Math.Min( Math.Max( (e.X - get_button_rect().Left) * 360.0 / get_button_rect().Width, 0.0 ), 359.0 ),
										 Math.Min( Math.Max( (e.Y - get_button_rect().Top ) *   2.0 / get_button_rect().Height,  0.0 ), 1.0 ),
										 Math.Min( Math.Max( (get_button_rect().Bottom - e.Y) * 2.0 / get_button_rect().Height,  0.0 ), 1.0 ) 
										);
				// Writes the color to the bound property, raises both events and repaints the
				// swatch at once.
				Update( true, true );
			}
		}
		// ------------------------------------------------------------------
		private void OnMouseMove( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			if ( ClipboardControl.cbcontrol().entered && !(e is ClipboardControl.VMouseEventArgs) )
				return;
			ClipboardControl.cbcontrol().event_MouseMove( this, new MouseEventArgs( e.Button, e.Clicks, e.X - get_label_rect().Right, e.Y, e.Delta ) );

			this.Cursor = cursorColorPick;
			if ( ((int)e.Button & (int)MouseButtons.Left) != 0 && m_within_button ) {
				// Inside the control the gradient mapping is reused; once the drag leaves the
				// control the color is sampled from the screen at that point instead.
				if ( ClientRectangle.Contains( e.X, e.Y ) ) {
					m_color = colorFromHSV(  Math.Min( Math.Max( (e.X - get_button_rect().Left) * 360.0 / get_button_rect().Width, 0.0 ), 359.0 ),
											 Math.Min( Math.Max( (e.Y - get_button_rect().Top ) *   2.0 / get_button_rect().Height,  0.0 ), 1.0   ),
											 Math.Min( Math.Max( (get_button_rect().Bottom - e.Y) * 2.0 / get_button_rect().Height,  0.0 ), 1.0   ) 
										);
				} else {
					Point p = PointToScreen( new Point(e.X, e.Y) );
					int code = shell.Window.PickColor( p.X, p.Y );
					// The returned code is unpacked low byte first as red, then green, then blue.
					m_color = Color.FromArgb( (int)code & 0xff, ((int)code >>  8) & 0xff, ((int)code >> 16) & 0xff );
				}
				Update( true, true );
			}
		}
		// ------------------------------------------------------------------
		private void OnMouseEnter( object sender, System.EventArgs e )
		{
			m_mouse_over = true;
			Invalidate();
		}
		// ------------------------------------------------------------------
		private void OnMouseLeave( object sender, System.EventArgs e )
		{
			m_mouse_over = false;
			Invalidate();
		}
		// ------------------------------------------------------------------
		private void OnDragOver( object sender, System.Windows.Forms.DragEventArgs e )
		{
			// Drag-over is only forwarded, with the same X shift as mouse events; no drop effect
			// is set here.
			ClipboardControl.cbcontrol().event_DragOver( this, new DragEventArgs( e.Data, e.KeyState, e.X - get_label_rect().Right, e.Y, e.AllowedEffect, e.Effect ) );
		}
		// ------------------------------------------------------------------
		public void Update( bool set, bool update ) {
			// set true pushes m_color into the named property and raises ValueChanged then
			// ValueFinished; set false pulls the property into m_color and returns early if
			// unchanged. Either way only the swatch is invalidated, and update makes that repaint
			// happen now through Control.Update(). A null object does nothing; reflection or cast
			// failures go to the error stream.
			try {
				if ( m_object != null ) {
					if ( set ) {
						m_object.GetType().InvokeMember( m_property, System.Reflection.BindingFlags.SetProperty, null, m_object, new object [] {m_color} );
						NotifyValueChanged();
						NotifyValueFinished();
					} else {
						// The property must return a Color; anything else fails the cast and is
						// logged.
						Color color = (Color) m_object.GetType().InvokeMember( m_property, System.Reflection.BindingFlags.GetProperty, null, m_object, null );
						if ( m_color == color )
							return;
						m_color = color;
					}
					Invalidate( get_value_rect() );
					if ( update )
						{ Update(); }
				}
			}
			catch ( Exception e ) 
				{ Console.Error.WriteLine( e );}
		}
		// ------------------------------------------------------------------
		#region Implementation of IClipboard
		public void VHandleEvent( ClipboardControl.ActionType action, EventArgs args )
		{
			// X is shifted back by the label's right edge, undoing the shift applied when the
			// event was forwarded, then sent to the same handlers; as a VMouseEventArgs it passes
			// their entered check.
			if ( args is ClipboardControl.VMouseEventArgs ) 
			{
				ClipboardControl.VMouseEventArgs ev = args as ClipboardControl.VMouseEventArgs;
				ev = new ClipboardControl.VMouseEventArgs( (MouseButtons) ev.Button, ev.Clicks, ev.X + this.get_label_rect().Right, ev.Y,
					ev.Delta, ev.ctrl, ev.alt, ev.shift, ev.param ); 
				switch( action ) {
					case ClipboardControl.ActionType.MouseDown:  this.OnMouseDown( (object) this, (MouseEventArgs) ev);  break;
					case ClipboardControl.ActionType.MouseMove:  this.OnMouseMove( (object) this, (MouseEventArgs) ev);	 break;
					// Drag-over only shows the no-drop cursor.
					case ClipboardControl.ActionType.DragOver:   this.Cursor = System.Windows.Forms.Cursors.No;            break;
					case ClipboardControl.ActionType.MouseUp:    break;
				}
				// Moves the system pointer to the event's point so it follows the handed-back
				// event.
				if ( ev != null )
					Cursor.Position = this.PointToScreen( new Point(ev.X, ev.Y) );
			}
		}
		#endregion
		// ------------------------------------------------------------------
	}
}
