/*
 * Context definition that stands for every web service and operation: both names are the fixed
 * string _every_, the service id is the service name, and it is never one-way. AugmentContextDefns
 * adds its properties and then its triggers to a context element.
 */
using System.Xml;

namespace BrileRix.Wsm.Model
{
	public class EveryContext:ContextDef
	{
		public static string EVERY_CONTEXT_WS_NAME;
		public static string EVERY_CONTEXT_OP_NAME;
		
		public EveryContext(ApplicationDef appDef):base(appDef)
		{
		}

		public override string GetWebServiceName()
		{
			return EVERY_CONTEXT_WS_NAME;
		}
		
		public override string GetWebServiceId()
		{
			return GetWebServiceName();
		}
		
		public override string GetOperationName()
		{
			return EVERY_CONTEXT_OP_NAME;
		}
		public override bool IsOneWay()
		{
			return false;
		}
		
		public virtual void  AugmentContextDefns(XmlDocument doc, XmlElement ctxElement, bool isOneWay)
		{
			AddPropsToDoc(doc, ctxElement, isOneWay);
			AddTrigsToDoc(doc, ctxElement, isOneWay);
		}
		
		
		static EveryContext()
		{
			{
				EVERY_CONTEXT_WS_NAME = "_every_";
				EVERY_CONTEXT_OP_NAME = "_every_";
			}
		}
	}
}
