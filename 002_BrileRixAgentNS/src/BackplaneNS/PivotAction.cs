/*
 * Implements the pivot action, which ends the current phase every time it is notified. If the
 * context holds no response yet, it first stores a SOAP fault response there, so the phase stops
 * with something to return. Unless the action is a reference, the constructor checks that its
 * configuration element is a pivot element in the agent schema namespace. It also reports that it
 * both will and may pivot.
 */
using System;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess;
using BrileRix.Framework;
using BrileRix.XmlSchema;
using BrileRix.Logging;
using System.Xml;
namespace BrileRix.AgentNS.BackplaneNS
{
	public class PivotAction : Action
	{
		private const string PACKAGE_NAME = "com.brilerix.agent.backplane";
        private static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".PivotAction";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		public PivotAction(AgentConfig newConf, XmlNode root) : base(newConf, root)
		{
			if (!IsAnyReference())
				Configure(newConf, root);
		}
		public override string GetSynopsis()
		{
			return "pivot";
		}
		public override Action.Result Notify(Context ctx)
		{
			Logger.Log(Level.FINE, "Pivot is stopping the current phase.");
			// A response that is already present is left untouched; the phase is stopped either
			// way.
			if (ctx.Get("response") == null)
			{
				XmlDocument document = DocumentInstanceFactory.NewDocument();
				XmlElement soapEnvelope = BrileRix.Xmlaccess.Soap.SOAP.CreateEnvelope(document);
				soapEnvelope = BrileRix.Xmlaccess.Soap.SOAP.CreateBody(soapEnvelope);
				XmlNode statusFaultDetail = null;
				if (ctx.GetOverallStatus() != Context.ActionStatus.OK)
				{
					// Status faults from earlier actions are imported into the new document so
					// they can be appended under the fault detail below.
					statusFaultDetail = XMLUtils.ImportNode(ctx.GetActionStatusFaults(), document);
				}
				soapEnvelope = BrileRix.Xmlaccess.Soap.SOAP.CreateFault(soapEnvelope, "Server.Config", "Pivot action encountered with no response in the context; processing cannot continue.", null, null);
				// The error status holds the same envelope that later gets the fault detail and is
				// stored as the response.
				ctx.SetErrorStatus(this, soapEnvelope);
				if (statusFaultDetail != null)
				{
					XmlElement soapFaultDetail = BrileRix.Xmlaccess.Soap.SOAP.CreateFaultDetail(soapEnvelope);
                    BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(soapFaultDetail, statusFaultDetail);
				}
				ctx.Add("response", DocumentInstanceFactory.Create(document, false));
			}
			return Action.Result.STOP_PHASE;
		}
		private void Configure(AgentConfig conf, XmlNode root)
		{
			XmlElement element = (XmlElement) root;
			// Any other element name or namespace throws, so a misplaced element fails
			// construction instead of making an unconfigured pivot.
			if (!Xmlaccess.Xml.DOM.IsNodeNamed(element, BrileRix.Framework.Support.ToString (Agent_Protocol.SCHEMA_URI), "pivot"))
			{
				throw new InvalidOperationException("wrong top-level configuration tag.");
			}
            Logger.Log(Level.FINE, "New pivot created");
		}
		protected internal override bool DoWillPivot()
		{
			return true;
		}
		protected internal override bool DoMayPivot()
		{
			return true;
		}
	}
}
