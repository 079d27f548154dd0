using System;
using System.Text;
using System.Xml;

using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Xmlaccess;

namespace BrileRix.Products.Deved.Model.Impl
{
	/// <summary>
	/// The console's link to the BrileRix agent of one deployment: every call is a SOAP message to
	/// the agent's management address (the deployment url plus /brilerix/management). A managed
	/// web service is a registration of its WSDL plus a web service configuration whose log
	/// actions write its exchanges to the message history log "ap:&lt;service&gt;TrafficLog";
	/// metrics are counted from that history.
	/// </summary>
	[Serializable]
	public class KomAgentImpl
	{
		/// <summary>Buffer names of KomMetrics_Constants.SECONDS/MINUTES/HOURS_BUFFER.</summary>
		public const string SECONDS_BUFFER = "seconds";
		public const string MINUTES_BUFFER = "minutes";
		public const string HOURS_BUFFER = "hours";

		/// <summary>Target namespace of the definition configuration (BrileRixDefConfig.xml).</summary>
		public const string DEFINITION_CONFIG_NS = "urn:com.brilerix.products.deved:definition";

		public const string MANAGEMENT_PATH = "/brilerix/management";

		private const string AMF = "http://namespace.brilerix.com/amf";
		private const string SOAP_ENV = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string SERVICE_NS = "urn:com.brilerix.products.deved:service:";
		private const string REGISTRATION_NS = "urn:com.brilerix.products.deved:registration:";
		/// <summary>Samples written for a first fetch, as many as the metrics chart shows.</summary>
		private const int FIRST_FETCH_SAMPLES = 60;

		private KomDeploymentBase Deployment;
		private string Url;

		public KomAgentImpl(string url)
		{
			Url = url;
		}

		public KomAgentImpl(KomDeploymentBase deployment, string url) : this(url)
		{
			Deployment = deployment;
		}

		public virtual string GetManagementUrl()
		{
			return Url.TrimEnd('/') + MANAGEMENT_PATH;
		}

		/// <summary>
		/// Sends the body to the agent in a SOAP envelope; returns the answer's envelope. A SOAP
		/// fault, or no answer, throws KomAgentException.
		/// </summary>
		public virtual XMLContext SendSOAPMessage(string xml)
		{
			return Answer(Send(xml));
		}

		private XMLContext Answer(XmlDocument doc)
		{
			XmlNode fault = doc.GetElementsByTagName("Fault", SOAP_ENV).Item(0);
			if (fault != null)
			{
				// The fault string and its detail (the agent puts the reason there).
				throw new KomAgentException("The BrileRix agent at [" + GetManagementUrl() + "] answered with a fault: "
					+ System.Text.RegularExpressions.Regex.Replace(fault.InnerText, "\\s+", " ").Trim());
			}
			return DocumentInstanceFactory.Create(doc, false);
		}

		private XmlDocument Send(string xml)
		{
			try
			{
				// A SOAP fault comes with status 500 and is read like any answer.
				return new SOAPClient(new JUrl(GetManagementUrl()), null).Call(new HTTPSession(),
					"<soap:Envelope xmlns:soap=\"" + SOAP_ENV + "\"><soap:Body>" + xml + "</soap:Body></soap:Envelope>").GetDOM();
			}
			catch (SOAPBrokerException e)
			{
				throw new KomAgentException("Cannot call the BrileRix agent at [" + GetManagementUrl() + "] -- " + e.Message);
			}
		}

		private static XmlElement Body(XMLContext answer)
		{
			XmlDocument doc = ((DocumentInstance) answer).GetDOM();
			XmlNode body = doc.GetElementsByTagName("Body", SOAP_ENV).Item(0);
			for (XmlNode n = body == null ? null : body.FirstChild; n != null; n = n.NextSibling)
			{
				if (n is XmlElement)
				{
					return (XmlElement) n;
				}
			}
			throw new KomAgentException("The BrileRix agent answered with an empty body");
		}

		private static XmlElement Child(XmlElement parent, string localName)
		{
			XmlNodeList list = parent.GetElementsByTagName(localName, AMF);
			return list.Count == 0 ? null : (XmlElement) list.Item(0);
		}

