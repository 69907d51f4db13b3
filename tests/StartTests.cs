using System;
using V.Forms;
using Xunit;

namespace VCrash.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainWindowHoldsTheEngineToolsInMenuAndStrips()
		{
			App.Run(() =>
			{
				VMenuStrip menu = App.Field<VMenuStrip>(App.Form, "vMenuStrip");
				VToolStrip top = App.Field<VToolStrip>(App.Form, "topToolStrip");
				ulong newTool = 0x138800000001UL;
				// Menu items carry the menu's 0x9 mark in the top byte of their class ID.
				Assert.NotNull(menu.FindItemByClassID(0x9000000000000000UL | newTool));
				// The shipped config.xml names English, so tooltips carry its descriptions from the start.
				Assert.Equal("English", App.StartLanguage);
				Assert.Contains("Start a new, empty project", ((VToolStripButton)top.FindItemByClassID(newTool)).description);
				Assert.Equal(VCoreAPI.topControl, App.Form);
			});
		}
	}
}
