/*
 * Built-in message property bound to the response of a named service operation, described as
 * "Response Message for service.operation", with property type 5.
 */
namespace BrileRix.Wsm.Model
{

	using Support = BrileRix.Framework.Support;

	[System.Serializable]
	public class ResponseContextPropertyDef : MsgCxtPropertyDef
	{

		public ResponseContextPropertyDef(string svcName, string opName) : base(MsgCxtPropertyDef.MSG_PROP_NAME, svcName, opName, "response")
		{ 
			SetDescription("Response Message for " + Support.ToString(svcName) + "." + Support.ToString(opName));
			SetBuiltIn(true);
		}

		public override int GetPropertyType()
		{
			return 5;
		}
	}
}
