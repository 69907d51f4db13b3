using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using V.Forms;
using Xunit;

namespace VCrash.Tests
{
	public class ViewTests
	{
		const ulong Props = 0x4000000001UL;

		static Control View { get { return App.Field<Control>(App.Form, "coreWnd"); } }
		static string Status { get { return App.Field<Label>(App.Form, "statusBar").Text; } }
		static VBkgWorkerInfoControl Worker { get { return App.Field<VBkgWorkerInfoControl>(App.Form, "bkgWorkerInfo"); } }
		static ToolStripItem Tool(ulong cid) { return App.Field<VToolStrip>(App.Form, "bottomToolStrip").FindItemByClassID(cid); }

		/// <summary>A live mouse event: the modifier keys come from the X server.</summary>
		static void Mouse(string what, MouseButtons button, int x, int y, int delta = 0)
		{
			App.Call(View, what, new MouseEventArgs(button, 1, x, y, delta));
		}
		/// <summary>A replayed mouse event, which carries its own Ctrl/Alt/Shift.</summary>
		static void Replayed(string what, MouseButtons button, int x, int y, int delta, bool ctrl, bool alt, bool shift)
		{
			App.Call(View, what, new Teacher.MouseEventArgs(button, 1, x, y, delta, ctrl, alt, shift, null));
		}

		[Fact]
		public void MouseInTheViewReachesTheEngineWhoseStatusTextTheStatusBarShows()
		{
			ToolsTests.ResetEngine();
			App.Run(() =>
			{
				Mouse("OnMouseDown", MouseButtons.Left, 150, 40);
				Assert.Equal("Left button down at 1.500m, -0.400m", Status);
				Mouse("OnMouseMove", MouseButtons.Left, 250, 20);
				Assert.Equal("Left drag by 1.000m, 0.200m", Status);
				Mouse("OnMouseUp", MouseButtons.Left, 250, 20);
				Assert.Equal("Left button up at 2.500m, -0.200m", Status);
			});
		}

		[Fact]
		public void CtrlAltShiftReachTheEngineWithEveryMouseEvent_TheWheelIsTurnedAround()
		{
			ToolsTests.ResetEngine();
			App.Run(() =>
			{
				Replayed("OnMouseDown", MouseButtons.Middle, 100, 100, 0, true, false, false);
				Assert.Equal("Middle button down at 1.000m, -1.000m +Ctrl", Status);
				Replayed("OnMouseMove", MouseButtons.Middle, 120, 100, 0, false, true, false);
				Assert.Equal("Middle drag by 0.200m, 0.000m +Alt", Status);
				Replayed("OnMouseUp", MouseButtons.Middle, 120, 100, 0, true, true, true);
				Assert.Equal("Middle button up at 1.200m, -1.000m +Ctrl +Shift +Alt", Status);
				Replayed("OnMouseWheel", MouseButtons.None, 0, 0, 240, false, false, true);
				Assert.Equal("Zoom 121.000% +Shift", Status);
				Replayed("OnMouseWheel", MouseButtons.None, 0, 0, -240, false, false, false);
				Assert.Equal("Zoom 100.000%", Status);
			});
		}

		[Fact]
		public void StatusTextIsFormattedThroughTheLanguage()
		{
			ToolsTests.ResetEngine();
			Language lang = new Language();
			lang.XMLformats = new[] { new Language.LangFormat { name = "status_mouse_down", value = "{0}: {1} / {2}" } };
			App.Run(() =>
			{
				Language.languageGlobal.Add(lang);
				try
				{
					Mouse("OnMouseDown", MouseButtons.Right, 300, 100);
					Assert.Equal("Right: 3.000m / -1.000m", Status);
				}
				finally { App.Field<Hashtable>(Language.languageGlobal, "m_formats").Remove("status_mouse_down"); }
				Mouse("OnMouseUp", MouseButtons.Right, 300, 100);
				VCoreAPI.quickMenu = null;
			});
		}

