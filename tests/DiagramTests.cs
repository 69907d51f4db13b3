using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using V.Forms;
using Xunit;

namespace VCrash.Tests
{
	/// <summary>Jobs 9 (animation and time) and 10 (diagram window, print, preview).</summary>
	public class DiagramTests
	{
		const ulong DiagramTool = 0x138A00000001UL, FitTool = 0x138E00000001UL, CloseTool = 0x138E00000002UL, SimTool = 0x138C00000001UL, SimStopTool = 0x138C00000002UL;

		/// <summary>Lets the animation clock pretend the last tick was this many seconds ago, then ticks.</summary>
		static void TickAfter(double seconds)
		{
			typeof(MainForm).GetField("m_ticks", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(App.Form, DateTime.Now.Ticks - (long)(seconds * TimeSpan.TicksPerSecond));
			App.Call(App.Form, "_timer_Tick", null, EventArgs.Empty);
		}

		static VSliderControl TimeSlider { get { return (VSliderControl)App.Field<VToolStripControlHost>(App.Form, "m_time").Control; } }

		static DiagramForm OpenDiagram()
		{
			App.Field<VMenuStrip>(App.Form, "vMenuStrip").FindItemByClassID(0x9000000000000000UL | DiagramTool).PerformClick();
			return VCoreAPI.diagramForm;
		}

		static List<VTreeView.Node> Flatten(VTreeView.Node node)
		{
			List<VTreeView.Node> all = new List<VTreeView.Node>();
			foreach (VTreeView.Node n in node.nodes) { all.Add(n); all.AddRange(Flatten(n)); }
			return all;
		}

		static double[] Viewport()
		{
			double x, y, w, h;
			VCoreAPI.tview_GetViewport(out x, out y, out w, out h);
			return new[] { x, y, w, h };
		}

		[Fact]
		public void PlayRunsTheTimeAtTheChosenSpeedAndStopRewinds()
		{
			App.Run(() =>
			{
				VToolStripButton play = App.Field<VToolStripButton>(App.Form, "m_play");
				ToolStripItemCollection speeds = App.Field<VToolStripDropDownButton>(App.Form, "m_playOptions").DropDown.Items;
				ToolStripItem quarter = speeds.Cast<ToolStripItem>().Single(i => i.Tag is double && (double)i.Tag == 0.25);
				quarter.PerformClick();
				Assert.Equal(new[] { 0.25 }, speeds.Cast<ToolStripMenuItem>().Where(i => i.Checked).Select(i => (double)i.Tag));
				try
				{
					play.PerformClick();
					Assert.Same(App.Field<Image>(App.Form, "m_imgStop"), play.Image);
					TickAfter(0.4);
					Assert.InRange(VCoreAPI.wnd_GetTime(), 0.1, 0.12);
					Assert.Equal(VCoreAPI.wnd_GetTime(), App.Field<double>(TimeSlider, "m_value"));
				}
				finally
				{
					play.PerformClick();
					speeds.Cast<ToolStripItem>().Single(i => i.Tag is double && (double)i.Tag == 1.0).PerformClick();
				}
				Assert.Same(App.Field<Image>(App.Form, "m_imgPlay"), play.Image);
				Assert.Equal(0.0, VCoreAPI.wnd_GetTime());
			});
		}

		[Fact]
		public void TimeWrapsPastTheEndAndNeverRunsBackwards()
		{
			App.Run(() =>
			{
				double max = VCoreAPI.wnd_GetTimeMax();
				VCoreAPI.wnd_SetTime(max - 0.05);
				TickAfter(-1.0);	// a clock set back adds nothing
				Assert.Equal(max - 0.05, VCoreAPI.wnd_GetTime(), 6);
				TickAfter(0.5);
				Assert.Equal(0.0, VCoreAPI.wnd_GetTime());
			});
		}

		[Fact]
		public void TimeSliderSetsTheEngineTimeWithinItsRange()
		{
			App.Run(() =>
			{
				VSliderControl slider = TimeSlider;
				// The strip lays the slider out at its own width (Mono asks the host for a preferred size).
				Assert.Equal(slider.Width, App.Field<VToolStripControlHost>(App.Form, "m_time").Bounds.Width);
				Assert.True(slider.Width > 0);
				double max = VCoreAPI.wnd_GetTimeMax();
				Rectangle track = (Rectangle)App.Call(slider, "get_userRect");
				MouseEventArgs middle = new MouseEventArgs(MouseButtons.Left, 1, track.Left + track.Width / 2, track.Top + 2, 0);
				App.Call(slider, "_MouseDown", slider, middle);
				App.Call(slider, "_MouseMove", slider, middle);
				Assert.Equal((track.Width / 2) * max / track.Width, VCoreAPI.wnd_GetTime(), 6);

				// A wheel step past the end is clamped by the engine, and the slider shows what it kept.
				VCoreAPI.wnd_SetTime(max);
				VToolStripRenderer.OnUpdateUI();
				App.Call(slider, "_MouseWheel", slider, new MouseEventArgs(MouseButtons.None, 0, 5, 5, 120));
				Assert.Equal(max, VCoreAPI.wnd_GetTime());
				Assert.Equal(max, App.Field<double>(slider, "m_value"));

				// MainForm serves the slider for the time (id 1) only.
				double min, top, step;
				Assert.False(App.Form.SetValueReal(0, 2, 1.0));
				Assert.False(App.Form.SliderRealParams(0, 2, out min, out top, out step));
				Assert.Equal(max, VCoreAPI.wnd_GetTime());
				VCoreAPI.wnd_SetTime(0);
			});
		}

		[Fact]
		public void EngineFlagOpensTheDiagramWhoseTreeReachesTheEngine()
		{
			App.Run(() =>
			{
				DiagramForm form = OpenDiagram();
				Assert.True(form.Visible);
				VTreeView tree = App.Field<VTreeView>(form, "m_ctrlsTreeView");
				List<VTreeView.Node> nodes = Flatten(tree.rootNode);
				IntPtr name, lang;
				int postid, sel, show, type, level;
				List<string> names = new List<string>();
				for (int i = 0; i < VCoreAPI.tview_ElementCount(); i++)
				{
					VCoreAPI.tview_ElementInfo(i, out name, out lang, out postid, out sel, out show, out type, out level);
					names.Add(Marshal.PtrToStringAuto(name));
				}
				Assert.Equal(names, nodes.Select(n => n.ToString()));

				VTreeView.Node curve = nodes.First(n => n.postid > -1);
				tree.Select(curve, true);
				VCoreAPI.tview_ElementInfo((int)curve.tag, out name, out lang, out postid, out sel, out show, out type, out level);
				Assert.Equal(1, sel);
				Assert.EndsWith("[" + curve.ToStringTranslated() + "]", form.Text);

				tree.OnPropShowChange(null, curve, !curve.current);
				int shown = show;
				VCoreAPI.tview_ElementInfo((int)curve.tag, out name, out lang, out postid, out sel, out show, out type, out level);
				Assert.Equal(1 - shown, show);
				tree.OnPropShowChange(null, curve, shown != 0);

				App.Field<VToolStrip>(form, "m_toolStrip").FindItemByClassID(CloseTool).PerformClick();
				Assert.True(form.IsDisposed);
				Assert.Null(VCoreAPI.diagramForm);
			});
		}

		[Fact]
		public void DiagramViewAxesAndToolsMoveTheEngineViewport()
		{
			App.Run(() =>
			{
				DiagramForm form = OpenDiagram();
				try
				{
					VDiagramControl view = App.Field<VDiagramControl>(form, "m_diagramControl");
					VAxisControl ax = App.Field<VAxisControl>(form, "m_axisControlX"), ay = App.Field<VAxisControl>(form, "m_axisControlY");
					double[] before = Viewport();
					App.Call(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
					App.Call(view, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 150, 120, 0));
					App.Call(view, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 150, 120, 0));
					double[] after = Viewport();
					// The curves follow the pointer: right and down shows earlier times and higher values.
					Assert.Equal(before[0] - 50 * before[2] / view.Width, after[0], 6);
					Assert.Equal(before[1] - 20 * before[3] / view.Height, after[1], 6);
					Assert.Equal(after[0], ax.offset);
					Assert.Equal(after[1], ay.offset);

					// The wheel on an axis zooms around the pointer, and the engine takes the new range.
					Rectangle r = ax.ClientRectangle;
					double atPointer = ax.LtoValue(r.Width / 2, r);
					App.Call(ax, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, r.Width / 2, 5, -120));
					Assert.Equal(after[2] * 1.1, Viewport()[2], 6);
					Assert.Equal(atPointer, ax.LtoValue(r.Width / 2, r), 6);
					Assert.Equal(ax.offset, Viewport()[0]);
					// With the pointer at the leading edge the offset stays, and the engine still takes the new range.
					App.Call(ax, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, r.Left, 5, -120));
					Assert.Equal(after[2] * 1.1 * 1.1, Viewport()[2], 6);

					// The diagram strip holds the engine's track-view tools; Zoom to Fit shows the whole time.
					VToolStrip strip = App.Field<VToolStrip>(form, "m_toolStrip");
					for (int i = 0; i < VCoreAPI.tools_Count(); i++)
						if (VCoreAPI.tools_Category(i) == (int)VCoreAPI.ToolCategory.trackview)
							Assert.NotNull(strip.FindItemByClassID(VCoreAPI.tools_ClassID(i)));
					strip.FindItemByClassID(FitTool).PerformClick();
					Assert.Equal(VCoreAPI.wnd_GetTimeMax(), ax.size);
					Assert.Equal(0.0, ax.offset);
					Assert.Equal(Viewport()[1], ay.offset);
				}
				finally { form.Close(); }
			});
		}

		[Fact]
		public void PrintedPageCarriesTheStudentWatermarkAndTheLegend()
		{
			App.Run(() =>
			{
				DiagramForm form = OpenDiagram();
				try
				{
					DiagramForm.VPrintDiagramDocument doc = App.Field<DiagramForm.VPrintDiagramDocument>(form, "m_diagramDocument");
					doc.legend = (string)App.Call(form, "BuildLegend", App.Field<VTreeView>(form, "m_ctrlsTreeView").rootNode);
					List<int> colors = new List<int>();
					for (int i = 0, c; i < VCoreAPI.tview_ElementCount(); i++)
						if (VCoreAPI.tview_ElementColor(i, out c) != 0) colors.Add(c);
					Assert.Equal(colors.Count, doc.legend.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);

					doc.PrintController = new PreviewPrintController();	// drawn on a bitmap, as for the preview
					using (Bitmap page = new Bitmap(1100, 850))
					{
						using (Graphics g = Graphics.FromImage(page))
						{
							g.Clear(Color.White);
							g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;
							App.Call(doc, "OnPrintPage", new PrintPageEventArgs(g, new Rectangle(50, 50, 1000, 750), new Rectangle(0, 0, 1100, 850), doc.DefaultPageSettings));
						}
						System.Drawing.Imaging.BitmapData bits = page.LockBits(new Rectangle(Point.Empty, page.Size), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
						int[] pixels = new int[page.Width * page.Height];
						Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
						page.UnlockBits(bits);
						HashSet<int> seen = new HashSet<int>(pixels);
						// The licence string "student" lays a half-transparent red text over the plot.
						Assert.Contains(seen, p => { Color c = Color.FromArgb(p); return c.R == 255 && c.G > 145 && c.G < 165 && c.B == c.G; });
						foreach (int c in colors)
							Assert.Contains(c, seen);
					}
				}
				finally { form.Close(); }
			});
		}

		[Fact]
		public void PrintAndPreviewEachDrawTheirOwnPage_ThePrintedPdfHoldsTheLegend()
		{
			string pdfs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
			Func<int> count = () => Directory.Exists(pdfs) ? Directory.GetFiles(pdfs, "*.pdf").Length : 0;
			int printed = count();
			string legend = null;
			App.Run(() =>
			{
				DiagramForm form = OpenDiagram();
				try
				{
					DiagramForm.VPrintDiagramDocument doc = App.Field<DiagramForm.VPrintDiagramDocument>(form, "m_diagramDocument");
					List<bool> pages = new List<bool>();	// each page drawn: for the preview or for the printer
					doc.PrintPage += delegate { pages.Add(doc.PrintController.IsPreview); };
					Action<Form> preview = f =>
					{
						PrintPreviewControl control = App.Field<PrintPreviewControl>(f, "m_printPreviewControl");
						control.Refresh();
						Image sheet = App.Field<PreviewPageInfo[]>(control, "page_infos")[0].Image;
						Assert.True(sheet.Width > sheet.Height);	// the landscape page on a landscape sheet
					};
					Dialogs.Answer(() => App.Call(form, "_print", null, EventArgs.Empty));	// cancelled
					Dialogs.Answer(() => App.Call(form, "_print", null, EventArgs.Empty), Dialogs.Press("OK"));
					Dialogs.Answer(() => App.Call(form, "_print_Preview", null, EventArgs.Empty),
						f => { preview(f); App.Field<ToolStripItem>(f, "m_btnPrint").PerformClick(); f.Close(); }, Dialogs.Press("OK"));
					Dialogs.Answer(() => App.Call(form, "_print_Preview", null, EventArgs.Empty), f => { preview(f); f.Close(); });
					Assert.Equal(new[] { false, true, false, true }, pages);
					legend = doc.legend.Split('\n').Last(l => l.Length > 0).Split('#')[1];
				}
				finally { form.Close(); }
			});
			// The CUPS-PDF printer writes each print as a PDF; its text is where the page put it.
			for (int i = 0; i < 600 && count() < printed + 2; i++) System.Threading.Thread.Sleep(100);
			string pdf = Directory.GetFiles(pdfs, "*.pdf").OrderBy(File.GetLastWriteTime).Last();
			System.Threading.Thread.Sleep(500);
			System.Diagnostics.Process text = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
			string page = text.StandardOutput.ReadToEnd();
			Assert.Equal(printed + 2, count());
			Assert.Contains("only for student purpose", page);
			Assert.Contains(legend, page);
			Assert.Contains("1.000", page);	// an axis number
		}

		[Fact]
		public void PrintEntriesFollowTheEngineAndWaitForBackgroundWork()
		{
			App.Run(() =>
			{
				DiagramForm form = OpenDiagram();
				string shown = null;
				try
				{
					VToolStrip strip = App.Field<VToolStrip>(form, "m_toolStrip");
					ToolStripItem print = strip.FindItemByClassID(0x37200000002UL);
					Assert.NotNull(strip.FindItemByClassID(0x37200000003UL));	// preview
					Assert.NotNull(strip.FindItemByClassID(0x37200000004UL));	// page setup

					VCoreAPI.tools_Click(SimTool);
					Dialogs.Answer(() => print.PerformClick(), box => { shown = App.Field<string>(box, "msgbox_text"); Dialogs.Click(box, "OK"); });
					Assert.Equal(Language.languageGlobal.GetExpresion("wait_threads", "Please, wait for all threads to finish!"), shown);
				}
				finally
				{
					VCoreAPI.tools_Click(SimStopTool);
					VToolStripRenderer.OnUpdateUI();
					form.Close();
				}
			});
		}

		[Fact]
		public void PreviewLaysOutPagesZoomsAndKeepsThePageOnBadInput()
		{
			App.Run(() =>
			{
				PreviewForm preview = new PreviewForm();
				preview.Show();
				try
				{
					PrintPreviewControl pages = App.Field<PrintPreviewControl>(preview, "m_printPreviewControl");
					Assert.True(App.Field<ToolStripMenuItem>(preview, "m_btnAuto").Checked);
					App.Field<ToolStripItem>(preview, "m_btnSixPages").PerformClick();
					Assert.Equal(3, pages.Columns);
					Assert.Equal(2, pages.Rows);
					App.Field<ToolStripItem>(preview, "m_btn50").PerformClick();
					Assert.False(pages.AutoZoom);
					Assert.Equal(0.5, pages.Zoom);
					Assert.True(App.Field<ToolStripMenuItem>(preview, "m_btn50").Checked);
					Assert.False(App.Field<ToolStripMenuItem>(preview, "m_btnAuto").Checked);

					ToolStripTextBox page = App.Field<ToolStripTextBox>(preview, "m_page");
					int start = pages.StartPage;
					page.Text = "x";
					Assert.Equal(start, pages.StartPage);
				}
				finally { preview.Close(); }
			});
		}
	}
}
