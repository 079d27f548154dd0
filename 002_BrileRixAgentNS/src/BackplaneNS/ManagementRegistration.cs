/*
 * Registers the agent's built-in management web service, fixing its service name, port name,
 * runtime path and the WSDL reader it uses. The reader and a map from operation name to
 * OperationExtension are static and shared by every instance. They are built lazily under a lock
 * on the type from the backplane's management WSDL, so whichever of GetWSDLReader, GetOpExts or
 * CheckBuiltInOperation runs first pays for the parse. Instances reach that shared reader through
 * the GetWSDLReader override, warn about one operation name, and produce a CoreWebService built
 * from the registration's settings and an operation table.
 */
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Protocol;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System.Xml;

namespace BrileRix.AgentNS.BackplaneNS
{
	internal class ManagementRegistration : WebServiceRegistration
	{
		private const string WSDL_NAME = "AgentManagment.wsdl";
		private const string SERVICE_NAME = "BrileRixManagement";
		private const string PORT_NAME = "BrileRixManagementPort";
		/// <summary>
		/// Used only as the logger name, built from a dotted package prefix plus the class name.
		/// </summary>
		private static readonly string CLASS_NAME  = "com.brilerix.agent.backplane" + ".ManagementRegistration";
		private static readonly TextManager TxtMgr = Package.Errors;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private JHashMap AcfOps;
		/// <summary>
		/// Shared by every instance; it stays null until the static GetWSDLReader first assigns it,
		/// and later calls return it without parsing again.
		/// </summary>
		private static WSDLReader TheReader;
		/// <summary>
		/// Maps each operation name of the management port's binding to its OperationExtension;
		/// filled in the same locked call that builds TheReader.
		/// </summary>
		private static JHashMap TheSoapOps;

		/// <summary>
		/// The configurator argument is ignored; construction goes through the single-argument
		/// constructor.
		/// </summary>
		protected internal ManagementRegistration(WebServiceConfigurator wsConfig, AgentConfig newConf) : this(newConf)
		{
		}

		/// <summary>
		/// Init runs only after the base constructor has finished, so the base fields it overwrites
		/// are not reset afterwards.
		/// </summary>
		protected internal ManagementRegistration(AgentConfig newConf) : base(newConf, true, true, false)
		{
			Init(newConf);
		}

		/// <summary>
		/// The names and WSDL location are set before ReadWSDL runs, and AddOperations is called
		/// last, after the WSDL has been read.
		/// </summary>
		private void Init(AgentConfig conf)
		{
			M_qname = new QName(null, CoreWebService.CLASS_NAME);
			M_service = SERVICE_NAME;
			M_port = PORT_NAME;
			M_wsdl = "http://amf.brilerix.com/management?WSDL";
			ReadWSDL(conf, null);
			M_location = "http://amf.brilerix.com/management";
			AddOperations(conf);
		}

		/// <summary>
		/// All four arguments are ignored; the shared static reader for this registration's
		/// backplane is returned, so repeated reads reuse the parse already done.
		/// </summary>
		protected internal override WSDLReader GetWSDLReader(BrileRix.Xmlaccess.Digester.Digester newConf, XmlElement root, string wsdl, UserPasswordCredentials credentials)
		{
			return GetWSDLReader(M_backplane);
		}

		public override string GetTargetURL()
		{
			return "http://amf.brilerix.com/management";
		}

		public override string GetTargetWSDL()
		{
			return "http://amf.brilerix.com/management?WSDL";
		}

		public override string GetService()
		{
			return SERVICE_NAME;
		}

		public override string GetPort()
		{
			return PORT_NAME;
		}

		public virtual bool IsCore()
		{
			return true;
		}

		internal virtual void AddDefaultAction(AgentConfig conf, MessageEventOperation op)
		{
			// Empty
		}

		/// <summary>
		/// Proxy agents expose the service at the shorter path, and every other agent type gets an
		/// extra leading segment; the WSDL is served at the same path as the service.
		/// </summary>
		internal override void SetRuntimeURLs(BrileRix.Xmlaccess.Digester.Digester conf, XmlElement root)
		{
			if (M_backplane.GetAgentType().Equals(AgentType.PROXY))
			{
				M_runtimeURL = "/management";
			}
			else
			{
				M_runtimeURL = "/brilerix/management";
			}
			M_wsdlRuntimeURL = M_runtimeURL;
		}

