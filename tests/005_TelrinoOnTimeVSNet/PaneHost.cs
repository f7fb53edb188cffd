using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.Settings;
using Telrino.OnTimeVSNet;
using Telrino.Tests.Common;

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
		public OnTimeVSNetControl Control;
		public IVsWindowPane Pane;
		public Form Form;

		private readonly ModalDriver _driver = new ModalDriver();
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
			_driver.Otherwise = ModalDriver.Answer(DialogResult.Cancel);
		}

		public string SettingsPath { get { return Path.Combine(Path.Combine(ConfigDir, "Telrino"), "OnTime.config"); } }

		/// <summary>
		/// The answers to the dialogs by their type names; any other dialog gets Cancel.
		/// </summary>
		public Dictionary<string, Action<Form>> Answers { get { return _driver.Answers; } }

		/// <summary>
		/// The type names of the dialogs seen.
		/// </summary>
		public List<string> Dialogs { get { return _driver.Seen.ConvertAll(seen => seen.Remove(seen.IndexOf(':'))); } }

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

		public T Field<T>(string name) => Private.Field<T>(Control, name);

		public void SetField(string name, object value) => Private.SetField(Control, name, value);

		public object Call(string method, params object[] args) => Private.Call(Control, method, args);

		/// <summary>
		/// What LoadControl does once the checks have passed, for a user the test made (the tests begin behind
		/// the product check, which refuses here): the user's settings are stored, the settings point at the test
		/// database, the thread principal is named by the user id, and the data are loaded and filled in.
		/// </summary>
		public void SignIn(User user)
		{
			new Users(TestConString).UpdateUserSettings(user);
			AppSettings settings = Field<AppSettings>("_settings");
			settings.ConString = TestConString;
			AppDomain.CurrentDomain.SetData("AppSettings", settings);
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(user.UserId.ToString()), new string[0]);
			SetField("_currentUser", new Users().GetByUserId(user.UserId));
			Call("SetSettings");
			Call("RefreshData");
			Call("RefreshControls");
			Settle();
		}

		/// <summary>
		/// Clicks an item of one of the control's toolbars and waits for what it starts.
		/// </summary>
		public void Press(string item, string toolBar = "toolBar")
		{
			Field<TD.SandBar.ToolBar>(toolBar).PerformClick(Field<TD.SandBar.ToolbarItemBase>(item));
			Settle();
		}

		/// <summary>
		/// Runs the message loop until the control's load, fill and item threads have ended (at most 20 s).
		/// </summary>
		public void Settle()
		{
			Stopwatch sw = Stopwatch.StartNew();
			do
			{
				Pump(100);
			}
			while (sw.ElapsedMilliseconds < 20000 && new[] { "_loadThread", "_fillThread", "_itemThread" }.Select(Field<Thread>).Any(t => t != null && t.IsAlive));
			Pump(200);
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
				_driver.Dispose();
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
