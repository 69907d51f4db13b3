using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using V.Forms;
using static V.Forms.Language;
using static V.Forms.Teacher;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using System.Xml.Serialization;
using System.Xml.XPath;
using Encoding = System.Text.Encoding;
using System.Threading;
using System.Data;
using System.Collections;
using System.Security.Cryptography;

namespace VCrash
{
	public class MainForm : VShortcutManager, VIPropertyWraper, VITeacherDoc, VIPerformAction, VGListView.VIDragDropDataStore, VImageList.IPathConverter
	{
		internal static byte[]						sa_key					= new byte[32] /* key placeholder */;
		internal static byte[]						sa_keyIV				= new byte[16] /* IV placeholder */;
								DB					m_db					= new DB();
								
								VToolStripControlHost	m_time;
								VToolStripButton		m_play;
								VToolStripDropDownButton m_playOptions;
								StandardPropWraper		m_propertyWraper		= new StandardPropWraper(VCoreAPI.PropsMode.property);
								StandardPropWraper		m_modifierWraper		= new StandardPropWraper(VCoreAPI.PropsMode.modifier);
								Image						m_imgPlay;
								Image						m_imgStop;
								System.Windows.Forms.Timer	m_timer					= new System.Windows.Forms.Timer();
								double						m_animationSpeed		= 1.0;
								long						m_ticks;
								bool						m_projectListScrollTo	= false;
								int							m_storedSC1distance		= 200;
								int							m_storedSC2distance		= 525;
								int							m_storedSC3distance		= 110;
								int							m_storedGB1height		= 300;
								int							m_storedGB2height		= 200;
								int							m_storedGB3height		= 100;
								bool						m_storedSC1collapsed;
								bool						m_storedSC2collapsed;
								bool						m_storedSC3collapsed;

								DemoLoop					m_demo;

