using System;
using System.IO;
using System.Xml;
using BrileRix.Xmlaccess;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Net;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Framework.IO;
using Logger = BrileRix.Logging.Logger;
using IJIterator = BrileRix.Framework.Util.IJIterator;
using IJMap = BrileRix.Framework.Util.IJMap;

namespace BrileRix.Wsm.Model
{
	public class WSDLDocument
	{
		private static Logger Lgr;
		private System.String m_UriString;
		private JFile m_File;
		private JUrl m_Url;
		private DocumentInstance m_Di;
		private JArrayList m_SchemaList;
		private IJMap m_SchemaMap;
		private JArrayList m_WebServiceList;
		private System.String m_TargetNamespace;
		
		static WSDLDocument()
		{
			Lgr = Logger.GetLogger("com.brilerix.wsm.model.WSDLDocument");
		}
		
		private WSDLDocument()
		{
			m_SchemaList = new JArrayList();
			m_WebServiceList = new JArrayList();
		}
		
		/// <param name="_uriString">the URI for the WSDL
		/// </param>
		public WSDLDocument(System.String _uriString):this()
		{
			m_UriString = _uriString;
		}
		
		/// <param name="_file">the File holding the WSDL
		/// </param>
		public WSDLDocument(JFile _file):this()
		{
			m_File = _file;
		}
		
		/// <param name="_url">the url holding the WSDL
		/// </param>
		public WSDLDocument(JUrl _url):this()
		{
			m_Url = _url;
		}
		
		/// <param name="_di">the DocumentInstance holding the WSDL
		/// </param>
		public WSDLDocument(DocumentInstance _di):this()
		{
			m_Di = _di;
		}
		
		/// <returns> the target namespace of this WSDL document, or null if it could not be retrieved.
		/// </returns>
		public virtual System.String GetTargetNamespace()
		{
			return m_TargetNamespace;
		}
		
		/// <summary> Gets the URI, if the WSDLDocument was created via the String constructor,
		/// otherwise null.
		/// 
		/// </summary>
		/// <returns> the URI
		/// </returns>
		public virtual System.String GetURI()
		{
			return m_UriString;
		}
		
		/// <summary> Sets the URI and nulls out the File and URL.
		/// 
		/// </summary>
		/// <param name="value">the uri
		/// </param>
		public virtual void SetURI(System.String value)
		{
			// The setters keep at most one of URI, file and URL set. The DocumentInstance is never
			// cleared here, but Analyze falls back to it only when the other three are all null.
			m_File = null;
			m_Url = null;
			m_UriString = value;
		}
		
		/// <summary> Gets the URL, if the WSDLDocument was created via the JUrl constructor,
		/// otherwise null.
		/// 
		/// </summary>
		/// <returns> the URL
		/// </returns>
		public virtual JUrl GetURL()
		{
			return m_Url;
		}
		
		/// <summary> Sets the URL and nulls out the File and URI.
		/// 
		/// </summary>
		/// <param name="value">the URL
		/// </param>
		public virtual void SetURL(JUrl value)
		{
			m_File = null;
			m_UriString = null;
			m_Url = value;
		}
		
		/// <summary> Gets the File, if the WSDLDocument was created via the JFile constructor,
		/// otherwise null.
		/// 
		/// </summary>
		/// <returns> the File
		/// </returns>
		public virtual JFile GetFile()
		{
			return m_File;
		}
		
		/// <summary> Sets the File and nulls out the URL and URI
		/// 
		/// </summary>
		/// <param name="value">the File
		/// </param>
		public virtual void SetFile(JFile value)
		{
			m_UriString = null;
			m_Url = null;
			m_File = value;
		}
		
