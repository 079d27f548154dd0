/*
 * Base for request helpers that each build one SOAP response: a subclass's GenerateResponse writes
 * into the per-instance SOAPCreator through SoapHeader, SoapTrailer or SoapFault, and SendResponse
 * then parses the text and stores it on the context under "response". SoapFault first resets the
 * creator, so a fault replaces whatever was written before it.
 */
using System;
using System.IO;
using BrileRix;
using BrileRix.AgentNS;
using BrileRix.AgentNS.Log.Traffic;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Logging;
using BrileRix.Framework;
using BrileRix.System_Mappings;

namespace BrileRix.AgentNS
{
	public abstract class MessagingHelper
	{
		private static readonly System.String CLASS_NAME;
		private static readonly BrileRix.Logging.Logger Logger;
		/// <summary>
		/// Created per instance in InitBlock; subclasses write their response here.
		/// </summary>
		protected internal BrileRix.Xmlaccess.Soap.SOAPCreator M_creator;
		public abstract void GenerateResponse();
		
		public MessagingHelper()
		{
			InitBlock();
		}
		
		public virtual void SendResponse(Context ctx)
		{
			System.String response = null;
			try
			{
				// If the text does not parse, the error and the text are logged at INFO and no
				// response is added to the context.
				response = M_creator.ToString();
				BrileRix.Xmlaccess.DocumentInstance xml = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(response, false);
				ctx.Add("response", xml);
			}
			catch (System.Threading.ThreadAbortException)
			{
				throw ;
			}
			catch (System.Exception e)
			{
				Logger.Log(BrileRix.Logging.Level.INFO, "Exception {0} parsing message response:\n{1}\n", new System.Object[]{e.Message, response});
			}
		}
		
		public virtual void SoapHeader()
		{
			M_creator.SoapHeader();
		}
		public virtual void SoapTrailer()
		{
			M_creator.SoapTrailer();
		}
		
		public virtual void SoapFault(System.String faultCode, System.String faultString, System.Exception t)
		{
			SoapFault(BrileRix.Xmlaccess.Xml.QName.SoapFaultQName(faultCode), faultString, t);
		}
		
		public virtual void SoapFault(BrileRix.Xmlaccess.Xml.QName faultCode, System.String faultString, System.Exception t)
		{
			M_creator.Reset();
			M_creator.SoapFault(faultCode, faultString, t);
		}
		public override System.String ToString()
		{
			// Gives the text written so far, whether a response or a fault.
			return M_creator.ToString();
		}
		static MessagingHelper()
		{
			CLASS_NAME = "com.brilerix.agent" + ".MessagingHelper";
			Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
		}
		private void  InitBlock()
		{
			M_creator = new BrileRix.Xmlaccess.Soap.SOAPCreator();
		}
	}
}
