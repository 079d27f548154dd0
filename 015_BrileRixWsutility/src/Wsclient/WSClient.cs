using System;
using System.Web;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;
using BrileRix.Framework.Net;
using BrileRix.Util.Stdio;
using BrileRix.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using Xml = BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Protocol;

namespace BrileRix.Wsutility.Wsclient
{
   /// <summary> 
   /// This class manages the registration of client protocol implementations and 
   /// provides an instance of <code>WSEndpoint</code> to back the dispatch methods 
   /// of <code>WSMessage</code>.
   /// </summary>
   public class WSClient
   {
      // [implementation] 
      // Static initialization
      /// <summary> 
      /// Forces the module containing this class to be loaded and registered. 
      /// </summary>
      private static void  EnsureLoaded()
      {
         // WebRequestModule.EnsureLoaded calls Register, so the HTTP transport is in the list even
         // if Modman never initialized the module.
         BrileRix.Wsutility.Wsclient.Http.WebRequestModule.EnsureLoaded();
      }
      
      /// <summary> 
      /// Registers the given transport.  Since ESB 2.8 SP1, this is done
      /// automatically by modman upon module initialization and this method is
      /// deprecated.  However, it has been kept around for backward compatibility.
      ///
      /// </summary>
      public static void  Register(WSTransport transport)
      {
         // Registration order is lookup order in CreateEndpoint, and the first match wins.
         // Duplicates are kept.
         Transports.Add(transport);
      }

      /// <summary> Private constructor.</summary>
      ///
      private WSClient()
      {
      }
      
     /// <summary> Purges any cache in all registered transport providers.
     /// </summary>
      public static void  Reset()
      {
         // This locks on the WSClient type, which serializes concurrent Reset calls.
         lock (typeof(WSClient))
         {
            // Reset all transports
            for (int j = 0; j < Transports.Size(); j++)
            {
               WSTransport tr = (WSTransport) Transports.Get(j);
               Log.Format(LPrintf.CONFIG, "purging transport provider %s").Arg(tr.GetName());
               tr.Reset();
            }
            // This runs after every transport has been reset, so the collection covers all purged
            // caches.
            BrileRix.Framework.Lang.JSystem.Gc();
         }
      }
      
      /// <summary> 
      /// Factory method. Creates a new <code>WSEndpoint</code> instance which is 
      /// appropriate to invoking operations defined by Web Service ports of type 
      /// <code>Port</code>.
      /// 
      /// </summary>
      ///
      /// <param name="dest"> The WSDL destination from which to disambiguate an 
      /// appropriate endpoint.
      ///
      /// </param>
      /// <returns>  A new <code>WSEndpoint</code> instance which is 
      /// appropriate to invoking operations defined by Web Service ports of type 
      /// <code>Port</code>.
      ///
      /// </returns>
      /// <exception>  TransportException if the port element is unsuuported by 
      /// this provider.
      /// </exception>
      public static WSEndpoint CreateEndpoint(WSDLDestination dest)
      {
         // Loading must come before the loop, or the list may still be empty and every lookup
         // would fail.
         EnsureLoaded();

         // A null from CreateIfMatches means that transport does not handle the destination, so
         // the next transport is asked.
         for (int i = 0; i < Transports.Size(); i++)
         {
            WSTransport tr = (WSTransport) Transports.Get(i);
            WSEndpoint endpoint = tr.CreateIfMatches(dest);
            if (endpoint != null)
            {
               return endpoint;
            }
         }
         
        // This is reached when no transport matched, including when none are registered. The
        // port's name goes into the message, so dest and its port must not be null.
        throw new TransportException(
           4, 
           0x10000000, 
           "The endpoint described by port " + BrileRix.Framework.Support.ToString(dest.GetPort().GetName()) + 
           " is not supported by any client transport protocol.");
      }
      
      
      /// <summary> 
      /// Factory method. Creates a new <code>WSEndpoint</code> instance which is 
      /// appropriate to messages targeted to the given URI.
      /// </summary>
      ///
      /// <param name="locationURI"> The location URI of the Web Service port.</param>
      ///
      /// <param name="soapAction">  The SOAP action associated with the Web 
      /// Service operation to be invoked at the given location URI.  This parameter
      /// is ignored by the "http" or "https" transpoort protocol, but is required 
      /// for the "jms" transpoort protocol.
      /// 
      /// </param>
      /// <returns> A new <code>WSEndpoint</code> instance which is appropriate to 
      /// messages targeted to the given URI.
      ///
      /// </returns>
      /// <exception>  TransportException if no transport protocol provider can 
      /// service the requested transport scheme.
      /// </exception>
      public static WSEndpoint CreateEndpoint(JUri locationURI, System.String soapAction)
      {
         EnsureLoaded();

         for (int i = 0; i < Transports.Size(); i++)
         {
            WSTransport tr = (WSTransport) Transports.Get(i);
            // soapAction reaches every transport unchanged, and each transport decides whether it
            // needs the value.
            WSEndpoint endpoint = tr.CreateIfMatches(locationURI, soapAction);
            if (endpoint != null)
            {
               return endpoint;
            }
         }

         throw new TransportException(
            4,
            0x10000000,
            "The endpoint described by the URI " + BrileRix.Framework.Support.ToString(locationURI) +
            " is not supported by any client transport protocol.");
      }
      
      
      /// <summary> Factory method. This provides a convenient method which, combined
      /// with StdIO.pop() and StdIO.dump() in 'flwpp' mode can provide a simple, 
      /// inline API for submitting messages to web services declaratively 
      /// completely via Cli graph constructions.
      ///
      /// </summary>
      /// <param name="location">  A location URI to cast to a java.net.URI and pass
      /// to the other version of createEndpoint();
      /// 
      /// This is convenient for popping out of the stdin queue, if available.
      ///
      /// </param>
      /// <returns> An appropriate endpoint via the other version of createEndpoint()
      /// given the new URI.
      /// </returns>
      /// <exception> TransportException If no transport protocol provider can 
      /// service the requested transport scheme.
      /// </exception>
      public static WSEndpoint CreateEndpoint(System.String location, System.String soapAction)
      {
         try
         {
            // A TransportException from the lookup passes through unchanged. A malformed location
            // is rethrown with the same codes, so callers handle one exception type for both
            // cases.
            return CreateEndpoint(UriBuilderSupport.EncodeJUri(location), soapAction);
         }
         catch (UriFormatException e)
         {
            throw (new TransportException(4,
               0x10000000, "Invalid location URI '" + BrileRix.Framework.Support.ToString(location) + "': " + BrileRix.Framework.Support.ToString(e.Message)));
         }
      }