		[Fact]
		public void RightClickOpensTheQuickMenuOfTheEngineControls_ItsChangesReachTheEngine_ItsTooltipShowsTheEngineText()
		{
			ToolsTests.ResetEngine();
			App.Run(() =>
			{
				Mouse("OnMouseDown", MouseButtons.Right, 10, 10);
				Mouse("OnMouseUp", MouseButtons.Right, 10, 10);
				VContextMenuStrip menu = VCoreAPI.quickMenu;
				Assert.True(menu.Visible);
				Assert.Equal(new[] { "Colour", "Velocity [km/h]", "Friction", "Show trajectory", "Reset velocity", "Driver", "Brush radius", "Snap", "Add marker" },
					menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
				Action laidOut = () =>
				{
					Application.DoEvents();	// painted, as on screen
					Control[] editors = menu.Items.Cast<ToolStripControlHost>().Select(i => i.Control).ToArray();
					Assert.Single(editors.Select(c => c.Left).Distinct());	// every row starts at one left edge
					Assert.All(editors, c => Assert.True(c.Left > 0 && c.Right < menu.ClientSize.Width));
					using (System.Drawing.Graphics g = menu.CreateGraphics())
						Assert.All(editors.OfType<VSliderControl>(), c => Assert.True(g.MeasureString(c.Text, c.Font).Width <= c.textRect.Width, c.Text));
				};
				laidOut();

				VCheckButtonControl trajectory = (VCheckButtonControl)((ToolStripControlHost)menu.Items[3]).Control;
				App.Call(trajectory, "_MouseDown", trajectory, new MouseEventArgs(MouseButtons.Left, 1, trajectory.Width / 2, trajectory.Height / 2, 0));
				int on;
				VCoreAPI.props_GetValueBool(0, Props, 6, out on);
				Assert.Equal(1, on);

				// Add marker makes the engine rebuild the menu; the old editors are disposed, so none
				// is left to take the keyboard focus back.
				Control velocity = ((ToolStripControlHost)menu.Items[1]).Control;
				VToolButtonControl marker = (VToolButtonControl)((ToolStripControlHost)menu.Items[8]).Control;
				App.Call(marker, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, marker.Width / 2, marker.Height / 2, 0));
				Assert.True(velocity.IsDisposed);
				Assert.Equal(9, menu.Items.Count);
				laidOut();

				Mouse("OnMouseMove", MouseButtons.None, 200, 10);
				object tip = typeof(ToolTip).GetField("tooltip_window", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(VCoreAPI.toolTip);
				Assert.Equal("Under the cursor: " + ToolsTests.Element(3), ((Control)tip).Text);
				Assert.True(((Control)tip).Visible);

				Mouse("OnMouseDown", MouseButtons.Left, 10, 10);
				Assert.False(menu.Visible);
				Assert.False(((Control)tip).Visible);
			});
		}

		[Fact]
		public void RunSimulationShowsItsProgressUntilTheEngineEnds()
		{
			ToolsTests.ResetEngine();
			App.Run(() =>
			{
				Tool(0x138C00000001UL).PerformClick();
				Assert.True(Worker.Visible);
				Assert.Equal(8, Worker.Width);
				Assert.StartsWith("Simulating... ", Status);
				Assert.False(((Teacher.VITeacherDoc)App.Form).evalStopped);
				while (Worker.Visible)
					App.Call(Worker, "_timer_Tick", null, EventArgs.Empty);
				double v = 50 / 3.6, a = 0.7 * 9.81;
				Assert.Equal(string.Format("Simulation finished: stopping distance {0:f3}m, stopping time {1:f3}s", v * v / a / 2, v / a), Status);
				Assert.True(((Teacher.VITeacherDoc)App.Form).evalStopped);
			});
		}

		[Fact]
		public void StopSimulationEndsTheProgressWhereItIs()
		{
			ToolsTests.ResetEngine();
			App.Run(() =>
			{
				Tool(0x138C00000001UL).PerformClick();
				App.Call(Worker, "_timer_Tick", null, EventArgs.Empty);
				double state = ((Teacher.VITeacherDoc)App.Form).evalStatus;
				Assert.InRange(state, 0.01, 0.99);
				Tool(0x138C00000002UL).PerformClick();
				Assert.Equal(string.Format("Simulation stopped at {0:f3}%", Math.Round(state * 100, 1)), Status);
				Assert.False(Worker.Visible);
			});
		}
	}
}
