/*
 * A Rhino scriptable that stands in for a ScriptObject: its class name and default value are that
 * object's name, property reads unwrap ScriptObject values, and a missing property becomes a
 * ScriptPropertyUndefined bound to the wrapper.
 */
using System;
using Org.Mozilla.Javascript;

namespace BrileRix.Ecmascript
{
	[Serializable]
	class ScriptRhinoObject : ScriptableObject {
		internal ScriptObject Wrapper;
		public ScriptRhinoObject(ScriptObject wrapper) {
			Wrapper = wrapper;
		}
		public override Object GetDefaultValue(Type typeHint /* ignored */) {
			return Wrapper.GetName();
		}
		
		public override  Object  Get (String propertyName, Scriptable start) {
			Object obj = base.Get (propertyName, start);
			if (obj is ScriptObject) {
				obj = ((ScriptObject) obj).GetNativeScriptObject ();
			}
			else {
				if (obj == Scriptable_Constants.NOT_FOUND) {
					obj = new ScriptPropertyUndefined(Wrapper, propertyName);
				}
			}
			return obj;
		}
		
		public override String GetClassName() {
			return Wrapper.GetName();
		}
	}
}
