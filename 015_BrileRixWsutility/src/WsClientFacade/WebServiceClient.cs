/*
 * Sends SOAP requests through the inherited SOAPClient and turns the SOAPBrokerException it raises
 * into a SOAP Fault result instead of letting it propagate. Every override here calls the matching
 * base method inside a try block and catches only SOAPBrokerException, so any other exception
 * still reaches the caller. Document-returning calls get the fault as a DocumentInstance, while
 * CallRaw gets it as a string. SimpleLogin is the exception: an UNAUTHORIZED failure is thrown,
 * not returned.
 */
using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Modman;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Framework.Net;
using BrileRix.Logging;
using BrileRix.Protocol;
using BrileRix.Xmlaccess;
using BrileRix.XmlSchema;
using System.Xml.Schema;

namespace BrileRix.Wsutility.WsClientFacade {
    /// <summary>
    /// WebServiceClient is a convenience friend that can be used by applications to talk to web services and wrap the
    /// SOAPExceptions that you get back in DocumentInstances conforming to the SOAP Fault spec.  
    /// Just Call() it like any web service with the defined parameters.
    /// </summary>
    public class WebServiceClient : SOAPClient {
        /// <summary>
        /// PACKAGE_NAME is a const, so it is usable here even though it is declared below.
        /// </summary>
        private static readonly string CLASS_NAME = Support.ToString(PACKAGE_NAME) + "WebServiceClient";

        private const string PACKAGE_NAME = "com.brilerix.agent.util";

        /// <summary>
        /// Static fields initialize in textual order, so this line must stay below CLASS_NAME;
        /// moved above it, the logger would receive a null name.
        /// </summary>
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        public WebServiceClient(JUrl service, string soapAction)
            : base(service, soapAction) {
        }

        /// <summary>
        /// Defaults to a remote call (isLocal false) whose target name is the endpoint's location.
        /// </summary>
        public WebServiceClient(WSEndpoint ep)
            : this(ep, false, ep.GetLocation()) {
        }

        public WebServiceClient(WSEndpoint ep, bool isLocal, string targetName)
            : base(ep, isLocal, targetName) {
        }

        /// <summary>
        /// A caller receiving a DocumentInstance must inspect it to tell a fault from a normal
        /// response, since broker errors no longer throw.
        /// </summary>
        public override DocumentInstance Call(Session session, DocumentInstance input) {
            try {
                return base.Call(session, input);
            } catch (SOAPBrokerException soape) {
                return soape.ToSoapFaultDocumentInstance();
            }
        }

        public override DocumentInstance Call(Session session, DocumentInstance input, Attachments attachments) {
            try {
                return base.Call(session, input, attachments);
            } catch (SOAPBrokerException soape) {
                return soape.ToSoapFaultDocumentInstance();
            }
        }

        public override DocumentInstance Call(Session session, XmlNode input) {
            try {
                return base.Call(session, input);
            } catch (SOAPBrokerException soape) {
                return soape.ToSoapFaultDocumentInstance();
            }
        }

        public override DocumentInstance Call(Session session, XmlNode input, Attachments attachments) {
            try {
                return base.Call(session, input, attachments);
            } catch (SOAPBrokerException soape) {
                return soape.ToSoapFaultDocumentInstance();
            }
        }

        public override DocumentInstance Call(Session session, string input) {
            try {
                return base.Call(session, input);
            } catch (SOAPBrokerException soape) {
                return soape.ToSoapFaultDocumentInstance();
            }
        }

        public override DocumentInstance Call(Session session, string input, Attachments attachments) {
            try {
                return base.Call(session, input, attachments);
            } catch (SOAPBrokerException soape) {
                return soape.ToSoapFaultDocumentInstance();
            }
        }

        /// <summary>
        /// The raw call returns text, so the fault is rendered with ToSoapFaultString rather than
        /// as a document.
        /// </summary>
        public override string CallRaw(Session session, DocumentInstance input, Attachments attachments) {
            try {
                return base.CallRaw(session, input, attachments);
            } catch (SOAPBrokerException soape) {
                return soape.ToSoapFaultString();
            }
        }

        public override DocumentInstance SimpleLogin(Session session) {
            try {
                return base.SimpleLogin(session);
            } catch (SOAPBrokerException soape) {
                // UNAUTHORIZED login failures are thrown so callers cannot mistake a rejected
                // login for a fault response.
                if (soape.GetReason() == SOAPBrokerException.UNAUTHORIZED) {
                    Exception ex = soape;
                    // The as-cast yields null when the broker exception is not already a
                    // SimpleLoginException, and it is then wrapped in a new one.
                    SimpleLoginException sle = soape as SimpleLoginException;
                    if (sle == null) {
                        sle = new SimpleLoginException(soape);
                    } 
                    // Equality holds only when the cast succeeded; the bare throw keeps the
                    // original stack trace, while a wrapped exception starts a new one.
                    if (sle == ex) {
                        // just rethrow, do not wrap in a fault response
                        throw;
                    } else {
                        throw sle;
                    }
                }

                // Any other failure reason is returned as a fault document, as in the Call
                // overloads.
                return soape.ToSoapFaultDocumentInstance();
            }
        }

        public override DocumentInstance PingAgent(Session session) {
            try {
                return base.PingAgent(session);
            } catch (SOAPBrokerException soape) {
                return soape.ToSoapFaultDocumentInstance();
            }
        }
    }
}
