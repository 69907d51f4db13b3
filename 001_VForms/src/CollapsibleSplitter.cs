using System;
using System.Windows.Forms;
using System.Drawing;

namespace V.Forms
{
	#region CollapsibleSplitter
	public class CollapsibleSplitter : Splitter
	{
		#region public types
		public class SplitterSwitchButton	: System.Windows.Forms.Form
		{
			protected bool	m_bMouseOverForm = false;
			protected bool	m_bRightSwitch = false;
			protected Timer	m_hideTimer = new Timer();
 
			public SplitterSwitchButton()
			{
				InitializeComponents();

				//
				//	Round the splitter close button
				//
				try
				{
					using( System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath()) 
					{
						// The ellipse uses the 32x32 size set in InitializeComponents, so that
						// call has to come first.
						path.AddEllipse(0, 0, this.Width, this.Height);
						this.Region = new Region(path);
					}
				}
				catch( Exception exc )
				{
					Console.Error.WriteLine( exc );
				}
			}
			private void InitializeComponents()
			{
				this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
				this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
				this.BackColor = System.Drawing.SystemColors.ControlDark;
				this.MinimumSize = new System.Drawing.Size(1, 1);
				this.Size = new System.Drawing.Size(32, 32);
				this.Opacity = 0.8;
				this.Name = "SplitterSwitchBtn";
				this.ControlBox = false;
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.ShowInTaskbar = false;
				this.TopMost = true;
				m_hideTimer.Enabled = false;
				// The button hides 2 s after it is shown or after the mouse leaves. Entering the
				// button stops the timer.
				m_hideTimer.Interval = 2000;
				m_hideTimer.Tick += new System.EventHandler(OnTimerElapsed);
			}
			protected override void OnPaint( PaintEventArgs e )
			{
				try
				{
					// On a 32 px button with the right switch set, the points are (12,4), (25,16)
					// and (12,27), an arrow pointing right.
					Point[] abpt = { 
									   new Point(this.Width*(m_bRightSwitch ? 2 : 3)/5,this.Height/7),
									   new Point(this.Width*(m_bRightSwitch ? 4 : 1)/5,this.Height/2),
									   new Point(this.Width*(m_bRightSwitch ? 2 : 3)/5,this.Height*6/7)
								   };
									
					e.Graphics.FillEllipse( m_bMouseOverForm ? SystemBrushes.ControlLightLight : SystemBrushes.Control, 
											1, 
											1, 
											this.Width - 2, 
											this.Height - 2);
					e.Graphics.FillPolygon( m_bMouseOverForm ? SystemBrushes.ControlDarkDark : SystemBrushes.ControlDark, 
											abpt,
											System.Drawing.Drawing2D.FillMode.Winding);
				}
				catch( Exception exc )
				{
					Console.Error.WriteLine( exc );
				}
			}
			protected override void OnMouseEnter(EventArgs e)
			{
				m_hideTimer.Enabled = false;
				base.OnMouseEnter (e);
				m_bMouseOverForm = true;
				Invalidate();
			}
			protected override void OnMouseLeave(EventArgs e)
			{
				base.OnMouseLeave (e);
				m_bMouseOverForm = false;
				Invalidate();
				m_hideTimer.Enabled = true;
			}
			public void Show( System.Drawing.Point p, bool bRightSwitch )
			{
				// Only X is clamped at 0, so the button never starts left of the screen edge. Y
				// can still go negative.
				Location = new System.Drawing.Point(Math.Max(p.X-Width/2, 0), p.Y-Height/2);
				m_bRightSwitch = bRightSwitch;
				m_hideTimer.Enabled = true;
				base.Show();
			}
			private void OnTimerElapsed(object sender, System.EventArgs e)
			{
				m_hideTimer.Enabled = false;
				Hide();
			}
		}
		#endregion
		#region protected fields
		protected SplitterSwitchButton m_switchBtnForm = new SplitterSwitchButton();
		protected bool	m_mouseOverMarker	= false;
		protected int	m_lastPaneWidth		= 0;
		#endregion
		#region public constructor
		//
		//	constructor
		//
        public CollapsibleSplitter() : base()
        {
            //
            //  Style the currrent control
            //
            SetStyle( ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);

			//
			//	Handle Window Events.
			//
			m_switchBtnForm.MouseDown += new MouseEventHandler( OnCollapserMouseDown );
		}
		#endregion
		#region protected methods
		protected override void OnPaint( PaintEventArgs e )
		{
		    try
		    {
                //  clear splitter area
                e.Graphics.FillRectangle( System.Drawing.SystemBrushes.Control, e.ClipRectangle);

                //  Highlight
                e.Graphics.DrawLine(	System.Drawing.SystemPens.ControlLightLight, 
									    (m_lastPaneWidth!=0?Size.Width-1:Size.Width/2),
									    0,
									    (m_lastPaneWidth!=0?Size.Width-1:Size.Width/2),
									    Size.Height);

				//  Draw closed buttons
				if( m_lastPaneWidth == 0 )
				{
					e.Graphics.FillRectangle(	System.Drawing.SystemBrushes.Control, 
												0,
												Size.Height/2-10,
												Size.Width,
												20);
				}
												
				// The arrow points left while the pane is open and right while it is collapsed,
				// with a 2 px offset from the centre.
				Point[] abpt = { 
							       new Point((Size.Width/2)+(m_lastPaneWidth==0?2:-2),Size.Height/2+4),
							       new Point((Size.Width/2)+(m_lastPaneWidth==0?-2:2),Size.Height/2),
							       new Point((Size.Width/2)+(m_lastPaneWidth==0?2:-2),Size.Height/2-4)
							   };
									
				e.Graphics.FillPolygon( m_mouseOverMarker ? SystemBrushes.ControlLightLight : SystemBrushes.ControlDark, 
										abpt,
										System.Drawing.Drawing2D.FillMode.Winding);

		    }
		    catch( Exception exc ) 
		    {
			    Console.Error.WriteLine( exc );
		    }
        }
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if( !this.Enabled )
			{
				return;
			}

