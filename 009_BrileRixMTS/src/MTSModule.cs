using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.MsgLog;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;

using System;

using Action = BrileRix.AgentNS.Action;

namespace BrileRix.MTS
{
    /// <summary>Module class that represents BrileRix's Message Traffic Simulator (MTS) extension.</summary>
    public class MTSModule : Module
    {

        private const string
           MODULE_NAME = "com.brilerix.mts",
           MODULE_DESC = "BrileRix's Message Traffic Simulator",
           MODULE_VER = "1.0";

        private Backplane
           Backplane = null;

        private MTSModuleConfigurator
           MtsConfig = null;

        /// <summary>List of all active MTS Message Log Listeners.</summary>
        internal static IJList
           ActiveMsgLogListeners = new JLinkedList();

        /// <summary>Create a new <code>MTSModule</code>.</summary>
        public MTSModule()
           : base(MODULE_NAME, MODULE_DESC, MODULE_VER)
        {
            MtsConfig = new MTSModuleConfigurator(this);
        }

        /// <summary>Get the MTS module's configurator.</summary>
        /// <returns>the MTS module's configurator.</returns>
        public override ExtensionConfig GetConfigurator()
        {

            // Returns a new configurator on each call, not the one held in MtsConfig.
            return new MTSModuleConfigurator(this);
        }

        /// <summary>Get the MTS module's configurator.</summary>
        /// <returns>The MTS module's configurator.</returns>
        public virtual MTSModuleConfigurator GetCurrentConfigurator()
        {
            return MtsConfig;
        }

        /// <summary>Set the MTS module's configurator.</summary>
        /// <param name="config">The MTS module's configurator.</param>
        internal virtual void SetCurrentConfigurator(MTSModuleConfigurator config)
        {
            MtsConfig = config;
        }

        /// <summary>
        /// Initializes the MTS module and registers its message handlers.
        /// </summary>
        /// <param name="bp">The Backplane object to be associated with and used by the MTS module.</param>
        public override void Initialize(Backplane bp)
        {

            // Keep track of the backplane
            Backplane = bp;

            // Only the list-readers handler is registered; exchange processing is driven through
            // MTSExchangeProcessingManager.
            MessagingSystem
               ms = bp.GetMessagingSystem();

            ListLogReadersOperation
               readersAction = new ListLogReadersOperation(this);

            readersAction.RegisterMessageHandlers(ms);

        }

        /// <summary>
        /// Signals that all extensions have been successfully initialized, and the engine is ready to
        /// accept connections/exchanges.
        /// </summary>
        public override void InitializationComplete()
        {

        }

        /// <summary>Get the Backplane object associated with and used by the MTS module.</summary>
        /// <returns>The Backplane object associated with and used by the MTS module.</returns>
        public virtual Backplane GetBackplane()
        {
            return Backplane;
        }

        internal class ListLogReadersOperation : Action
        {
            private const string LIST_READERS_OP = "mtsListLogReaders";
            private MTSModule _AP_this;
            /// <summary>
            /// The element is named after the operation plus "Response", so it pairs with the
            /// mtsListLogReaders request.
            /// </summary>
            private readonly static string AP_LIST_READERS_RESP = "ap" + ":" + Support.ToString(LIST_READERS_OP) + "Response";
            private readonly static string XMLNS_AP_ATTR = "xmlns:" + "ap";
            private readonly static string AP_MTS_LOG_READERS = "ap" + ":mtsLogReaders";

            internal ListLogReadersOperation(MTSModule _AP_this)
               : base("com.brilerix.agent.mts.MTSModule.ListLogReadersOperation Message Handler")
            {
                this._AP_this = _AP_this;
            }

            public override string GetSynopsis()
            {
                return "Listing Active MTS Log Readers";
            }

            internal virtual void RegisterMessageHandlers(MessagingSystem ms)
            {

                ms.RegisterMessageHandler(LIST_READERS_OP, this);

            }

            /// <summary>Handle a message from the MessagingSystem.</summary>
            /// <param name="ctx">Context to use in receiving the message; the list of all active MTS Message Log Readers is added to it as the response.</param>
            /// <returns>Always stops the phase.</returns>
            public override Result Notify(Context ctx)
            {

                SOAPCreator
                   resp = new SOAPCreator();

                // Build soap response
                resp.SoapHeader();
                resp.BeginElement(AP_LIST_READERS_RESP);
                resp.AddAttr(XMLNS_AP_ATTR, "http://namespace.brilerix.com/amf");

                // Container to store all readers
                resp.BeginElement(AP_MTS_LOG_READERS);

                IJIterator
                   itr = MTSModule.ActiveMsgLogListeners.Iterator();
                while (itr.HasNext())
                {
                    MessageLogListener
                       msgListener = (MessageLogListener)itr.Next();

                    msgListener.GetLogReaderConfiguration().ToXml(resp);
                }
                // Closes the mtsLogReaders container; the next EndElement closes the response
                // element.
                resp.EndElement();

                // Close response
                resp.EndElement();
                resp.SoapTrailer();

                // A parse failure is printed and no response is added, but the phase is still
                // stopped.
                try
                {
                    DocumentInstance
                       respDoc = DocumentInstanceFactory.Create(resp.ToString(), false);

                    ctx.Add("response", respDoc);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch (Exception sbe)
                {
                    ThrowableSupport.printStackTraceToConsole(sbe);
                }

                // STOP_PHASE is returned even when building the response failed.
                return Result.STOP_PHASE;
            }

        }

    } // MTSModule
} // BrileRix.MTS