      /// <summary> Factory method. Creates and initializes a new client session.
      ///
      /// </summary>
      /// <returns>The new client session.</returns>
      public static WSSession CreateSession()
      {
         // Every call returns a new session, and sessions are not shared between callers.
         return new BasicSession();
      }

      /// <summary> Inspects the given message and adds a SOAP envelope, if the 
      /// message is a valid SOAP body and has no SOAP envelope.
      /// 
      /// </summary>
      /// <param name="msg">The message to modify.
      /// 
      /// </param>
      /// <exception>  IllegalStateException  iff 
      ///         <code>!msg.hasContentDocument()</code>.
      /// 
      /// </exception>
      public static bool  MaybeAddSoapEnvelope(WSMessage msg)
      {
         // [implementation note] 
         // Don't use Xml.SOAP.isEnvelope() since that also checks for a 
         // soap namespaced header which is therefore, as a result, present 
         // in the peeled-out copy too.
         
         DocumentInstance doc = msg.GetContentDocumentOrThrow();
         XmlDocument dom = doc.GetDOM();
         XmlElement root = dom.DocumentElement;
         
         // Both the SOAP 1.1 and SOAP 1.2 envelope namespaces count, so a message already wrapped
         // in either version is left untouched and false is returned.
         if (Xml.DOM.IsNodeNamed(root, "http://schemas.xmlsoap.org/soap/envelope/", 
            "Envelope")
            || Xml.DOM.IsNodeNamed(root, "http://www.w3.org/2003/05/soap-envelope",
            "Envelope"))
         {
            return false; // no-op
         }
         
         XmlElement envelope = SOAP.CreateEnvelope(dom);
         XmlElement body = SOAP.CreateBody(envelope);
         // AppendChild moves the former root element under Body instead of copying it.
         body.AppendChild(root);
         // The DOM was edited in place, so the document is invalidated and set on the message
         // again.
         doc.Invalidate();
         msg.SetContentDocument(doc);
         return true;
      }
      
      /// <summary>  
      /// Encapsulates the array of transport protocol descriptor instantiations.
      /// </summary>
      static WSClient()
      {
         {
            // CLASS is assigned before Log because the LPrintf constructor takes it.
            CLASS = Package.Cname("WSClient");
            Log = new LPrintf(CLASS);
            Transports = new JArrayList();
         }
      }
      private static readonly BrileRix.Framework.Util.JArrayList Transports;
      
      // This class handles logging for the virtual WSClinet as well as the 
      // concrete protcol-derived WSClients.
      // This is just a convenient name to keep the protocol-derived class names 
      // in log messages, otherwise same as the version generated in LPrintf.mkClassname()
      private static readonly BrileRix.Util.Stdio.LPrintf Log;
      private static readonly System.String CLASS;

      /// <summary> Protocol identifier for the HTTP transport protocol on top of 
      /// which SOAP is optimized.
      /// </summary>
      public const System.String HTTP = "http";

      /// <summary> Protocol identifier for the HTTPS transport protocol on top of 
      /// which SOAP is optimized.
      /// </summary>
      public const System.String HTTPS = "https";
      
      /// <summary> Protocol identifier for the JMS transport protocol on top of which
      /// SOAP is optimized.
      /// </summary>
      public const System.String JMS = "jms";
      
      /// <summary> Protocol identifier for the SMTP transport protocol on top of which
      /// SOAP is optimized.
      /// </summary>
      public const System.String SMTP = "smtp";

      /// <summary> Protocol identifier for the HTTP Basic HTTP authentication 
      /// protocol.
      /// </summary>
      public const System.String AUTHN_HTTP_BASIC = "HTTP_BASIC";

      /// <summary> Protocol identifier for the Username Token profile of WSSE
      /// message-based authentication.
      /// </summary>
      public const System.String AUTHN_WSSE_USERNAME_TOKEN = "WSSE_USERNAME_TOKEN";
   }
}
