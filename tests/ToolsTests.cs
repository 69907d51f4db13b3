using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using V.Forms;
using Xunit;

namespace VCrash.Tests
{
	public class ToolsTests
	{
		const ulong NewTool = 0x138800000001UL, OpenTool = 0x138800000002UL, SaveTool = 0x138800000003UL, MapTool = 0x138800000004UL,
			ExportTool = 0x138800000005UL, AddGroup = 0x138900000001UL, AddPole = 0x138900000002UL, NextSubType = 0x138D00000001UL,
			Grid = 0x138B00000001UL;

		static VMenuStrip Menu { get { return App.Field<VMenuStrip>(App.Form, "vMenuStrip"); } }
		static VToolStrip Top { get { return App.Field<VToolStrip>(App.Form, "topToolStrip"); } }
		static VToolStrip Bottom { get { return App.Field<VToolStrip>(App.Form, "bottomToolStrip"); } }
		static ToolStripMenuItem MenuItem(ulong tool) { return (ToolStripMenuItem)Menu.FindItemByClassID(0x9000000000000000UL | tool); }

		internal static string Element(int i)
		{
			IntPtr name; int sel, hid, frz, open, cur, type, level;
			VCoreAPI.project_ElementInfo(i, out name, out sel, out hid, out frz, out open, out cur, out type, out level);
			return Marshal.PtrToStringAuto(name);
		}
		internal static void ResetEngine() { App.Run(() => { VCoreAPI.core_Reset(1); VCoreAPI.core_SetProjectListMode(0); VToolStripRenderer.OnUpdateUI(); }); }
		internal static string LastElement() { return Element(VCoreAPI.project_ElementCount() - 1); }
		static bool Shortcut(Keys keys)
		{
			object[] args = { new Message(), keys };
			return (bool)App.Call(App.Form, "ProcessCmdKey", args);
		}
		static string Temp(string name, string text)
		{
			string path = Path.Combine(Path.GetTempPath(), "vcrash-tools-" + name);
			if (text != null) System.IO.File.WriteAllText(path, text); else System.IO.File.Delete(path);
			return path;
		}

		[Fact]
		public void ToolClickedInTheMenuReachesTheEngineAndTheTreeShowsItsNewElement()
		{
			ResetEngine();
			App.Run(() =>
			{
				int count = VCoreAPI.project_ElementCount();
				MenuItem(AddPole).PerformClick();
				Assert.Equal(count + 1, VCoreAPI.project_ElementCount());
				Assert.StartsWith("Pole ", LastElement());
				VTreeView tree = App.Field<VTreeView>(App.Form, "projectTreeView");
				Assert.Equal(LastElement(), tree.rootNode.nodes[0].nodes.Last().nodes.Last().ToString());
			});
		}

		[Fact]
		public void ShortcutKeyRunsItsToolAndTheCheckableToolShowsTheEngineState_NotWhileAPropertyIsEdited()
		{
			App.Run(() =>
			{
				bool grid = (VCoreAPI.tools_Flags(Grid) & 1) != 0;
				Assert.True(Shortcut(Keys.Control | Keys.G));
				Assert.Equal(!grid, (VCoreAPI.tools_Flags(Grid) & 1) != 0);
				Assert.Equal(!grid, ((ToolStripButton)Bottom.FindItemByClassID(Grid)).Checked);
				Assert.Equal(!grid, MenuItem(Grid).Checked);
				Assert.False(Shortcut(Keys.Control | Keys.F12));

				App.Field<VTabPage>(App.Form, "editTabPage").pressed = true;
				VPropertyPanel panel = App.Field<VPropertyPanel>(App.Form, "propertiesPanel");
				var name = panel.categories[0].items[0];
				panel.categories[0].collapsed = false;
				Assert.True(name.Activate(name.ClientRectangle(panel.DisplayRectangle)));
				Assert.False(Shortcut(Keys.Control | Keys.G));
				panel.EditDeactivate();
				Assert.Equal(!grid, (VCoreAPI.tools_Flags(Grid) & 1) != 0);
			});
		}

