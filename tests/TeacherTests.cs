using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using V.Forms;
using Xunit;
using static V.Forms.Teacher;

namespace VCrash.Tests
{
	/// <summary>Job 14: Help > Record Sample, Play Sample (- Fast), Presentation Mode.</summary>
	public class TeacherTests
	{
		static void Help(string handler)
		{
			App.Call(App.Form, handler, null, EventArgs.Empty);
		}

		/// <summary>Answers the next open/save dialog with the given file, from a timer, as a user would.</summary>
		static void AnswerFileDialog(string path)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible);
				if (dlg == null) return;
				timer.Stop();
				Find<ComboBox>(dlg, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				Find<System.Windows.Forms.Button>(dlg, b => b.Text.Replace("&", "") == "Save" || b.Text.Replace("&", "") == "Open").PerformClick();
			};
			timer.Start();
		}

		static T Find<T>(Control parent, Func<T, bool> match) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				T found = (c is T && match((T)c)) ? (T)c : Find(c, match);
				if (found != null) return found;
			}
			return null;
		}

		static VTreeView.Node FindNode(VTreeView.Node node, string name)
		{
			if (node.tag != null && Path.GetFileName(node.tag.ToString()) == name) return node;
			return node.nodes.Select(n => FindNode(n, name)).FirstOrDefault(n => n != null);
		}

		/// <summary>Waits for the replay on its worker thread; reads the engine as the lesson ends, before the stop handler resets it.</summary>
		static int[] PlayUntilClosed(System.Action start)
		{
			int[] seen = null;
			App.Run(() =>
			{
				start();
				Form player = App.Field<Form>(teacherGlobal, "m_form");
				player.FormClosing += (s, e) => seen = new[] { VCoreAPI.project_ElementCount(), (int)(VCoreAPI.wnd_GetTime() * 10) };
			});
			for (int i = 0; i < 200 && teacherGlobal.playerActive; i++) Thread.Sleep(50);
			Assert.False(teacherGlobal.playerActive);
			return seen;
		}

		[Fact]
		public void RecordedLessonReplaysTheEngineChanges()
		{
			string lesson = Path.Combine(Path.GetTempPath(), "vcrash_lesson_" + Guid.NewGuid().ToString("N") + ".xml");
			VTreeView gallery = App.Field<VTreeView>(App.Form, "galleryTreeView");
			int before = 0;
			App.Run(() =>
			{
				Help("_help_Record");
				Assert.True(teacherGlobal.recorderActive);
				before = VCoreAPI.project_ElementCount();
				App.Field<VMenuStrip>(App.Form, "vMenuStrip").FindItemByClassID(0x9000000000000000UL | 0x138900000001UL).PerformClick();	// Edit > Add > Add Barrier
				App.Form.SetValueReal(0, 1, 2.5);	// the time slider
				gallery.Deselect();
				gallery.Select(FindNode(gallery.rootNode, "Speed"), true);
				Assert.Equal(before + 1, VCoreAPI.project_ElementCount());
				// A save that fails is reported and the dialog comes back, so the recording is kept.
				Dialogs.Answer(() => Help("_help_Record"), Dialogs.File("/proc/vcrash_lesson.xml"),
					dlg => { Dialogs.Click(dlg, "OK"); AnswerFileDialog(lesson); });
				// Stopping resets the engine and the layout.
				Assert.False(teacherGlobal.recorderActive);
				Assert.Equal(before, VCoreAPI.project_ElementCount());
				Assert.NotEqual("Speed", Path.GetFileName(gallery.selectedNode.tag.ToString()));
			});
			string selected = null;
			int[] seen = PlayUntilClosed(() =>
			{
				AnswerFileDialog(lesson);
				Help("_help_PlayFast");
				App.Field<Form>(teacherGlobal, "m_form").FormClosing += (s, e) => selected = Path.GetFileName(gallery.selectedNode.tag.ToString());
			});
			File.Delete(lesson);
			Assert.Equal(new[] { before + 1, 25 }, seen);
			Assert.Equal("Speed", selected);
		}

		[Fact]
		public void PresentationModePlaysTheLessonsOfHelpDemoXml()
		{
			string first = null;
			int[] seen = PlayUntilClosed(() =>
			{
				Help("_help_Presentation");
				for (int i = 0; i < 40 && !teacherGlobal.playerActive; i++) { Thread.Sleep(50); Application.DoEvents(); }
				first = App.Field<string>(App.Field<Form>(teacherGlobal, "m_form"), "m_fileName");
				App.Field<DemoLoop>(App.Form, "m_demo").Stop();
				teacherGlobal.useSleep = false;
			});
			Assert.EndsWith("add_barrier.xml", first);
			Assert.Equal(VCoreAPI.project_ElementCount() + 1, seen[0]);
		}

		[Fact]
		public void FilesThatAreNotLessonsOrDemoListsPlayNothing()
		{
			string file = Path.Combine(Path.GetTempPath(), "vcrash_other_" + Guid.NewGuid().ToString("N") + ".xml");
			App.Run(() =>
			{
				File.WriteAllText(file, "<?xml version=\"1.0\"?><Config><Theme>gray</Theme></Config>");
				teacherGlobal.Play(file, false);
				Assert.False(teacherGlobal.playerActive);
				Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is TeacherForm);
				// A demo list needs xsi:type on each File; without it, or without a file, the loop plays nothing.
				File.WriteAllText(file, "<VCRASHteacher3><File fast=\"1\" path=\"Help/add_barrier.xml\" /></VCRASHteacher3>");
				App.Call(new DemoLoop(file), "_timer_Tick", null, EventArgs.Empty);
				Assert.False(teacherGlobal.playerActive);
				File.Delete(file);
				App.Call(new DemoLoop(file), "_timer_Tick", null, EventArgs.Empty);
				Assert.False(teacherGlobal.playerActive);
			});
		}
	}
}
