/*
 * Prints a diagram control onto a single page, and provides a dialog that shows a symbol's
 * properties and sends a test request when confirmed. PrintDiagramDocument splits the page's
 * margin bounds into a header, a left scale-line strip, a view area, a footer and a bottom band of
 * dendrogram lines. It then lets the control's footer, scale line and the control itself draw into
 * clipped regions. RequestToTestForm binds a property grid to the symbol's property object. When
 * it closes with OK it calls SendRequest, and a failure keeps the dialog open.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using V.Lang;

namespace V.Forms
{
	#region PrintDiagramDocument
	public class PrintDiagramDocument : PrintDocument
	{
		//
		//	Field(s)
		//
		DiagramControl	        m_control       = null;

		//
		//	Constructor
		//
		public PrintDiagramDocument( DiagramControl control )
		{
			if( (m_control = control) == null )
			{
				throw new ArgumentNullException( "diagramControl", "diagramControl argument in PrintDiagramDocument constructor is null" );
			}
            // Every document starts from the shared PrintSettings.pageSettings rather than the
            // printer's defaults.
            DefaultPageSettings = PrintSettings.pageSettings;
		}

		//
		//	Method(s)
		//
		public void OnPrintPageEx(PrintPageEventArgs e)
		{
			// OnPrintPage is protected, so this lets outside code render a page with its own event
			// arguments.
			OnPrintPage(e);
		}

		protected override void OnPrintPage(PrintPageEventArgs e)
		{
			base.OnPrintPage (e);
			try
			{
				//
				//	Print Pages Area : header, scaleline, view, footer and dendrogram
				//
				float	    fLineHeight		= e.Graphics.MeasureString( "0", m_control.Font ).Height;	
				// Band sizes are multiples of the height of "0" in the control's font; for a line
				// height of 15 this gives header 30, footer 30 and a scale-line strip 75 wide.
				int		    nHeader			= (int)(fLineHeight*2);
            	int		    nDocumentInfo	= (int)(fLineHeight*2);
				int		    nScaleline		= (int)(fLineHeight*5);
				int		    nApp1			= (int)(fLineHeight*2);
				int		    nDendrogramHeight;

				//  the bottom of the page holds the dendrogram lines
				if( m_control.DendrogramIndices != null && m_control.DendrogramIndices.Length > 0 )
				{
					// The band starts at two lines and grows by 1.2 lines per index from 0 to
					// below GetNumAdminDatagram(). For a line height of 15 and two valid indices
					// this gives 30 + 18 + 18 = 66. The filter matches the drawing loop below, so
					// the reserved height fits the lines drawn.
					nDendrogramHeight = nApp1;
					foreach( int nDendrogramIndex in m_control.DendrogramIndices )
					{
						if( nDendrogramIndex > -1 && nDendrogramIndex < m_control.AdminMgr.GetNumAdminDatagram() )
						{
							nDendrogramHeight += (int)(fLineHeight*1.2f);
						}
					}
				}
				else
				{
					nDendrogramHeight = nApp1;
				}

				//
				//	Print the diagram on the view area
				//
				{
                    // The view area sits right of the scale-line strip and below the header, and
                    // gets whatever height is left after header, footer and dendrogram band.
                    Rectangle   viewArea    = new Rectangle( e.MarginBounds.Left+nScaleline,
													            e.MarginBounds.Top+nHeader,
													            e.MarginBounds.Width - nScaleline,
													            e.MarginBounds.Height - nDocumentInfo - nDendrogramHeight - nHeader );
					{
                        Rectangle   footerArea  = new Rectangle( e.MarginBounds.Left+nScaleline,		
													            viewArea.Bottom,
													            e.MarginBounds.Width - nScaleline,
													            nDocumentInfo );
						{
							// The scale-line strip shares the view's top and height and takes the
							// leftmost nScaleline pixels.
							Rectangle   scalelineArea = new Rectangle(	e.MarginBounds.Left,
																		e.MarginBounds.Top + nHeader,
																		nScaleline,
																		e.MarginBounds.Height - nDocumentInfo - nDendrogramHeight - nHeader );

							//
							//	Print Footer
							//
							e.Graphics.Clip = new Region(footerArea);
							// The clip is reset before each part so no part can draw over its
							// neighbours.
							m_control.Footer.DrawWatermark(e.Graphics, footerArea);
							m_control.Footer.Print(e.Graphics, footerArea);

							//
							//	Print ScaleLines Area : 
							//
							e.Graphics.Clip = new Region(scalelineArea);
							m_control.ScaleLine.DrawWatermark(e.Graphics, scalelineArea);
							m_control.ScaleLine.Print(e.Graphics, scalelineArea);

							//
							//	Print the Diagram
							//
							e.Graphics.Clip = new Region(viewArea);
							m_control.Print(e.Graphics, viewArea);

							//
							//	Print license + dendrogram
							//
							
							nDendrogramHeight = footerArea.Bottom + (int)fLineHeight;
							// The clip is widened to the whole margin so the license line in the
							// header and the dendrogram lines below the footer are visible.
							e.Graphics.Clip = new Region(e.MarginBounds);
							e.Graphics.DrawString(	
								String.Format(	Translator.GetInstance().Translate("license","{0} license: {1}"), 
												Application.ProductName,
												m_control.AdminMgr.GetLicense()),
								m_control.Font, 
								Brushes.Black, 
								e.MarginBounds.Left, 
								e.MarginBounds.Top);
							// nDendrogramHeight now holds the y position, starting one line below
							// the footer and moving down 1.2 lines per entry drawn.
							if( m_control.DendrogramIndices != null && m_control.DendrogramIndices.Length > 0 )
							{
								foreach( int nDendrogramIndex in m_control.DendrogramIndices )
								{
									if( nDendrogramIndex > -1 && nDendrogramIndex < m_control.AdminMgr.GetNumAdminDatagram() )
									{
										// IdentifyItem gets the index, and the later
										// GetIdentification and GetColor calls take none, so this
										// call must come first.
										m_control.AdminMgr.IdentifyItem( nDendrogramIndex );
										string		text = String.Empty;
										foreach( string _text in m_control.AdminMgr.GetIdentification() )
										{
											// Joins the parts with " - ": "A", "B" gives "A - B";
											// no parts give an empty line.
											text += (text.Length>0 ? " - " + _text : _text);
										}
								
										using( Brush _brush = new SolidBrush( m_control.AdminMgr.GetColor() ) )
										{
											e.Graphics.DrawString( text,m_control.Font, _brush,viewArea.Left,nDendrogramHeight);
										}
										nDendrogramHeight += (int)(fLineHeight*1.2f);
									}
								}
							}
						}
					}
				}
			}
			catch( Exception exc )
			{
				// Any failure is only logged, and the page still ends normally.
				Console.Error.WriteLine( exc );
			}
			// Output is always a single page.
			e.HasMorePages = false;
		} 
		#endregion

	}
	#region RequestToTestForm
	public class RequestToTestForm : System.Windows.Forms.Form
	{
		#region typedefs
		public interface ISymbolControl
		{
			object PropertyObject { get; }
			void SendRequest();
			void CancelRequest();
			void ResetRequest();
		}
		#endregion
		#region private fields
		private System.Windows.Forms.Panel	 		m_panel1;
		private System.Windows.Forms.PropertyGrid 	m_propertyGrid;

		private FlatButton		m_btnCancel;
		private FlatButton		m_btnOk;
		private System.ComponentModel.IContainer	m_components = null;
		ISymbolControl								m_symbolControl = null;
		#endregion
		#region public constructor
		public RequestToTestForm( ISymbolControl symbolControl )
		{
			InitializeComponent();

			//
			//	Initialize the propertygrid with the properties
			//	of the symbol
			//
			try
			{
				// A null symbolControl throws here and is caught, leaving the grid empty and
				// m_symbolControl null.
				m_propertyGrid.SelectedObject	= (m_symbolControl = symbolControl).PropertyObject;
				m_propertyGrid.LineColor		= ColorScheme.GetGridLineColor();
			}
			catch( Exception exc )
			{
				Console.Error.WriteLine( exc );
			}
		}
		#endregion

		#region protected Methods ************************************
		protected override void Dispose( bool disposing )
		{
			if( disposing && m_components != null )
			{
				m_components.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RequestToTestForm));
			this.m_panel1 = new System.Windows.Forms.Panel();
			this.m_propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.m_btnCancel = new V.Forms.FlatButton();
			this.m_btnOk = new V.Forms.FlatButton();
			this.m_panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_panel1
			// 
			this.m_panel1.Controls.Add(this.m_propertyGrid);
			this.m_panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_panel1.Location = new System.Drawing.Point(0, 0);
			this.m_panel1.Name = "m_panel1";
			this.m_panel1.Size = new System.Drawing.Size(476, 120);
			this.m_panel1.TabIndex = 0;
			// 
			// m_propertyGrid
			// 
			this.m_propertyGrid.CommandsVisibleIfAvailable = true;
			this.m_propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_propertyGrid.HelpVisible = false;
			this.m_propertyGrid.LargeButtons = false;
			this.m_propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.m_propertyGrid.Location = new System.Drawing.Point(2, 2);
			this.m_propertyGrid.Name = "m_propertyGrid";
			this.m_propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.m_propertyGrid.Size = new System.Drawing.Size(472, 116);
			this.m_propertyGrid.TabIndex = 1;
			this.m_propertyGrid.Text = "PropertyGrid";
			this.m_propertyGrid.ToolbarVisible = false;
			this.m_propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.m_propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.AllowDrop = true;
			this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnCancel.EnableHoover = false;
			this.m_btnCancel.EnablePush = false;
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.DisplayBorder = true;
			this.m_btnCancel.DisplayInterior = false;
			this.m_btnCancel.DisplayShadow = false;
			this.m_btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_btnCancel.Image = null;
			this.m_btnCancel.Location = new System.Drawing.Point(391, 134);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.TabIndex = 1;
			this.m_btnCancel.Text = "Cancel";
			// 
			// m_btnOk
			// 
			this.m_btnOk.AllowDrop = true;
			this.m_btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnOk.EnableHoover = false;
			this.m_btnOk.EnablePush = false;
			this.m_btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOk.DisplayBorder = true;
			this.m_btnOk.DisplayInterior = false;
			this.m_btnOk.DisplayShadow = false;
			this.m_btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.m_btnOk.Image = null;
			this.m_btnOk.Location = new System.Drawing.Point(311, 134);
			this.m_btnOk.Name = "m_btnOk";
			this.m_btnOk.TabIndex = 0;
			this.m_btnOk.Text = "OK";
			// 
			// RequestToTestForm
			// 
			this.AcceptButton = this.m_btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(476, 169);
			this.Controls.Add(this.m_btnOk);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RequestToTestForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Send Request To Testing";
			this.m_panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				//
				//	Send the request to test operations
				//
				if( DialogResult == DialogResult.OK )
				{
					// Only an OK result sends the request; Cancel closes without sending.
					m_symbolControl.SendRequest();
				}	
			}
			catch( Exception exc )
			{
				// Cancelling the close keeps the dialog open after the warning so the user can
				// retry or cancel.
				e.Cancel = true;
				MessageBox.Show( exc.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			base.OnClosing (e);
		}
		#endregion
	}
	#endregion
}