		/// <summary>
		/// A put or update is checked for configurationOkay; otherwise its error list is the
		/// message of the exception.
		/// </summary>
		private void SendConfiguration(string xml)
		{
			XmlElement response = Body(SendSOAPMessage(xml));
			if (Child(response, "configurationOkay") == null && response.InnerXml.IndexOf("configurationOkay") < 0)
			{
				throw new KomAgentException("The BrileRix agent at [" + GetManagementUrl() + "] refused the configuration -- " + response.InnerText.Trim());
			}
		}

		/// <summary>
		/// Returns the configuration element the agent holds under the namespace, or null when it
		/// holds none.
		/// </summary>
		public virtual XmlElement GetConfiguration(string ns)
		{
			XmlDocument doc = Send("<ap:getConfiguration xmlns:ap=\"" + AMF + "\" targetNamespace=\"" + SecurityElementEscape(ns) + "\"/>");
			if (doc.GetElementsByTagName("agentNotConfigured", AMF).Count > 0)
			{
				// An agent with no configuration at all answers with this fault.
				return null;
			}
			XmlElement response = Body(Answer(doc));
			for (XmlNode n = response.FirstChild; n != null; n = n.NextSibling)
			{
				if (n is XmlElement && AMF.Equals(n.NamespaceURI) && n.LocalName.EndsWith("Configuration"))
				{
					return (XmlElement) n;
				}
			}
			return null;
		}

		/// <summary>
		/// Puts the definition configuration template of the container (BrileRixDefConfig.xml) into
		/// the agent.
		/// </summary>
		public virtual void SendDefinitionConfiguration()
		{
			KomContainerBase container = (KomContainerBase) KomContainerFactory.GetContainer();
			JInputStream template = container.GetAgentConfig();
			XmlElement config;
			try
			{
				config = DocumentInstanceFactory.Create(template, false).GetDOM().DocumentElement;
			}
			finally
			{
				template.Close();
			}
			SendConfiguration("<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\">" + config.OuterXml + "</ap:putConfiguration>");
		}

		/// <summary>
		/// True when the agent holds a configuration for the web service.
		/// </summary>
		public virtual bool GetManaged(string serviceName)
		{
			// A deployment without its agent has nothing managed and is not asked.
			if (Deployment != null && !Deployment.IsActive())
			{
				return false;
			}
			return GetConfiguration(SERVICE_NS + serviceName) != null;
		}

		/// <summary>
		/// Managing a service puts its registration and its configuration, logging all traffic;
		/// unmanaging deletes both. Returns the new state.
		/// </summary>
		public virtual bool SetManaged(string serviceName, bool managed)
		{
			if (managed)
			{
				SendServiceConfiguration(serviceName, BrileRix.Products.Deved.Model.Log.KomLog_Constants.LOG_LEVEL_ALL);
			}
			else
			{
				SendConfiguration("<ap:updateConfigurations xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:deleteConfigurations>"
					+ "<ap:deleteConfiguration targetNamespace=\"" + SecurityElementEscape(SERVICE_NS + serviceName) + "\"/>"
					+ "<ap:deleteConfiguration targetNamespace=\"" + SecurityElementEscape(REGISTRATION_NS + serviceName) + "\"/>"
					+ "</ap:deleteConfigurations></ap:updateConfigurations>");
			}
			return managed;
		}

		/// <summary>
		/// The log level the service's configuration gives: none without a configuration or log
		/// actions, faults only when only the fault phase logs, else all.
		/// </summary>
		public virtual int GetLogLevel(string wsName)
		{
			if (Deployment != null && !Deployment.IsActive())
			{
				return BrileRix.Products.Deved.Model.Log.KomLog_Constants.LOG_LEVEL_NONE;
			}
			XmlElement config = GetConfiguration(SERVICE_NS + wsName);
			if (config == null || Child(config, "log") == null)
			{
				return BrileRix.Products.Deved.Model.Log.KomLog_Constants.LOG_LEVEL_NONE;
			}
			return Child(config, "output") != null ? BrileRix.Products.Deved.Model.Log.KomLog_Constants.LOG_LEVEL_ALL
				: BrileRix.Products.Deved.Model.Log.KomLog_Constants.LOG_LEVEL_FAULTS_ONLY;
		}

