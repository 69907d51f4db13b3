using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace V.Forms
{
	public class Button : System.Windows.Forms.Button, Teacher.VIPerformAction
	{
		#region "Static Members"
		protected static ImageList m_controlImages;

		static Button()
		{
			// Create Control image list...
			Bitmap controlImageBitmap = new Bitmap( Assembly.GetExecutingAssembly().GetManifestResourceStream("V.Forms.Images.ControlImages.bmp") );
			m_controlImages = new ImageList();
			m_controlImages.ImageSize = new Size( controlImageBitmap.Height, controlImageBitmap.Height );
			if( !Image.IsAlphaPixelFormat( controlImageBitmap.PixelFormat ) )
				m_controlImages.TransparentColor = controlImageBitmap.GetPixel( 0, 0 );
			m_controlImages.Images.AddStrip( controlImageBitmap );
		}
		#endregion

		#region "Constructors"

		public Button() : base()
		{
		}

		#endregion

		#region "Properties"

		[ Browsable( true ) ]
		public new Image Image
		{
			set
			{
				if( base.Image == value )
					return;

				base.Image = value;
                if (base.Image != null && !Image.IsAlphaPixelFormat(base.Image.PixelFormat))
                {
                    Bitmap b = new Bitmap(base.Image);
                    b.MakeTransparent(b.GetPixel(0, 0));
                    base.Image = b;
                }
            }

			get
			{
				return( base.Image );
			}
 		}

		private bool m_drawBorder = false;
		[ Browsable( true ) ]
		[ Category( "Appearance" ) ]
		public bool DrawBorder
		{
			get
			{
				return( m_drawBorder );
			}
			set
			{
				if( m_drawBorder == value )
					return;

				m_drawBorder = value;
				Invalidate();
			}
		}

		private bool m_dropDownButton = false;
		[ Browsable( true ) ]
		[ Category( "Appearance" ) ]
		public bool DropDownButton
		{
			get
			{
				return( m_dropDownButton );
			}
			set
			{
				if( m_dropDownButton == value )
					return;

				m_dropDownButton = value;
				Invalidate();
			}
		}

		[ Browsable( false ) ]
		public static int DropDownButtonWidth
		{
			get
			{
				return( m_controlImages.ImageSize.Width );
			}
		}

		private bool m_dropDownPushed = false;
        public event EventHandler DropDownClick;
        public void OnDropDownClick()
        {
            if (DropDownClick != null)
                DropDownClick(this, EventArgs.Empty);
        }
        [Browsable( false ) ]
		public bool DropDownPushed
		{
			get
			{
				return( m_dropDownPushed );
			}
			set
			{
				if( m_dropDownPushed == value )
					return;

				m_dropDownPushed = value;
				Invalidate();

				if( m_dropDownPushed )
					OnDropDownClick();
			}
		}

		private bool m_checked = false;
        public event EventHandler CheckedChanged;
        public void OnCheckedChanged()
        {
            if (CheckedChanged != null)
                CheckedChanged( this, EventArgs.Empty );
        }
        [ Browsable( true ) ]
		[ Category( "Appearance" ) ]
		public bool Checked
		{
			get { return( m_checked ); }
			set 
			{
				if( m_checked == value )
					return;

				m_checked = value;
				Invalidate();

				OnCheckedChanged();
			}
		}

		private bool m_autoCheck = false;
		[ Category( "Behavior" ), Browsable( true ) ]
		public bool AutoCheck
		{
			get
			{
				return( m_autoCheck );
			}
			set
			{
				if( m_autoCheck == value )
					return;

				m_autoCheck = value;
				Invalidate();
			}
		}

		private bool m_hover = false;
		[ Browsable( false ) ]
		protected bool Hover
		{
			get
			{
				return( m_hover );
			}
			set
			{
				if( m_hover == value )
					return;

				m_hover = value;
				Invalidate();
			}
		}
		#endregion

		#region "Overriden Functions"

		protected override void OnPaint( System.Windows.Forms.PaintEventArgs e )
		{
			if( FlatStyle != FlatStyle.Standard )
			{
				base.OnPaint( e );
				return;
			}

			try
			{
				Image image = ( Image != null ) ? Image : ( ( ImageList != null && ImageIndex > -1 ) ? ImageList.Images[ ImageIndex ] : null );

				int clientRightX = Width;

				Rectangle dropDownRect = new Rectangle( clientRightX - m_controlImages.ImageSize.Width, 0, Math.Max( m_controlImages.ImageSize.Width - 1, 0 ), Math.Max( Height - 1, 0 ) );
				Rectangle imageRect = new Rectangle( 0, 0, Math.Max( Width - ( DropDownButton ? m_controlImages.ImageSize.Width : 0 ), 0 ), Height );
				Rectangle renderRect = ( image != null ) ? imageRect : Rectangle.Empty;

				if( image != null && image.Width > 0 && image.Height > 0 )
				{
					float imageRectRatio = ((float) imageRect.Width / (float) imageRect.Height );
					float imageRatio = ((float) image.Width / (float) image.Height );

					if( imageRectRatio > imageRatio )
					{
						renderRect.Width = (int) (imageRect.Height * imageRatio);
						renderRect.X = ( imageRect.Width - renderRect.Width ) / 2;
					}
					else
					{
						renderRect.Height = (int) ( imageRect.Width / imageRatio );
						renderRect.Y = ( imageRect.Height - renderRect.Height ) / 2;
					}
				}

				switch( ImageAlign )
				{
					case ContentAlignment.TopLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.BottomLeft:
						renderRect.X = 0;
						break;
					case ContentAlignment.TopRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.BottomRight:
						renderRect.X = Width - ( ( image != null ) ? image.Width : 0 ) - ( DropDownButton ? dropDownRect.Width : 0 );
						break;
				}
				switch( ImageAlign )
				{
					case ContentAlignment.TopLeft:
					case ContentAlignment.TopCenter:
					case ContentAlignment.TopRight:
						renderRect.Y = 0;
						break;
					case ContentAlignment.BottomLeft:
					case ContentAlignment.BottomCenter:
					case ContentAlignment.BottomRight:
						renderRect.Y = Height - ( ( image != null ) ? image.Height : 0 );
						break;
				}

				using( Brush b = new SolidBrush( ( !Enabled ) ? BackColor : ( DropDownPushed || Capture ) ? ControlColors.selectedFill : ( Hover ) ? ControlColors.hotLightFill : BackColor ) )
					e.Graphics.FillRectangle( b, ClientRectangle );

				if( DrawBorder )
					ControlPaint.DrawBorder3D( e.Graphics, ClientRectangle, Border3DStyle.RaisedInner, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom );

				using( StringFormat sf = new StringFormat() )
				{
					switch( TextAlign )
					{
						case ContentAlignment.TopLeft:
						case ContentAlignment.MiddleLeft:
						case ContentAlignment.BottomLeft:
							sf.Alignment = StringAlignment.Near;
							break;
						case ContentAlignment.TopRight:
						case ContentAlignment.MiddleRight:
						case ContentAlignment.BottomRight:
							sf.Alignment = StringAlignment.Far;
							break;
						default:
							sf.Alignment = StringAlignment.Center;
							break;
					}
					switch( TextAlign )
					{
						case ContentAlignment.TopLeft:
						case ContentAlignment.TopCenter:
						case ContentAlignment.TopRight:
							sf.LineAlignment = StringAlignment.Near;
							break;
						case ContentAlignment.BottomLeft:
						case ContentAlignment.BottomCenter:
						case ContentAlignment.BottomRight:
							sf.LineAlignment = StringAlignment.Far;
							break;
						default:
							sf.LineAlignment = StringAlignment.Center;
							break;
					}
					sf.Trimming = StringTrimming.EllipsisCharacter;
					sf.FormatFlags = StringFormatFlags.NoWrap;

					if( !Enabled )
					{
						e.Graphics.DrawString( Text, Font, SystemBrushes.FromSystemColor( SystemColors.GrayText ), imageRect, sf );

						if( image != null )
						{
							using( ImageAttributes ia = new ImageAttributes() )
							{
								ColorMatrix colorMatrix = new ColorMatrix();

								colorMatrix.Matrix00 = colorMatrix.Matrix01 = colorMatrix.Matrix02 = 0.3f;
								colorMatrix.Matrix10 = colorMatrix.Matrix11 = colorMatrix.Matrix12 = 0.59f;
								colorMatrix.Matrix20 = colorMatrix.Matrix21 = colorMatrix.Matrix22 = 0.11f;
								colorMatrix.Matrix33 = 0.25f;

								ia.SetColorMatrix( colorMatrix );

								e.Graphics.DrawImage( image, renderRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ia );
							}
						}

						if( DropDownButton )
							ControlPaint.DrawImageDisabled( e.Graphics, m_controlImages.Images[ 0 ], ( dropDownRect.Width - m_controlImages.ImageSize.Width ) / 2 + dropDownRect.X, ( dropDownRect.Height - m_controlImages.ImageSize.Height ) / 2 + dropDownRect.Y, Color.Transparent );

						return;
					}

					if( Hover || Checked || DropDownPushed )
					{
						using( Pen p = new Pen( ( DropDownPushed || ( Checked && !Hover ) ) ? ControlColors.selectedDraw : ControlColors.hotLightDraw ) )
						{
							e.Graphics.DrawRectangle( p, 0, 0, Math.Max( Width - 1, 0 ), Math.Max( Height - 1, 0 ) );

							if( DropDownButton && !DropDownPushed && !Checked )
								e.Graphics.DrawRectangle( p, dropDownRect );
						}
					}

					using( SolidBrush brush = new SolidBrush( ForeColor ) )
						e.Graphics.DrawString( Text, Font, brush, imageRect, sf );

					if( image != null )
					{
						using( ImageAttributes ia = new ImageAttributes() )
						{
							ColorMatrix colorMatrix = new ColorMatrix();

							colorMatrix.Matrix00 = colorMatrix.Matrix01 = colorMatrix.Matrix02 = 0.3f;
							colorMatrix.Matrix10 = colorMatrix.Matrix11 = colorMatrix.Matrix12 = 0.59f;
							colorMatrix.Matrix20 = colorMatrix.Matrix21 = colorMatrix.Matrix22 = 0.11f;
							colorMatrix.Matrix33 = 0.50f;

							ia.SetColorMatrix( colorMatrix );

							if( Hover )
							{
								renderRect.Offset( 1, 1 );
								e.Graphics.DrawImage( image, renderRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ia );
								renderRect.Offset( -2, -2 );
							}

							colorMatrix.Matrix33 = 0.75f;
							ia.SetColorMatrix( colorMatrix );

							e.Graphics.DrawImage( image, renderRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ( Hover || Checked ) ? null : ia );
						}
					}

					if( DropDownButton )
						e.Graphics.DrawImageUnscaled( m_controlImages.Images[ 0 ], ( dropDownRect.Width - m_controlImages.ImageSize.Width ) / 2 + dropDownRect.X, ( dropDownRect.Height - m_controlImages.ImageSize.Height ) / 2 + dropDownRect.Y );
				}
			}
			catch( Exception ex )
			{
				Console.Error.WriteLine( ex );
			}
		}

		protected override void OnMouseEnter( EventArgs eventargs )
		{
			if( FlatStyle == FlatStyle.Standard )
			{
				Hover = true;
			}
			base.OnMouseEnter( eventargs );
		}

		protected override void OnMouseLeave( EventArgs eventargs )
		{
			base.OnMouseLeave( eventargs );

			if( FlatStyle == FlatStyle.Standard )
			{
				Hover = false;
			}
		}

		protected override void OnMouseDown( MouseEventArgs mevent )
		{
            if (Teacher.teacherGlobal.playerActive && !(mevent is Teacher.MouseEventArgs)) return;

            Teacher.teacherGlobal.OnMouseDown( this, mevent );
			base.OnMouseDown( mevent );

			try
			{
                if (FlatStyle == FlatStyle.Standard)
                {
                    Rectangle dropDownRect = new Rectangle(Width - m_controlImages.ImageSize.Width, 0, Math.Max(m_controlImages.ImageSize.Width - 1, 0), Math.Max(Height - 1, 0));

                    if (DropDownButton && dropDownRect.Contains(mevent.X, mevent.Y))
                        DropDownPushed = true;
                    else if (AutoCheck)
                        Checked = !Checked;
                }
			}
			catch( Exception e )
			{
				Console.Error.WriteLine( e );
			}
		}

		protected override void OnMouseUp( MouseEventArgs mevent )
		{
            if (Teacher.teacherGlobal.playerActive && !(mevent is Teacher.MouseEventArgs)) return;

            Teacher.teacherGlobal.OnMouseUp( this, mevent );
			base.OnMouseUp( mevent );

            if (FlatStyle == FlatStyle.Standard)
                DropDownPushed = false;

            Invalidate();
		}

		protected override void OnMouseMove( MouseEventArgs mevent )
		{
            if (Teacher.teacherGlobal.playerActive && !(mevent is Teacher.MouseEventArgs)) return;

            Teacher.teacherGlobal.OnMouseMove( this, mevent );
			Cursor = Cursors.Default;
			base.OnMouseMove( mevent );
		}

		protected override void OnDragOver( DragEventArgs drgevent )
		{
			Teacher.teacherGlobal.OnDragOver( this, drgevent );
			base.OnDragOver( drgevent );
		}

		#endregion

		#region IPerformAction Members

        public void Perform(Teacher.ActionType actionType, EventArgs e)
        {
            if (e is MouseEventArgs)
            {
                MouseEventArgs mea = e as MouseEventArgs;

                switch (actionType)
                {
                    case Teacher.ActionType.MouseDown:
                        Focus();
                        OnMouseDown(mea);
                        PerformClick();
                        break;
                    case Teacher.ActionType.MouseUp:
                        OnMouseUp(mea);
                        break;
                    case Teacher.ActionType.MouseMove:
                        OnMouseMove(mea);
                        break;
                    case Teacher.ActionType.DragOver:
                        Cursor = Cursors.No;
                        break;
                }

                if( mea != null )
                    Cursor.Position = this.PointToScreen(new Point(mea.X, mea.Y));
            }
        }

		#endregion
	}
}
