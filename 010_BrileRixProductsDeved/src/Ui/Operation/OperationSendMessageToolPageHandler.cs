/*
 * Drives a page tool that builds a SOAP request for one web service operation, sends it one or
 * more times, and shows the request and each response. Init takes the WSDL port's SOAP address as
 * the default target and registers a document builder child. Validate seeds that builder from a
 * logged exchange being resent, and from the operation's schema parts or, without a valid schema,
 * from only the operation name and namespace. DefaultHandler handles the send-another and import
 * actions. DoActionDone parses the XML, sends it, and adds request and numbered response display
 * children. A page-session flag switches between composing and showing results, so successive Done
 * actions alternate between sending and returning to the editor.
 */
using System;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Metadata;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Util;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Ws;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess;
using BrileRix.XmlSchema.Dom;
using BrileRix.XmlSchema;
using BrileRix.Xmlaccess.Soap;
using KomMessage = BrileRix.Products.Deved.Model.Log.KomMessage;

namespace BrileRix.Products.Deved.Ui.Operation
{
	/// <summary>
	/// Action to send SOAP messages to an operation.
	/// </summary>
	
	/// <code>
	/// 
	/// EXPRESSIONS:
	/// 
	///  SEND 8
	///  ONCE
	///  THIS_OP ONCE
	/// 
	///  ANOTHER_URL 'http://localhost:7001/mdws/ContactList.jws' ONCE
	/// 
	///</code>
	public class OperationSendMessageToolPageHandler : OperationToolPageHandlerBase
	{
		public const string CHILD_DOCUMENT_BUILDER  = "docBuilder";
		public const string CHILD_REQUEST_DISPLAY   = "requestDisplay";
		/// <summary>
		/// Each response display's child name is this prefix plus a 1-based number, e.g.
		/// responseDisplay1, responseDisplay2.
		/// </summary>
		public const string CHILD_RESPONSE_DISPLAY_PREFIX = "responseDisplay";

		/// <summary>
		/// IsFromVs is true when the FromVs attribute is present, whatever its value; exchangeId
		/// names the logged exchange whose request ExtractMessageToResend reloads.
		/// </summary>
		public const string STATE_FROM_VS  = "FromVs";
		public const string STATE_EXCHANGE_ID  = "exchangeId";

		/// <summary>
		/// While this page-session key is present, results are shown; when it is absent, the tool
		/// is in create-message mode.
		/// </summary>
		public const string PAGE_SESSION_RESPONSE  = "sendMessageResponse";

		/// <summary>
		/// Serves both as the tool command in links and as the navigation-state key set to "1" to
		/// keep the tool open.
		/// </summary>
		public const string CMD     = "sendMessage";
		public const string ACTION_SEND_ANOTHER  = "sendAnother"; //$NON-NLS-1$
		public const string ACTION_IMPORT        = "import"; //$NON-NLS-1$

		//=====================(persistence)====================================
		int                         _messageCount = 1;
		/// <summary>
		/// Null until Init reads the WSDL SOAP address; an ANOTHER_URL token in the send expression
		/// replaces it.
		/// </summary>
		string                      _address      = null;

		/// <summary>
		/// Pasted import XML. When it is non-blank after trimming it wins over the builder text in
		/// DoActionDone, and only a successful PerformImport clears it.
		/// </summary>
		string                      _importXml   = "";

		//=====================(cached lookups)=================================
		KomOperation                _operation;
		/// <summary>
		/// Response display children from the latest send, cleared at the start of each
		/// DoActionDone.
		/// </summary>
		IJList                      _responseDisplays = new JLinkedList();

		//cached expression:
		string                      _expression   = "";

		//cached Query values
		KomExchange                 Exchange = null;

		public static string MakeLink(string opId) {
			return MakeToolLink(CMD, opId);
		}
			
		/// <summary>
		/// Links to the web service main page with the tool command set to "1" and FromVs set to
		/// "true", which makes IsBlockingSelector return false.
		/// </summary>
		public static string MakeVsLink(string wsId) {

			string str  = WsMainPageHandler.MakeLink(wsId);
			str  = AwpxFramingNavigator.AddUrlParameter(str, CMD, "1");
			str  = AwpxNavigator.AddUrlParameter(str, STATE_FROM_VS, "true");

			return str;

		}

		public virtual bool IsFromVs()
		{
			return  GetNavigationStateAttribute(STATE_FROM_VS) != null ;
		}

		public virtual void SetImportXml(string value)
		{
			_importXml =  value ;
		}

