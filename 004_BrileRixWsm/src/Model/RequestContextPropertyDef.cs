/*
 * Built-in message property bound to the request of a named service operation, described as
 * "Request Message for service.operation" and reporting property type 5.
 */
namespace BrileRix.Wsm.Model
{

	using Support = BrileRix.Framework.Support;

	[System.Serializable]
	public class RequestContextPropertyDef : MsgCxtPropertyDef
	{

		public RequestContextPropertyDef(string svcName, string opName) : base(MsgCxtPropertyDef.MSG_PROP_NAME, svcName, opName, "request")
		{ 
			SetDescription("Request Message for " + Support.ToString(svcName) + "." + Support.ToString(opName));
			SetBuiltIn(true);
		}

		public override int GetPropertyType()
		{
			return 5;
		}
	}
}
