/*
 * Adds a snapshot of the current servlet request to an XML request environment and reports whether
 * that is switched on. During a configuration pass, ConfigReadStep finds the single
 * httpRequestInfoConfig element and records the isEnabled and includeRemoteHost flags.
 * ConfigurationComplete then makes this instance the module's current configurator. At request
 * time, AttachUserRequestEnvironment appends an ap:httpRequestInformation element holding the
 * secure flag, every parameter and header with all of its values, and the scalar request
 * properties. NewTextElem skips absent values and traces each added or skipped element at FINEST.
 */
using System;
using System.Xml;
using System.Text;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Servlet;

using BrileRix.Common;
using BrileRix.DOM;

using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Digester;

using BrileRix.AgentNS;
using BrileRix.Logging;
using BrileRix.Util.Text;

namespace BrileRix.Security.PIP.HttpInfo
{
	public class HttpRequestInfoConfigurator :
		ExtensionConfig,
		UserRequestEnvironmentProvider,
		UserInfoProvider
	{
		private const string CLASS_LOCAL = "HttpRequestInfoConfigurator";
		private static readonly string CLASS_NAME = Package.NAME + "." + CLASS_LOCAL;

		private const string IS_ENABLED_ATTR = "isEnabled";
		private const string INCLUDE_REMOTEHOST_ATTR = "includeRemoteHost";

		private const string HREQ_TYPE = "HttpRequest";

		private const string AF_NS_URI = "http://namespace.brilerix.com/amf";
		private const string AF_PIP_NS_PREFIX = "ap";
		private const string TNS_ATTR = "targetNamespace";
		private const string NAME_ATTR = "name";

		private const string HREQ_INFO_ELEM_NAME = "httpRequestInformation";
		private const string HREQ_SECURE_ATTR = "isSecure";
		private const string HREQ_PARAMS_ELEM_NAME = "parameters";
		private const string HREQ_PARAM_ELEM_NAME = "parameter";
		private const string HREQ_HDRS_ELEM_NAME = "headers";
		private const string HREQ_HEADER_ELEM_NAME = "header";
		private const string HREQ_VALUE_ELEM_NAME = "value";
		private const string HREQ_CHAREN_ELEM_NAME = "characterEncoding";
		private const string HREQ_CONTLEN_ELEM_NAME = "contentLength";
		private const string HREQ_CONTTYPE_ELEM_NAME = "contentType";
		private const string HREQ_AUTHTYPE_ELEM_NAME = "authType";
		private const string HREQ_RMTUSER_ELEM_NAME = "remoteUser";
		private const string HREQ_RMTADDR_ELEM_NAME = "remoteAddr";
		private const string HREQ_RMTHOST_ELEM_NAME = "remoteHost";
		private const string HREQ_SRVNAME_ELEM_NAME = "serverName";
		private const string HREQ_SRVPORT_ELEM_NAME = "serverPort";
		private const string HREQ_PROTOCOL_ELEM_NAME = "protocol";
		private const string HREQ_SCHEME_ELEM_NAME = "scheme";
		private const string HREQ_METHOD_ELEM_NAME = "method";
		private const string HREQ_RQURI_ELEM_NAME = "requestURI";
		private const string HREQ_RQURL_ELEM_NAME = "requestURL";
		private const string HREQ_CTXPATH_ELEM_NAME = "contextPath";
		private const string HREQ_SVLTPATH_ELEM_NAME = "servletPath";
		private const string HREQ_PATHINFO_ELEM_NAME = "pathInfo";
		private const string HREQ_PATHTRNSLD_ELEM_NAME = "pathTranslated";
		private const string HREQ_QRYSTRING_ELEM_NAME = "queryString";

		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;

		/// <summary>
		/// Relative XPath that matches the config element at any depth below the node given to
		/// ConfigReadStep, using the ap prefix.
		/// </summary>
		private static readonly string HTTPINFO_CONFIG_XPATH =
			".//" + AF_PIP_NS_PREFIX + ":httpRequestInfoConfig";

		/// <summary>
		/// Header and parameter type labels appear only in trace messages. Each header or parameter
		/// gets its own name appended in brackets, for example HttpRequest/Header[Accept].
		/// </summary>
		private static readonly string HREQ_HDR_TYPE =
			HREQ_TYPE + "/Header";

		private static readonly string HREQ_PARAM_TYPE =
			HREQ_TYPE + "/Parameter";

		private HttpRequestInfoModule HttpMod = null;
		/// <summary>
		/// Both flags stay false unless a read step finds a config element. The module hands out a
		/// fresh instance on each GetConfigurator call, so values read in one pass do not leak into
		/// another.
		/// </summary>
		private bool IsEnabled = false;
		private bool UsingRemoteHost = false;

		public HttpRequestInfoConfigurator(HttpRequestInfoModule httpMod)
		{
			HttpMod = httpMod;
		}

		public virtual void StartConfigSteps(AgentConfig newConf)
		{
		}

		public virtual void EndConfigSteps(AgentConfig newConf)
		{
		}

		public virtual void ConfigReadStep(
			AgentConfig newConf,
			XmlNode configDoc,
			ConfigStep step)
		{
			// A null iterator means nothing is read, and the flags keep their defaults.
			NodeIterator ni = newConf.GetNodeIterator(configDoc, HTTPINFO_CONFIG_XPATH);
			if(ni != null)
			{
				//Only one request info config node allowed
				XmlElement httpInfoCfgNode = null;
				string errMsg = null;
				int cfgCount = 0;
				for(XmlNode n; (n = ni.NextNode()) != null; )
					if(n is XmlElement)
					{
						XmlElement e = (XmlElement) n;
						if(Logger.IsLoggable(Level.CONFIG))
							Logger.Log(
								Level.FINE,
								Errors.GetText("configuring-http-info-config-node"),
								FormatCfgDisplayName(configDoc));
						// A second matching element is reported as an error against that element
						// and reading stops there, so the flags taken from the first element
						// remain in force.
						if(cfgCount > 0)
						{
							httpInfoCfgNode = e;
							errMsg = Errors.GetText("multiple-http-info-config-nodes");
							newConf.ReportError(
								AgentConfig_Constants.ERROR,
								httpInfoCfgNode,
								null,
								errMsg,
								null);
							break;
						}
						cfgCount++;

						// False is passed as the default, so a config element without isEnabled
						// leaves the provider disabled.
						IsEnabled = XMLHelper.TrueOrFalse(
							e.GetAttributeNode(IS_ENABLED_ATTR),
							false);
						// includeRemoteHost is consulted only when the provider is enabled;
						// otherwise UsingRemoteHost stays false.
						if(IsEnabled)
						{
							UsingRemoteHost = XMLHelper.TrueOrFalse(
								e.GetAttributeNode(INCLUDE_REMOTEHOST_ATTR),
								false);
							// The message receives "not " as its argument when the remote host is
							// to be left out, and an empty string otherwise.
							Logger.Log(
								Level.CONFIG,
								Errors.GetText(
									"http-request-info-on",
									UsingRemoteHost ? "" : "not ")
							);
						}
					}
			}
		}

		public virtual void ConfigProcessStep(
			AgentConfig newConf,
			ConfigStep step)
		{
			//Do nothing
		}

		public virtual void ConfigurationComplete(AgentConfig newConf)
		{
			// The module's current configurator is replaced only here, so a pass that ends in
			// ConfigurationAbort leaves the previous configurator and its flags in use.
			HttpMod.SetCurrentConfigurator(this);
		}

		public virtual void ConfigurationAbort(AgentConfig newConf)
		{
			//no-op
		}

		/// <summary>
		/// Builds a label for log messages. For a document it uses the root element. An element
		/// gives its local name, plus the suffix (tns="x") when its targetNamespace attribute is x.
		/// Anything else, including a document with no root, gives "(unnamed)".
		/// </summary>
		private static string FormatCfgDisplayName(XmlNode cfgDoc)
		{
			StringBuilder buf = new StringBuilder();
			if(cfgDoc is XmlDocument)
				cfgDoc = ((XmlDocument) cfgDoc).DocumentElement;
			if(cfgDoc is XmlElement)
			{
				XmlElement e = (XmlElement) cfgDoc;
				buf.Append(e.LocalName);
				// GetAttribute returns an empty string for a missing attribute, so the
				// empty-string test is what suppresses the suffix.
				string ns = e.GetAttribute(TNS_ATTR);
				if(ns != null && !ns.Equals(""))
					buf.Append(" (tns=\"").Append(ns).Append("\")");
			}
			else
				buf.Append("(unnamed)");
			return buf.ToString();
		}

		//UserEnvProvider interface implementation
		public virtual string GetVersion()
		{
			return HttpMod.GetVersion();
		}

		public virtual string GetName()
		{
			return HttpMod.GetName();
		}

		public virtual bool IsRequestEnvironmentProviderEnabled()
		{
			// Reflects the isEnabled flag from the configuration pass that completed most
			// recently.
			return IsEnabled;
		}

		public virtual void AttachUserRequestEnvironment(Context ctx, XmlElement parent)
		{
			// Without a servlet request in the context, the method logs at FINEST and appends
			// nothing to parent.
			IJHttpServletRequest httpServReq = RequestHelper.GetHttpServletRequest(ctx, Logger);
			if(httpServReq == null)
			{
				if(Logger != null && Logger.IsLoggable(Level.FINEST))
					Logger.Log(
						Level.FINEST,
						Errors.GetText(
							"no-HttpServletRequest",
							CLASS_LOCAL + ".attachUserRequestEnvironment"));
				return;
			}

			// ddLogger is non-null only when FINEST is loggable, and NewTextElem uses that to
			// decide whether to trace each element.
			Logger ddLogger = null;
			if(Logger.IsLoggable(Level.FINEST))
				ddLogger = Logger;

			XmlDocument doc = parent.OwnerDocument;
			// The new element is created in the parent's owner document and attached to parent
			// before any children are added.
			XmlElement hreqElem = BrileRix.Xmlaccess.Xml.DOM.CreateElement(
					doc,
					AF_NS_URI,
					AF_PIP_NS_PREFIX,
					HREQ_INFO_ELEM_NAME);
			BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parent,hreqElem);
			
			BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(hreqElem,
				HREQ_SECURE_ATTR,
				httpServReq.IsSecure() ? "true" : "false");

			IJEnumerator paramNames = httpServReq.GetParameterNames();
			// The parameters wrapper is created only when there is at least one parameter name, so
			// a request without parameters gets no empty wrapper.
			if(paramNames != null && paramNames.HasMoreElements())
			{
				XmlElement paramsElem = BrileRix.Xmlaccess.Xml.DOM.CreateElement(
						doc,
						AF_NS_URI,
						AF_PIP_NS_PREFIX,
						HREQ_PARAMS_ELEM_NAME);
				BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(hreqElem,paramsElem);
				while(paramNames.HasMoreElements())
				{
					String paramName = (String) paramNames.NextElement();
					String[] paramValues =
						httpServReq.GetParameterValues(paramName);
					XmlElement paramElem = BrileRix.Xmlaccess.Xml.DOM.CreateElement(
						doc,
						AF_NS_URI,
						AF_PIP_NS_PREFIX,
						HREQ_PARAM_ELEM_NAME);
					BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(paramsElem,paramElem);
					BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(paramElem,
									NAME_ATTR,
									paramName);
					// For a parameter q with values a and b, this yields a parameter element with
					// name="q" holding two value elements, a and b, traced under the type
					// HttpRequest/Parameter[q].
					String paramType =
						HREQ_PARAM_TYPE + '[' + paramName + ']';
					for(int i = 0; i < paramValues.Length; i++)
					{
						String paramValue = paramValues[i];
						NewTextElem(
							doc,
							paramElem,
							paramType,
							HREQ_VALUE_ELEM_NAME,
							paramValue,
							ddLogger);
					}
				}
			}

			// The scalar properties are appended in this fixed order. A property that comes back
			// null gets no element, and so does -1 through the int overload.
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_CHAREN_ELEM_NAME,
				httpServReq.GetCharacterEncoding(),
				ddLogger);
			// The servlet API reports an unknown content length as -1, which the int overload
			// turns into a skipped element. A length of 42 becomes the text "42".
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_CONTLEN_ELEM_NAME,
				httpServReq.GetContentLength(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_CONTTYPE_ELEM_NAME,
				httpServReq.GetContentType(),
				ddLogger);

			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_AUTHTYPE_ELEM_NAME,
				httpServReq.GetAuthType(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_RMTUSER_ELEM_NAME,
				httpServReq.GetRemoteUser(),
				ddLogger);

			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_RMTADDR_ELEM_NAME,
				httpServReq.GetRemoteAddr(),
				ddLogger);
			// The remote host is included only when includeRemoteHost was true in the
			// configuration that was read.
			if(UsingRemoteHost)
				NewTextElem(
					doc,
					hreqElem,
					HREQ_TYPE,
					HREQ_RMTHOST_ELEM_NAME,
					httpServReq.GetRemoteHost(),
					ddLogger);

			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_SRVNAME_ELEM_NAME,
				httpServReq.GetServerName(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_SRVPORT_ELEM_NAME,
				httpServReq.GetServerPort(),
				ddLogger);

			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_PROTOCOL_ELEM_NAME,
				httpServReq.GetProtocol(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_SCHEME_ELEM_NAME,
				httpServReq.GetScheme(),
				ddLogger);

			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_METHOD_ELEM_NAME,
				httpServReq.GetMethod(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_RQURI_ELEM_NAME,
				httpServReq.GetRequestURI(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_RQURL_ELEM_NAME,
				RequestHelper.GetRequestURL(httpServReq).ToString(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_CTXPATH_ELEM_NAME,
				httpServReq.GetContextPath(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_SVLTPATH_ELEM_NAME,
				httpServReq.GetServletPath(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_PATHINFO_ELEM_NAME,
				httpServReq.GetPathInfo(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_PATHTRNSLD_ELEM_NAME,
				httpServReq.GetPathTranslated(),
				ddLogger);
			NewTextElem(
				doc,
				hreqElem,
				HREQ_TYPE,
				HREQ_QRYSTRING_ELEM_NAME,
				httpServReq.GetQueryString(),
				ddLogger);

			IJEnumerator hdrNames = httpServReq.GetHeaderNames();
			// Headers follow the same pattern as parameters: a wrapper element only when names
			// exist, and one header element per name with its own name attribute.
			if(hdrNames != null && hdrNames.HasMoreElements())
			{
				XmlElement hdrsElem = BrileRix.Xmlaccess.Xml.DOM.CreateElement(
						doc,
						AF_NS_URI,
						AF_PIP_NS_PREFIX,
						HREQ_HDRS_ELEM_NAME);
				BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(hreqElem,hdrsElem);
				while(hdrNames.HasMoreElements())
				{
					String hdrName = (String) hdrNames.NextElement();
					IJEnumerator hdrValues = httpServReq.GetHeaders(hdrName);
					XmlElement hdrElem = BrileRix.Xmlaccess.Xml.DOM.CreateElement(
						doc,
						AF_NS_URI,
						AF_PIP_NS_PREFIX,
						HREQ_HEADER_ELEM_NAME);
					BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(hdrsElem,hdrElem);
					BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(hdrElem,
									NAME_ATTR,
									hdrName);
					String hdrType =
						HREQ_HDR_TYPE + '[' + hdrName + ']';
					// Every value of a header becomes a separate value element, so a repeated
					// header keeps all of its values in the order the request returns them.
					while(hdrValues.HasMoreElements())
					{
						String hdrValue = (String) hdrValues.NextElement();
						NewTextElem(
							doc,
							hdrElem,
							hdrType,
							HREQ_VALUE_ELEM_NAME,
							hdrValue,
							ddLogger);
					}
				}
			}
		}

		//Reduce repetitive code
		private static void NewTextElem(
			XmlDocument doc,
			XmlElement parentElem,
			string reqType,
			string elName,
			int ival,
			Logger logger)
		{
			string sval = null;
			// -1 maps to null, so the string overload skips the element; any other number is
			// written as its decimal text.
			if(ival != -1)
				sval = JInteger.ToString(ival);
			NewTextElem(doc, parentElem, reqType, elName, sval, logger);
		}

		private static void NewTextElem(
			XmlDocument doc,
			XmlElement parentElem,
			string reqType,
			string elName,
			string value,
			Logger logger)
		{
			// Null values are skipped rather than written as empty elements. When a logger is
			// supplied, either the addition or the skip is traced with the type label and element
			// name.
			if(value != null)
			{
				// The text node is placed in the new element before that element is attached to
				// the parent.
				XmlText text = doc.CreateTextNode(value);
				XmlElement elem = BrileRix.Xmlaccess.Xml.DOM.CreateElement(
					doc,
					AF_NS_URI,
					AF_PIP_NS_PREFIX,
					elName);
				BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(elem,text);
				BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parentElem,elem);
				if(logger != null)
					logger.Log(
						Level.FINEST,
						Errors.GetText("reqenv-add-elem",new object[]{reqType,elName,value}));
			}
			else
				if(logger != null)
					logger.Log(
						Level.FINEST,
						Errors.GetText("reqenv-skip-elem",new object[]{reqType,elName}));
		}
	}
}