		public virtual string GetImportXml()
		{
			return  _importXml ;
		}

		/// <summary> 
		/// <p>
		/// Gets the <code>KomRequest</code> message to resend. Will return
		/// <i>null</i> if not applicable.
		/// </p>
		/// </summary>
		protected internal virtual KomMessage ExtractMessageToResend()
		{
			// Queries the web service log from the stored exchange id, limited to one result. It
			// keeps that exchange in the Exchange field because GetXSElementRoot later needs it.
			// Returns null when navigation state has no exchange id or the query finds nothing.
			try
			{
				string exchangeId = GetNavigationStateAttribute(STATE_EXCHANGE_ID);
				if (exchangeId != null)
				{
					KomWebService ws = GetWebService().GetWebService();
					KomLog log = ws.GetLog();
					
					KomQuery query = log.CreateQuery();
					query.SetStartId(exchangeId);
					query.SetSearchDirection(0);
					query.SetMaximumReturned(1);
					IJList results = query.Execute().GetResults();
					if (results.Size() > 0)
					{
				 		Exchange = (KomExchange) results.Get(0);
						return Exchange.GetKomRequest();
					}
				}
				return null;
			}
			catch (KuiOperationNotFoundException e)
			{
				throw new TotalDisplayDevedException(this,
					GetTextOrKey("error.label.operationNotFound", GetOperationId()),
					"Cannot get Operation [" + GetOperationId() + "]", e);
			}
			catch (KuiWebServiceNotFoundException e)
			{
				throw new TotalDisplayDevedException(this,
					GetTextOrKey("error.label.webServiceNotFoundForOperation", GetOperationId()),
					"Cannot get Web Service for operation [" + GetOperationId() + "]", e);
			}
			catch (KomQueryException e)
			{
				throw new TotalDisplayDevedException(this,
					GetTextOrKey("error.label.internalError"),
					"Cannot execute query for operation [" + GetOperationId() + "]", e);
			}
		}

		public override void Init()
		{
			base.Init();

			try
			{
				// The port address is cast to SOAPAddress, so the port must carry a SOAP address;
				// its location becomes the default send target.
				Port p = GetWebService().GetWebService().GetWsdlPort();
				
				SOAPAddress saddress = (SOAPAddress)p.GetAddress();
				SetAddress(saddress.GetLocation());

				// Cached for PerformImport, which builds requests from it directly.
				_operation = GetOperation().GetOperation();
			}
			catch (KuiOperationNotFoundException e)
			{
				throw new TotalDisplayDevedException(this,
					GetTextOrKey("error.label.operationNotFound", GetOperationId()),
					"Cannot get Operation [" + GetOperationId() + "]", e);
			}
			catch (KuiWebServiceNotFoundException e)
			{
				throw new TotalDisplayDevedException(this,
					GetTextOrKey("error.label.webServiceNotFoundForOperation", GetOperationId()),
					"Cannot get Web Service for operation [" + GetOperationId() + "]", e);
			}
			
			// Registers the document builder that Validate, PerformImport and DoActionDone fetch
			// by CHILD_DOCUMENT_BUILDER.
			AddChildOfType(CHILD_DOCUMENT_BUILDER, typeof(AwpxDocumentBuilderHandler));
		}
		
		/// <summary> Uses a blocking selector unless opened from VS.</summary>
		public override bool IsBlockingSelector()
		{
			// Opening from VS gives a non-blocking selector; the actions and FlagEntryError pass
			// this value to SetToolMode.
			return !IsFromVs();
		}