		/// <summary>
		/// Puts the registration (the service's WSDL) and the configuration of the service with
		/// the log actions of the level.
		/// </summary>
		public virtual void SendServiceConfiguration(string wsName, int logLevel)
		{
			KomWebService ws = Deployment == null ? null : Deployment.GetWebService(wsName);
			if (ws == null)
			{
				throw new KomAgentException("Unknown web service [" + wsName + "]");
			}
			// The registration carries the service's local WSDL name.
			string name = wsName.Substring(wsName.LastIndexOf('/') + 1);
			string sns = SecurityElementEscape(SERVICE_NS + wsName);
			string rns = SecurityElementEscape(REGISTRATION_NS + wsName);
			string log = "<ap:log><ap:input><ap:{0}/></ap:input><ap:logDestination ref=\"s:traffic\"/></ap:log>";
			string events;
			switch (logLevel)
			{
				case BrileRix.Products.Deved.Model.Log.KomLog_Constants.LOG_LEVEL_ALL:
					events = "<ap:input>" + string.Format(log, "request") + "</ap:input><ap:output>" + string.Format(log, "response") + "</ap:output>"
							+ "<ap:fault>" + string.Format(log, "response") + "</ap:fault>";
					break;
				case BrileRix.Products.Deved.Model.Log.KomLog_Constants.LOG_LEVEL_FAULTS_ONLY:
					events = "<ap:fault>" + string.Format(log, "response") + "</ap:fault>";
					break;
				default:
					events = "";
					break;
			}
			SendConfiguration("<ap:updateConfigurations xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:configurations>"
				+ "<ap:webServiceRegistrations targetNamespace=\"" + rns + "\" version=\"1\"><ap:webServiceRegistration name=\"" + SecurityElementEscape(name) + "\">"
				+ "<ap:wsdlSource wsdl=\"" + SecurityElementEscape(((BrileRix.Metadata.Impl.WebServiceImpl) ws).GetWsdlUrl()) + "\"/></ap:webServiceRegistration></ap:webServiceRegistrations>"
				+ "<ap:webServiceConfiguration targetNamespace=\"" + sns + "\" version=\"1\" webServiceName=\"reg:" + SecurityElementEscape(name) + "\""
				+ " xmlns:reg=\"" + rns + "\" xmlns:s=\"" + sns + "\"><ap:import targetNamespace=\"" + rns + "\"/>"
				+ "<ap:logDestination name=\"traffic\"><ap:messageHistoryLog><ap:name>" + SecurityElementEscape(KomWebServiceImpl.GetLogName(wsName)) + "</ap:name>"
				+ "<ap:numTables>2</ap:numTables><ap:expiration><ap:messages>1000</ap:messages></ap:expiration></ap:messageHistoryLog></ap:logDestination>"
				+ "<ap:operationEvents><ap:operation name=\"*\">" + events + "</ap:operation></ap:operationEvents>"
				+ "</ap:webServiceConfiguration></ap:configurations></ap:updateConfigurations>");
		}

