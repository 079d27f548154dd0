using BrileRix.AgentNS.BackplaneNS.Messaging;
using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Wsdl;

namespace BrileRix.AgentNS.BackplaneNS {

	/// <summary>
	/// LEVEL 3: This is the final level of the HTTP-related protocols.  If it can
	/// handle it, a present HTTP has been detected.
	/// </summary>
	//<summary> a ProtocolGroup for messages transported through HTTP.
	public class HTTPProtocolGroup : WSDLProtocolGroup {

		//<summary> the fully qualified class name for logging
		private static readonly string
			CLASS_NAME =
				BrileRix.Framework.Support.ToString(
						"com.brilerix.agent.backplane") +
				".HTTPProtocolGroup";
		
		private static readonly BrileRix.Logging.Logger Logger =
				BrileRix.Logging.Logger.GetLogger(HTTPProtocolGroup.CLASS_NAME);

		/// <summary>
		/// The text manager holding warning/error messages.
		/// </summary>
		static readonly TextManager TxtMgr = Package.Errors;
		
		//<summary> HTTP operations with a unique request/response style
		//<remarks>This handles the rare occasion where <c>wsdl:soap:http</c> elements
		//are used for operations without <c>wsdl:soap:operation</c> elements.
		//(<c>SOAPAction</c> header is not used here.)</remarks>
		protected internal Operation M_uniqueOp;
		
		//<summary> MessageConverter for the unique operation.
		protected internal MessageConverter M_converter;
		

		/// <param name="runtimeURL">The URL of this agent.</param>
		internal HTTPProtocolGroup(Protocol protocol, string runtimeURL):base(protocol, runtimeURL) {
			this._AP_Init();
		}
		
		protected internal override GroupLevel GetLevel() {
			// XML_LEVEL is the highest level, so this group sorts after the SOAP and XPath groups
			// at the same URL.
			return GroupLevel.XML_LEVEL;
		}
		
		
		public override Operation AddOperation(AgentConfig conf,
												Protocol protocol,
												UserWebService ws,
												BrileRix.Wsutility.Wsdl.OperationExtension opExt,
												Operation op) {
						

			// A cast failure throws InvalidCastException, so callers must pass an HTTP operation
			// extension.
			HTTPOperation httpext = ((HTTPOperation)(opExt));
			if (Logger.IsLoggable(BrileRix.Logging.Level.FINE)) {
				Logger.Log(BrileRix.Logging.Level.FINEST, 
						"Adding operation {0} to HTTPProtocolGroup at URL {1}", 
						op.GetFullACFName(),
						this.GetRuntimeURL());
			}

			//for the URL-encoded operations, there is no SOAPAction so the catchall
			//HTTP operation is not really discernable by any means.  Here
			//just save a reference to the useruld operation.

			if (HTTPProtocol.IsURLEncoded(httpext)) {
				
				if (Logger.IsLoggable(BrileRix.Logging.Level.FINE)) {
					Logger.Log(BrileRix.Logging.Level.FINEST,
							"Operation {0} at URL {1} is URLEncoded.", 
							op.GetFullACFName(),
							this.GetRuntimeURL());
				}
				
				// Only the first URL-encoded operation at this URL is kept. Any later one gets the
				// stored operation back instead of being registered, and its service is not
				// recorded.
				if (this.M_uniqueOp != null) {
					return this.M_uniqueOp;
				}
				else {
					// The service is added and the converter set only on this first-time path, so
					// both always describe the stored operation.
					this.M_uniqueOp = op;
					
					//save the web service in this group.
					AddWebService(ws);
					
					BrileRix.Protocol.Mime.MimeType responseType =
						HTTPProtocol.GetResponseType(conf, 
										ws, httpext);
					
					// The converter is built from the response type of the first URL-encoded
					// operation, since later ones never reach this line.
					this.M_converter =
						new URLEncodingConverter(
										responseType);
					
					
					//don't need to check any others, no separate URLEncoded at the same endpoint.
					return null;
				}
			}
			else {
				// Operations that are not URL-encoded fall through to the normal WSDL group
				// handling.
				return base.AddOperation(conf,
											 protocol,
											 ws,
											 opExt,
											 op);
			}			
		}
		
		
		public override Operation GetOperationFor(AgentConfigStandard curConfig,
													AgentMessageProcessor processor,
													RequestMessage req, 
													bool log) {
			
			//this allows 'wsdl:soap:http' to be treated as a catch-all 
			//for operations specified with no SOAPAction (i.e. not specified at all).
			//there is no place really for them to go.  It is not a comprehensive solution,
			//however.

			if (this.M_uniqueOp != null) {
				if (log) {
					Logger.Log(BrileRix.Logging.Level.FINEST,
							"HTTPProtocolGroup returning operation {0} at URL {1}.", 
							this.M_uniqueOp.GetFullACFName(),
							this.GetRuntimeURL());
				}
				
				// The converter is set on the processor on each match. This is because the
				// processor is passed per call and does not keep the setting between requests.
				if (this.M_converter != null) {
					processor.SetMessageConverter(this.M_converter);
				}
				return this.M_uniqueOp;
			}
			else {
				return base.GetOperationFor(curConfig,
												processor,
												req,
												log);
			}
		}


		private void _AP_Init() {
			M_converter = null;
		}
	}
}
