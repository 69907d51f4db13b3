using System.IO;
using System.Linq;
using System.Windows.Forms;
using V.Forms;
using Xunit;

namespace VCrash.Tests
{
	/// <summary>Jobs 1 (config.xml), 11 (themes), 12 (language), 13 (show/hide panels).</summary>
	public class WindowTests
	{
		static string ConfigPath { get { return Config.configGlobal.BuildPath("config.xml", false); } }

		static void ClickMenu(ulong classID)
		{
			App.Field<VMenuStrip>(App.Form, "vMenuStrip").FindItemByClassID(classID).PerformClick();
		}

		[Fact]
		public void ThemeMenuRestylesTheWindowAndConfigKeepsIt()
		{
			App.Run(() =>
			{
				// Window > Theme > Gray, picked in the open submenu: the pick closes the whole menu.
				ToolStripItem gray = App.Field<VMenuStrip>(App.Form, "vMenuStrip").FindItemByClassID(0x9000022600000004UL);
				ToolStripDropDownItem theme = (ToolStripDropDownItem)gray.OwnerItem, window = (ToolStripDropDownItem)theme.OwnerItem;
				window.ShowDropDown();
				theme.ShowDropDown();
				gray.PerformClick();
				Assert.False(window.DropDown.Visible);
				Assert.Equal("gray", VToolStripRenderer.toolStripRenderer.theme);
				Assert.Equal(VToolStripRenderer.toolStripRenderer.backColor, App.Form.BackColor);
				Assert.Equal(VToolStripRenderer.toolStripRenderer.frameColor.ToArgb(), VCoreAPI.wnd_GetColor(0));
				Config.Save();
				Assert.Contains("<Theme>gray</Theme>", File.ReadAllText(ConfigPath));

				ClickMenu(0x9000022600000001UL);	// Vista Black
				Assert.Equal("black", VToolStripRenderer.toolStripRenderer.theme);
				Config.Load();
				Assert.Equal("gray", VToolStripRenderer.toolStripRenderer.theme);
				ClickMenu(0x9000022600000003UL);	// Classic
			});
		}

		[Fact]
		public void BrokenOrMissingConfigKeepsTheCurrentSettings()
		{
			App.Run(() =>
			{
				string theme = VToolStripRenderer.toolStripRenderer.theme;
				File.WriteAllText(ConfigPath, "<Config><Theme>");
				Config.Load();
				File.Delete(ConfigPath);
				Config.Load();
				Assert.Equal(theme, VToolStripRenderer.toolStripRenderer.theme);
			});
		}

		[Fact]
		public void LanguageFormAppliesADictionaryToMenusAndTabs()
		{
			App.Run(() =>
			{
				string[] listed = null;
				Control time = App.Field<VToolStripControlHost>(App.Form, "m_time").Control;
				Dialogs.Answer(() => ClickMenu(0x9000023F000000C8UL), form =>	// Window > Language
				{
					ListBox list = App.Field<ListBox>(form, "m_list");
					listed = list.Items.Cast<object>().Select(i => i.ToString()).ToArray();
					list.SelectedItem = "Deutsch";
					form.AcceptButton.PerformClick();
				});
				Assert.Contains("English", listed);
				Assert.Equal("Deutsch", Config.configGlobal.language);
				VMenuStrip menu = App.Field<VMenuStrip>(App.Form, "vMenuStrip");
				Assert.Contains("Hilfe", menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
				Assert.Equal("Fahrzeuge", App.Field<VTabPage>(App.Form, "vehiclesTabPage").Text);
				// The rebuilt strips hold a new time slider; the old one is disposed, not left to a finalizer.
				Assert.True(time.IsDisposed);

				// A dictionary folder with no files leaves every text at its default.
				Directory.CreateDirectory(Path.Combine(Config.configGlobal.rootPath, "lang", "Empty"));
				Config.configGlobal.language = "Empty";
				Assert.Equal("vehicles", App.Field<VTabPage>(App.Form, "vehiclesTabPage").Text);
				Config.configGlobal.language = "English";
				Assert.Contains("Help", menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
			});
		}

		[Fact]
		public void F10HidesAndRestoresThePanels()
		{
			App.Run(() =>
			{
				VSplitContainer left = App.Field<VSplitContainer>(App.Form, "vSplitContainer1");
				VSplitContainer right = App.Field<VSplitContainer>(App.Form, "vSplitContainer2");
				bool collapsed = left.collapsed;
				Message msg = new Message();
				Assert.True((bool)App.Call(App.Form, "ProcessCmdKey", msg, Keys.F10));
				Assert.Equal(!collapsed, left.collapsed);
				Assert.Equal(!collapsed, right.collapsed);
				App.Call(App.Form, "ProcessCmdKey", msg, Keys.F10);
				Assert.Equal(collapsed, left.collapsed);
			});
		}
	}
}
