using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.MsgLog;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Util;
using BrileRix.Util.Text;
using System;
using System.Threading;

namespace BrileRix.MTS
{

    /// <summary>This class manages a set of worker threads.  Each worker thread sequentially executes "exchanges"
    /// (i.e. one or more interactions) with the ESB.  Each exchange, in turn, can be instructed to
    /// request and respond to messages from the ESB.</summary>
    public class MTSExchangeProcessingManager
    {
        private const string
           CLASS_LOCAL = "MTSExchangeProcessingManager";

        /// <summary>Indicates if an exchange has been successfully added to the MTS manager.</summary>
        public const int
           EXCH_ADDED = 1;

        /// <summary>Indicates if an exchange has NOT been successfully added to the MTS manager.</summary>
        public const int
           EXCH_NOT_ADDED = 0;

        /// <summary>Indicates if an exchange was interrupted while request processing.</summary>
        public const int
           EXCH_INTERRUPTED = -1;

        private static readonly string
           CLASS_NAME = "com.brilerix.agent.mts" + "." + Support.ToString(CLASS_LOCAL);

        private static Logger
           Logger = Logger.GetLogger(CLASS_NAME);

        private static TextManager
           Errors = Package.Errors;

        private static readonly MTSExchangeProcessingManager
           MtsManager = new MTSExchangeProcessingManager();

        internal static MTSExchangeProcessingManager GetMtsManager()
        {
            return MtsManager;
        }

        // Number of workers currently processing exchanges
        private int
           MtsThreadCount = 0;

        private IJList
           MtsThreads = new JLinkedList();

        // pending exchanges
        private IJList
           MsgExchanges = new JLinkedList();

        // total pending and busy
        private int
           NumUnfinishedExchanges = 0;

        // Workers remember last configuration
        private int
           MtsMaxNumberOfThreads = 0;

        // "timeout millis" from configuration
        private long
           ResponseTimeoutMillis = 0;

        // queue limit from configuration
        private int
           MaxExchangeQueueSize = 0;

        private bool
           MtsConfigured = false;

        private MTSExchangeProcessingManager()
        {

            // Starts unconfigured, so AddMsgExchange fails its assertion until UseNewConfig has
            // run.
            UnConfigure();

        }

        /// <summary>
        /// Replaces the limits under the lock. Thread count must be positive and the timeout
        /// non-negative, or an ArgumentException is thrown and the earlier values stay.
        /// </summary>
        internal virtual void UseNewConfig(MTSModuleConfigurator mtsCfg)
        {

            lock (this)
            {
                if (mtsCfg.GetNumMtsThreads() <= 0)
                    throw new ArgumentException("Number of MTS Threads to use must be greater than zero.");
                if (mtsCfg.GetResponseTimeoutMillis() < 0)
                    throw new ArgumentException("The Response Timeout Period cannot be less than zero.");
                MtsMaxNumberOfThreads = mtsCfg.GetNumMtsThreads();
                ResponseTimeoutMillis = mtsCfg.GetResponseTimeoutMillis();

                // A queue size of zero or less disables the queue limit in AddMsgExchange.
                MaxExchangeQueueSize = mtsCfg.GetMaxExchangeQueueSize();
                MtsConfigured = true;

                MaxOutMTSThreads();
            }
        }

        /// <summary>
        /// Zero threads means MaxOutMTSThreads starts no new workers, though exchanges already
        /// running continue.
        /// </summary>
        internal virtual void UnConfigure()
        {
            lock (this)
            {
                MtsMaxNumberOfThreads = 0;
                MaxExchangeQueueSize = 0;

                MtsConfigured = false;
            }
        }

        internal virtual long GetResponseTimeoutMillis()
        {

            return ResponseTimeoutMillis;
        }

        internal virtual int GetExchangeQueueSize()
        {
            // Counts exchanges both waiting and running, so it can exceed MaxExchangeQueueSize.
            return NumUnfinishedExchanges; // returns both waiting and active
        }

        /// <summary>
        /// Returns EXCH_NOT_ADDED when the service gives no processor, and EXCH_INTERRUPTED when
        /// the wait for queue room is interrupted. The whole call holds the lock, including that
        /// wait.
        /// </summary>
        internal virtual int AddMsgLogRequest(MessageService msgSvc, MessageLogListener msgListener, MessageLogEntry reqEntry)
        {

            int
               retcode = EXCH_NOT_ADDED;

            lock (this)
            {
                string
                   requestURL = reqEntry.GetProp("ap:requestURL");

                MessageProcessor
                   msgProc = msgSvc.StartRequest(msgListener, "/" + Support.ToString(requestURL));

                if (msgProc != null)
                {

                    MessageLogExchange
                       exch = new MessageLogExchange(msgListener, msgProc, reqEntry);

                    retcode = EXCH_ADDED;

                    try
                    {
                        // May block here while the queue is full; the wait releases the lock until
                        // RemoveMsgExchange notifies.
                        AddMsgExchange(exch);
                    }
                    catch (ThreadInterruptedException)
                    {
                        retcode = EXCH_INTERRUPTED;
                    }
                }

            }

            return retcode;
        }

