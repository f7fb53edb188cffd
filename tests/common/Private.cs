using System;
using System.Reflection;
using System.Windows.Forms;

namespace Telrino.Tests.Common {
	/// <summary>
	/// Private members of the classes under test, e.g. a form's designer fields; fields are
	/// looked up through the base classes too.
	/// </summary>
	internal static class Private {

		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;

		private static FieldInfo FieldOf( object target, string name ) {
			FieldInfo field = null;
			for( Type type = target.GetType(); field == null && type != null; type = type.BaseType ) {
				field = type.GetField( name, Flags );
			}
			return field;
		}

		internal static T Field<T>( object target, string name ) {
			return (T)FieldOf( target, name ).GetValue( target );
		}

		internal static void SetField( object target, string name, object value ) {
			FieldOf( target, name ).SetValue( target, value );
		}

		internal static object Call( object target, string name, params object[] args ) {
			return target.GetType().GetMethod( name, Flags ).Invoke( target, args );
		}

		/// <summary>
		/// Clicks one of the form's buttons.
		/// </summary>
		internal static void Click( Form form, string button ) {
			Field<Button>( form, button ).PerformClick();
		}
	}
}
