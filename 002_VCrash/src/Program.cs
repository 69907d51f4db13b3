using System;
using System.Windows.Forms;

namespace VCrash
{
	public static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(Start());
			Stop();
		}

		/// <summary>
		/// Loads the engine beside the exe, then the config (its theme goes to the engine), and
		/// creates the main window.
		/// </summary>
		public static MainForm Start()
		{
			VCoreAPI.api						= "VCore.dll";
			VCoreAPI.core_Init(0, 0, null, null);
			Config.Load();
			if(Config.configGlobal.rendererName.Length > 0)
				VCoreAPI.wnd_SetRendererByName(Config.configGlobal.rendererName);
			MainForm							form				= new MainForm();
			VCoreAPI.topControl					= form;
			VCoreAPI.toolTip					= new ToolTip();
			return form;
		}

		/// <summary>
		/// Saves the config while the engine is still loaded, then unloads the engine.
		/// </summary>
		public static void Stop()
		{
			Config.Save();
			VCoreAPI.core_Done();
			VCoreAPI.api						= null;
		}
	}
}
