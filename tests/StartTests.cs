using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
				Assert.NotNull(top.FindItemByClassID(newTool));
				Assert.Equal(VCoreAPI.topControl, App.Form);
			});
		}

		[Fact]
		public void StartBindsEveryEngineExportAndTheWin32Calls()
		{
			App.Run(() =>
			{
				FieldInfo[] exports = typeof(VCoreAPI).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)).ToArray();
				Assert.Equal(152, exports.Length);
				Assert.All(exports, f => Assert.NotNull(f.GetValue(null)));
				Assert.Equal(0, VCoreAPI.Win32.GetAsyncKeyState((int)Keys.Escape) & 0x8000);
			});
		}
	}
}
