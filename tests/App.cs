using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VCrash;
using Xunit;
using Button = System.Windows.Forms.Button;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VCrash.Tests
{
	/// <summary>
	/// Starts the program once, through Program.Start as Main does, on its own UI thread, and
	/// runs test bodies on that thread.
	/// </summary>
	public static class App
	{
		static MainForm s_form;
		/// <summary>The language the start read from config.xml, before any test changed it.</summary>
		public static string StartLanguage;

		public static MainForm Form
		{
			get
			{
				if (s_form == null)
				{
					ManualResetEvent ready = new ManualResetEvent(false);
					Thread thread = new Thread(() =>
					{
						s_form = Program.Start();
						StartLanguage = Config.configGlobal.language;
						s_form.Show();
						ready.Set();
						Application.Run(s_form);
					});
					// Closes the window as the end of Main does, so nothing is left to finalizers.
					AppDomain.CurrentDomain.ProcessExit += delegate { s_form.BeginInvoke((MethodInvoker)delegate { s_form.Close(); s_form.Dispose(); }).AsyncWaitHandle.WaitOne(5000); };
					thread.SetApartmentState(ApartmentState.STA);
					thread.IsBackground = true;
					thread.Start();
					ready.WaitOne();
				}
				return s_form;
			}
		}

		/// <summary>Runs the body on the UI thread, with pending messages processed first.</summary>
		public static void Run(Action body)
		{
			Exception error = null;
			Form.Invoke((MethodInvoker)delegate
			{
				try { Application.DoEvents(); body(); Application.DoEvents(); }
				catch (Exception e) { error = e; }
			});
			if (error != null) throw new Exception(error.Message, error);
		}

		/// <summary>Reads a private field of the program's own objects.</summary>
		public static T Field<T>(object owner, string name)
		{
			for (Type t = owner.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null) return (T)f.GetValue(owner);
			}
			throw new MissingFieldException(owner.GetType().Name, name);
		}

		/// <summary>Calls a non-public method of the program's own objects.</summary>
		public static object Call(object owner, string name, params object[] args)
		{
			return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
		}
	}

	/// <summary>
	/// Answers the modal dialogs a body opens: a UI timer hands each new one, in order, to the next
	/// step; a dialog beyond the steps is cancelled, so a test never hangs on one.
	/// </summary>
	static class Dialogs
	{
		public static void Answer(Action body, params Action<Form>[] steps)
		{
			App.Run(() =>
			{
				int next = 0;
				Exception error = null;
				var seen = new System.Collections.Generic.HashSet<Form>();
				Timer timer = new Timer();
				timer.Interval = 50;
				timer.Tick += delegate
				{
					Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !seen.Contains(f));
					if (dlg == null) return;
					seen.Add(dlg);
					Action<Form> step = next < steps.Length && error == null ? steps[next++] : f => f.DialogResult = DialogResult.Cancel;
					// Posted, so a step that opens a further dialog leaves the timer free to answer it.
					dlg.BeginInvoke((MethodInvoker)delegate
					{
						try { step(dlg); }
						catch (Exception e) { error = error ?? e; dlg.DialogResult = DialogResult.Cancel; }
					});
				};
				timer.Start();
				try { body(); }
				finally { timer.Dispose(); }
				if (error != null) throw new Exception(error.Message, error);
				Assert.Equal(steps.Length, next);
			});
		}

		public static Control Find(Control parent, Func<Control, bool> match)
		{
			foreach (Control c in parent.Controls)
			{
				if (match(c)) return c;
				Control found = Find(c, match);
				if (found != null) return found;
			}
			return null;
		}

		public static void Click(Form dlg, string button)
		{
			((Button)Find(dlg, c => c is Button && c.Text == button)).PerformClick();
		}

		/// <summary>Types a path into the file dialog and presses its Open/Save button.</summary>
		public static Action<Form> File(string path)
		{
			return dlg =>
			{
				Find(dlg, c => c is ComboBox && c.Top == Find(dlg, l => l is Label && l.Text == "File name:").Top).Text = path;
				Click(dlg, dlg.Controls.OfType<Button>().Any(b => b.Text == "Save") ? "Save" : "Open");
			};
		}

		public static Action<Form> Press(string button) { return dlg => Click(dlg, button); }
	}
}