		private System.ComponentModel.IContainer		components;
		private V.Forms.VMenuStrip						vMenuStrip;
		private V.Forms.VToolStrip						topToolStrip;
		private V.Forms.VSplitContainer					vSplitContainer1;
		private V.Forms.VSplitContainer					vSplitContainer2;
		private V.Forms.VToolStrip						bottomToolStrip;
		private V.Forms.VPanel							vPanel1;
		private V.Forms.VPanel							vPanel2;
		private V.Forms.VGroupBox						toolsGroupBox;
		private V.Forms.VGroupBox						projectGroupBox;
		private V.Forms.VGroupBox						propertiesGroupBox;
		private V.Forms.VTabPage						galleryTabPage;
		private V.Forms.VTabPage						vehiclesTabPage;
		private V.Forms.VTabPanel						databaseTabPanel;
		private V.Forms.VImageList						galleryImageList;
		private V.Forms.VGListViewControl				databaseListView;
		private V.Forms.VTreeView						projectTreeView;
		private V.Forms.VSplitContainer					vSplitContainer3;
		private V.Forms.VTreeView						galleryTreeView;
		private V.Forms.VTabPage						editTabPage;
		private V.Forms.VCoreWnd						coreWnd;
		private V.Forms.VPropertyPanel					propertiesPanel;
		private V.Forms.VPropertyPanel					toolsPanel;
		private V.Forms.VBkgWorkerInfoControl			bkgWorkerInfo;
		private System.Windows.Forms.Label				statusBar;

#region MainForm
		public MainForm()
		{
			languageGlobal.PostChangeLanguage += new EventHandler(this._PostChangeLanguage);
            //
			// Required for Windows Form Designer support
            //
			InitializeComponent();
			VCoreAPI.statusBar = this.statusBar;

            try
            {
				this.databaseListView.list.dropDataStore = this;
				this.galleryImageList.pathConverter = this;
				this.m_imgPlay							= Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\play.png", false));
				this.m_imgStop							= Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\stop.png", false));
				this.m_timer.Enabled					= false;
				this.m_timer.Interval					= 30;
				this.m_timer.Tick						+= new System.EventHandler(this._timer_Tick);
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}

			VCoreAPI.wnd_SetColors(VToolStripRenderer.toolStripRenderer.frameColor.ToArgb(), VToolStripRenderer.toolStripRenderer.splitterBkgColor.ToArgb(), VToolStripRenderer.toolStripRenderer.highlightColor.ToArgb(), VToolStripRenderer.toolStripRenderer.backColor.ToArgb());
			this.BackColor = VToolStripRenderer.toolStripRenderer.backColor;
			this.statusBar.ForeColor = VToolStripRenderer.toolStripRenderer.buttonTextColor;
			VToolStripRenderer.UpdateUI += new System.EventHandler(this._updateUI);
			VToolStripRenderer.ChangeRenderer += new System.EventHandler(this._ChangeRenderer);


			this._PostChangeLanguage(this, EventArgs.Empty);
			
			this.BuildVehicleDatabase();
			this.vehiclesTabPage.pressed					= true;
			this.galleryTreeView.resetByTeacher				= true;
			this.FillTreeViewDir(this.galleryTreeView,  Config.configGlobal.shapesPath);
			
			//
			// Build pane
			//
			this.BuildProperties(VCoreAPI.PropsMode.property);
			this.BuildProperties(VCoreAPI.PropsMode.modifier);
			this.BuildProjectElements();
		}
#endregion

#region TeacherEvents
#region TeacherEvents Init & Shut
		private void	InitMainFormTeacherEvents()
		{
			try
			{
				teacherGlobal.teacherDoc		= this;
				teacherGlobal.initialDirectory	= Config.configGlobal.helpPath;
				teacherGlobal.StartPlayer		+= new System.ComponentModel.CancelEventHandler(this.teacherGlobal_StartPlayer);
				teacherGlobal.StartRecorder		+= new System.ComponentModel.CancelEventHandler(this.teacherGlobal_StartRecorder);
				teacherGlobal.StopPlayer		+= new EventHandler(this.teacherGlobal_StopPlayer);
				teacherGlobal.StopRecorder		+= new EventHandler(this.teacherGlobal_StopRecorder);
				teacherGlobal.ChangeState		+= new EventHandler(this.teacherGlobal_ChangeState);
				InitControlTeacherEvents(this);
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		private void	ShutMainFormTeacherEvents()
		{
			try
			{
				teacherGlobal.StartPlayer		-= new System.ComponentModel.CancelEventHandler(this.teacherGlobal_StartPlayer);
				teacherGlobal.StartRecorder		-= new System.ComponentModel.CancelEventHandler(this.teacherGlobal_StartRecorder);
				teacherGlobal.StopPlayer		-= new EventHandler(this.teacherGlobal_StopPlayer);
				teacherGlobal.StopRecorder		-= new EventHandler(this.teacherGlobal_StopRecorder);
				teacherGlobal.ChangeState		-= new EventHandler(this.teacherGlobal_ChangeState);
				ShutControlTeacherEvents(this);
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		private void	InitControlTeacherEvents(Control control)
		{
			try
			{
				if(control != null)
				{
					if(!(control is VIPerformAction))
						control.MouseMove				+= new MouseEventHandler(this._control_MouseMove);
					foreach(Control child in control.Controls)
						InitControlTeacherEvents(child);
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		private void	ShutControlTeacherEvents(Control control)
		{
			try
			{
				if(control != null)
				{
					if(!(control is VIPerformAction))
						control.MouseMove				-= new MouseEventHandler(this._control_MouseMove);
					foreach(Control child in control.Controls)
						ShutControlTeacherEvents(child);
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		private void	PerformControlReset(Control control)
		{
			try
			{
				if(control != null)
				{
					control.Select();
					if(control is VIPerformAction)
						(control as VIPerformAction).Perform(ActionType.Reset, EventArgs.Empty);
					foreach(Control child in control.Controls)
						PerformControlReset(child);
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		private void	_control_MouseMove(object sender, MouseEventArgs e)
		{
			teacherGlobal.OnMouseMove(sender, e);
		}
		private void	teacherGlobal_StartRecorder(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				this.animationEnabled						= false;
				VCoreAPI.core_Reset(0);
				VToolStripRenderer.OnUpdateUI();
				m_storedGB1height							= this.projectGroupBox.preferredSize.Height;
				m_storedGB2height							= this.propertiesGroupBox.preferredSize.Height;
				m_storedGB3height							= this.toolsGroupBox.preferredSize.Height;
				this.projectGroupBox.preferredSize			= new Size(100, 300);
				this.propertiesGroupBox.preferredSize		= new Size(100, 200);
				this.toolsGroupBox.preferredSize			= new Size(100, 100);
				this.galleryTabPage.pressed					= true;
				m_storedSC1collapsed						= this.vSplitContainer1.collapsed;
				m_storedSC2collapsed						= this.vSplitContainer2.collapsed;
				m_storedSC3collapsed						= this.vSplitContainer3.collapsed;
				this.vSplitContainer1.collapsed				= false;
				this.vSplitContainer2.collapsed				= false;
				this.vSplitContainer3.collapsed				= false;
				m_storedSC1distance							= this.vSplitContainer1.SplitterDistance;
				m_storedSC2distance							= this.vSplitContainer2.Height - this.vSplitContainer2.SplitterDistance;
				m_storedSC3distance							= this.vSplitContainer3.SplitterDistance;
				this.vSplitContainer1.SplitterDistance		= 200;
				this.vSplitContainer2.SplitterDistance		= this.vSplitContainer2.Height - 60;
				this.vSplitContainer3.SplitterDistance		= 110;
				this.vehiclesTabPage.pressed				= true;
				this.databaseListView.ShowCollumns(true, "category", "manufacturer", "model");
				this.databaseListView.GroupBy("group", "category", "manufacturer");
				this.vMenuStrip.UpdateItems();
				this.topToolStrip.UpdateItems(true);
				this.bottomToolStrip.UpdateItems(true);
				PerformControlReset(this);
				DiagramForm.Reset();
				this.coreWnd.Select();
				this.Refresh();
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void	teacherGlobal_StopRecorder(object sender, EventArgs e)
		{
			try
			{
				this.animationEnabled						= false;
				VCoreAPI.quickMenu							= null;
				VCoreAPI.hold_Cancel();
				VCoreAPI.core_Reset(1);
				this.galleryTabPage.pressed					= true;
				this.projectGroupBox.preferredSize			= new Size(100, m_storedGB1height);
				this.propertiesGroupBox.preferredSize		= new Size(100, m_storedGB2height);
				this.toolsGroupBox.preferredSize			= new Size(100, m_storedGB3height);
				this.vSplitContainer1.collapsed				= false;
				this.vSplitContainer2.collapsed				= false;
				this.vSplitContainer3.collapsed				= false;
				this.vSplitContainer1.SplitterDistance		= m_storedSC1distance;
				this.vSplitContainer2.SplitterDistance		= this.vSplitContainer2.Height - m_storedSC2distance;
				this.vSplitContainer3.SplitterDistance		= m_storedSC3distance;
				this.vSplitContainer1.collapsed				= m_storedSC1collapsed;
				this.vSplitContainer2.collapsed				= m_storedSC2collapsed;
				this.vSplitContainer3.collapsed				= m_storedSC3collapsed;
				this.vehiclesTabPage.pressed				= true;
				teacherGlobal.Reset();
				PerformControlReset(this);
				VToolStripRenderer.OnUpdateUI();
				this.databaseListView.ShowCollumns(true, "category", "manufacturer", "model");
				this.databaseListView.GroupBy("group", "category", "manufacturer");
				this.coreWnd.Select();
				this.Refresh();
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void	teacherGlobal_StartPlayer(object sender, System.ComponentModel.CancelEventArgs e)
		{
			teacherGlobal_StartRecorder(sender, e);
			try
			{
				VCoreAPI.wnd_ResizeRef(0, 0, this.coreWnd.Width, this.coreWnd.Height, SystemInformation.PrimaryMonitorSize.Height, 1);
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void	teacherGlobal_StopPlayer(object sender, EventArgs e)
		{
			try
			{
				VCoreAPI.wnd_ResizeRef(0, 0, this.coreWnd.Width, this.coreWnd.Height, SystemInformation.PrimaryMonitorSize.Height, 0);
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			teacherGlobal_StopRecorder(sender, e);
		}
		private void	teacherGlobal_ChangeState(object sender, EventArgs e)
		{
			try
			{
				teacherGlobal.OnFormSize(this.coreWnd, 0, 0, this.coreWnd.Width, this.coreWnd.Height);
				teacherGlobal.OnFormSize(this.vSplitContainer1, 0, 0, this.vSplitContainer1.Width, this.vSplitContainer1.Height);
				teacherGlobal.OnFormSize(this.vSplitContainer2, 0, 0, this.vSplitContainer2.Width, this.vSplitContainer2.Height);
				teacherGlobal.OnFormSize(this.vSplitContainer3, 0, 0, this.vSplitContainer3.Width, this.vSplitContainer3.Height);
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
#endregion


		#region VMenuStrip
		protected void			AddUserMenuItems(VMenuStrip menu)
		{
			try
			{
				string	wndItem		= languageGlobal.GetMenuItem("wnd_theme", "Window::Theme");
				menu.Add("Window::Theme", wndItem, new VToolStripMenuItem(0x22600000001UL, 0UL, "Vista Black"  , "wnd_theme_vistablack" , null, this, null, new EventHandler(this._theme_black_Click)));
				menu.Add("Window::Theme", wndItem, new VToolStripMenuItem(0x22600000002UL, 0UL, "Vista Silver" , "wnd_theme_vistasilver", null, this, null, new EventHandler(this._theme_silver_Click)));
				menu.Add("Window::Theme", wndItem, new VToolStripMenuItem(0x22600000003UL, 0UL, "Classic"       , "wnd_theme_classic"   , null, this, null, new EventHandler(this._theme_classic_Click)));
				menu.Add("Window::Theme", wndItem, new VToolStripMenuItem(0x22600000004UL, 0UL, "Gray"          , "wnd_theme_gray"      , null, this, null, new EventHandler(this._theme_gray_Click)));

				string	helpItem	= languageGlobal.GetMenuItem("help", "Help");
				menu.Add("Help", helpItem, new VToolStripMenuItem(0x1F400000001UL, 0UL, "Play Sample"	, "help_play"					, null, this, Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\help_play.png", false)), new EventHandler(this._help_Play)));
				menu.Add("Help", helpItem, new VToolStripMenuItem(0x1F400000002UL, 0UL, "Record Sample", "help_record"				, null, this, Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\help_record.png", false)), new EventHandler(this._help_Record)));
				menu.Add("Help", helpItem, new VToolStripMenuItem(0x1F400000003UL, 0UL, "Play Sample - Fast", "help_playfast"			, null, this, Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\help_play.png", false)), new EventHandler(this._help_PlayFast)));
				menu.Add("Help", helpItem, new VToolStripMenuItem(0x1F400000004UL, 0UL, "Presentation Mode", "help_present"			, null, this, Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\help_play.png", false)), new EventHandler(this._help_Presentation)));

				menu.Add("Window", languageGlobal.GetMenuItem("wnd", "Window"), new VToolStripMenuItem(0x23F00000064UL, 0UL, "Show/Hide Panels"	, "wnd_shpanels", "f10"	, this, null, new EventHandler(this._shpanels_Click)));
				menu.Add("Window", languageGlobal.GetMenuItem("wnd", "Window"), new VToolStripMenuItem(0x23F000000C8UL, 0UL, "Language"			, "wnd_lang", null		, this, null, new EventHandler(this._lang_Click)));
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		#endregion

		#region VToolStrip
		protected void	BuildTools()
		{
            try
            {
				VSubTypesDropDownButton	subTypeMenu		= null;
				//
				// Create main menu
				//
				for(int i = 0, imax = VCoreAPI.tools_Count(); i < imax; i++)
				{
					try
					{
						if(VCoreAPI.tools_ClassID(i) == 0x138D00000001UL)
						{
							if((subTypeMenu = new VSubTypesDropDownButton(0, 0x25800000000UL)) != null)
								this.topToolStrip.Items.Add(subTypeMenu);
						}
					}
					catch(Exception e)
					{
						Console.Error.WriteLine(e);
					}
					try
					{
						switch((VCoreAPI.ToolCategory)VCoreAPI.tools_Category(i))
						{
						case VCoreAPI.ToolCategory.maintop		: this.topToolStrip.Add(i); this.vMenuStrip.Add(i); break;
						case VCoreAPI.ToolCategory.mainbottom	: this.bottomToolStrip.Add(i); this.vMenuStrip.Add(i); break;
						}
					}
					catch(Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
				AddUserMenuItems(this.vMenuStrip);

				this.bottomToolStrip.Items.Add(this.m_time = new VToolStripControlHost(new VSliderControl(0, 1, this, 4, 5, "time", "project_time", -1, 0)));
				this.m_time.Alignment					= ToolStripItemAlignment.Right;

				VToolStripDropDownButton box	= new VToolStripDropDownButton(0, 0x1F400000001UL);
				box.Alignment					= ToolStripItemAlignment.Right;
				this.topToolStrip.Items.Add(box);
				box.DropDown.Items.Add(new VToolStripMenuItem(0x1F400000001UL, 0x1F400000001UL,     "Help",					 "help"					, null, this, Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\help.png", false)), null));
				box.DropDown.Items.Add(new VToolStripMenuItem(0x1F400000002UL, 0x1F400000001UL,     "Play Sample",			 "help_play"			, null, this, Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\help_play.png", false)), new EventHandler(this._help_Play)));
				box.DropDown.Items.Add(new VToolStripMenuItem(0x1F400000003UL, 0x1F400000001UL,     "Record Sample",		 "help_record"			, null, this, Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\help_record.png", false)), new EventHandler(this._help_Record)));
				box.DropDown.Items.Add(new VToolStripMenuItem(0x1F400000004UL, 0x1F400000001UL,     "Play Sample - Fast",	 "help_playfast"		, null, this, Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\help_play.png", false)), new EventHandler(this._help_PlayFast)));
				box.DropDown.Items.Add(new VToolStripMenuItem(0x1F400000005UL, 0x1F400000001UL,     "Presentation Mode",	 "help_present"			, null, this, Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\help_play.png", false)), new EventHandler(this._help_Presentation)));
				box.DropDown.Items[0].Visible	= false;


				this.bottomToolStrip.Items.Add(this.m_play = new VToolStripButton(0x32000000001UL, 0, "Play", "anim_play", null, this, this.m_imgPlay, new EventHandler(this._play_Click)));
				/// Options
				this.bottomToolStrip.Items.Add(this.m_playOptions = new VToolStripDropDownButton(0, 0x32000000021UL));
				VToolStripMenuItem	item;
				this.m_playOptions.DropDown.Items.Add(item = new VToolStripMenuItem(0x32000000026UL, 0x32000000021UL, "speed 1/16x", "anim_play_speed116",  null, this, null, new EventHandler(this._playSpeed_Click))); item.Tag = 1.0 / 16.0; item.propType = 999;
				this.m_playOptions.DropDown.Items.Add(item = new VToolStripMenuItem(0x32000000025UL, 0x32000000021UL, "speed 1/8x", "anim_play_speed18",  null, this,   null, new EventHandler(this._playSpeed_Click))); item.Tag = 1.0 / 8.0; item.propType = 999;
				this.m_playOptions.DropDown.Items.Add(item = new VToolStripMenuItem(0x32000000024UL, 0x32000000021UL, "speed 1/4x"    , "anim_play_speed14", null, this, null, new EventHandler(this._playSpeed_Click))); item.Tag = 1.0 / 4.0; item.propType = 999;
				this.m_playOptions.DropDown.Items.Add(item = new VToolStripMenuItem(0x32000000023UL, 0x32000000021UL, "speed 1/2x"    , "anim_play_speed12", null, this, null, new EventHandler(this._playSpeed_Click))); item.Tag = 1.0 / 2.0; item.propType = 999;
				this.m_playOptions.DropDown.Items.Add(item = new VToolStripMenuItem(0x32000000022UL, 0x32000000021UL, "speed 1x", "anim_play_speed1",  null, this, null, new EventHandler(this._playSpeed_Click))); item.Tag = 1.0; item.propType = 999;
item.Checked	= true;
				this.m_playOptions.DropDown.Items.Add(item = new VToolStripMenuItem(0x32000000021UL, 0x32000000021UL, "Play Options", "anim_play_options", null, this,  Image.FromFile(Config.configGlobal.BuildPath(@"ui\icons\play_options.png", false))        , null));
				item.Visible		= false;
				this.vMenuStrip.UpdateItems();
				this.topToolStrip.UpdateItems(false);
				this.bottomToolStrip.UpdateItems(false);
				if(subTypeMenu != null)
					subTypeMenu.UpdateItems(topToolStrip);
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		protected void RebuildTools()
		{
			try
			{
				this.UnregisterShortcuts();

				this.vMenuStrip.SuspendLayout();
				this.topToolStrip.SuspendLayout();
				this.bottomToolStrip.SuspendLayout();
				if(this.m_time != null) this.m_time.Dispose();
				this.vMenuStrip.Items.Clear();
				this.topToolStrip.Items.Clear();
				this.bottomToolStrip.Items.Clear();

				BuildTools();

				this.vMenuStrip.ResumeLayout(true);
				this.topToolStrip.ResumeLayout(true);
				this.bottomToolStrip.ResumeLayout(true);
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		#endregion
		
		#region VContextMenuStrip
		protected void BuildQuickMenu()
		{
			try
			{
				VContextMenuStrip				quickMenu				= new VContextMenuStrip(true, null);
				quickMenu.ShowCheckMargin								= false;
				quickMenu.ShowImageMargin								= false;
				VCoreAPI.quickMenu										= quickMenu;
				quickMenu.BuildProperties(m_propertyWraper, m_modifierWraper);

				if(quickMenu.Items.Count > 0)
				{
					quickMenu.Show(Cursor.Position.X + 50, Cursor.Position.Y - Math.Min(50, quickMenu.Height / 2));
					quickMenu.Focus();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		#endregion

		//shortcuts
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
#if !DEMO_VERSION
			if(!teacherGlobal.active && !this.propertiesPanel.editActivated && !this.toolsPanel.editActivated && this.EvalShortcut(keyData))
				return true;
#endif
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#region Properties
		protected void			BuildProperties(VCoreAPI.PropsMode mode)
		{
            try
            {
				VPropertyPanel		panel					= (mode == VCoreAPI.PropsMode.property) ? this.propertiesPanel : this.toolsPanel;
				panel.BuildProperties(mode == VCoreAPI.PropsMode.property ? m_propertyWraper : m_modifierWraper);
				if(mode == VCoreAPI.PropsMode.property)
				{
					this.m_time.Rebuild();
					this.m_time.UpdateValue();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		protected void			UpdateProperties(VCoreAPI.PropsMode mode)
		{
            try
            {
				VPropertyPanel		panel				= (mode == VCoreAPI.PropsMode.property) ? this.propertiesPanel : this.toolsPanel;
				panel.UpdateValues();
				if(mode == VCoreAPI.PropsMode.property)
					this.m_time.UpdateValue();
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
		#endregion

#region Project

		protected int FillProjectElements(VTreeView.Node node, int i, int imax, int level)
		{
			int		elementid	= 0;
			while(i < imax)
			{
				IntPtr	pName		= IntPtr.Zero;
				int		bFrozen		= 0;
				int		bHidden		= 0;
				int		bOpen		= 0;
				int		bSelected	= 0;
				int		bCurrent	= 0;
				int		type		= 0;
				int		parent		= 0;
				if(VCoreAPI.project_ElementInfo(i, out pName, out bFrozen, out bHidden, out bOpen, out bSelected, out bCurrent, out type, out parent) != 0)
				{
					if(parent < level)
						break;
					VTreeView.Node	subNode	= elementid < node.nodes.Count ? node.nodes[elementid] : node.AddNode(null);
					if(subNode != null)
					{
						subNode.SetParams(Marshal.PtrToStringAuto(pName), i, (VTreeView.NodeType)type, bFrozen != 0, bCurrent != 0, bHidden, bOpen, bSelected != 0, -1, null);
						elementid++;
						i		= FillProjectElements(subNode, i + 1, imax, level + 1);
					}
					else
						i++;
				}
				else
					i++;
			}
			if(elementid < node.nodes.Count)
				node.nodes.RemoveRange(elementid, node.nodes.Count - elementid);
			return i;
		}
		protected void BuildProjectElements()
		{
            try
            {
				try
				{
					this.projectTreeView.BeginUpdate();
					FillProjectElements(this.projectTreeView.rootNode, 0, VCoreAPI.project_ElementCount(), 0);
				}
				finally
				{
					this.projectTreeView.EndUpdate();
				}
				if(m_projectListScrollTo)
				{
					List<VTreeView.Node>	selection = projectTreeView.selection;
					projectTreeView.EnsureVisible(selection);
					projectTreeView.ScrollTo(selection);
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		private void _projectTreeView_SelectionChange(object sender, VTreeView.NodeChangeEventArgs e)
		{
            try
            {
				if(e.node != null)
				{
					VCoreAPI.project_ElementSelect((int)e.node.tag, e.marked ? 1 : 0);
				}
				else
				{
					int		size						= VCoreAPI.project_ElementCount();
					for(int i = 0; i < size; i++)
						VCoreAPI.project_ElementSelect(i, 0);
				}
				VCoreAPI.wnd_Invalidate(0);
				m_projectListScrollTo					= true;
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void _projectTreeView_SelectionPreChange(object sender, EventArgs e)
		{
            try
            {
				VCoreAPI.hold_Begin();
				m_projectListScrollTo					= false;
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void _projectTreeView_SelectionPostChange(object sender, EventArgs e)
		{
            try
            {
				VCoreAPI.hold_Accept();
				VToolStripRenderer.OnUpdateUI();
				m_projectListScrollTo					= false;
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

		private void _projectTreeView_PropFrozenChange(object sender, VTreeView.NodeChangeEventArgs e)
		{
            try
            {
				try
				{
					VCoreAPI.hold_Begin();
					if(e.node != null)
						VCoreAPI.project_ElementFreeze((int)e.node.tag, e.marked ? 1 : 0);
					if(e.nodes != null)
					{
						foreach(VTreeView.Node node in e.nodes)
						{
							if(node != null)
								VCoreAPI.project_ElementFreeze((int)node.tag, e.marked ? 1 : 0);
						}
					}
				}
				finally
				{
					VCoreAPI.hold_Accept();
					m_projectListScrollTo					= false;
					VToolStripRenderer.OnUpdateUI();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void _projectTreeView_PropHiddenChange(object sender, VTreeView.NodeChangeEventArgs e)
		{
            try
            {
				try
				{
					VCoreAPI.hold_Begin();
					if(e.node != null)
						VCoreAPI.project_ElementHide((int)e.node.tag, e.marked ? 1 : 0);
					if(e.nodes != null)
					{
						foreach(VTreeView.Node node in e.nodes)
						{
							if(node != null)
								VCoreAPI.project_ElementHide((int)node.tag, e.marked ? 1 : 0);
						}
					}
				}
				finally
				{
					VCoreAPI.hold_Accept();
					m_projectListScrollTo					= false;
					VToolStripRenderer.OnUpdateUI();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void _projectTreeView_PropOpenChange(object sender, VTreeView.NodeChangeEventArgs e)
		{
            try
            {
				try
				{
					VCoreAPI.hold_Begin();
					if(e.node != null)
						VCoreAPI.project_ElementOpen((int)e.node.tag, e.marked ? 1 : 0);
					if(e.nodes != null)
					{
						foreach(VTreeView.Node node in e.nodes)
						{
							if(node != null)
								VCoreAPI.project_ElementOpen((int)node.tag, e.marked ? 1 : 0);
						}
					}
				}
				finally
				{
					VCoreAPI.hold_Accept();
					m_projectListScrollTo					= false;
					VToolStripRenderer.OnUpdateUI();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void _projectTreeView_PropCurrentChange(object sender, VTreeView.NodeChangeEventArgs e)
		{
			try
			{
				try
				{
					VCoreAPI.hold_Begin();
					if(e.node != null)
						VCoreAPI.project_ElementCurrent((int)e.node.tag);
				}
				finally
				{
					VCoreAPI.hold_Accept();
					m_projectListScrollTo					= false;
					VToolStripRenderer.OnUpdateUI();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

#endregion

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if(m_demo != null)
				m_demo.Stop();
			teacherGlobal.playerActive				= false;
			base.OnClosing (e);
		}

		#region VCrash database
		protected void			BuildVehicleDatabase()
		{
            try
            {
				string								path				= Config.configGlobal.BuildPath(@"data\vehicles.vcd", false);
				if(Path.GetExtension(path).ToLower() == ".vcd")
				{
					SymmetricAlgorithm				algorithm			= SymmetricAlgorithm.Create();
					FileStream						file				= new FileStream(path, FileMode.Open);
					CryptoStream					stream				= new CryptoStream(file, algorithm.CreateDecryptor(sa_key, sa_keyIV), CryptoStreamMode.Read);
					try
					{
						m_db.ReadXml(stream);
					}
					finally
					{
						stream.Close();
						file.Close();
					}
				}
				else
					m_db.ReadXml(path);
				this.databaseListView.table							= m_db.vehicles;
				this.databaseListView.ShowCollumns(false, "category", "manufacturer", "model");
				this.databaseListView.GroupBy("group", "category", "manufacturer");
				this.databaseListView.TranslateCollumns("category");
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
#endregion

		#region Gallery
		protected void	FillTreeViewDirRecursive(VTreeView treeView, VTreeView.Node node, string path)
		{
			foreach(string dir in Directory.GetDirectories(path))
			{
				try
				{
					this.FillTreeViewDirRecursive(treeView, new VTreeView.Node(treeView, node, Path.GetFileName(dir).ToLower(), dir, VTreeView.NodeType.def, null), dir);
				}
				catch(Exception e)
				{
					Console.Error.WriteLine(e);
				}
			}
		}
		protected void	FillTreeViewDir(VTreeView treeView, string path)
		{
            try
            {
				try
				{
					Cursor.Current	= Cursors.WaitCursor;
					if(treeView != null)
					{
						treeView.BeginUpdate();
						this.FillTreeViewDirRecursive(treeView, treeView.rootNode, path);
						treeView.EndUpdate();
						if(treeView.rootNode.hasNodes)
							treeView.Select(treeView.rootNode.nodes[0], true);
					}
				}
				catch(Exception e)
				{
					Console.Error.WriteLine(e);
				}
			}
			finally
			{
				Cursor.Current	= Cursors.Default;
			}
		}
		#endregion

#region Event_handlers
		protected void UpdatePlayOptionsState()
		{
			try
			{
				if(m_playOptions != null)
				{
					foreach(VToolStripMenuItem child in m_playOptions.DropDown.Items)
						child.Checked	= (child.Tag is double && (double)child.Tag == this.animationSpeed);
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		#region Events_handler
		[System.ComponentModel.Browsable(false)]
		public bool						animationEnabled									{	get { return m_timer.Enabled;						} set { if(animationEnabled != value) { try { if(value) { this.animationTime = 0.0; if(m_play != null) { m_play.Image = m_imgStop; m_play.description = " : " + (m_play.ToolTipText = languageGlobal.GetMenuItem("anim_stop", "Stop")); } m_ticks = DateTime.Now.Ticks; m_timer.Start(); } else { m_timer.Stop(); if(m_play != null) { m_play.Image = m_imgPlay; m_play.description = " : " + (m_play.ToolTipText = languageGlobal.GetMenuItem("anim_play", "Play")); } this.animationTime = 0.0; } if(VCoreAPI.statusBarText != null && VCoreAPI.statusBarText.Length > 0 && m_play != null) VCoreAPI.statusBarText = m_play.description; } catch(Exception e) { Console.Error.WriteLine(e); } } }			}
		[System.ComponentModel.Browsable(false)]
		public double					animationTime										{	get { return VCoreAPI.wnd_GetTime();				} set { if(this.animationTime != value) { if(!teacherGlobal.playerActive) { double val = value > VCoreAPI.wnd_GetTimeMax() ? 0.0 : value; teacherGlobal.OnSetTime(this, val); VCoreAPI.wnd_SetTime(val); VToolStripRenderer.OnUpdateUI(); } } } 		}
		[System.ComponentModel.Browsable(false)]
		public double					animationSpeed										{	get { return m_animationSpeed;						} set { m_animationSpeed					= value; }}

		private void _Load(object sender, System.EventArgs e)
		{
			VCoreAPI.core_SetMathPrecision();
			this.InitMainFormTeacherEvents();
		}
		private void _Resize(object sender, System.EventArgs e)
		{
            try
            {
				this.Invalidate(true);
				VToolStripRenderer.OnChangeRenderer();
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void _Move(object sender, System.EventArgs e)
		{
            try
            {
				VToolStripRenderer.OnChangeRenderer();
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void _updateUI(object sender, EventArgs e)
		{
            try
            {
				int		flag	= VCoreAPI.core_UpdateFlag(0);
				if((flag & (int)VCoreAPI.UpdateFlag.propsBuild) != 0)
				{
					this.BuildProperties(VCoreAPI.PropsMode.property);
					this.BuildProperties(VCoreAPI.PropsMode.modifier);
				}
				else if((flag & ((int)VCoreAPI.UpdateFlag.propsUpdate | (int)VCoreAPI.UpdateFlag.tools)) != 0)
				{
					this.UpdateProperties(VCoreAPI.PropsMode.property);
					this.UpdateProperties(VCoreAPI.PropsMode.modifier);
				}
				if((flag & ((int)VCoreAPI.UpdateFlag.projectListBuild)) != 0)
				{
					this.projectGroupBox.activeTab	= VCoreAPI.core_GetProjectListMode() == 1 ? 1 : 0;
					this.BuildProjectElements();
				}
				if((flag & (int)VCoreAPI.UpdateFlag.quickMenu) != 0)
				{
					BuildQuickMenu();
				}
				if((flag & (int)VCoreAPI.UpdateFlag.factoryReset) != 0)
				{
					this.animationEnabled					= false;
					this.animationSpeed						= 1.0;
					this.UpdatePlayOptionsState();
					VCoreAPI.wnd_SetColors(VToolStripRenderer.toolStripRenderer.frameColor.ToArgb(), VToolStripRenderer.toolStripRenderer.splitterBkgColor.ToArgb(), VToolStripRenderer.toolStripRenderer.highlightColor.ToArgb(), VToolStripRenderer.toolStripRenderer.backColor.ToArgb());
					VCoreAPI.wnd_Invalidate(0);
				}
				if((flag & (int)VCoreAPI.UpdateFlag.tviewOpen) != 0)
				{
					//
					// Create diagram form
					//
					if(VCoreAPI.diagramForm == null)
						new DiagramForm();

					if(VCoreAPI.diagramForm != null)
						VCoreAPI.diagramForm.Show(true);
				}
				if((flag & (int)VCoreAPI.UpdateFlag.statusBarText) != 0)
				{
					string					entry		= Marshal.PtrToStringAuto(VCoreAPI.wnd_StatusBarText());
					if(entry != null)
					{
						string[]				parts		= entry.Split(new string[] { "::" }, StringSplitOptions.None);
						if(parts.Length > 1)
						{
							ArrayList				list	= new ArrayList();
							for(int i = 2; i < parts.Length; i++)
							{
								try
								{
									string[]				dataPair	= parts[i].Split(':');
									if(dataPair.Length > 1)	
									{
										int						type	= (int)Enum.Parse(typeof(VCoreAPI.DimensionType), dataPair[0]);
										double					val		= Double.Parse(dataPair[1]);
										list.Add(VCoreAPI.dim_Convert(type, val).ToString("f3") + Marshal.PtrToStringAuto(VCoreAPI.dim_Name(type)));
									}
									else if(dataPair.Length > 0)
									{	
										list.Add(dataPair[0]);
									}
									else
										list.Add(string.Empty);
								}
								catch(Exception)
								{
									list.Add(string.Empty);
								}
							}
							try
							{
								VCoreAPI.statusBarText	= list.Count > 0 ? string.Format(languageGlobal.GetFormat(parts[0], parts[1]), list.ToArray()) : languageGlobal.GetFormat(parts[0], parts[1]);
							}
							catch(Exception)
							{
								VCoreAPI.statusBarText	= string.Empty;
							}
						}
						else
							VCoreAPI.statusBarText	= string.Empty;
					}
					else
						VCoreAPI.statusBarText			= string.Empty;
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void _ChangeRenderer(object sender, System.EventArgs e)
		{
            try
            {
				if(this.IsHandleCreated)
				{
					VCoreAPI.wnd_SetColors(VToolStripRenderer.toolStripRenderer.frameColor.ToArgb(), VToolStripRenderer.toolStripRenderer.splitterBkgColor.ToArgb(), VToolStripRenderer.toolStripRenderer.highlightColor.ToArgb(), VToolStripRenderer.toolStripRenderer.backColor.ToArgb());
					this.BackColor = VToolStripRenderer.toolStripRenderer.backColor;
					this.statusBar.ForeColor = VToolStripRenderer.toolStripRenderer.buttonTextColor;
					this.Invalidate(true);
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}

		}
		private void vSplitContainer1_Panel1_Paint(object sender, PaintEventArgs e)
		{
            try
            {
				VToolStripRenderer.toolStripRenderer.DrawShadowIn(e.Graphics, (sender as Control).ClientRectangle, VToolStripRenderer.Shadow.Left | VToolStripRenderer.Shadow.Bottom | VToolStripRenderer.Shadow.Right);
				VToolStripRenderer.toolStripRenderer.DrawLogo(e.Graphics, sender as Control);
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void vSplitContainer2_Panel2_Paint(object sender, PaintEventArgs e)
		{
            try
            {
				VToolStripRenderer.toolStripRenderer.DrawShadowIn(e.Graphics, (sender as Control).ClientRectangle, VToolStripRenderer.Shadow.Right | VToolStripRenderer.Shadow.Bottom | VToolStripRenderer.Shadow.Top);
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
		private void galleryTreeView_SelectionChange(object sender, VTreeView.NodeChangeEventArgs e)
		{
            try
            {
				if(this.galleryTreeView.selectedNode != null && this.galleryTreeView.selectedNode.tag != null)
				{
					string		path		= this.galleryTreeView.selectedNode.tag.ToString();
					this.galleryImageList.path	= path;
					teacherGlobal.OnFormPathSelect(this, (0x800000000000000DUL).ToString() + ";" + Config.configGlobal.BuildPath(path, true));
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

		private void _help_Play(object sender, System.EventArgs e)
		{
			try
			{
				if(!teacherGlobal.active)
				{
					teacherGlobal.useSleep				= true;
					teacherGlobal.playerActive			= true;
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

		private void _help_PlayFast(object sender, System.EventArgs e)
		{
			try
			{
				if(!teacherGlobal.active)
				{
					teacherGlobal.useSleep				= false;
					teacherGlobal.playerActive			= true;
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

		private void _help_Presentation(object sender, System.EventArgs e)
		{
			try
			{
				if(!teacherGlobal.active)
				{
					if(m_demo != null)
						m_demo.Stop();
					if((m_demo = new DemoLoop(Config.configGlobal.BuildPath(@"Help\demo.xml", false))) != null)
						m_demo.Start();
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

		private void _help_Record(object sender, System.EventArgs e)
		{
			try
			{
				if(!teacherGlobal.playerActive)
					teacherGlobal.recorderActive		= !teacherGlobal.recorderActive;
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}

		private void		_play_Click(object sender, System.EventArgs e)				{	this.animationEnabled = !this.animationEnabled;														}
		private void		_playSpeed_Click(object sender, EventArgs e)				{	try { this.animationSpeed = (double)((sender as ToolStripItem).Tag); this.UpdatePlayOptionsState(); } catch(Exception exc) { Console.Error.WriteLine(exc); }		}
		private void		_timer_Tick(object sender, EventArgs e)						{	long	ticks		= DateTime.Now.Ticks; this.animationTime = this.animationTime + TimeSpan.FromTicks(Math.Max(ticks - m_ticks, 0L)).Milliseconds / 1000.0 * this.animationSpeed; m_ticks = ticks; }

		private void _theme_black_Click(object sender, System.EventArgs e)			{	VToolStripRenderer.SetTheme("black");																}
		private void _theme_silver_Click(object sender, System.EventArgs e)			{	VToolStripRenderer.SetTheme("silver");																}
		private void _theme_classic_Click(object sender, System.EventArgs e)		{	VToolStripRenderer.SetTheme("classic");																}
		private void _theme_gray_Click(object sender, System.EventArgs e)			{	VToolStripRenderer.SetTheme("gray");																}

		private void _lang_Click(object sender, System.EventArgs e)					{	try { (new LangForm()).ShowDialog(); } catch(Exception exc) { Console.Error.WriteLine(exc); }		}
		private void _shpanels_Click(object sender, System.EventArgs e)				{	try { this.vSplitContainer2.collapsed = this.vSplitContainer1.collapsed = !this.vSplitContainer1.collapsed; this.coreWnd.Focus(); } catch(Exception exc) { Console.Error.WriteLine(exc); }		}
#endregion

		private void _projectGroupBox_ActiveTabChange(object sender, System.EventArgs e)	{ VCoreAPI.core_SetProjectListMode(this.projectGroupBox.activeTab > 0 ? 1 : 0); VToolStripRenderer.OnUpdateUI(); }

		private void _PostChangeLanguage(object sender, System.EventArgs e)
		{
            try
            {
				this.RebuildTools();
				this.vehiclesTabPage.Text					= languageGlobal.GetExpresion("tab_vehicles", "vehicles");
				this.galleryTabPage.Text					= languageGlobal.GetExpresion("tab_gallery", "gallery");
				this.editTabPage.Text						= languageGlobal.GetExpresion("tab_edit", "edit");
				this.propertiesGroupBox.Text				= languageGlobal.GetExpresion("tab_properties", "properties");
				this.toolsGroupBox.Text						= languageGlobal.GetExpresion("tab_tools", "tools");
				this.projectGroupBox.ClearTabs();
				this.projectGroupBox.AddTab(languageGlobal.GetExpresion("tab_project", "project"));
				this.projectGroupBox.AddTab(languageGlobal.GetExpresion("tab_layers", "layers"));
				this.projectGroupBox.activeTab				= VCoreAPI.core_GetProjectListMode() == 1 ? 1 : 0;
				this.Invalidate(true);
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
		}
#endregion
#endregion

#region VITheacherDoc
		public int							mode																	{	get {	return 0;	}		}
		public bool							FileTypes								(ulong cid, int id, out string types)			{   types = string.Empty; return false;																					}
		public bool							SliderRealParams						(ulong cid, int id, out double min, out double max, out double step)
													{
														if(id == 1)
														{
															min		= 0.0;
															max		= VCoreAPI.wnd_GetTimeMax();
															step	= 0.01;
															return true;
														}
														min = max = step = 0.0; return false;
													}												
		public bool							SliderIntParams							(ulong cid, int id, out int min, out int max, out int step)
													{	min = max = step = 0; return false;																											}
		public int							ChoiceCount								(ulong cid, int id)
													{	return 0;																																}
		public int							CtrlUpdate								(ulong cid, int id)
													{	return 0;																																}
		public bool							ChoiceIntParams							(ulong cid, int id, int i, out string icon, out string name, out string langID, out string addInfo, out int v)
													{	icon = null; name = null; langID = null; addInfo = null; v = 0; return false;															}
		public bool							ChoiceRealParams						(ulong cid, int id, int i, out string icon, out string name, out string langID, out string addInfo, out double v)
													{	icon = null; name = null; langID = null; addInfo = null; v = 0.0; return false;															}
		public bool							ChoiceStringParams						(ulong cid, int id, int i, out string icon, out string name, out string langID, out string addInfo, out string v)
													{	icon = null; name = null; langID = null; addInfo = null; v = null; return false;														}
		public int							ListCount								(ulong cid, int id)
													{	return 0;																																}
		public bool							ListParams								(ulong cid, int id, int i, out string icon, out string name, out string langID, out int postID, out bool selected)
													{	icon = null; name = null; langID = null; postID = -1; selected = false; return false;													}
		public void							ListSelect								(ulong cid, int id, int i, bool selected)
													{																																			}
		public bool							GetValueInt								(ulong cid, int id, out int value)
													{	value = 0; return false;																												}
		public bool							SetValueInt								(ulong cid, int id, int value)
													{	return false;																															}
		public bool							GetValueReal							(ulong cid, int id, out double value)
													{	
														if(id == 1)
														{
															value = VCoreAPI.wnd_GetTime();																												
															return true;
														}
														value	= 0.0;
														return false;
													}
		public bool							SetValueReal							(ulong cid, int id, double value)
													{
														if(id == 1)
														{
															if(!teacherGlobal.playerActive)
															{
																teacherGlobal.OnSetTime(this, value);
																VCoreAPI.wnd_SetTime(value);
															}
															return true;
														}
														return false;
													}
		public bool							GetValueVector4							(ulong cid, int id, out double x, out double y, out double z, out double w)
													{	x = 0.0;
														y = 0.0;
														z = 0.0;
														w = 0.0;
														return false;																															}
		public bool							SetValueVector4							(ulong cid, int id, double x, double y, double z, double w)
													{	return false;																															}
		public bool							GetValueBool							(ulong cid, int id, out bool value)
													{	return (value = false);																													}
		public bool							SetValueBool							(ulong cid, int id, bool value)
													{	return false;																															}
		public bool							GetValueString							(ulong cid, int id, out string value)
													{	value = string.Empty; return false;																										}
		public bool							SetValueString							(ulong cid, int id, string value)
													{	return false;																															}
		public ulong						GetController							(ulong cid, int id)
													{	return 0;																																}
		public bool							SetController							(ulong cid, int id, ulong cidCtrl)
													{	return false;																															}
		public ulong						NextController							(ulong cid, int id, ulong cidPrevCtrl)
													{	return 0;																																}
		public bool							EditController							(ulong cid, int id)
													{	return false;																															}
		public bool							EditableController						(ulong cid, int id)
													{	return false;																															}
		public double						evalStatus																{	get { return VCoreAPI.core_BkgWorkerMinState();								}		}
		public bool							evalStopped																{	get { return VCoreAPI.core_BkgWorkerStopped() != 0;											}}
#endregion

#region VIPerformAction
        public ulong				ControlToID							(object control)
		{
			try
			{
				if(control != null)
				{
					if(control == this.m_time.Control)						return   0x8000000000000001UL;
					else if(control == this.bkgWorkerInfo)					return   0x8000000000000019UL;
					else if(control == this.coreWnd)						return   0x8000000000000002UL;
					else if(control == this.vMenuStrip)						return   0x8000000000000006UL;
					else if(control == this.topToolStrip)					return   0x8000000000000004UL;
					else if(control == this.bottomToolStrip)				return   0x8000000000000005UL;
					else if(control == this.vSplitContainer1)				return   0x8000000000000007UL;
					else if(control == this.vSplitContainer2)				return   0x8000000000000008UL;
					else if(control == this.vSplitContainer3)				return   0x8000000000000009UL;
					else if(control == this.galleryImageList)				return   0x8000000000000003UL;
					else if(control == this.vehiclesTabPage)				return   0x800000000000000BUL;
					else if(control == this.galleryTabPage)					return   0x800000000000000AUL;
					else if(control == this.editTabPage)					return   0x800000000000000CUL;
					else if(control == this.galleryTreeView)				return   0x800000000000000DUL;
					else if(control == this.databaseListView.list)			return   0x800000000000000EUL;
					else if(control == this.databaseListView.header)		return   0x800000000000000FUL;
					else if(control == this.databaseListView.group)			return   0x8000000000000010UL;
					else if(control == this.databaseListView.columnsList)	return   0x8000000000000011UL;
					else if(control == VCoreAPI.quickMenu)					return   0x8000000000000012UL;
					else if(control == this.projectGroupBox)				return   0x8000000000000013UL;
					else if(control == this.propertiesGroupBox)				return   0x8000000000000014UL;
					else if(control == this.toolsGroupBox)					return   0x8000000000000015UL;
					else if(control == this.projectTreeView)				return   0x8000000000000016UL;
					else if(control == this.propertiesPanel)				return   0x8000000000000017UL;
					else if(control == this.toolsPanel)						return   0x8000000000000018UL;
#if !DEMO_VERSION
					else if(control == VCoreAPI.diagramForm)				return   0x8100000000000000UL;
#endif
					else
					{
						ulong					id;
						if(VCoreAPI.quickMenu != null)
						{
							if((id = VCoreAPI.quickMenu.ItemClassID(control)) != 0)
								return id;
						}
						if(VCoreAPI.diagramForm != null)
						{
							if((id = VCoreAPI.diagramForm.ItemClassID(control)) != 0)
								return id;
						}
							
						if(control is VIProperty)
							return (control as VIProperty).classID;
					}
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			return 0x8000000000000000UL;
		}
        public object				IDtoControl							(ulong id)
		{
			try
			{
				if(id == 0x8000000000000001UL)						return this.m_time.Control;
				else if(id == 0x8000000000000019UL)					return this.bkgWorkerInfo;
				else if(id == 0x8000000000000002UL)					return this.coreWnd;
				else if(id == 0x8000000000000006UL)					return this.vMenuStrip;
				else if(id == 0x8000000000000004UL)					return this.topToolStrip;
				else if(id == 0x8000000000000005UL)					return this.bottomToolStrip;
				else if(id == 0x8000000000000007UL)					return this.vSplitContainer1;
				else if(id == 0x8000000000000008UL)					return this.vSplitContainer2;
				else if(id == 0x8000000000000009UL)					return this.vSplitContainer3;
				else if(id == 0x8000000000000003UL)					return this.galleryImageList;
				else if(id == 0x800000000000000BUL)					return this.vehiclesTabPage;
				else if(id == 0x800000000000000AUL)					return this.galleryTabPage;
				else if(id == 0x800000000000000CUL)					return this.editTabPage;
				else if(id == 0x800000000000000DUL)					return this.galleryTreeView;
				else if(id == 0x800000000000000EUL)					return this.databaseListView.list;
				else if(id == 0x800000000000000FUL)					return this.databaseListView.header;
				else if(id == 0x8000000000000010UL)					return this.databaseListView.group;
				else if(id == 0x8000000000000011UL)					return this.databaseListView.columnsList;
				else if(id == 0x8000000000000012UL)					return VCoreAPI.quickMenu;
				else if(id == 0x8000000000000013UL)					return this.projectGroupBox;
				else if(id == 0x8000000000000014UL)					return this.propertiesGroupBox;
				else if(id == 0x8000000000000015UL)					return this.toolsGroupBox;
				else if(id == 0x8000000000000016UL)					return this.projectTreeView;
				else if(id == 0x8000000000000017UL)					return this.propertiesPanel;
				else if(id == 0x8000000000000018UL)					return this.toolsPanel;
#if !DEMO_VERSION
				else if(id == 0x8100000000000000UL)					return VCoreAPI.diagramForm;
#endif
				else
				{
					object					control;
					if(VCoreAPI.quickMenu != null)
					{
						if((control = VCoreAPI.quickMenu.FindItemByClassID(id)) != null)
							return control;
					}
					if(VCoreAPI.diagramForm != null)
					{
						if((control = VCoreAPI.diagramForm.FindItemByClassID(id)) != null)
							return (object)control;
					}
					{
						ToolStripItem		item;
						if((item = this.vMenuStrip.FindItemByClassID(id)) != null)		return (object)item;
						if((item = this.topToolStrip.FindItemByClassID(id)) != null)	return (object)item;
						if((item = this.bottomToolStrip.FindItemByClassID(id)) != null)	return (object)item;
					}
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			
			return this;
		}
		public Control ControlToReferenceControl(object control)
		{
			try
			{
				if(control != null)
				{
					if(control == this.m_time.Control)						return m_time.Control;
					else if(control == this.bkgWorkerInfo)					return bkgWorkerInfo;
					else if(control == this.coreWnd)						return coreWnd;
					else if(control == this.vMenuStrip)						return vMenuStrip;
					else if(control == this.topToolStrip)					return topToolStrip;
					else if(control == this.bottomToolStrip)				return bottomToolStrip;
					else if(control == this.vSplitContainer1)				return vSplitContainer1;
					else if(control == this.vSplitContainer2)				return vSplitContainer2;
					else if(control == this.vSplitContainer3)				return vSplitContainer3;
					else if(control == this.vehiclesTabPage)				return vehiclesTabPage;
					else if(control == this.galleryTabPage)					return galleryTabPage;
					else if(control == this.editTabPage)					return editTabPage;
					else if(control == this.galleryTreeView)				return galleryTreeView;
					else if(control == this.databaseListView.list)			return databaseListView.list;
					else if(control == this.databaseListView.header)		return databaseListView.header;
					else if(control == this.databaseListView.group)			return databaseListView.group;
					else if(control == this.databaseListView.columnsList)	return databaseListView.columnsList;
					else if(control == VCoreAPI.quickMenu)					return VCoreAPI.quickMenu;
					else if(control == this.projectGroupBox)				return projectGroupBox;
					else if(control == this.propertiesGroupBox)				return propertiesGroupBox;
					else if(control == this.toolsGroupBox)					return toolsGroupBox;
					else if(control == this.projectTreeView)				return projectTreeView;
					else if(control == this.propertiesPanel)				return propertiesPanel;
					else if(control == this.toolsPanel)						return toolsPanel;
#if !DEMO_VERSION
					else if(control == VCoreAPI.diagramForm)				return VCoreAPI.diagramForm;
#endif
					else
					{
						if(VCoreAPI.quickMenu != null && VCoreAPI.quickMenu.ItemClassID(control) != 0)
							return control as Control;
						if(VCoreAPI.diagramForm != null && VCoreAPI.diagramForm.ItemClassID(control) != 0)
							return control as Control;
						if(control is VIProperty)
							return null;
					}
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			return this;
		}
        public Control				IDtoReferenceControl				(ulong id)
		{
			try
			{
				if(id == 0x8000000000000001UL)						return this.m_time.Control;
				else if(id == 0x8000000000000019UL)					return this.bkgWorkerInfo;
				else if(id == 0x8000000000000002UL)					return this.coreWnd;
				else if(id == 0x8000000000000006UL)					return this.vMenuStrip;
				else if(id == 0x8000000000000004UL)					return this.topToolStrip;
				else if(id == 0x8000000000000005UL)					return this.bottomToolStrip;
				else if(id == 0x8000000000000007UL)					return this.vSplitContainer1;
				else if(id == 0x8000000000000008UL)					return this.vSplitContainer2;
				else if(id == 0x8000000000000009UL)					return this.vSplitContainer3;
				else if(id == 0x800000000000000BUL)					return this.vehiclesTabPage;
				else if(id == 0x800000000000000AUL)					return this.galleryTabPage;
				else if(id == 0x800000000000000CUL)					return this.editTabPage;
				else if(id == 0x800000000000000DUL)					return this.galleryTreeView;
				else if(id == 0x800000000000000EUL)					return this.databaseListView.list;
				else if(id == 0x800000000000000FUL)					return this.databaseListView.header;
				else if(id == 0x8000000000000010UL)					return this.databaseListView.group;
				else if(id == 0x8000000000000011UL)					return this.databaseListView.columnsList;
				else if(id == 0x8000000000000012UL)					return VCoreAPI.quickMenu;
				else if(id == 0x8000000000000013UL)					return this.projectGroupBox;
				else if(id == 0x8000000000000014UL)					return this.propertiesGroupBox;
				else if(id == 0x8000000000000015UL)					return this.toolsGroupBox;
				else if(id == 0x8000000000000016UL)					return this.projectTreeView;
				else if(id == 0x8000000000000017UL)					return this.propertiesPanel;
				else if(id == 0x8000000000000018UL)					return this.toolsPanel;
#if !DEMO_VERSION
				else if(id == 0x8100000000000000UL)					return VCoreAPI.diagramForm;
#endif
				else
				{
					object					control;
					if(VCoreAPI.quickMenu != null)
					{
						if((control = VCoreAPI.quickMenu.FindItemByClassID(id)) != null)
							return control as Control;
					}
					if(VCoreAPI.diagramForm != null)
					{
						if((control = VCoreAPI.diagramForm.FindItemByClassID(id)) != null)
							return control as Control;
					}
					if(this.vMenuStrip.FindItemByClassID(id) != null)		return null;
					if(this.topToolStrip.FindItemByClassID(id) != null)		return null;
					if(this.bottomToolStrip.FindItemByClassID(id) != null)	return null;
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			
			return this;
		}
		protected bool SelectPath(VTreeView treeView, VTreeView.Node node, string path)
		{
			try
			{
				if(node != null)
				{
					if(node.tag!= null && node.tag.ToString().ToLower() == path)
					{
						if(treeView.selectedNode != node)
						{
							treeView.Deselect();
							treeView.Select(node, true);
							treeView.ScrollTo(node);
						}
						return true;
					}
					else if(node.hasNodes)
					{
						foreach(VTreeView.Node child in node.nodes)
						{
							if(SelectPath(treeView, child, path))
								return child.expanded = true;
						}
					}
				}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			return false;
		}
		public void Perform(ActionType actionType, EventArgs e)
		{
			if(actionType == ActionType.Reset)
				return;

            if (e is FormEventArgs)
            {
                FormEventArgs   args = e as FormEventArgs;

                switch (actionType)
                {
                case ActionType.FormPathSelect:
                    string[] data;
                    if ((data = (args.param == null ? null : args.param.Split(new char[] { ';' }, 2))) != null && data.Length > 1)
                    {
                        string path = Config.configGlobal.BuildPath(data[1], false).ToLower();
                        if(ulong.Parse(data[0]) == 0x800000000000000DUL)
			                SelectPath(galleryTreeView, galleryTreeView.rootNode, path);
                    }
                    break;
                case ActionType.FormSetTime:
                    VCoreAPI.wnd_SetTime(args.param == null ? 0 : double.Parse(args.param));
                    VToolStripRenderer.OnUpdateUI();
                    break;
                }
            }
		}
#endregion

#region VIDragDropDataStore
		public string	DataRowToString(VGListView listView, DataRow row)
		{
            try
            {
				if(row != null)
				{
					switch(row["category"].ToString().Trim().ToLower())
					{
					case "multibody"		: return "vcrash.txtdata;" + row["category"].ToString() + ";" + row["model"].ToString();
					default					: return "vcrash.txtdata;" + row["id"].ToString();
					}
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return string.Empty;
		}
		public DataRowView StringToDataRow(VGListView listView, string text)	
		{
            try
            {
				if(listView != null && text != null && text.Length > 0)
				{
					DataView			view		= listView.tableView;
					string[]			data		= text.Split(';');
					if(view != null && data.Length > 1 && data[0] == "vcrash.txtdata")
					{
						for(int i = 0; i < view.Count; i++)
						{
							if(data.Length > 2 ? (data[1] == view[i].Row["category"].ToString() && data[2] == view[i].Row["model"].ToString()) : data[1] == view[i].Row["id"].ToString())
								return view[i];
						}
					}
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return null;
		}
#endregion

#region IPathConverter
		public string ConvertPath(string path)
		{
			try
			{
				string	tryPath			= Path.ChangeExtension(path, "vcm");
				if(File.Exists(tryPath))
					return tryPath;
				tryPath					= Path.ChangeExtension(path, "mbdef");
				if(File.Exists(tryPath))
					return tryPath;
				tryPath					= Path.ChangeExtension(path, "inc");
				if(File.Exists(tryPath))
					return tryPath;
				tryPath					= Path.ChangeExtension(path, "vc3");
				if(File.Exists(tryPath))
					return tryPath;
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return path;
		}
#endregion

#region Destructor
        protected override void Dispose(bool disposing)
        {
			if(disposing)
			{
				VCoreAPI.quickMenu				= null;
				VCoreAPI.diagramForm			= null;
				this.ShutMainFormTeacherEvents();
				VToolStripRenderer.UpdateUI		-= new System.EventHandler(this._updateUI);
				VToolStripRenderer.ChangeRenderer -= new System.EventHandler(this._ChangeRenderer);
				languageGlobal.PostChangeLanguage -= new System.EventHandler(this._PostChangeLanguage);
				if(components != null) 
					components.Dispose();
			}
			base.Dispose(disposing);
        }
#endregion

#region InitializeComponent

		private void		InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.vMenuStrip = new V.Forms.VMenuStrip();
			this.topToolStrip = new V.Forms.VToolStrip();
			this.vSplitContainer1 = new V.Forms.VSplitContainer();
			this.vPanel1 = new V.Forms.VPanel();
			this.databaseTabPanel = new V.Forms.VTabPanel();
			this.vehiclesTabPage = new V.Forms.VTabPage();
			this.databaseListView = new V.Forms.VGListViewControl();
			this.galleryTabPage = new V.Forms.VTabPage();
			this.vSplitContainer3 = new V.Forms.VSplitContainer();
			this.galleryTreeView = new V.Forms.VTreeView();
			this.galleryImageList = new V.Forms.VImageList();
			this.editTabPage = new V.Forms.VTabPage();
			this.vPanel2 = new V.Forms.VPanel();
			this.projectGroupBox = new V.Forms.VGroupBox();
			this.projectTreeView = new V.Forms.VTreeView();
			this.propertiesGroupBox = new V.Forms.VGroupBox();
			this.propertiesPanel = new V.Forms.VPropertyPanel();
			this.toolsGroupBox = new V.Forms.VGroupBox();
			this.toolsPanel = new V.Forms.VPropertyPanel();
			this.vSplitContainer2 = new V.Forms.VSplitContainer();
			this.coreWnd = new V.Forms.VCoreWnd();
			this.bottomToolStrip = new V.Forms.VToolStrip();
			this.statusBar = new System.Windows.Forms.Label();
			this.bkgWorkerInfo = new V.Forms.VBkgWorkerInfoControl();
			this.vSplitContainer1.Panel1.SuspendLayout();
			this.vSplitContainer1.Panel2.SuspendLayout();
			this.vSplitContainer1.SuspendLayout();
			this.vPanel1.SuspendLayout();
			this.databaseTabPanel.SuspendLayout();
			this.vehiclesTabPage.SuspendLayout();
			this.galleryTabPage.SuspendLayout();
			this.vSplitContainer3.Panel1.SuspendLayout();
			this.vSplitContainer3.Panel2.SuspendLayout();
			this.vSplitContainer3.SuspendLayout();
			this.editTabPage.SuspendLayout();
			this.vPanel2.SuspendLayout();
			this.projectGroupBox.SuspendLayout();
			this.propertiesGroupBox.SuspendLayout();
			this.toolsGroupBox.SuspendLayout();
			this.vSplitContainer2.Panel1.SuspendLayout();
			this.vSplitContainer2.Panel2.SuspendLayout();
			this.vSplitContainer2.SuspendLayout();
			this.SuspendLayout();
			// 
			// vMenuStrip
			// 
			this.vMenuStrip.AllowDrop = true;
			this.vMenuStrip.Location = new System.Drawing.Point(0, 0);
			this.vMenuStrip.Name = "vMenuStrip";
			this.vMenuStrip.Padding = new System.Windows.Forms.Padding(2, 2, 2, 0);
			this.vMenuStrip.Size = new System.Drawing.Size(784, 24);
			this.vMenuStrip.TabIndex = 0;
			this.vMenuStrip.toolsUpdateFlag = VCoreAPI.UpdateFlag.tools;
			// 
			// topToolStrip
			// 
			this.topToolStrip.AllowDrop = true;
			this.topToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.topToolStrip.ImageScalingSize = new System.Drawing.Size(26, 26);
			this.topToolStrip.Location = new System.Drawing.Point(0, 0);
			this.topToolStrip.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
			this.topToolStrip.Name = "topToolStrip";
			this.topToolStrip.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.topToolStrip.ShowItemToolTips = false;
			this.topToolStrip.Size = new System.Drawing.Size(570, 25);
			this.topToolStrip.TabIndex = 1;
			this.topToolStrip.toolsUpdateFlag = VCoreAPI.UpdateFlag.tools;
			// 
			// vSplitContainer1
			// 
			this.vSplitContainer1.AllowDrop = true;
			this.vSplitContainer1.collapsed = false;
			this.vSplitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vSplitContainer1.drawLogo = true;
			this.vSplitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.vSplitContainer1.Location = new System.Drawing.Point(0, 24);
			this.vSplitContainer1.Name = "vSplitContainer1";
			// 
			// vSplitContainer1.Panel1
			// 
			this.vSplitContainer1.Panel1.Controls.Add(this.vPanel1);
			this.vSplitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(5, 5, 0, 5);
			this.vSplitContainer1.Panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.vSplitContainer1_Panel1_Paint);
			this.vSplitContainer1.Panel1MinSize = 0;
			// 
			// vSplitContainer1.Panel2
			// 
			this.vSplitContainer1.Panel2.Controls.Add(this.vSplitContainer2);
			this.vSplitContainer1.Panel2MinSize = 0;
			this.vSplitContainer1.Size = new System.Drawing.Size(784, 540);
			this.vSplitContainer1.SplitterDistance = 200;
			this.vSplitContainer1.SplitterWidth = 14;
			this.vSplitContainer1.TabIndex = 2;
			// 
			// vPanel1
			// 
			this.vPanel1.Controls.Add(this.databaseTabPanel);
			this.vPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vPanel1.Location = new System.Drawing.Point(5, 5);
			this.vPanel1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.vPanel1.Name = "vPanel1";
			this.vPanel1.Size = new System.Drawing.Size(195, 530);
			this.vPanel1.TabIndex = 3;
			// 
			// databaseTabPanel
			// 
			this.databaseTabPanel.Controls.Add(this.vehiclesTabPage);
			this.databaseTabPanel.Controls.Add(this.galleryTabPage);
			this.databaseTabPanel.Controls.Add(this.editTabPage);
			this.databaseTabPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.databaseTabPanel.Location = new System.Drawing.Point(0, 0);
			this.databaseTabPanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.databaseTabPanel.Name = "databaseTabPanel";
			this.databaseTabPanel.pressedControl = this.galleryTabPage;
			this.databaseTabPanel.Size = new System.Drawing.Size(195, 530);
			this.databaseTabPanel.TabIndex = 4;
			// 
			// vehiclesTabPage
			// 
			this.vehiclesTabPage.AllowDrop = true;
			this.vehiclesTabPage.Controls.Add(this.databaseListView);
			this.vehiclesTabPage.Location = new System.Drawing.Point(4, 0);
			this.vehiclesTabPage.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.vehiclesTabPage.MinimumSize = new System.Drawing.Size(0, 26);
			this.vehiclesTabPage.Name = "vehiclesTabPage";
			this.vehiclesTabPage.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.vehiclesTabPage.pressed = false;
			this.vehiclesTabPage.selected = false;
			this.vehiclesTabPage.Size = new System.Drawing.Size(166, 105);
			this.vehiclesTabPage.TabIndex = 5;
			this.vehiclesTabPage.TabStop = false;
			this.vehiclesTabPage.Text = "vehicles";
			// 
			// databaseListView
			// 
			this.databaseListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.databaseListView.Location = new System.Drawing.Point(0, 26);
			this.databaseListView.Name = "databaseListView";
			this.databaseListView.Size = new System.Drawing.Size(166, 79);
			this.databaseListView.TabIndex = 6;
			this.databaseListView.table = null;
			this.databaseListView.useDragDrop = true;
			// 
			// galleryTabPage
			// 
			this.galleryTabPage.AllowDrop = true;
			this.galleryTabPage.Controls.Add(this.vSplitContainer3);
			this.galleryTabPage.Location = new System.Drawing.Point(4, 108);
			this.galleryTabPage.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.galleryTabPage.MinimumSize = new System.Drawing.Size(0, 26);
			this.galleryTabPage.Name = "galleryTabPage";
			this.galleryTabPage.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.galleryTabPage.pressed = true;
			this.galleryTabPage.selected = false;
			this.galleryTabPage.Size = new System.Drawing.Size(166, 180);
			this.galleryTabPage.TabIndex = 7;
			this.galleryTabPage.TabStop = false;
			this.galleryTabPage.Text = "gallery";
			// 
			// vSplitContainer3
			// 
			this.vSplitContainer3.AllowDrop = true;
			this.vSplitContainer3.collapsed = false;
			this.vSplitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vSplitContainer3.drawLogo = true;
			this.vSplitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.vSplitContainer3.Location = new System.Drawing.Point(0, 26);
			this.vSplitContainer3.Name = "vSplitContainer3";
			this.vSplitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// vSplitContainer3.Panel1
			// 
			this.vSplitContainer3.Panel1.Controls.Add(this.galleryTreeView);
			this.vSplitContainer3.Panel1MinSize = 0;
			// 
			// vSplitContainer3.Panel2
			// 
			this.vSplitContainer3.Panel2.Controls.Add(this.galleryImageList);
			this.vSplitContainer3.Panel2MinSize = 0;
			this.vSplitContainer3.Size = new System.Drawing.Size(166, 154);
			this.vSplitContainer3.SplitterDistance = 110;
			this.vSplitContainer3.SplitterWidth = 14;
			this.vSplitContainer3.TabIndex = 8;
			// 
			// galleryTreeView
			// 
			this.galleryTreeView.AllowDrop = true;
			this.galleryTreeView.capture = false;
			this.galleryTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.galleryTreeView.hotNode = null;
			this.galleryTreeView.Location = new System.Drawing.Point(0, 0);
			this.galleryTreeView.Name = "galleryTreeView";
			this.galleryTreeView.resetByTeacher = false;
			this.galleryTreeView.scrollPosition = 0;
			this.galleryTreeView.singleSelection = true;
			this.galleryTreeView.Size = new System.Drawing.Size(166, 110);
			this.galleryTreeView.TabIndex = 9;
			this.galleryTreeView.useDragDrop = false;
			this.galleryTreeView.SelectionChange += new System.EventHandler<V.Forms.VTreeView.NodeChangeEventArgs>(this.galleryTreeView_SelectionChange);
			// 
			// galleryImageList
			// 
			this.galleryImageList.AllowDrop = true;
			this.galleryImageList.capture = false;
			this.galleryImageList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.galleryImageList.extension = ".bmp;.jpg;.png;";
			this.galleryImageList.Location = new System.Drawing.Point(0, 0);
			this.galleryImageList.Name = "galleryImageList";
			this.galleryImageList.path = "";
			this.galleryImageList.pathConverter = null;
			this.galleryImageList.scrollPosition = 0;
			this.galleryImageList.selected = -1;
			this.galleryImageList.Size = new System.Drawing.Size(166, 30);
			this.galleryImageList.TabIndex = 10;
			// 
			// editTabPage
			// 
			this.editTabPage.AllowDrop = true;
			this.editTabPage.Controls.Add(this.vPanel2);
			this.editTabPage.Location = new System.Drawing.Point(4, 291);
			this.editTabPage.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.editTabPage.MinimumSize = new System.Drawing.Size(0, 26);
			this.editTabPage.Name = "editTabPage";
			this.editTabPage.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.editTabPage.pressed = false;
			this.editTabPage.selected = false;
			this.editTabPage.Size = new System.Drawing.Size(166, 225);
			this.editTabPage.TabIndex = 11;
			this.editTabPage.TabStop = false;
			this.editTabPage.Text = "edit";
			// 
			// vPanel2
			// 
			this.vPanel2.Controls.Add(this.projectGroupBox);
			this.vPanel2.Controls.Add(this.propertiesGroupBox);
			this.vPanel2.Controls.Add(this.toolsGroupBox);
			this.vPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vPanel2.Location = new System.Drawing.Point(0, 26);
			this.vPanel2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.vPanel2.Name = "vPanel2";
			this.vPanel2.Size = new System.Drawing.Size(166, 199);
			this.vPanel2.TabIndex = 12;
			// 
			// projectGroupBox
			// 
			this.projectGroupBox.AllowDrop = true;
			this.projectGroupBox.capture = false;
			this.projectGroupBox.Controls.Add(this.projectTreeView);
			this.projectGroupBox.Location = new System.Drawing.Point(16, 19);
			this.projectGroupBox.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.projectGroupBox.MinimumSize = new System.Drawing.Size(0, 15);
			this.projectGroupBox.Name = "projectGroupBox";
			this.projectGroupBox.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.projectGroupBox.preferredSize = new System.Drawing.Size(25, 300);
			this.projectGroupBox.Size = new System.Drawing.Size(143, 81);
			this.projectGroupBox.TabIndex = 13;
			this.projectGroupBox.TabStop = false;
			this.projectGroupBox.Text = "project";
			this.projectGroupBox.ActiveTabChange += new System.EventHandler(this._projectGroupBox_ActiveTabChange);
			// 
			// projectTreeView
			// 
			this.projectTreeView.AllowDrop = true;
			this.projectTreeView.capture = false;
			this.projectTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.projectTreeView.hotNode = null;
			this.projectTreeView.Location = new System.Drawing.Point(2, 15);
			this.projectTreeView.Name = "projectTreeView";
			this.projectTreeView.resetByTeacher = false;
			this.projectTreeView.scrollPosition = 0;
			this.projectTreeView.singleSelection = false;
			this.projectTreeView.Size = new System.Drawing.Size(139, 63);
			this.projectTreeView.TabIndex = 14;
			this.projectTreeView.useDragDrop = false;
			this.projectTreeView.SelectionChange += new System.EventHandler<V.Forms.VTreeView.NodeChangeEventArgs>(this._projectTreeView_SelectionChange);
			this.projectTreeView.PropFrozenChange += new System.EventHandler<V.Forms.VTreeView.NodeChangeEventArgs>(this._projectTreeView_PropFrozenChange);
			this.projectTreeView.PropHiddenChange += new System.EventHandler<V.Forms.VTreeView.NodeChangeEventArgs>(this._projectTreeView_PropHiddenChange);
			this.projectTreeView.PropOpenChange += new System.EventHandler<V.Forms.VTreeView.NodeChangeEventArgs>(this._projectTreeView_PropOpenChange);
			this.projectTreeView.SelectionPreChange += new System.EventHandler(this._projectTreeView_SelectionPreChange);
			this.projectTreeView.SelectionPostChange += new System.EventHandler(this._projectTreeView_SelectionPostChange);
			this.projectTreeView.PropCurrentChange += new System.EventHandler<V.Forms.VTreeView.NodeChangeEventArgs>(this._projectTreeView_PropCurrentChange);
			// 
			// propertiesGroupBox
			// 
			this.propertiesGroupBox.AllowDrop = true;
			this.propertiesGroupBox.capture = false;
			this.propertiesGroupBox.Controls.Add(this.propertiesPanel);
			this.propertiesGroupBox.Location = new System.Drawing.Point(16, 100);
			this.propertiesGroupBox.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.propertiesGroupBox.MinimumSize = new System.Drawing.Size(0, 15);
			this.propertiesGroupBox.Name = "propertiesGroupBox";
			this.propertiesGroupBox.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.propertiesGroupBox.preferredSize = new System.Drawing.Size(25, 200);
			this.propertiesGroupBox.Size = new System.Drawing.Size(143, 38);
			this.propertiesGroupBox.TabIndex = 15;
			this.propertiesGroupBox.TabStop = false;
			this.propertiesGroupBox.Text = "properties";
			// 
			// propertiesPanel
			// 
			this.propertiesPanel.capture = false;
			this.propertiesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertiesPanel.Location = new System.Drawing.Point(2, 15);
			this.propertiesPanel.Name = "propertiesPanel";
			this.propertiesPanel.scrollPosition = 0;
			this.propertiesPanel.Size = new System.Drawing.Size(139, 20);
			this.propertiesPanel.TabIndex = 0;
			// 
			// toolsGroupBox
			// 
			this.toolsGroupBox.AllowDrop = true;
			this.toolsGroupBox.capture = false;
			this.toolsGroupBox.Controls.Add(this.toolsPanel);
			this.toolsGroupBox.Location = new System.Drawing.Point(16, 138);
			this.toolsGroupBox.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.toolsGroupBox.MinimumSize = new System.Drawing.Size(0, 15);
			this.toolsGroupBox.Name = "toolsGroupBox";
			this.toolsGroupBox.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.toolsGroupBox.preferredSize = new System.Drawing.Size(25, 100);
			this.toolsGroupBox.Size = new System.Drawing.Size(143, 40);
			this.toolsGroupBox.TabIndex = 17;
			this.toolsGroupBox.TabStop = false;
			this.toolsGroupBox.Text = "tools";
			// 
			// toolsPanel
			// 
			this.toolsPanel.capture = false;
			this.toolsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolsPanel.Location = new System.Drawing.Point(2, 15);
			this.toolsPanel.Name = "toolsPanel";
			this.toolsPanel.scrollPosition = 0;
			this.toolsPanel.Size = new System.Drawing.Size(139, 22);
			this.toolsPanel.TabIndex = 0;
			// 
			// vSplitContainer2
			// 
			this.vSplitContainer2.AllowDrop = true;
			this.vSplitContainer2.collapsed = false;
			this.vSplitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vSplitContainer2.drawLogo = false;
			this.vSplitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.vSplitContainer2.Location = new System.Drawing.Point(0, 0);
			this.vSplitContainer2.Name = "vSplitContainer2";
			this.vSplitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// vSplitContainer2.Panel1
			// 
			this.vSplitContainer2.Panel1.Controls.Add(this.coreWnd);
			this.vSplitContainer2.Panel1.Controls.Add(this.bottomToolStrip);
			this.vSplitContainer2.Panel1.Controls.Add(this.topToolStrip);
			this.vSplitContainer2.Panel1MinSize = 0;
			// 
			// vSplitContainer2.Panel2
			// 
			this.vSplitContainer2.Panel2.Controls.Add(this.statusBar);
			this.vSplitContainer2.Panel2.Controls.Add(this.bkgWorkerInfo);
			this.vSplitContainer2.Panel2.Padding = new System.Windows.Forms.Padding(5, 0, 5, 5);
			this.vSplitContainer2.Panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.vSplitContainer2_Panel2_Paint);
			this.vSplitContainer2.Panel2MinSize = 0;
			this.vSplitContainer2.Size = new System.Drawing.Size(570, 540);
			this.vSplitContainer2.SplitterDistance = 480;
			this.vSplitContainer2.SplitterWidth = 14;
			this.vSplitContainer2.TabIndex = 19;
			// 
			// coreWnd
			// 
			this.coreWnd.BackColor = System.Drawing.SystemColors.WindowFrame;
			this.coreWnd.Dock = System.Windows.Forms.DockStyle.Fill;
			this.coreWnd.Location = new System.Drawing.Point(0, 25);
			this.coreWnd.Name = "coreWnd";
			this.coreWnd.Size = new System.Drawing.Size(570, 430);
			this.coreWnd.TabIndex = 20;
			// 
			// bottomToolStrip
			// 
			this.bottomToolStrip.AllowDrop = true;
			this.bottomToolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottomToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.bottomToolStrip.ImageScalingSize = new System.Drawing.Size(26, 26);
			this.bottomToolStrip.Location = new System.Drawing.Point(0, 455);
			this.bottomToolStrip.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
			this.bottomToolStrip.Name = "bottomToolStrip";
			this.bottomToolStrip.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.bottomToolStrip.ShowItemToolTips = false;
			this.bottomToolStrip.Size = new System.Drawing.Size(570, 25);
			this.bottomToolStrip.TabIndex = 21;
			this.bottomToolStrip.toolsUpdateFlag = VCoreAPI.UpdateFlag.tools;
			// 
			// statusBar
			// 
			this.statusBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusBar.Location = new System.Drawing.Point(5, 0);
			this.statusBar.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(487, 41);
			this.statusBar.TabIndex = 1;
			// 
			// bkgWorkerInfo
			// 
			this.bkgWorkerInfo.AllowDrop = true;
			this.bkgWorkerInfo.BackColor = System.Drawing.SystemColors.Control;
			this.bkgWorkerInfo.Dock = System.Windows.Forms.DockStyle.Right;
			this.bkgWorkerInfo.Location = new System.Drawing.Point(492, 0);
			this.bkgWorkerInfo.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.bkgWorkerInfo.Name = "bkgWorkerInfo";
			this.bkgWorkerInfo.Size = new System.Drawing.Size(73, 41);
			this.bkgWorkerInfo.TabIndex = 0;
			this.bkgWorkerInfo.TabStop = false;
			// 
			// MainForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(784, 564);
			this.Controls.Add(this.vSplitContainer1);
			this.Controls.Add(this.vMenuStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.vMenuStrip;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultBounds;
			this.Text = "Virtual CRASH 3";
			this.Load += new System.EventHandler(this._Load);
			this.Move += new System.EventHandler(this._Move);
			this.Resize += new System.EventHandler(this._Resize);
			this.vSplitContainer1.Panel1.ResumeLayout(false);
			this.vSplitContainer1.Panel2.ResumeLayout(false);
			this.vSplitContainer1.ResumeLayout(false);
			this.vPanel1.ResumeLayout(false);
			this.databaseTabPanel.ResumeLayout(false);
			this.vehiclesTabPage.ResumeLayout(false);
			this.galleryTabPage.ResumeLayout(false);
			this.vSplitContainer3.Panel1.ResumeLayout(false);
			this.vSplitContainer3.Panel2.ResumeLayout(false);
			this.vSplitContainer3.ResumeLayout(false);
			this.editTabPage.ResumeLayout(false);
			this.vPanel2.ResumeLayout(false);
			this.projectGroupBox.ResumeLayout(false);
			this.propertiesGroupBox.ResumeLayout(false);
			this.toolsGroupBox.ResumeLayout(false);
			this.vSplitContainer2.Panel1.ResumeLayout(false);
			this.vSplitContainer2.Panel1.PerformLayout();
			this.vSplitContainer2.Panel2.ResumeLayout(false);
			this.vSplitContainer2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
#endregion
    }
}