		/// <summary>
		/// A name containing a colon is rejected first, then a name that is not an operation of the
		/// management port; both raise ArgumentException. The call can trigger the first WSDL
		/// parse.
		/// </summary>
		public static void CheckBuiltInOperation(Backplane bp, string opName)
		{
			lock (typeof(ManagementRegistration))
			{
				if (opName.IndexOf(":") != -1)
				{
					throw new System.ArgumentException("The built-in operation " + Support.ToString(opName) + "can not contain a ':'. REMOVE IT");
				}
				if (GetOpExts(bp).Get(opName) == null)
				{
					throw new System.ArgumentException("The operation " + Support.ToString(opName) + " is not in the Agent's WSDL file.");
				}
			}
		}

		private static JHashMap GetOpExts(Backplane bp)
		{
			lock (typeof(ManagementRegistration))
			{
				GetWSDLReader(bp);
				return TheSoapOps;
			}
		}

		/// <summary>
		/// The backplane is cast to StandardBackplane outside the try block, so another backplane
		/// type surfaces as InvalidCastException rather than the wrapped SystemException.
		/// </summary>
		private static WSDLReader GetWSDLReader(Backplane backplane)
		{
			lock (typeof(ManagementRegistration))
			{
				StandardBackplane bp = (StandardBackplane) backplane;
				if (TheReader != null)
				{
					return TheReader;
				}
				string contents = bp.GetManagementWSDL("http://localhost/", false);
				try
				{
					DocumentInstance doc = DocumentInstanceFactory.Create(contents, false);
					TheReader = new WSDLReader();
					TheReader.Read(doc, WSDL_NAME);
					// Errors reported by the reader are logged and thrown as a SystemException,
					// which the general catch below logs and wraps a second time.
					if (TheReader.HasErrors())
					{
						Logger.Log(Level.SEVERE, "Errors in agent''s WSDL {0}.", new object[] { TheReader.GetErrors().ToString() });
						throw new System.SystemException("ERROR READING AGENT WSDL\n" + Support.ToString(TheReader.GetErrors().ToString()));
					}
					Service service = TheReader.GetService(SERVICE_NAME);
					if (service == null)
					{
						throw new System.SystemException("ERROR GETTING ManagementRegistration " + Support.ToString(SERVICE_NAME));
					}
					Port port = service.GetPort(PORT_NAME);
					if (port == null)
					{
						throw new System.SystemException("ERROR GETTING ManagementRegistration port" + Support.ToString(PORT_NAME));
					}
					// Keys are the binding's operation names, and each value is that operation's
					// extension object.
					TheSoapOps = new JHashMap();
					IJIterator itr = port.GetBinding().GetOperations().Iterator();
					while (itr.HasNext())
					{
						OperationExtension ext = (OperationExtension) itr.Next();
						TheSoapOps.Put(ext.GetOperation().GetName(), ext);
					}
					return TheReader;
				}
				catch (System.Threading.ThreadAbortException)
				{
					// Thread aborts are rethrown unchanged instead of being wrapped.
					throw;
				}
				catch (System.Exception exc)
				{
					// Every other failure, including the SystemExceptions thrown above, is logged
					// and rethrown as a SystemException carrying the original exception's text.
					Logger.Log(Level.SEVERE, "Errors parsing agent''s WSDL {0}.", new object[] { exc });
					throw new System.SystemException("ERROR READING AGENT WSDL\n" + Support.ToString(exc));
				}
			}
		}

		/// <summary>
		/// Only the operation named startupMessage is flagged, as a warning that reuses the
		/// op-not-wsdl message; every other operation passes without a report.
		/// </summary>
		internal override void CheckOperation(AgentConfig conf, MessageEventOperation op, XmlNode atNode)
		{
			if (op.GetACFName().Equals("startupMessage"))
			{
				conf.ReportError(AgentConfig_Constants.WARNING, atNode, null, TxtMgr, "op-not-wsdl",
					new object[] { op.GetACFName(), GetName() });
			}
		}

		/// <summary>
		/// The runtime service is assembled from fields the base registration has filled, such as
		/// the reader, port and operation-extension map. The listener and sender configuration are
		/// then set on it.
		/// </summary>
		internal override BrileRix.AgentNS.BackplaneNS.UserWebService NewRuntimeWebService(AgentConfigStandard conf, OperationTable opTable)
		{
			CoreWebService coreWS = new CoreWebService(conf,
								    M_qname, M_wsdlPort, M_runtimeURL, M_wsdlRuntimeURL, M_protocol,
								    M_location, M_targetNS, M_wsdl, M_reader, M_nameToOpExtMap, opTable);
			coreWS.SetListenerConfig(M_listenerConfig);
			coreWS.SetSenderConfig(M_senderConfig);
			return coreWS;
		}
	}
}