		/// <summary> Validates and processes all requests.</summary>
		public override AwpxForward Validate(AwpxErrors errors)
		{
			AwpxForward forward = base.Validate(errors);
			if (forward != null)
				return forward;

			// Should we forward to render our XML editor
			bool doRenderForward = false;
			
			AwpxDocumentBuilderHandler docBuilder = (AwpxDocumentBuilderHandler) GetChild(CHILD_DOCUMENT_BUILDER);

			
			// Look for actions first...
			bool doDocBuilderValidation = false;
			// The builder is prepared when the request is not an action for this handler, on
			// import, or when a Done action's XML fails to parse; other actions skip this setup.
			if (!GetRequestContext().IsHandlerForAction(this))
			{
				doDocBuilderValidation = true;
			}
			else
			{
				    
				string action = GetRequestContext().GetAction();

				if (ACTION_IMPORT.Equals(action))
				{
					doDocBuilderValidation = true;
				}
				else if ("done".Equals(action)) 
				{
					try
					{
						// The result is used only as a parse check. On failure the error is
						// flagged, the editor is rendered again, and the builder's raw text is
						// kept as import XML so the user's input survives.
						docBuilder.GetXML();
					}
					catch (Exception e)
					{
						doDocBuilderValidation = true;
						doRenderForward = true;
						
						FlagEntryError("this.request", "error.label.xmlRequestFormatError", e.Message);
						
						SetImportXml(docBuilder.GetXmlString());
					}
				}
			}
			
			if (doDocBuilderValidation)
			{
				try
				{
					//If we're trying(re-sending), grab the KomMessage
					//to resend.
					KomMessage kmessage = ExtractMessageToResend();

					// A resent exchange seeds the builder with its logged request before the
					// schema-based setup below runs.
					if (kmessage != null)
					{
						if (DevedLogger.IsFiner())
						{
							DevedLogger.GetLogger().Finer("Resending: " + kmessage.GetXSElementRoot(Exchange));
						}
						docBuilder.SetSoapDocumentElement(kmessage.GetXSElementRoot(Exchange));
					} 
					
					if (DevedLogger.IsFiner())
					{
						DevedLogger.GetLogger().Finer("Setting up message from operation type");
					}

					KomOperation operation = GetOperation().GetOperation();
					IJList inputParts    = operation.GetInputMessageParts();
					IJList outputParts   = operation.GetOutputMessageParts();
					IJMap  faultPartMap = operation.GetFaultMessagePartMap();

					SOAPOperation soapOperation = (SOAPOperation) operation.GetWsdlOperationExtension();
					string targetNamespace = soapOperation.GetRuntimeNS();

					//use the schema to build a new empty xml instance
					if (operation.IsSchemaValid())
					{
						
						// Set when a single document-style input part with an element declaration
						// can be handed to the builder as one root declaration; the per-part setup
						// is then skipped.
						bool addedDocType = false;
						
						if ((inputParts.Size() == 1))
						{
						
							Part p  = (Part) inputParts.Get(0);
							XSElementDeclaration ed = p.GetElementDeclaration();
							SOAPBinding.Style soapStyle = soapOperation.GetStyle();
							
							if ((ed != null && soapStyle != null) && soapStyle.GetName().Equals("document"))
							{
								docBuilder.SetSoapDocumentElementDeclaration(ed);
								addedDocType = true;
							}
						}
						
						// Otherwise every input part is registered. Parts with an element use its
						// declaration's name and type. Other parts get a QName from the message
						// namespace and part name, with the part's schema type; e.g. two such
						// parts in namespace N add (N, a) and (N, b).
						if (!addedDocType)
						{
								
							IJIterator   i = inputParts.Iterator();
							while (i.HasNext())
							{
								Part p = (Part) i.Next();

								if (p.GetElement() != null)
								{
									// use document/literal, if applicable
									XSElementDeclaration ed = p.GetElementDeclaration();
									if (ed != null)
									{
										docBuilder.AddDocumentType(ed.GetName(), ed.GetElementType());
									}
								}
								else
								{
									// try SOAP encoding
									XSType xsType = p.GetSchemaType();
									string ns= p.GetMessage().GetNamespace();
									QName name = new QName(ns, p.GetName());
									docBuilder.AddDocumentType(name, p.GetSchemaType());
								}
							}
							
							docBuilder.SetOperationName(operation.GetDisplayName());
							docBuilder.SetTargetNamespace(targetNamespace);
						}
					
					}
					else
					{
						// Without a valid schema the builder gets only the namespace and operation
						// name.
						docBuilder.SetTargetNamespace(targetNamespace);
						docBuilder.SetOperationName(operation.GetDisplayName());
					}

				}
				catch (WSDLReader.WSDLFileException e)
				{
					throw new TotalDisplayDevedException(this,
						GetTextOrKey("error.label.operationNotFound", GetOperationId()),
						"Cannot get Operation [" + GetOperationId() + "]", e);
				}
				catch (KuiOperationNotFoundException e)
				{
					throw new TotalDisplayDevedException(this,
						GetTextOrKey("error.label.operationNotFound", GetOperationId()),
						"Cannot get Operation [" + GetOperationId() + "]", e);
				}
				catch (KuiWebServiceNotFoundException e)
				{
					throw new TotalDisplayDevedException(this,
						GetTextOrKey("error.label.webServiceNotFoundForOperation", GetOperationId()),
						"Cannot get Web Service for operation [" + GetOperationId() + "]", e);
				}
			} // end doDocBuilderValidation

			// A failed "done" parse or a value that could not be bound (the Count) forwards to
			// render the editor; every other case continues with normal processing.
			return  (doRenderForward || errors != null) ? CreateForwardToRender() : null ;
			
		}

