namespace BrileRix.MTS {
using System;

using BrileRix.Util;
using BrileRix.Util.Text;

using BrileRix.Wsutility;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.Wsdl;

using BrileRix.AgentNS;
using BrileRix.AgentNS.BackplaneNS;

using BrileRix.Logging;

using System.Xml;

/// <summary> A MTS listener endpoint.
///
/// </summary>
public class MTSListenerUsage : BrileRix.AgentNS.AgentConfigurable,
                                BrileRix.AgentNS.BackplaneNS.ListenerConfig.TransportExtension
{
   public MTSListenerUsage()
      : base()
   {
       // One listener instance is created per usage and the same one is handed out by every
       // CreateListener call.
       AgentMsgListener = new LogReadingMessageListener();
   }

   /// <summary>
   /// Configure runs after the default constructor, so the listener already exists before
   /// configuration.
   /// </summary>
   public MTSListenerUsage(BrileRix.AgentNS.AgentConfig conf, System.Xml.XmlNode root)
      : this()
   { Configure(conf, root); }

      /// <summary>
      /// Configures this transport-specific listener.
      ///
      /// </summary>
      /// <param name="conf">The agent configuration.
      /// </param>
      /// <param name="node">the XML node containing the configuration's model.
      /// </param>
      public virtual void  Configure(BrileRix.AgentNS.AgentConfig conf, System.Xml.XmlNode node)
   {
       // Configuration content is ignored; only the fact that the element was found is logged.
       Logger.Fine(Errors.GetText("mts-usage-found"));
   }

      /// <summary>
      /// Returns the parent.
      /// </summary>
      public virtual BrileRix.AgentNS.BackplaneNS.ListenerConfig  GetParent()
      {
          return Parent;
      }

      /// <summary>
      /// Sets the parent.
      ///
      /// </summary>
      /// <param name="parent"> The parent.
      /// </param>
      public virtual void  SetParent(BrileRix.AgentNS.BackplaneNS.ListenerConfig parent)
      {
          Parent = parent;
      }

   /// <summary>
   /// Compiles this configured element into an implementation of it.
   ///
   /// </summary>
   /// <param name="conf">The agent config for this agent.
   /// </param>
   /// <param name="sender">Optional - the <code>SenderConfig</code>, or null.
   /// </param>
   public virtual void  Compile(BrileRix.AgentNS.AgentConfig conf, SenderConfig sender)
   {
       // Requires SetParent to have been called first; Compile dereferences Parent without a null
       // check, as do the URL methods.
       Parent.SetName("mts()");
   }

   /// <summary>
   /// Creates and returns a message listener.
   ///
   /// </summary>
   public virtual BrileRix.AgentNS.AgentMessageListener  CreateListener()
   {
       return AgentMsgListener;
   }

   public virtual String GenerateDefaultRelativeURL(String serviceName)
   {
       // The default address is the service's original SOAP location, since a log-read service has
       // no endpoint of its own.
       String result = Parent.GetOrigSoapLocation();
       try {
           // A malformed address is returned as read rather than failing; the three flags are
           // passed through unchanged.
           result = UriCanonicalizer.Canonicalize(result, true, false, true);
       } catch (UriFormatException) {
           /* If this happens, then there is a problem with the web service;
            * simply perform no conversion at all.
            */
       }
       return result;
   }

   /// <summary>
   /// Generates the relative URL for the managed WSDL.
   ///
   /// </summary>
   /// <param name="serviceName">the service to retrieve the container
   /// service WSDL for.
   /// </param>
   /// <param name="relativeURL">not used.
   /// </param>
   /// <returns> the default runtime URL for the given service.
   /// </returns>
   public virtual String GenerateWSDLRelativeURL(String serviceName, String relativeURL)
   {
        // The relative URL argument is ignored; the result depends only on the service name.
        return OperationTable.MakeDefaultRuntimeURL(serviceName);
   }

   /// <summary>
   /// Generates the WSDL port address element.
   ///
   /// </summary>
   /// <param name="svc">a user service.
   /// </param>
   /// <param name="soapAddress">a SOAP address.
   /// </param>
   /// <exception cref="System.SystemException">always, since a log reading
   /// service has no managed endpoint.
   /// </exception>
   public virtual String GenerateWsdlAddressElement(UserWebService svc, String soapAddress)
   {
        // Callers must not ask a log-reading usage for a WSDL address element; this always throws,
        // naming the service.
        throw new System.SystemException("The web service \"" +
                        Framework.Support.ToString(svc.GetName()) +
                        "\" is managed via \"Log Reading\" and therefore does not have a managed endpoint, nor a \"managed service WSDL\".)");
   }

   /// <summary>
   /// Returns null because there is no target to forward requests to; callers must handle a null
   /// endpoint.
   /// </summary>
   public virtual WSEndpoint CreateTargetEndpoint(String serviceRelativeURL, OperationExtension opExt)
   {
       return null;
   }

   /// <summary>
   /// Always passive: messages are only observed through logs, never received.
   /// </summary>
   public virtual bool IsPassive()
   {
        return true;
    }

    /// <summary>
    /// A listener that takes no requests, so every lifecycle method does nothing and it reports no
    /// managed endpoint.
    /// </summary>
    internal class LogReadingMessageListener : AgentMessageListener
    {
        internal LogReadingMessageListener()
        { }

        /// <summary>
        /// Initialize the listener
        /// </summary>
        /// <param name="conf">a configuration.
        /// </param>
        public virtual void Init(AgentConfig conf)
        { }

        /// <summary>
        /// Start the listener
        /// </summary>
        /// <param name="conf">a configuration.
        /// </param>
        public virtual void Start(AgentConfig conf)
        { }

        /// <summary>
        /// Stops the listener
        /// </summary>
        /// <param name="conf">a configuration.
        /// </param>
        public virtual void Stop(AgentConfig conf)
        { }

        /// <summary>
        /// Uninstalls the listener
        /// </summary>
        public virtual void Dispose()
        { }

        /// <summary> Determines whether this agent implements a managed endpoint
        /// or must refer to an unmanaged SOAP endpoint.
        /// </summary>
        public virtual bool HasManagedEndpoint()
        { return false; }

        /// <summary>
        /// Determines whether this listener is passive; that is, if it cannot
        /// receive requests.
        /// </summary>
        /// <returns> true if this listener cannot receive and reply
        /// to requests; false if it can.
        /// </returns>
        public virtual bool IsPassiveListener()
        { return true; }
    }

   private const String CLASS_LOCAL = "MTSListenerUsage";

   /// <summary>
   /// The logger name is built from this constant prefix plus the local class name.
   /// </summary>
   private static readonly String CLASS_NAME =
      "com.brilerix.agent.mts" + "." +
      Framework.Support.ToString(CLASS_LOCAL);

   private static Logger Logger = Logger.GetLogger(CLASS_NAME);

   private static TextManager Errors = Package.Errors;

   private ListenerConfig
        Parent;

   private AgentMessageListener
        AgentMsgListener;
}


}
