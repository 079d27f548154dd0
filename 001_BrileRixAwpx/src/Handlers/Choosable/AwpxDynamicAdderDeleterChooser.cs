/*
 * A predefined chooser with no text of its own. Its expression string is always empty, and
 * SetExpressionString hands the input back untouched, so a group chooser passes the full remainder
 * on to its next child.
 */
using System;
using System.Text;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Handlers.Choosable
{
	[Serializable]
	public class AwpxDynamicAdderDeleterChooser : AwpxChoosableExpression
	{
		public AwpxDynamicAdderDeleterChooser () : base ("Chooser", "DynamicAdderDeleter") {
            SetPredefined (true);
		}
		
		public override string SetExpressionString (string expression) {
            return expression;
        }

        public override string GetExpressionString () {
        	return "";
		}
		
		public override IJList GetConstructorArgs (string displayId) {
			IJList args = new JArrayList (1);
			// The single constructor argument is the literal text this, whatever displayId is
			// given.
			args.Add ("this");
			return args;
 		}
		
		public override string ToString (string indent) {
			StringBuilder b = new StringBuilder ();
			b.Append (indent);
			b.Append ("<AwpxDynamicAdderDeleterChooser/>");
			return b.ToString ();
		}
	}
}