		/// <summary>
		/// True while the agent manages a service of the deployment.
		/// </summary>
		public virtual bool AgentInUse()
		{
			if (Deployment == null)
			{
				return false;
			}
			for (BrileRix.Framework.Util.IJIterator i = Deployment.GetWebServices().Iterator(); i.HasNext(); )
			{
				if (GetManaged(((BrileRix.Metadata.OmObject) i.Next()).GetFullName()))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Empties the message history log of the name.
		/// </summary>
		public virtual void FlushLog(string logName)
		{
			SendSOAPMessage("<ap:flushMessageHistory xmlns:ap=\"" + AMF + "\"><ap:trafficLogName>" + SecurityElementEscape(logName) + "</ap:trafficLogName></ap:flushMessageHistory>");
		}

		public virtual string GetWebServiceMetrics(string serviceName, int bufferId, long lastRequested)
		{
			return Metrics(serviceName, null, bufferId, lastRequested);
		}

		public virtual string GetOperationMetrics(string serviceName, string operationName, int bufferId, long lastRequested)
		{
			return Metrics(serviceName, operationName, bufferId, lastRequested);
		}

		/// <summary>
		/// With cache set, the counts of the samples are also kept in KomMetricsCache.
		/// </summary>
		public virtual string GetWebServiceMetrics(string serviceName, int bufferId, long lastRequested, bool cache)
		{
			string samples = GetWebServiceMetrics(serviceName, bufferId, lastRequested);
			if (cache)
			{
				AddToCache(serviceName, null, samples);
			}
			return samples;
		}

		public virtual string GetOperationMetrics(string serviceName, string operationName, int bufferId, long lastRequested, bool cache)
		{
			string samples = GetOperationMetrics(serviceName, operationName, bufferId, lastRequested);
			if (cache)
			{
				AddToCache(serviceName, operationName, samples);
			}
			return samples;
		}

		private void AddToCache(string serviceName, string operationName, string samples)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(samples);
			int count = 0;
			int faults = 0;
			foreach (XmlElement value in doc.GetElementsByTagName("value"))
			{
				count += JInteger.ParseInt(value.GetAttribute("count"));
				faults += JInteger.ParseInt(value.GetAttribute("faults"));
			}
			KomMetricsCache.Add(Deployment != null ? Deployment.GetId() : Url, serviceName, operationName, count, faults);
		}

		/// <summary>
		/// Width in milliseconds of one sample of the buffer: 5 seconds, a minute or an hour.
		/// </summary>
		public static long GetSampleWidth(int bufferId)
		{
			switch (bufferId)
			{
				case KomMetrics_Constants.SECONDS_BUFFER:
					return 5000;
				case KomMetrics_Constants.MINUTES_BUFFER:
					return 60000;
				case KomMetrics_Constants.HOURS_BUFFER:
					return 3600000;
				default:
					throw new ArgumentException("Invalid bucket [" + bufferId + "]");
			}
		}

		/// <summary>
		/// Samples of the service (or of one operation) counted from its message history: one
		/// value per sample width since lastRequested, or the last 60 widths on a first fetch
		/// (lastRequested 0). A service without a history log has no traffic: its values are 0.
		/// </summary>
		protected internal virtual string Metrics(string serviceName, string operationName, int bufferId, long lastRequested)
		{
			long width = GetSampleWidth(bufferId);
			long now = JSystem.CurrentTimeMillis();
			long from = lastRequested == 0 ? now - FIRST_FETCH_SAMPLES * width : lastRequested;
			int steps = (int) ((now - from) / width);
			int[] counts = new int[steps];
			int[] faults = new int[steps];
			long[] totalResp = new long[steps];
			long[] maxResp = new long[steps];

			if (steps > 0 && GetManaged(serviceName))
			{
				XMLContext answer = SendSOAPMessage("<ap:readFromMessageHistory xmlns:ap=\"" + AMF + "\"><ap:trafficLogName>"
					+ SecurityElementEscape(KomWebServiceImpl.GetLogName(serviceName)) + "</ap:trafficLogName>"
					+ "<ap:search maxReturned=\"" + Int32.MaxValue + "\"><ap:direction>forward</ap:direction><ap:limits>"
					+ "<ap:start inclusive=\"true\" time=\"" + from + "\"/></ap:limits></ap:search></ap:readFromMessageHistory>");
				foreach (XmlElement exchange in Body(answer).GetElementsByTagName("exchange", AMF))
				{
					if (operationName != null && !operationName.Equals(exchange.GetAttribute("operation", AMF)))
					{
						continue;
					}
					long time = JLong.ParseLong(exchange.GetAttribute("messageTime", AMF));
					int i = (int) ((time - from) / width);
					if (i < 0 || i >= steps)
					{
						continue;
					}
					long elapsed = JLong.ParseLong(exchange.GetAttribute("elapsedTime", AMF));
					counts[i]++;
					if ("true".Equals(exchange.GetAttribute("isFault", AMF)))
					{
						faults[i]++;
					}
					totalResp[i] += elapsed;
					maxResp[i] = Math.Max(maxResp[i], elapsed);
				}
			}

			StringBuilder samples = new StringBuilder("<?xml version='1.0'?>\n");
			samples.Append("<sample service=\"").Append(SecurityElementEscape(serviceName)).Append("\"");
			if (operationName != null)
			{
				samples.Append(" operation=\"").Append(SecurityElementEscape(operationName)).Append("\"");
			}
			samples.Append(" bucket=\"").Append(KomUtils.GetBufferName(bufferId)).Append("\">\n");
			for (int i = 0; i < steps; i++)
			{
				samples.Append("<value faults=\"").Append(faults[i]).Append("\" avgResp=\"").Append(counts[i] == 0 ? 0 : totalResp[i] / counts[i])
					.Append("\" maxResp=\"").Append(maxResp[i]).Append("\" count=\"").Append(counts[i])
					.Append("\" timestamp=\"").Append(from + i * width).Append("\" />\n");
			}
			samples.Append("</sample>\n");
			return samples.ToString();
		}

		private static string SecurityElementEscape(string text)
		{
			return System.Security.SecurityElement.Escape(text);
		}
	}
}
