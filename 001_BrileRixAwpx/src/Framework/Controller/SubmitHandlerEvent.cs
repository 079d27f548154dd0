/*
 * Carries a page submission as an event whose source is the request's action string, together with
 * the page handler it targets. ToString renders both.
 */
using BrileRix.Awpx.Page;
namespace BrileRix.Awpx.Framework.Controller
{
	using JEventObject = BrileRix.Framework.Util.JEventObject;
	using SystemMappings = BrileRix.System_Mappings;
	
	[System.SerializableAttribute()]
	public class SubmitHandlerEvent:JEventObject
	{
		private AwpxRequestContext Context;
		private AwpxPageHandler Target;
		
		/// <summary>
		/// The action is read once, at construction, and stored as the event source, which
		/// GetAction casts back to a string.
		/// </summary>
		protected internal SubmitHandlerEvent(AwpxRequestContext context, AwpxPageHandler target):base((System.Object) context.GetAction())
		{
			Context = context;
			Target = target;
		}
		
		virtual public string GetAction()
		{
			return (string) GetSource();
		}
		
		virtual public AwpxPageHandler GetTarget()
		{
			return Target;
		}
		
		/// <summary>Overrides System.Object#toString()  </summary>
		public override string ToString()
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			SystemMappings.StringBuilder.append(SystemMappings.StringBuilder.append(SystemMappings.StringBuilder.append(buf, "SubmitHandlerEvent {action=["), GetAction()), "]");
			// The result looks like SubmitHandlerEvent {action=[save] target=[path]}, using the
			// target's handler path.
			SystemMappings.StringBuilder.append(SystemMappings.StringBuilder.append(SystemMappings.StringBuilder.append(buf, " target=["), GetTarget().GetHandlerPath()), "]");
			SystemMappings.StringBuilder.append(buf, "}");
			return buf.ToString();
		}
	}
}
// NAMESPACE
