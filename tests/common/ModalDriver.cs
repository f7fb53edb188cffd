using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Telrino.Tests.Common {
	/// <summary>
	/// Answers modal dialogs (ShowDialog, MessageBox) while a test's code waits in them: a
	/// WinForms timer on the test's thread hands each newly topmost modal form to the next step;
	/// when the steps are used up, to the answer for its type name, else to Otherwise.
	/// Seen keeps "type: caption: text" of every dialog answered, Messages the text of each message box.
	/// </summary>
	internal sealed class ModalDriver : IDisposable {

		private readonly Queue<Action<Form>> _steps;
		private readonly Timer _timer = new Timer();
		private Form _handled;
		private int _idleTicks;

		internal readonly List<string> Messages = new List<string>();
		internal readonly List<string> Seen = new List<string>();
		internal readonly Dictionary<string, Action<Form>> Answers = new Dictionary<string, Action<Form>>();
		internal Action<Form> Otherwise;

		internal ModalDriver( params Action<Form>[] steps ) {
			_steps = new Queue<Action<Form>>( steps );
			_timer.Interval = 50;
			_timer.Tick += OnTick;
			_timer.Start();
		}

		internal int Pending {
			get { return _steps.Count; }
		}

		private void OnTick( object sender, EventArgs e ) {
			Form top = null;
			foreach( Form form in Application.OpenForms ) {
				if( form.Visible && form.Modal ) {
					top = form;
				}
			}
			if( top == null || top == _handled ) {
				return;
			}
			Action<Form> step;
			if( _steps.Count > 0 ) {
				step = _steps.Dequeue();
			}
			else if( !Answers.TryGetValue( top.GetType().Name, out step ) && ( step = Otherwise ) == null ) {
				if( ++_idleTicks > 100 ) {
					// A dialog nothing expects: closed after 5 s, so the test fails instead of hanging.
					top.DialogResult = DialogResult.Cancel;
				}
				return;
			}
			_handled = top;
			FieldInfo text = top.GetType().GetField( "msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic );
			if( text != null ) {
				Messages.Add( (string)text.GetValue( top ) );
			}
			Seen.Add( top.GetType().Name + ": " + top.Text + ": " + ( text == null ? "" : text.GetValue( top ) ) );
			// Run after this tick returns, so a dialog the step opens gets ticks of its own.
			top.BeginInvoke( step, top );
		}

		/// <summary>
		/// A step closing the dialog with the given result (e.g. OK of a message box).
		/// </summary>
		internal static Action<Form> Answer( DialogResult result ) {
			return delegate( Form form ) { form.DialogResult = result; };
		}

		public void Dispose() {
			_timer.Stop();
			_timer.Dispose();
		}
	}
}