		/// <summary> Adds an element to the XmlDocument to represent this WSDLDocumentInstance.
		/// 
		/// </summary>
		/// <param name="doc">the XmlDocument
		/// </param>
		/// <param name="parent">the parent Node to which the new Element will be added
		/// </param>
		/// <param name="namespace">the namespace to use for the new Element (which will also be the default
		/// namespace of the new Element).  If null is passed, no need.
		/// </param>
		public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent, System.String @namespace)
		{
			XmlElement xlNew = null;
			// The element is named wsdl-document, and the uri attribute is written only when a URI
			// string is set. A newline text node is appended to the parent ahead of the element.
			xlNew = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, @namespace, "wsdl-document");
			if (m_UriString != null)
			{
				BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(xlNew, "uri", m_UriString);
			}
			BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
			BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parent, xlNew);
			return xlNew;
		}
		
		/// <returns> the full list of schemas for this WSDLDocument
		/// </returns>
		public virtual JArrayList GetSchemaList()
		{
			return m_SchemaList;
		}
		
		/// <returns> the map of schemas for this WSDLDocument
		/// </returns>
		public virtual IJMap GetSchemaMap()
		{
			return m_SchemaMap;
		}
		
		/// <returns> the list of web services known to be defined by the WSDLDocument
		/// </returns>
		public virtual JArrayList GetWebServices()
		{
			return m_WebServiceList;
		}
		
		/// <summary> Analyzes this WSDLDocument, populating the WebServiceList if any are found.
		/// Will only analyze the WebService passed, if provided.
		/// 
		/// </summary>
		/// <param name="webServices">the list of WebServices which should be updated with any new
		/// WebServices we find
		/// </param>
		/// <param name="specificWS">a WebService to augment, or null if its a new service
		/// </param>
		public virtual void  Analyze(IJList webServices, WebServiceDef specificWS)
		{
			// remember to update setter(s) of anything new!
			
			WSDLReader wRdr = null;
			
			// The URI string takes precedence over any URL or file. It is reparsed into m_Url on
			// every call, and a malformed URI logs a warning and returns before any reader or
			// analysis runs.
			if (m_UriString != null)
			{
				m_Url = null;
				try
				{
					m_Url = new JUrl(m_UriString);
				}
				catch (System.UriFormatException)
				{
					Lgr.Warning("Malformed URL: '" + Support.ToString(m_UriString) + "'");
					return ;
				}
			}
			
			// Only one source is read, in this priority: URL, then file, then DocumentInstance. If
			// a read fails, the error is logged and the half-built reader is still passed on for
			// analysis. If no source is set, the reader stays null and nothing is analyzed.
			if (m_Url != null)
			{
				try
				{
					wRdr = new WSDLReader();
					wRdr.SetStrict(false);
					wRdr.Read(m_Url);
				}
				catch (System.IO.IOException ioe)
				{
					ThrowableSupport.printStackTraceToConsole(ioe);
				}
				catch (WSDLReader.WSDLFileException wfe)
				{
					Lgr.Warning(wfe.Message);
				}
			}
			else if (m_File != null)
			{
				try
				{
					wRdr = new WSDLReader();
					wRdr.SetStrict(false);
					// get around NOT FOUND! error in URL.make(File which has plus signs in it)
					wRdr.Read(m_File.GetAbsolutePath());
				}
				catch (System.IO.IOException ioe)
				{
					ThrowableSupport.printStackTraceToConsole(ioe);
				}
				catch (WSDLReader.WSDLFileException wfe)
				{
					Lgr.Warning(wfe.Message);
				}
			}
			else if (m_Di != null)
			{
				try
				{
					wRdr = new WSDLReader();
					wRdr.SetStrict(false);
					// An in-memory document has no file name, so a fixed placeholder name is
					// passed to the reader.
					wRdr.Read(m_Di, "NO-FILENAME");
				}
				catch (WSDLReader.WSDLFileException wfe)
				{
					Lgr.Warning(wfe.Message);
				}
			}
			
			Analyze(webServices, specificWS, wRdr);
		}
		
		/// <summary> Analyzes this WSDLDocument, populating the WebServiceList if any are found.
		/// Will only analyze the WebService passed, if provided.
		/// 
		/// </summary>
		/// <param name="webServices">the list of WebServices which should be updated with any new
		/// WebServices we find
		/// </param>
		/// <param name="specificWS">a WebService to augment, or null if its a new service
		/// </param>
		/// <param name="wRdr">the WSDLReader over this document
		/// </param>
		public virtual void  Analyze(IJList webServices, WebServiceDef specificWS, WSDLReader wRdr)
		{
			// remember to update setter(s) of anything new!
			
			if (wRdr != null)
			{
				JArrayList schemas = wRdr.GetOrderedSchemaElements();
				m_SchemaMap = wRdr.GetSchemaMap();
				m_TargetNamespace = wRdr.GetTargetNamespace();
				for (int i = 0, ii = schemas.Size(); i < ii; i++)
				{
					XmlElement schema = (XmlElement) schemas.Get(i);
					m_SchemaList.Add(schema);
				}
				
				IJCollection svcs;
				// With no specific service, every service and port is taken. Otherwise only the
				// service named by the underlying service, and its one port, are looked up. An
				// empty collection results when either is not found.
				if (specificWS == null)
				{
					svcs = wRdr.GetServices(BindingProtocol.ALL);
				}
				else
				{
					svcs = new JArrayList();
					Service s = wRdr.GetService(specificWS.GetUnderlyingSvc());
					if (s != null)
						svcs.Add(s);
				}
				
				IJIterator svcEnum = svcs.Iterator();
				while (svcEnum.HasNext())
				{
					Service svc = (Service) svcEnum.Next();
					Lgr.Finer("Service '" + Support.ToString(svc.GetLocalname()) + "'");
					IJCollection ports;
					if (specificWS == null)
					{
						ports = svc.GetPorts(BindingProtocol.ALL);
					}
					else
					{
						ports = new JArrayList();
						Port p = svc.GetPort(specificWS.GetPort());
						if (p != null)
							ports.Add(p);
					}
					
					IJIterator portEnum = ports.Iterator();
					while (portEnum.HasNext())
					{
						Port port = (Port) portEnum.Next();
						
						Lgr.Finer(" Port '" + Support.ToString(port.GetName()) + "'");
						Binding bnd = port.GetBinding();
						Lgr.Finer("  Binding '" + Support.ToString(bnd.GetName()) + "'");
						IJIterator operEnum = bnd.GetOperations().Iterator();
						
						WebServiceDef wsdef = null;
						// When augmenting, ports of any other service are skipped. A new
						// definition is created only in the no-specific-service case, and it is
						// added to both the caller's list and this document's list.
						if (specificWS != null)
						{
							if (specificWS.GetUnderlyingSvc().Equals(svc.GetLocalname()))
							{
								wsdef = specificWS;
							}
							else
							{
								continue;
							}
						}
						else
						{
							wsdef = new WebServiceDef(svc.GetLocalname(), port.GetName(), m_UriString, svc.GetLocalname());
							webServices.Add(wsdef);
						}
						// The transport protocol is set for every port reached, including an
						// existing definition being augmented, so it overwrites any earlier value.
						wsdef.SetBindingProtocol(bnd.GetExtension().GetTransportProtocolName());
						
						m_WebServiceList.Add(wsdef);
						
						while (operEnum.HasNext())
						{
							SOAPOperation oper = (SOAPOperation) operEnum.Next();
							BrileRix.Wsutility.Wsdl.Operation wOper = oper.GetOperation();
							
							// Operations whose style is neither document nor RPC are skipped
							// entirely and produce no operation definition.
							bool documentStyle = false;
							if (BrileRix.Wsutility.Wsdl.SOAPBinding.Style.DOCUMENT.Equals(oper.GetStyle()))
							{
								documentStyle = true;
							}
							else if (BrileRix.Wsutility.Wsdl.SOAPBinding.Style.RPC.Equals(oper.GetStyle()))
							{
								documentStyle = false;
							}
							else
							{
								Lgr.Finer("    NO STYLE - " + Support.ToString(oper.GetStyle()));
								continue;
							}
							
							// The input body use must be literal or encoded. Any other value skips
							// the operation, so literalUse is never null past this point.
							bool? literalUse;
							if (BrileRix.Wsutility.Wsdl.SOAPBody.Use.LITERAL.Equals(oper.GetInputBodyUse()))
							{
								literalUse = true;
							}
							else if (BrileRix.Wsutility.Wsdl.SOAPBody.Use.ENCODED.Equals(oper.GetInputBodyUse()))
							{
								literalUse = false;
							}
							else
							{
								Lgr.Finer("    NO USE - " + Support.ToString(oper.GetInputBodyUse()));
								continue;
							}
							String operName = wOper.GetName();
							WebServiceOperationDef wsOper = null;
							// When augmenting, only operations that already exist, matched by full
							// name, are updated. Operations not yet on the service are ignored
							// rather than added.
							if (specificWS != null)
							{
								Lgr.Finer("   Update Operation '" + Support.ToString(operName) + "' " + Support.ToString(documentStyle ? "DOCUMENT" : "RPC") + " " + Support.ToString((literalUse != null && literalUse.Value) ? "LITERAL" : "ENCODED"));
								IJIterator wsOperEnum = wsdef.GetOperations().Iterator();
								while (wsOperEnum.HasNext())
								{
									WebServiceOperationDef def = (WebServiceOperationDef) wsOperEnum.Next();
									if (def.GetFullName().Equals(operName))
									{
										wsOper = def;
										break;
									}
								}
								if (wsOper == null)
								{
									continue;
								}
							}
							else
							{
								Lgr.Finer("   Add Operation '" + Support.ToString(operName) + "' " + Support.ToString(documentStyle ? "DOCUMENT" : "RPC") + " " + Support.ToString((literalUse != null && literalUse.Value) ? "LITERAL" : "ENCODED"));
								wsOper = new WebServiceOperationDef(operName, wsdef);
							}
							
							// The request and response message names are set only when the phase
							// and its message both exist. Any earlier value is otherwise left
							// unchanged.
							wsOper.SetSOAPOperation(oper);
							
							BrileRix.Wsutility.Wsdl.Phase phase = wOper.GetInput();
							if (phase != null)
							{
								BrileRix.Wsutility.Wsdl.Message msg = phase.GetMessage();
								if (msg != null)
								{
									wsOper.SetRequestMsgName(msg.GetName().GetLocalname());
								}
							}
							phase = wOper.GetOutput();
							if (phase != null)
							{
								BrileRix.Wsutility.Wsdl.Message msg = phase.GetMessage();
								if (msg != null)
								{
									wsOper.SetResponseMsgName(msg.GetName().GetLocalname());
								}
							}
							
							// A newly created operation is attached to its service only after it
							// has been fully populated. Existing operations are already on the
							// definition, so they are not added again.
							if (specificWS == null)
							{
								wsdef.AddOperation(wsOper);
							}
						}
					}
				}
			}
		}
		
		/// <summary> Dumps out this WSDLDocument.
		/// 
		/// </summary>
		/// <param name="indent">indent deploymentSupport to output
		/// </param>
		public virtual void  Dump(System.String indent)
		{
			// The log line reports the URL ahead of the file. A document built from a URI string
			// only gets its URL set by Analyze, so before Analyze it logs as NULL.
			if (m_Url != null)
				Lgr.Info(Support.ToString(indent) + "WSDL '" + Support.ToString(m_Url.ToString()) + "'");
			else if (m_File != null)
				Lgr.Info(Support.ToString(indent) + "WSDL '" + Support.ToString(m_File.GetAbsolutePath()) + "'");
			else
			{
				Lgr.Info(Support.ToString(indent) + "WSDL NULL!");
				return ;
			}
			Lgr.Info(Support.ToString(indent) + " Target Namespace '" + Support.ToString(m_TargetNamespace) + "'");
		}
	}
}
