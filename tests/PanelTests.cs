using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using V.Forms;
using Xunit;
using Item = V.Forms.VPropertyPanel.Category.CategoryItem;
using Node = V.Forms.VTreeView.Node;

namespace VCrash.Tests
{
	public class PanelTests
	{
		const ulong Props = 0x4000000001UL, Tools = 0x4000000002UL;

		static VPropertyPanel Panel(string name) { return App.Field<VPropertyPanel>(App.Form, name); }
		static VTreeView Tree { get { return App.Field<VTreeView>(App.Form, "projectTreeView"); } }

		/// <summary>A fresh engine state, shown on the edit tab with every category open.</summary>
		static void Start()
		{
			ToolsTests.ResetEngine();
			App.Run(() =>
			{
				App.Field<VTabPage>(App.Form, "editTabPage").pressed = true;
				Panel("propertiesPanel").ExpandAll();
				Panel("toolsPanel").ExpandAll();
			});
		}
		static Item Find(string text, string panel = "propertiesPanel")
		{
			return Panel(panel).categories.SelectMany(c => c.items).Single(i => i.ToString() == text);
		}
		static Point Middle(Rectangle r) { return new Point(r.X + r.Width / 2, r.Y + r.Height / 2); }
		/// <summary>Moves over the point, then presses and releases, holding the capture a real press holds.</summary>
		static void Press(Control c, Point pt, MouseButtons button = MouseButtons.Left)
		{
			App.Call(c, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
			c.Capture = true;
			App.Call(c, "OnMouseDown", new MouseEventArgs(button, 1, pt.X, pt.Y, 0));
			App.Call(c, "OnMouseUp", new MouseEventArgs(button, 1, pt.X, pt.Y, 0));
			c.Capture = false;
		}
		static Rectangle Rect(Item item, string name) { return (Rectangle)App.Call(item, name, item.propertyPanel.DisplayRectangle); }
		/// <summary>Clicks the value, types the text into the panel's editor and presses Return.</summary>
		static void Type(Item item, string text)
		{
			Press(item.propertyPanel, Middle(Rect(item, "ValueRectangle")));
			TextBox box = App.Field<TextBox>(item.propertyPanel, "m_textBox");
			Assert.True(item.propertyPanel.editActivated);
			box.Text = text;
			App.Call(item.propertyPanel, "_textBox_KeyDown", box, new KeyEventArgs(Keys.Return | (box.Multiline ? Keys.Control : 0)));
		}
		/// <summary>Opens the item's drop-down editor (a list) and picks the row with this text.</summary>
		static void Pick(Item item, string text)
		{
			Press(item.propertyPanel, Middle(Rect(item, "DropRectangle")));
			VCheckedListBox list = (VCheckedListBox)((ToolStripControlHost)VCoreAPI.quickMenu.Items[0]).Control;
			int row = App.Field<System.Collections.Generic.List<VCheckedListBox.Item>>(list, "m_items").FindIndex(i => i.ToString() == text);
			Press(list, new Point(list.itemHeight + 5, row * list.itemHeight + 5));
			VCoreAPI.quickMenu = null;
		}
		static double Real(int id) { double v; VCoreAPI.props_GetValueReal(0, Props, id, out v); return v; }
		static int Int(int id) { int v; VCoreAPI.props_GetValueInt(0, Props, id, out v); return v; }
		static int Bool(int id, int mode = 0) { int v; VCoreAPI.props_GetValueBool(mode, mode == 0 ? Props : Tools, id, out v); return v; }
		static string Str(int id) { IntPtr v; VCoreAPI.props_GetValueString(0, Props, id, out v); return Marshal.PtrToStringAuto(v); }
		static void Engine(int i, out int sel, out int hid, out int frz, out int open, out int cur)
		{
			IntPtr name; int type, level;
			VCoreAPI.project_ElementInfo(i, out name, out sel, out hid, out frz, out open, out cur, out type, out level);
		}
		static Node Node(string path)
		{
			Node node = Tree.rootNode;
			foreach (string part in path.Split('/')) node = node.nodes.Single(n => n.ToString() == part);
			return node;
		}
		/// <summary>Clicks the node's row: its label, or the toggle box counted from the right (0 freeze, 1 hide, 2 open/current).</summary>
		static void Click(Node node, int box = -1)
		{
			Rectangle row = Tree.GetNodeBounds(node);
			int x = box < 0 ? (node.level + 1) * Tree.itemHeight + 4 : Tree.DisplayRectangle.Right - box * Tree.itemHeight - Tree.itemHeight / 2;
			Press(Tree, new Point(x, row.Y + row.Height / 2));
		}

		[Fact]
		public void SliderShowsTheEngineValueAndTheTypedValueGoesBack()
		{
			Start();
			App.Run(() =>
			{
				Item velocity = Find("Velocity [km/h]");
				Assert.Equal("50.000", velocity.value);
				Type(velocity, "80,5");
				Assert.Equal(80.5, Real(3));
				Assert.Equal("80.500", velocity.value);
				// Where the culture writes a decimal comma, the value it shows goes back as it reads.
				CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				try { Type(velocity, (string)velocity.value); }
				finally { Thread.CurrentThread.CurrentCulture = culture; }
				Assert.Equal(80.5, Real(3));
			});
		}

		[Fact]
		public void ValueControlsShowTheEngineValueAndSendTheChangeBack_BadInputKeepsIt()
		{
			Start();
			App.Run(() =>
			{
				Item colour = Find("Colour"), friction = Find("Friction"), collisions = Find("Collisions"), name = Find("Name"),
					notes = Find("Notes"), font = Find("Font"), material = Find("Material");
				Assert.Equal(Color.FromArgb(255, 204, 25, 25).ToArgb().ToString(), colour.value);
				Assert.Equal(new object[] { "70", "on", "Car A", "", "Sans", "Steel" }, new[] { friction, collisions, name, notes, font, material }.Select(i => i.value));

				Press(colour.propertyPanel, Middle(Rect(colour, "DropRectangle")));
				VColorPickerControl picker = (VColorPickerControl)((ToolStripControlHost)VCoreAPI.quickMenu.Items[0]).Control;
				Rectangle bar = picker.userRect;
				App.Call(picker, "_MouseDown", picker, new MouseEventArgs(MouseButtons.Left, 1, bar.Left, bar.Top + bar.Height / 2, 0));
				VCoreAPI.quickMenu = null;
				double r, g, b, a;
				VCoreAPI.props_GetValueVector4(0, Props, 2, out r, out g, out b, out a);
				Assert.Equal(new[] { 1.0, 0, 0 }, new[] { r, g, b });

				Type(friction, "40");
				Type(name, "Truck 7");
				Type(notes, "first\r\nsecond");
				Press(collisions.propertyPanel, Middle(Rect(collisions, "ValueRectangle")));
				Pick(material, "Glass");
				Pick(font, FontFamily.Families[0].Name);
				Assert.Equal(new object[] { 40, "Truck 7", "first\nsecond", 0, "Glass", FontFamily.Families[0].Name },
					new object[] { Int(4), ToolsTests.Element(Enumerable.Range(0, VCoreAPI.project_ElementCount()).First(i => ToolsTests.Element(i) == "Truck 7")), Str(13), Bool(5), Str(15), Str(14) });

				Type(friction, "500");
				Assert.Equal("100", friction.value);
				Type(friction, "fast");
				Assert.Equal(100, Int(4));
				Assert.Equal("100", friction.value);
			});
		}

		[Fact]
		public void ChoiceButtonsListAndControllerSendTheChangeBack()
		{
			Start();
			App.Run(() =>
			{
				Item driver = Find("Driver"), trajectory = Find("Show trajectory"), reset = Find("Reset velocity"), sensors = Find("Sensors"),
					throttle = Find("Throttle"), label = Find("Text settings");
				Assert.Equal("Driver: Normal", ((VPropertyPanel.Category.ChoiceButtonItem)driver).ToStringTranslated());
				Assert.Equal("Constant", throttle.value);
				Assert.IsType<VPropertyPanel.Category.LabelItem>(label);

				Press(driver.propertyPanel, Middle(Rect(driver, "ButtonRectangle")));
				VCoreAPI.quickMenu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Aggressive").PerformClick();
				VCoreAPI.quickMenu = null;
				Assert.Equal(2, Int(8));

				Press(trajectory.propertyPanel, Middle(Rect(trajectory, "ButtonRectangle")));
				Assert.Equal(1, Bool(6));
				VCoreAPI.props_SetValueReal(0, Props, 3, 120);
				Press(reset.propertyPanel, Middle(Rect(reset, "ButtonRectangle")));
				Assert.Equal(50, Real(3));
				Assert.False(((VPropertyPanel.Category.ButtonItem)reset).pressed);

				Rectangle list = Rect(sensors, "ListBoxRectangle");
				Press(sensors.propertyPanel, new Point(list.X + 5, list.Y + 2 * 19 + 5));
				IntPtr icon, text, lang; int post, left, front;
				VCoreAPI.props_ListParams(0, Props, 16, 2, out icon, out text, out lang, out post, out left);
				VCoreAPI.props_ListParams(0, Props, 16, 0, out icon, out text, out lang, out post, out front);
				Assert.Equal(new[] { 1, 0 }, new[] { left, front });

				Press(throttle.propertyPanel, Middle(Rect(throttle, "CtrlRectangle")));
				VCoreAPI.quickMenu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Sine wave").PerformClick();
				VCoreAPI.quickMenu = null;
				Assert.Equal(0x5000000003UL, VCoreAPI.props_GetController(0, Props, 17));
				Assert.Equal("Sine wave", throttle.value);
			});
		}

		[Fact]
		public void FileButtonsHandTheDialogsFileToTheEngine_NoSaveWhileTheEngineWorks()
		{
			string texture = Path.Combine(Path.GetTempPath(), "vcrash-panel-asphalt.png"), report = Path.Combine(Path.GetTempPath(), "vcrash-panel-report.txt");
			File.WriteAllText(texture, "");
			File.Delete(report);
			Start();
			Item open = null, save = null;
			App.Run(() => { open = Find("Texture"); save = Find("Export report"); });
			Dialogs.Answer(() => Press(open.propertyPanel, Middle(Rect(open, "ButtonRectangle"))),
				dlg => { Assert.StartsWith("Images (*.png;*.jpg;*.bmp)", App.Field<OpenFileDialog>(dlg, "owner").Filter); Dialogs.File(texture)(dlg); });
			Assert.Equal(texture, Str(10));
			Assert.Equal("Texture: vcrash-panel-asphalt", App.Field<Label>(App.Form, "statusBar").Text);
			Dialogs.Answer(() => Press(save.propertyPanel, Middle(Rect(save, "ButtonRectangle"))), Dialogs.File(report));
			Assert.Contains("velocity: 50.0 km/h", File.ReadAllText(report));

			File.Delete(report);
			string message = null;
			Dialogs.Answer(() => { VCoreAPI.tools_Click(0x138C00000001UL); Press(save.propertyPanel, Middle(Rect(save, "ButtonRectangle"))); VCoreAPI.tools_Click(0x138C00000002UL); },
				dlg => { message = App.Field<string>(dlg, "msgbox_text"); Dialogs.Click(dlg, "OK"); });
			Assert.Equal("Please, wait for all threads to finish!", message);
			Assert.False(File.Exists(report));
		}

		[Fact]
		public void PanelsUpdateAndRebuildOnTheEngineFlags()
		{
			Start();
			App.Run(() =>
			{
				Item distance = Find("Braking distance at time"), grid = Find("Show grid", "toolsPanel"), velocity = Find("Velocity [km/h]");
				Assert.Equal("0.000", distance.value);
				VCoreAPI.wnd_SetTime(1.0);
				VCoreAPI.props_SetValueReal(0, Props, 3, 72);
				VCoreAPI.tools_Click(0x138B00000002UL);
				VToolStripRenderer.OnUpdateUI();
				Assert.Equal((20 - 0.5 * 0.7 * 9.81).ToString("f3"), distance.value);
				Assert.Equal("72.000", velocity.value);
				Assert.Equal("on", grid.value);

				VCoreAPI.tools_Click(0x138800000001UL);
				VToolStripRenderer.OnUpdateUI();
				Assert.DoesNotContain(velocity, Panel("propertiesPanel").categories.SelectMany(c => c.items));
				Assert.Equal("50.000", Find("Velocity [km/h]").value);
				Assert.Equal("", Find("Name").value);
			});
		}

		[Fact]
		public void TreeShowsTheEngineElementsByLevelAndHidingOneReachesTheEngine()
		{
			Start();
			App.Run(() =>
			{
				Assert.Equal(new[] { "Environment", "Objects" }, Node("Scene").nodes.Select(n => n.ToString()));
				Assert.Equal(new[] { "Ground", "Lights", "Camera 1" }, Node("Scene/Environment").nodes.Select(n => n.ToString()));
				Node car = Node("Scene/Objects/Car A");
				Assert.Equal("Speed controller", car.nodes.Single().ToString());
				Click(car, 1);
				int sel, hid, frz, open, cur;
				Engine((int)car.tag, out sel, out hid, out frz, out open, out cur);
				Assert.Equal(1, hid);
				Assert.Equal(1, Node("Scene/Objects/Car A").hidden);
			});
		}

		[Fact]
		public void TreeSelectsFreezesAndOpensTheEngineElements_OnTheWholeSelection()
		{
			Start();
			App.Run(() =>
			{
				Node ground = Node("Scene/Environment/Ground"), car = Node("Scene/Objects/Car A"), environment = Node("Scene/Environment");
				int sel, hid, frz, open, cur;
				environment.expanded = true;
				Click(ground);
				Engine((int)ground.tag, out sel, out hid, out frz, out open, out cur);
				Assert.Equal(1, sel);
				Engine((int)car.tag, out sel, out hid, out frz, out open, out cur);
				Assert.Equal(0, sel);
				Assert.Equal("Ground", Find("Name").value);

				Click(environment, 2);
				Engine((int)environment.tag, out sel, out hid, out frz, out open, out cur);
				Assert.Equal(0, open);
				Assert.False(Node("Scene/Environment").open);

				Press(Tree, new Point((car.level + 1) * Tree.itemHeight + 4, Tree.GetNodeBounds(car).Y + 5), MouseButtons.Right);
				Click(Node("Scene/Objects/Car A"), 0);
				foreach (string path in new[] { "Scene/Environment/Ground", "Scene/Objects/Car A" })
				{
					Engine((int)Node(path).tag, out sel, out hid, out frz, out open, out cur);
					Assert.Equal(new[] { 1, 1 }, new[] { sel, frz });
					Assert.Equal(1, Node(path).frozen);
				}
				Click(Node("Scene/Objects/Car A"), 0);
				Engine((int)Node("Scene/Objects/Car A").tag, out sel, out hid, out frz, out open, out cur);
				Assert.Equal(0, frz);
			});
		}

		[Fact]
		public void LayersTabSwitchesTheEngineListWhereALayerIsMadeCurrent_TheEngineSwitchMovesTheTab()
		{
			Start();
			App.Run(() =>
			{
				VGroupBox box = App.Field<VGroupBox>(App.Form, "projectGroupBox");
				Press(box, new Point(box.captionRect.Width * 3 / 4, box.captionRect.Height / 2));
				Assert.Equal(1, VCoreAPI.core_GetProjectListMode());
				Assert.Equal(new[] { "Environment", "Objects" }, Tree.rootNode.nodes.Select(n => n.ToString()));
				Assert.True(Node("Objects").current);

				Click(Node("Environment"), 2);
				int sel, hid, frz, open, cur;
				Engine((int)Node("Environment").tag, out sel, out hid, out frz, out open, out cur);
				Assert.Equal(1, cur);
				Assert.True(Node("Environment").current);
				Assert.False(Node("Objects").current);

				VCoreAPI.core_SetProjectListMode(0);
				VToolStripRenderer.OnUpdateUI();
				Assert.Equal(0, box.activeTab);
				Assert.Equal("Scene", Tree.rootNode.nodes.Single().ToString());
			});
		}
	}
}
