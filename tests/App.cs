using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VCrash;
using Xunit;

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
}