		[Fact]
		public void GroupDropDownHoldsTheGroupAndItsFaceRunsTheDefaultTool()
		{
			App.Run(() =>
			{
				VToolStripDropDownButton group = (VToolStripDropDownButton)Top.FindItemByGroupID(AddGroup);
				Assert.Equal(new[] { "Add Barrier", "Add Pole", "Add Camera" }, group.DropDownItems.OfType<VToolStripMenuItem>().Select(i => i.Text));
				Assert.Equal(AddGroup, group.classID);
				Assert.Same(((VToolStripMenuItem)group.DropDownItems[0]).Image, group.Image);
				group.PerformClick();
				Assert.StartsWith("Barrier ", LastElement());
			});
		}

		[Fact]
		public void SubTypesDropDownListsTheEngineSubTypesAndAPickSetsTheLevel()
		{
			App.Run(() =>
			{
				VSubTypesDropDownButton sub = Top.Items.OfType<VSubTypesDropDownButton>().Single();
				Assert.Equal(new[] { "Sedan", "Truck", "Bus" }, sub.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
				// Opened and closed by hovering, then a pick with the mouse: the closed drop-down keeps
				// neither the keyboard (Mono's capture) nor the focus, so shortcuts still work.
				System.Reflection.PropertyInfo capture = typeof(Application).GetProperty("KeyboardCapture", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
				sub.ShowDropDown();
				sub.HideDropDown();
				Assert.Null(capture.GetValue(null));
				sub.ShowDropDown();
				Rectangle truck = sub.DropDownItems[1].Bounds;
				foreach (string m in new[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
					App.Call(sub.DropDown, m, new MouseEventArgs(MouseButtons.Left, 1, truck.X + 5, truck.Y + 5, 0));
				Assert.Equal(2, VCoreAPI.subtypes_GetLevel());
				Assert.False(sub.DropDown.Visible);
				Assert.False(sub.DropDown.ContainsFocus);
				Assert.Null(capture.GetValue(null));
				Assert.Equal(((VIProperty)sub.DropDownItems[1]).classID, sub.classID);

				MenuItem(NextSubType).PerformClick();
				Assert.Equal(3, VCoreAPI.subtypes_GetLevel());
				Assert.Equal(((VIProperty)sub.DropDownItems[2]).classID, sub.classID);
			});
		}

		[Fact]
		public void ToolWithoutAnIconIsInTheMenuOnly()
		{
			App.Run(() =>
			{
				Assert.NotNull(MenuItem(ExportTool));
				Assert.Null(Top.FindItemByClassID(ExportTool));
				Assert.NotNull(Top.FindItemByClassID(SaveTool));
			});
		}

		[Fact]
		public void OpenToolHandsTheChosenFileAndTheImportParametersToTheEngine()
		{
			string csv = Temp("laps.csv", "time;speed\n0;10\n1;9\n");
			Form import = null;
			ResetEngine();
			Dialogs.Answer(() => MenuItem(OpenTool).PerformClick(),
				dlg => { Assert.Equal("Project files (*.vc4)|*.vc4|CSV track data (*.csv)|*.csv|All files (*.*)|*.*", App.Field<OpenFileDialog>(dlg, "owner").Filter); Dialogs.File(csv)(dlg); },
				dlg =>
				{
					import = dlg;
					VPropertyPanel panel = (VPropertyPanel)Dialogs.Find(dlg, c => c is VPropertyPanel);
					var items = panel.categories[0].items;
					Assert.Equal(Path.GetFileName(csv), items[0].value);
					items.Single(i => i.ToString() == "Element name").UpdateValue("lap times");
					Dialogs.Click(dlg, "OK");
				});
			Assert.IsType<ImpExpForm>(import);
			App.Run(() => Assert.Equal("lap times (2 rows x 2 cols, scale 1.00)", LastElement()));
		}

		[Fact]
		public void CancelInTheOpenDialogOrTheImportParametersImportsNothing()
		{
			string csv = Temp("cancel.csv", "a;b\n1;2\n");
			ResetEngine();
			int count = VCoreAPI.project_ElementCount();
			Dialogs.Answer(() => MenuItem(OpenTool).PerformClick(), Dialogs.Press("Cancel"));
			Dialogs.Answer(() => MenuItem(OpenTool).PerformClick(), Dialogs.File(csv), Dialogs.Press("Cancel"));
			Assert.Equal(count, VCoreAPI.project_ElementCount());
		}

		[Fact]
		public void SeveralFilesOpenOnlyWhereTheEngineAcceptsThem()
		{
			string a = Temp("multi-a.csv", "x;y\n1;2\n"), b = Temp("multi-b.csv", "x;y\n1;2\n3;4\n"), both = "\"" + a + "\" \"" + b + "\"";
			ResetEngine();
			Form files = null;
			string warning = null;
			Dialogs.Answer(() => MenuItem(OpenTool).PerformClick(),
				dlg => { files = dlg; Dialogs.File(both)(dlg); },
				dlg =>
				{
					warning = App.Field<string>(dlg, "msgbox_text");
					Dialogs.Click(dlg, "OK");
					files.BeginInvoke((MethodInvoker)delegate
					{
						((ComboBox)Dialogs.Find(files, c => c is ComboBox && c.Text.StartsWith("Project files"))).SelectedIndex = 1;
						Dialogs.File(both)(files);
					});
				},
				Dialogs.Press("OK"));
			Assert.Equal("Please select only one file!", warning);
			App.Run(() =>
			{
				int n = VCoreAPI.project_ElementCount();
				Assert.Equal(new[] { "vcrash-tools-multi-a (1 rows x 2 cols, scale 1.00)", "vcrash-tools-multi-b (2 rows x 2 cols, scale 1.00)" }, new[] { Element(n - 2), Element(n - 1) });
			});
		}

		[Fact]
		public void SaveToolWritesTheFileTheDialogGivesTheEngine()
		{
			string path = Temp("saved.vc4", null);
			ResetEngine();
			Dialogs.Answer(() => MenuItem(SaveTool).PerformClick(),
				dlg => { Assert.Equal("Project files (*.vc4)|*.vc4", App.Field<SaveFileDialog>(dlg, "owner").Filter); Dialogs.File(path)(dlg); });
			Assert.Contains("Car A", System.IO.File.ReadAllText(path));
			Assert.Equal(path, Marshal.PtrToStringAuto(VCoreAPI.project_GetString(0)));
		}

		[Fact]
		public void ToolThatNeedsASaveAsksFirst_CancelKeepsTheProject_YesSavesItBeforeTheTool()
		{
			string path = Temp("before-new.vc4", null);
			ResetEngine();
			App.Run(() => MenuItem(AddPole).PerformClick());
			int count = VCoreAPI.project_ElementCount();
			Dialogs.Answer(() => MenuItem(NewTool).PerformClick(), Dialogs.Press("Cancel"));
			Assert.Equal(count, VCoreAPI.project_ElementCount());

			Dialogs.Answer(() => MenuItem(NewTool).PerformClick(), Dialogs.Press("Yes"), Dialogs.File(path));
			Assert.Contains("Pole ", System.IO.File.ReadAllText(path));
			Assert.Equal(2, VCoreAPI.project_ElementCount());
		}

		[Fact]
		public void MapToolOpensTheMapDialogWhoseKeyButtonKeepsTheKeyAndWhosePlaceGoesToTheEngine()
		{
			Action<Form> key(string text, string button)
			{
				return dlg => { Dialogs.Find(dlg, c => c is TextBox).Text = text; Dialogs.Click(dlg, button); };
			}
			Action<Form> map(Action<Form> then)
			{
				return dlg =>
				{
					Assert.IsType<HtmlForm>(dlg);
					then(dlg);
				};
			}
			void keyButton(Form dlg) { ((ToolStrip)Dialogs.Find(dlg, c => c is ToolStrip)).Items[1].PerformClick(); }
			string shown = null;
			Dialogs.Answer(() => MenuItem(MapTool).PerformClick(),
				map(dlg => { keyButton(dlg); keyButton(dlg); keyButton(dlg); App.Field<TextBox>(dlg, "m_place").Text = "Prague"; Dialogs.Click(dlg, "OK"); }),
				key("KEY-1", "OK"),
				key("KEY-2", "Cancel"),
				dlg => { shown = Dialogs.Find(dlg, c => c is TextBox).Text; Dialogs.Click(dlg, "Cancel"); });
			Assert.Equal("KEY-1", shown);
			App.Run(() => Assert.Equal("Map Prague", LastElement()));
		}
	}
}
