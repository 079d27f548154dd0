/*
 * Holds a named node in a tree of script objects. Each node is backed by a ScriptRhinoObject that
 * stores its properties. Put and Get delegate to that native object. AddChild also records the
 * child's name and parent, so GetFullName can build a dotted path from the root. Related carries
 * an arbitrary associated object. ScriptContext.Call passes the native object in place of a
 * ScriptObject argument.
 */
using System;
using System.Text;

namespace BrileRix.Ecmascript{
	using Logger			= BrileRix.Logging.Logger;

	public class ScriptObject
	{
		private String Name = null;
		private ScriptObject Mom = null;
		private static Logger Lgr = Logger.GetLogger("com.brilerix.ecmascript");
		private ScriptRhinoObject NativeRhinoObject;
		private Object Related;
		public static Object NO_SUCH_PROPERTY = Org.Mozilla.Javascript.Scriptable_Constants.NOT_FOUND;
		public ScriptObject(String name, Object related)
		{
			this.Related = related;
			this.Name = name;
			this.NativeRhinoObject = new ScriptRhinoObject(this);
		}
		public virtual Object GetNativeScriptObject()
		{
			return this.NativeRhinoObject;
		}
		public virtual Object GetRelatedObject()
		{
			return this.Related;
		}
		public virtual void SetRelatedObject(Object value)
		{
			this.Related = value;
		}
		public virtual void Put(String propertyName, Object propertyValue)
		{
			// The native object is both the target and the start of the lookup, so properties
			// resolve on this node itself.
			this.NativeRhinoObject.Put(propertyName, this.NativeRhinoObject, propertyValue);
		}
		public virtual Object Get(String propertyName)
		{
			return this.NativeRhinoObject.Get(propertyName, this.NativeRhinoObject);
		}
		public virtual void AddChild(String propertyName, ScriptObject propertyValue)
		{
			// Stores the child and then renames and reparents it; a null child is still stored but
			// gets no links, and reattaching a child moves its parent link to this node.
			this.NativeRhinoObject.Put(propertyName, this.NativeRhinoObject, propertyValue);
			if(propertyValue != null)
			{
				propertyValue.Name = propertyName;
				propertyValue.Mom = this;
			}
		}
		public virtual ScriptObject GetParent()
		{
			return this.Mom;
		}
		public virtual String GetFullName()
		{
			StringBuilder sb = new StringBuilder();
			this.BuildFullName(sb);
			return sb.ToString();
		}
		/// <summary>
		/// Recurses to the root first, so names come out root-first. An unnamed node adds nothing
		/// and also stops the walk upward: a root "doc" with child "b" gives "doc.b", but under an
		/// unnamed root the child gives just "b".
		/// </summary>
		private void BuildFullName(StringBuilder sb)
		{
			if(this.Name != null)
			{
				if(this.Mom != null)
				{
					this.Mom.BuildFullName(sb);
				}
				if(sb.Length != 0)
				{
					sb.Append('.');
				}
				sb.Append(this.Name);
			}
		}
		public virtual String GetName()
		{
			return this.Name;
		}
	}
}
