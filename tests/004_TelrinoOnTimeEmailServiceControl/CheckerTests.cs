/*
 * Runs POP3Checker.CheckMailbox with three delegates for connect, count and disconnect, and writes
 * both the delegates' own marks and every POP3Progress message into one shared list, so each test
 * can assert how the two interleave. The constructor fills a MailAccount with server, port and
 * user name. It also subscribes a handler that asserts it runs on the constructing thread. xUnit
 * builds a fresh instance for each test, so every list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Telrino.OnTime.DataLayer;
using Telrino.OnTime.MailChecker;
using Xunit;

namespace Telrino.Tests.EmailServiceControl {
	/// <summary>
	/// The checker's steps behind the component's licence check, and its failures.
	/// </summary>
	public class CheckerTests {
		private readonly List<string> _steps = new List<string>();
		private readonly POP3Checker _checker = new POP3Checker();
		private readonly MailAccount _account = new MailAccount();

		public CheckerTests() {
			_account.Server = "pop.test";
			_account.Port = 1110;
			_account.UserName = "bob";
			// Captured here so the handler can assert that progress is raised on the same thread
			// that called CheckMailbox.
			int thread = Thread.CurrentThread.ManagedThreadId;
			_checker.POP3Progress += delegate( object sender, POP3EventArgs e ) {
				Assert.Equal( thread, Thread.CurrentThread.ManagedThreadId );
				_steps.Add( e.Message );
			};
		}

		[Fact]
		public void Check_ConnectsCountsAndDisconnects_ReportingEachStepOnTheCallersThread() {
			_checker.CheckMailbox( _account, () => _steps.Add( "connect" ), () => { _steps.Add( "count" ); return 3; }, () => _steps.Add( "disconnect" ) );
			// The count's return value, 3, reappears in the progress text; "Connecting" comes
			// before the connect delegate, while every other message follows the call it reports.
			Assert.Equal( new[] { "Connecting to pop.test:1110", "connect", "Connected as bob", "count", "3 message(s) waiting", "disconnect", "Disconnected" }, _steps );
		}

		[Fact]
		public void Check_AfterAFailedConnect_DoesNotDisconnect() {
			Assert.Throws<TimeoutException>( () => _checker.CheckMailbox( _account, () => { throw new TimeoutException(); }, () => 1, () => _steps.Add( "disconnect" ) ) );
			// A connect that throws gives neither "Connected" nor a disconnect call, and its
			// exception reaches the caller with its type kept.
			Assert.Equal( new[] { "Connecting to pop.test:1110" }, _steps );
		}

		[Fact]
		public void Check_AfterAFailedCount_StillDisconnects() {
			Assert.Throws<InvalidOperationException>( () => _checker.CheckMailbox( _account, () => { }, () => { throw new InvalidOperationException(); }, () => _steps.Add( "disconnect" ) ) );
			// A failing count still runs disconnect and reports "Disconnected" before its
			// exception reaches the caller.
			Assert.Equal( new[] { "Connecting to pop.test:1110", "Connected as bob", "disconnect", "Disconnected" }, _steps );
		}

		[Fact]
		public void CheckAccount_OfAnAccountNotLoaded_ReportsIt() {
			_checker.CheckAccount( -1 );
			Assert.Equal( new[] { "Account -1 is not loaded." }, _steps );
		}
	}
}