		public override string GetToolCommand()
		{
			return CMD;
		}

		/// <summary> Returns <code>true</code> if we are still in create message mode, see
		/// {@link #SetCreateMessage(boolean)}.
		/// </summary>
		public virtual bool IsCreateMessage()
		{
			// Create mode lasts until DoActionDone sends and stores the flag; the next Done
			// removes it again.
			return GetPageSessionAttribute(PAGE_SESSION_RESPONSE) == null;
		}

		/// <summary>  Sets if the tool is still in create message mode. If set back to <code>true</code>
		/// the tool will construct a new message otherwise will try to send the existing
		/// message.
		/// </summary>
		/// <param name="createMessage">if <code>true</code> will create a new message, if <code>false</code>
		/// will send the existing message if still available.
		/// </param>
		public virtual void SetCreateMessage(bool createMessage)
		{
			if (createMessage)
			{
				RemovePageSessionAttribute(PAGE_SESSION_RESPONSE);
			}
			else
			{
				SetPageSessionAttribute(PAGE_SESSION_RESPONSE, JBoolean.TRUE);
			}
		}

		public virtual void SetSendStatementExpression(string value)
		{
			// set up the send expression
			_expression =   value ;

			// Tokens are split on spaces and applied in order, so later tokens win: "SEND 8 ONCE"
			// ends with a count of 1, and "ANOTHER_URL 'u' ONCE" sets the address to u and the
			// count to 1. SEND and ANOTHER_URL consume the following token; unknown tokens are
			// ignored.
			JStringTokenizer tokens = new JStringTokenizer(_expression, " ");
			while (tokens.HasMoreTokens())
			{
				
				string token = tokens.NextToken();
				if ("THIS_OP".Equals(token))
				{
					continue;
				}
				else if ("ANOTHER_URL".Equals(token))
				{
					string urlExpr = tokens.NextToken();
					SetAddress(Unquote(urlExpr));
					continue;
				}
				else if ("ONCE".Equals(token))
				{
					SetMessageCount(1);
					continue;
				}
				else if ("SEND".Equals(token))
				{
					SetMessageCount(JInteger.ParseInt(tokens.NextToken()));
					continue;
				}
			}

			Logger.Fine("Web service address to send to: " + _address);
			Logger.Fine("Message count: " + _messageCount);
		}

		string Unquote(string str)
		{
			
			// Null and strings shorter than two characters are returned unchanged, so a lone quote
			// is kept.
			if ((str == null) || str.Length < 2)
			{
				return str;
			}

			int start = 0;
			int end = str.Length - 1;
			// Only a value with a single quote at both ends is changed, using StringSupport's
			// substring from index 1 bounded by the last index; e.g. "'abc'" has end 4.
			if ((str[start] == '\'') && (str[end] == '\''))
			{
				return StringSupport.Substring(str, 1, end);
			}

			return str;
		}

		public virtual string GetSendStatementExpression()
		{
			return  _expression ;
		}

		public virtual void SetAddress(string value)
		{
			_address =  value ;
		}

		public virtual string GetAddress()
		{
			return  _address ;
		}

		public virtual void SetMessageCount(int value)
		{
			_messageCount =   value ;
		}

		public virtual int GetMessageCount()
		{
			return  _messageCount ;
		}

		public virtual IJList GetResponseDisplays()
		{
			return _responseDisplays;
		}

		private XSElementNode GetXSElementNodeFromDocumentInstance(IJMap schemas,
			DocumentInstance di, XPathExpression xpe)
		{
			// Looks for the element node at the SOAP Body path, and if none is found falls back to
			// the document element node with no path.
			XSElementNode elementNode =  XSElementNode.GetDocumentElementNode(schemas, di, xpe);
			if (elementNode == null)
			{
				elementNode = XSElementNode.GetDocumentElementNode(schemas, di, null);
			}
			return elementNode;
		}