        /// <summary>
        /// Offers the response to each exchange in queue order and stops at the first one that
        /// accepts it. Returns false when none match, including when the queue is empty.
        /// </summary>
        internal virtual bool AddMsgLogResponse(MessageLogListener msgListener, MessageLogEntry respEntry)
        {

            bool
               retcode;

            lock (this)
            {
                retcode = false;

                // Find matching request
                IJIterator
                   itr = MsgExchanges.Iterator();

                while (!retcode && itr.HasNext())
                {

                    MessageLogExchange
                       exch = (MessageLogExchange)itr.Next();

                    retcode = exch.SetResponseIfMatch(msgListener, respEntry);
                }

            }

            return retcode;
        }

        private void AddMsgExchange(MessageLogExchange exchange)
        {

            lock (this)
            {

                Assert.Check(MtsConfigured, "MTS has not been configured");

                // Loops rather than waiting once, because a single notify can be taken by another
                // producer before this thread runs again.
                while (MaxExchangeQueueSize > 0 && MsgExchanges.Size() >= MaxExchangeQueueSize)
                {

                    if (Logger.IsLoggable(Level.FINEST))
                        Logger.Finest(Errors.GetText("waiting-on-mts-queue", exchange.GetExchangeId(), JInteger.ToString(MaxExchangeQueueSize), JInteger.ToString(MsgExchanges.Size())));

                    // Wait while max queue size is reached
                    BrileRix.System_Mappings.Object.wait(this);   // may raise ThreadInterruptedException
                }

                // States used here are 1 when queued, 2 when given a thread, and 6 when done.
                exchange.ExchangeState = MessageLogExchange.REQ_READY;
                MsgExchanges.Add(exchange);
                // Counted before workers start, so GetExchangeQueueSize includes it at once.
                NumUnfinishedExchanges++;

                // Must run inside the lock so the thread count and the queue change together.
                MaxOutMTSThreads();

            }
        }

        /// <summary>
        /// Called once per finished exchange. It frees a worker slot, drops the exchange from the
        /// queue, starts the next waiting exchange, and wakes one blocked producer.
        /// </summary>
        internal virtual void RemoveMsgExchange(MessageLogExchange doneExchange)
        {

            lock (this)
            {

                // Decrementing before MaxOutMTSThreads lets the freed slot go straight to a
                // waiting exchange.
                MtsThreadCount--;
                MtsThreads.Remove(doneExchange.GetAssignedMtsThread());
                NumUnfinishedExchanges--;

                doneExchange.ExchangeState = MessageLogExchange.DONE;

                MsgExchanges.Remove(doneExchange);

                MaxOutMTSThreads();

                // Notify exchange producer that last on is removed (and queue has room for more)
                BrileRix.System_Mappings.Object.notify(this);

            }

        }

        /// <summary>
        /// Caller must hold the lock. Starts a thread for each queued exchange that is not running,
        /// until the configured maximum is reached.
        /// </summary>
        private void MaxOutMTSThreads()
        {

            if (MtsThreadCount < MtsMaxNumberOfThreads)
            {

                IJIterator itr = MsgExchanges.Iterator();
                while (MtsThreadCount < MtsMaxNumberOfThreads && itr.HasNext())
                {

                    MessageLogExchange exch = (MessageLogExchange)itr.Next();
                    // Skipping running exchanges keeps one exchange from getting two threads.
                    if (!exch.IsRunning())
                    {

                        Thread
                           exchThread = ThreadSupport.newRunnableThread(exch, "MTS Thread for exchange ID " + Support.ToString(exch.GetExchangeId()));

                        MtsThreads.Add(exchThread);
                        MtsThreadCount++;

                        // Push exchange onto quickly developing thread
                        exch.AssignMtsThread(exchThread);
                        exch.ExchangeState = MessageLogExchange.PROCESSING_REQ;
                        exchThread.Start();

                    }
                }
            }

        } // MaxOutMTSThreads

    } // MtsExchangeProcessingManager

} // BrileRix.MTS
