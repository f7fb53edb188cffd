using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using Telrino.OnTime.Settings;
using Telrino.OnTimeVSNet;

namespace Telrino.Tests.OnTimeVSNet
{
	/// <summary>
	/// Plays Visual Studio (and the person at the dialogs) for one test: a fresh config folder,
	/// a host form, the control's pane created in it, and an answer for each modal dialog by its
	/// type name. The AppDomain settings slot and the thread principal are restored on Dispose.
	/// </summary>
	public sealed class PaneHost : IDisposable
	{
		public static readonly string TestConString = Environment.GetEnvironmentVariable("ONTIME_TEST_CONSTRING");

		public readonly string ConfigDir;
		public readonly List<string> Dialogs = new List<string>();
		public readonly Dictionary<string, Func<Form, DialogResult>> Answers = new Dictionary<string, Func<Form, DialogResult>>();
		public OnTimeVSNetControl Control;
		public IVsWindowPane Pane;
		public Form Form;

		private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
		private readonly HashSet<Form> _answered = new HashSet<Form>();
		private readonly object _slot = AppDomain.CurrentDomain.GetData("AppSettings");
		private readonly IPrincipal _principal = Thread.CurrentPrincipal;
		private readonly string _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

		/// <summary>
		/// conString: written to the user's config file before the start; null starts without one.
		/// </summary>
		public PaneHost(string conString)
		{
			ConfigDir = Path.Combine(Path.GetTempPath(), "vsnet-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(ConfigDir);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigDir);
			if (conString != null)
			{
				AppSettings settings = new AppSettings();
				settings.ConString = conString;
				settings.Serialize(SettingsPath);
			}
			_timer.Interval = 50;
			_timer.Tick += delegate { AnswerDialogs(); };
			_timer.Start();
		}

		public string SettingsPath { get { return Path.Combine(Path.Combine(ConfigDir, "Telrino"), "OnTime.config"); } }

		/// <summary>
		/// Does Visual Studio's part: the control, its site, its pane window inside a shown form.
		/// </summary>
		public void Open()
		{
			Control = new OnTimeVSNetControl();
			Pane = Control;
			Assert(Pane.SetSite(null) == 0, "SetSite");
			Form = new Form();
			Form.ClientSize = new System.Drawing.Size(1000, 400);
			Form.Show();
			IntPtr hwnd;
			Assert(Pane.CreatePaneWindow(Form.Handle, 0, 0, 1000, 400, out hwnd) == 0, "CreatePaneWindow");
			Control.Dock = DockStyle.Fill;
			Pump(600);
		}

		public void Close()
		{
			if (Pane != null)
			{
				Pane.ClosePane();
				Pane = null;
			}
		}

		public T Field<T>(string name)
		{
			return (T)typeof(OnTimeVSNetControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Control);
		}

		public void SetField(string name, object value)
		{
			typeof(OnTimeVSNetControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Control, value);
		}

		public object Call(string method, params object[] args)
		{
			return typeof(OnTimeVSNetControl).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Control, args);
		}

		/// <summary>
		/// Runs the message loop for a while, so Invoke calls of the worker threads get through.
		/// </summary>
		public static void Pump(int ms)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Each open modal dialog is noted and answered once: by its handler, else with Cancel.
		/// A handler that returns None answers later itself (see Later).
		/// </summary>
		private void AnswerDialogs()
		{
			List<Form> open = new List<Form>();
			foreach (Form f in Application.OpenForms)
			{
				open.Add(f);
			}
			foreach (Form f in open)
			{
				if (!f.Modal || !f.Visible || _answered.Contains(f))
				{
					continue;
				}
				_answered.Add(f);
				string name = f.GetType().Name;
				Dialogs.Add(name);
				Func<Form, DialogResult> answer;
				DialogResult result = Answers.TryGetValue(name, out answer) ? answer(f) : DialogResult.Cancel;
				if (result != DialogResult.None)
				{
					f.DialogResult = result;
				}
			}
		}

		/// <summary>
		/// An answer run from the dialog's own message loop, so dialogs it opens get answered too.
		/// </summary>
		public static DialogResult Later(Form f, Func<DialogResult> answer)
		{
			f.BeginInvoke(new MethodInvoker(delegate { f.DialogResult = answer(); }));
			return DialogResult.None;
		}

		private static void Assert(bool ok, string what)
		{
			if (!ok)
			{
				throw new InvalidOperationException(what + " failed");
			}
		}

		public void Dispose()
		{
			try
			{
				Close();
			}
			finally
			{
				_timer.Stop();
				_timer.Dispose();
				if (Form != null)
				{
					Form.Dispose();
				}
				AppDomain.CurrentDomain.SetData("AppSettings", _slot);
				Thread.CurrentPrincipal = _principal;
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
				try { Directory.Delete(ConfigDir, true); } catch (IOException) { }
			}
		}
	}
}