		bool PerformImport(string importXml)
		{
			DevedLogger.GetLogger().Finer("Setting up message from import");
			
			DocumentInstance di = null;
			try
			{
				// On a parse failure an error is added against the request field and false is
				// returned, leaving _importXml in place.
				di = DocumentInstanceFactory.Create(importXml, false);
			}
			catch (Exception e)
			{
				AwpxError error = new AwpxError(this, "this.request", "error.label.xmlRequestFormatError",
					new object[] { e.Message }, e);
					
				GetRequestContext().AddError(error);
					
				return false;
			}

			// The size passed is the byte count of the import text as produced by
			// StringSupport.GetBytes.
			KomMessage kmessage = (KomMessage) _operation.CreateRequest(di,
				StringSupport.GetBytes(importXml).Length);

			if (kmessage != null)
			{
				if (DevedLogger.IsFiner())
				{
					DevedLogger.GetLogger().Finer("Resending: " + kmessage.GetXSElementRoot(Exchange));
				}
				
				AwpxDocumentBuilderHandler docBuilder = (AwpxDocumentBuilderHandler) GetChild(CHILD_DOCUMENT_BUILDER);
				
				// Uses whatever Exchange ExtractMessageToResend last stored, which stays null
				// until it finds one.
				docBuilder.SetSoapDocumentElement(kmessage.GetXSElementRoot(Exchange));
			}
			
			// Cleared so that DoActionDone uses the builder text rather than importing again.
			_importXml = "";
			
			return true;
		}
		
		public override AwpxForward DefaultHandler()
		{
			AwpxForward forward = base.DefaultHandler();
			if (forward != null)
				return forward;

			// Send another keeps the tool open in its current mode and redirects to this page.
			if (GetRequestContext().ConsumeAction(ACTION_SEND_ANOTHER))
			{
				SetNavigationStateAttribute(GetToolCommand(), "1");
				SetToolMode(IsBlockingSelector());
				return CreateRedirectToSelf();
			}

			// Import also keeps the tool open. Blank text after trimming skips the import, and no
			// redirect follows, so the page renders directly.
			if (GetRequestContext().ConsumeAction(ACTION_IMPORT))
			{
				SetNavigationStateAttribute(GetToolCommand(), "1");
				SetToolMode(IsBlockingSelector());
				
				if (_importXml != null)
				{
					_importXml = _importXml.Trim();
					if (_importXml.Length > 0)
					{
						PerformImport(_importXml);
					}
				}
			}

			
			return null;
		}