			try
			{
				//
				//	Mouse Over
				//
				if( !this.Capture )
				{
					// The hot zone is 10 px above and below the vertical centre, the same 20 px
					// band painted as the button.
					bool	bMouseOver = e.Y >= Size.Height/2-10 && e.Y <= Size.Height/2+10;

					if( m_mouseOverMarker != bMouseOver )
					{
						m_mouseOverMarker = bMouseOver;
						Invalidate();
					}

					this.Cursor	= m_mouseOverMarker || m_lastPaneWidth != 0 ? Cursors.Arrow : Cursors.VSplit;

					// The button is only shown while this splitter's form is active.
					if( m_switchBtnForm != null && TopLevelControl == Form.ActiveForm )
					{
						bool	bVisibility = m_switchBtnForm.Visible;
				 
						m_switchBtnForm.Show( PointToScreen( new Point(Size.Width/2,Size.Height/2)), m_lastPaneWidth != 0);
						// Showing the floating form can take focus, so focus goes back to the
						// top-level form when the button first appears.
						if( !bVisibility && TopLevelControl != null )
						{
							TopLevelControl.Focus();
						}
					}
				}
				//
				//	Dragging the splitter bar
				//
				else
				{
					base.OnMouseMove (e);
				}
			}
			catch( Exception exc ) 
			{
				Console.Error.WriteLine( exc );
			}
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			if( !this.Enabled )
			{
				return;
			}

			if( m_mouseOverMarker )
			{
				m_mouseOverMarker = false;
				Invalidate();
			}

			base.OnMouseLeave (e);
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if( !this.Enabled )
			{
				return;
			}

			try
			{
				//	Pane Toggler
				if( m_mouseOverMarker )
				{
					if( Parent != null && Parent.Controls != null )
					{
						int		nCtrlIndex = Parent.Controls.IndexOf(this);
						if( nCtrlIndex > -1 && ++nCtrlIndex < Parent.Controls.Count )
						{
							int		nCtrlWidth = Parent.Controls[nCtrlIndex].Width;
							// m_lastPaneWidth is 0 while the pane is open and holds the width to
							// restore while it is collapsed. The click swaps it with the width of
							// the next control in Parent.Controls. A 200 px pane becomes 0 with
							// 200 stored, and the next click restores 200 and stores 0.
							Parent.Controls[nCtrlIndex].Width = m_lastPaneWidth;
							m_lastPaneWidth = nCtrlWidth;
						}
					}
				}
				//	Default MoveSplit
				else if( m_lastPaneWidth == 0 )
				{
					base.OnMouseDown (e);
				}	

				//
				//	Hide the Switcher Form
				//
				if( m_switchBtnForm != null && m_switchBtnForm.Visible )
				{
					m_switchBtnForm.Hide();
				}
			}
			catch( Exception exc ) 
			{
				Console.Error.WriteLine( exc );
			}
		}
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
			Invalidate();
			// After a resize the floating button's screen position is stale, so it is hidden.
			if( m_switchBtnForm != null && m_switchBtnForm.Visible )
			{
				m_switchBtnForm.Hide();
			}
		}
		#endregion
		#region private methods
		//
		//	Private event handler(s)
		//
		private void OnCollapserMouseDown( object sender, MouseEventArgs e )
		{
			// The marker flag must be set first, so that OnMouseDown(null) takes the toggle branch
			// and never hands the null args to the base class.
			m_mouseOverMarker = true;
			OnMouseDown(null);
		}
		#endregion
	}
	#endregion
}
