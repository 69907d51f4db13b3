/*
 * A Windows Forms control drawn as two scroll buttons side by side, each showing one of two toggle
 * flags as checked or normal. A mouse-up on a half flips that half's flag, raises plusMinusClicked
 * with both flags and repaints. SetButtonStates sets both flags from outside without raising the
 * event. The control resizes itself from its font height. Mouse-ups first pass through vc22_w.a(),
 * and the method a replays MouseUp actions into the same click path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using V.Array;
using V.Animation;

using vc22_w = V.Controllers.C1;
using HTMLTouchscreen;

namespace V.Forms
{
	/// <summary>
	/// Summary description for AxesInfoControl.
	/// </summary>
	public class AxesInfoControl : System.Windows.Forms.UserControl, vc22_w.ae
	{
		//----------------------------
		//---Events  handling---------
		//----------------------------
		public delegate void PlusMinusClickedHandler(object sender, bool upChecked, bool downChecked);
		private PlusMinusClickedHandler plusMinusClickedHandlers;
		
		public event PlusMinusClickedHandler plusMinusClicked
		{
			// Synchronized locks on the instance, so concurrent add and remove calls on this event
			// run one at a time.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				plusMinusClickedHandlers = (PlusMinusClickedHandler) System.Delegate.Combine(plusMinusClickedHandlers, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove	
			{
				plusMinusClickedHandlers = (PlusMinusClickedHandler) System.Delegate.Remove(plusMinusClickedHandlers, value);
			}
		}
		
		public void RaisePlusMinusClicked(bool up, bool down)
		{
			if (plusMinusClickedHandlers != null)
				plusMinusClickedHandlers(this, up, down);
		}
		//----------------------------
		//----end of Events  handling
		
		// <summary>
		// Required designer variable.
		// </summary>
		private System.ComponentModel.Container components = null;

		// <summary>
		// Clean up any resources being used.
		// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null)){
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		        private bool upChecked = false, downChecked = false;

		public AxesInfoControl()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// AxesInfoControl
			// 
			this.Name = "AxesInfoControl";
			this.Resize += new System.EventHandler(this.AxesInfoControl_Resize);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.AxesInfoControl_MouseUp);

		}


		protected override void OnPaint(PaintEventArgs e)
		{
			try{
				ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, Border3DStyle.SunkenOuter, Border3DSide.All);
				// The left half shows downChecked and the right half shows upChecked, matching the
				// hit areas in AxesInfoControl_MouseUp.
				ControlPaint.DrawScrollButton(e.Graphics, ClientRectangle.X+1, ClientRectangle.Y+1, ClientRectangle.Width/2 - 2, ClientRectangle.Height - 2, ScrollButton.Down, downChecked?ButtonState.Checked:ButtonState.Normal);
				ControlPaint.DrawScrollButton(e.Graphics, ClientRectangle.X + ClientRectangle.Width/2, ClientRectangle.Y+1, ClientRectangle.Width/2 - 2, ClientRectangle.Height - 2, ScrollButton.Left, upChecked?ButtonState.Checked:ButtonState.Normal);
			}catch(Exception ex){	Console.Error.WriteLine(ex);}
		}

		public void SetButtonStates(bool up, bool down)
		{
			// Repaints only when a flag actually changes.
			if(upChecked != up || downChecked != down){
				upChecked = up;
				downChecked = down;
				this.Invalidate();
			}
		}
		
		
		private void AxesInfoControl_Resize(object sender, System.EventArgs e)
		{
			try{
				// For a font height of 12 the control is forced to 60 by 24. Setting Height or
				// Width raises Resize again, and the inequality checks end that loop once the size
				// matches.
				int height = (int)(this.Font.GetHeight()*2);
				int width = (int)(this.Font.GetHeight()*5);
				if(Height != height)
					Height = height;
				if(Width != width)
					Width = width;			
			}
			catch(Exception ex){	Console.Error.WriteLine(ex);}
		}

		private void AxesInfoControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Returns early when vc22_w.a().t() is true and the event is not a vc22_w.aj.
			if(vc22_w.a().t() && !(e is vc22_w.aj))
				return;
			vc22_w.a().e(this, e);
			try
			{
				// For a 60-wide client area, the left half spans x 1 to 28 and the right half 30
				// to 57, so a click at x 29 hits neither.
				if((new Rectangle(ClientRectangle.X+1, ClientRectangle.Y+1, ClientRectangle.Width/2 - 2, ClientRectangle.Height - 2)).Contains(e.X, e.Y)){
					// The assignment inside the argument toggles the flag first, so handlers
					// receive the new state.
					RaisePlusMinusClicked(upChecked, downChecked = !downChecked);
					Invalidate();
				}else
				if((new Rectangle(ClientRectangle.X + ClientRectangle.Width/2, ClientRectangle.Y+1, ClientRectangle.Width/2 - 2, ClientRectangle.Height - 2)).Contains(e.X, e.Y)){
					RaisePlusMinusClicked(upChecked = !upChecked, downChecked);
					Invalidate();
				}
			}catch(Exception ex){	Console.Error.WriteLine(ex);}
		}
		
		/// <summary>
		/// Only MouseUp actions are replayed. Any mouse event also moves the screen cursor to the
		/// event's point, converted from client coordinates.
		/// </summary>
		public void a(vc22_w.ActionType act, EventArgs e)
		{
	 		if(e is MouseEventArgs)
			{
				MouseEventArgs me = e as MouseEventArgs;
				switch(act)
				{
					case vc22_w.ActionType.MouseUp:
						AxesInfoControl_MouseUp(this, me);
						break;
				}
				if(me != null)
				    Cursor.Position = this.PointToScreen(new Point(me.X, me.Y));
			}
		}
	}
}