		public override AwpxForward DoActionDone()
		{
			// Negative counts are rejected; a count of 0 passes, sends nothing and still switches
			// to the result view.
			if (GetMessageCount() < 0)
			{
				// flag error
				FlagEntryError("this.messageCount", "error.label.invalidMessageCountError");
				 return null ;
			}

			_responseDisplays.Clear();
			
			try
			{
				IJMap schemas =  GetWebService().GetWebService().GetSchemas();
				// This Body path selects the displayed element node for the request and for every
				// response.
				XPathExpression xpe = XPathExpressionFactory.Create(
					"/soapenv:Envelope/soapenv:Body", new BrileRix.Xmlaccess.Xml.Namespace());
				
				// In create mode the message is sent; otherwise Done returns to create mode and
				// redirects back to the editor.
				if (IsCreateMessage())
				{
					// Get builder child
					AwpxDocumentBuilderHandler docBuilder = (AwpxDocumentBuilderHandler) GetChild(CHILD_DOCUMENT_BUILDER);
					
					// Use import or get text from builder
					string dsrc = null;
					if (_importXml != null)
					{
						_importXml = _importXml.Trim();
						if (_importXml.Length > 0)
						{
							dsrc = _importXml;
						}
					}
					
					if (dsrc == null)
					{
						dsrc = docBuilder.GetXmlString();
					}

					// Malformed XML throws XmlException here, which is reported below as an entry
					// error on the request field.
					DocumentInstance di = DocumentInstanceFactory.Create(dsrc, false);

					// Create and set up request display
					AwpxDocumentDisplayHandler requestDisplay = (AwpxDocumentDisplayHandler) AddChildOfType(
						CHILD_REQUEST_DISPLAY, typeof(AwpxDocumentDisplayHandler));
							
					requestDisplay.SetDocumentRoot(GetXSElementNodeFromDocumentInstance(schemas, di, xpe));
					requestDisplay.SetLabel(GetTextOrKey("label.request"));
					requestDisplay.SetSize(StringSupport.GetBytes(dsrc).Length);
					requestDisplay.SetTargetFrame("sendMessageRequestXml");
					requestDisplay.SetStyleClass(requestDisplay.GetStyleClass() + " messageRequest");

					
					// Each iteration sends the same parsed document to GetAddress(). For example,
					// a count of 3 makes three requests and children responseDisplay1 to
					// responseDisplay3, labelled Response 1 to Response 3.
					for (int  ii = 0 ; ii < GetMessageCount() ; ii++ )
					{
						WSMessage response  = GetOperation().GetOperation().SendMessage(new JUri(GetAddress()), 
							docBuilder.GetSoapAction(), di);
			
						int resNum   = _responseDisplays.Size() + 1;
						
						// Create and set up response display
						AwpxDocumentDisplayHandler responseDisplay = (AwpxDocumentDisplayHandler) AddChildOfType(
							CHILD_RESPONSE_DISPLAY_PREFIX + resNum, typeof(AwpxDocumentDisplayHandler));
						
						responseDisplay.SetDocumentRoot(GetXSElementNodeFromDocumentInstance(schemas, response.GetContentDocument(), xpe));
						responseDisplay.SetLabel(GetTextOrKey("label.response") + " " + resNum);
						responseDisplay.SetSize(response.GetContentBytes(null).Length);
						responseDisplay.SetTargetFrame("sendMessageResponseXml");
						
						// A SOAP Fault at the response's document root switches the style class to
						// messageFault.
						SOAPFaultGrok soapFault = SOAPFaultGrok.CreateIfFault(
							responseDisplay.GetDocumentRoot().GetElement().OwnerDocument.DocumentElement );
						if (soapFault != null)
						{
							responseDisplay.SetStyleClass(responseDisplay.GetStyleClass() + " messageFault");
						}
						else
						{
							responseDisplay.SetStyleClass(responseDisplay.GetStyleClass() + " messageResponse");
						}
						
						_responseDisplays.Add(responseDisplay);
					}
					
					// Stores the results flag so the next Done returns to create mode, and keeps
					// the tool open.
					SetCreateMessage(false);
					SetNavigationStateAttribute(GetToolCommand(), "1");
					SetToolMode(IsBlockingSelector());
					
					return null;
				}

				SetCreateMessage(true);
				return CreateRedirectToSelf();
				
			}
			catch (KuiOperationNotFoundException e)
			{
				throw new TotalDisplayDevedException(this,
					GetTextOrKey("error.label.operationNotFound", GetOperationId()),
					"Cannot get Operation [" + GetOperationId() + "]", e);
			}
			catch (KuiWebServiceNotFoundException e)
			{
				throw new TotalDisplayDevedException(this,
					GetTextOrKey("error.label.webServiceNotFoundForOperation", GetOperationId()),
					"Cannot get Web Service for operation [" + GetOperationId() + "]", e);
			}
			catch (System.Xml.XmlException e)
			{
				FlagEntryError("this.request", "error.label.xmlRequestFormatError", e.Message);
				
				return  null ;
				
			}
			catch (BrileRix.Protocol.TransportException e)
			{
				throw new TotalDisplayDevedException(this,
					GetTextOrKey("error.label.transportException", GetAddress()),
					"Cannot connect to operation [" + GetOperationId() + "] using URL [" + GetAddress() + "]", e);
			}
			catch (System.IO.IOException e)
			{
				throw new LoggedDevedException(e.Message, e);
			}
			catch (System.Xml.Xsl.XsltException e)
			{
				throw new LoggedDevedException(e.Message, e);
			}
			catch (System.UriFormatException)
			{
				// A UriFormatException is reported against the operation URL field as an entry
				// error rather than as an error page.
				FlagEntryError("this.operationUrl", "error.label.urlFormatError", GetAddress());
				return  null ;
			}
			catch (Exception e)
			{
				// Any other exception becomes an internal error page; this catch stays last so the
				// specific handlers above take precedence.
				throw new TotalDisplayDevedException(this,
					GetTextOrKey("error.label.internalError"),
					"Unexcepted exception", e);
			}
		}
		
		protected internal virtual void FlagEntryError(string id, string key)
		{
			FlagEntryError(id, key, null);
		}

		protected internal virtual void FlagEntryError(string id, string key, string arg)
		{
			// Keeps the tool open so the error shows inside it; the argument, when given, becomes
			// the error's single message parameter.
			SetNavigationStateAttribute(GetToolCommand(), "1");
			SetToolMode(IsBlockingSelector());
			if (arg != null)
			{
				GetRequestContext().AddError(new AwpxError(
					this, id, key, new Object[] { arg }));
			}
			else
			{
				GetRequestContext().AddError(new AwpxError(
					this, id, key));
			}
		}
	}
}
