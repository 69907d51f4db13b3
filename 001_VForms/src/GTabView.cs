/*
 * Stacks panes accordion-style: AddPane wraps each header button and its content in a Panel, and
 * clicking a header makes that panel fill the control while the others shrink to header height
 * around it. The clicked button becomes ActivePane, its content takes focus, and ActivePaneChange
 * fires.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace V.Forms
{
	public class GTabView : UserControl
	{
		private System.ComponentModel.IContainer components;

		public GTabView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null)
				{
					components.Dispose();
				}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.Name = "GTabView";
		}
		#endregion

		/// <summary>
		/// Header button of the active pane; it is the first added button until a header is
		/// clicked.
		/// </summary>
		Control m_control;

		[Browsable(false)] 
		public Control ActivePane
		{
			get{ return m_control; }
		}

		ArrayList m_panels = new ArrayList();

		public void AddPane(  Control button, Control control )
		{
			if(button == null || control == null)
				throw new ArgumentNullException("GTabView", "any argument in GTabView constructor is null");
			Panel panel = new Panel();
			panel.SuspendLayout();
			panel.Dock =  m_panels.Count > 0 ? DockStyle.Top : DockStyle.Fill; 
			panel.Height = button.Height;
			// Content goes in first so it is Controls[0] and the button is Controls[1], as the
			// click handler expects.
			panel.Controls.Add( control );
			panel.Controls.Add( button );
			button.Dock = DockStyle.Top; 
			control.Dock = DockStyle.Fill;
			button.Click += new EventHandler(_button_Click);
			if( 0 == m_panels.Count)
				m_control = button;
			m_panels.Add( panel );
			Controls.Add( panel );
			panel.ResumeLayout();
		}
		

		void _button_Click(object sender, EventArgs e)
		{
			try
			{
				m_control = sender as Control; int below=0; bool isBelow;
				foreach(Panel panel in m_panels)
				{
					isBelow = m_panels.IndexOf(panel)>m_panels.IndexOf(m_control.Parent);
					// With three panes and the second clicked, the first docks Bottom, the third
					// Top, and the second Fill.
					panel.Dock = (panel == m_control.Parent) ?
						DockStyle.Fill : isBelow ? DockStyle.Top : DockStyle.Bottom;
					if(panel != m_control.Parent)
						panel.Height = panel.Controls[1].Height;
					// Index 0 puts the active panel in front, so it docks last and fills the
					// leftover space.
					Controls.SetChildIndex(panel, (panel!=m_control.Parent) ? (!isBelow ? (m_panels.Count - (++below)) : (++below)) : 0);
				}
				m_control.Parent.Controls[0].Focus();
				OnActivePaneChange();
			}
			catch(Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}
		private EventHandler m_activePaneChange;

		public event EventHandler ActivePaneChange
		{
			// Locks the instance while a handler subscribes or unsubscribes.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{m_activePaneChange+=value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{m_activePaneChange-=value;}
		}

		public void OnActivePaneChange() {if(m_activePaneChange!=null) m_activePaneChange(this,EventArgs.Empty);}
}
}
