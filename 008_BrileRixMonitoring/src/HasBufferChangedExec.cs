/*
 * Answers whether the snapshot buffer registered under an instrument name has a timestamp newer
 * than the one a given caller id saw last time. The name is parsed into a QName, the buffer
 * handler is looked up in the monitoring configuration's snapshot buffers, and the last-seen
 * timestamp for each name and id pair is kept in M_fetchContextID under a lock. An empty id counts
 * as no id: a buffer with a timestamp then always reports a change, and nothing is stored. A
 * finder not owned by a Context, a null name, or a missing buffer or timestamp all give false.
 */
using System;
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Util.Text;
using BrileRix.Logging;

namespace BrileRix.Monitoring
{
    public class HasBufferChangedExec : FunctionExecutor
    {
        private const String CLASS_LOCAL = "HasBufferChangedExec";
        private static readonly String CLASS_NAME = "com.brilerix.agent.monitoring" + "." + Support.ToString(CLASS_LOCAL);
        private static Logger M_logger = Logger.GetLogger(CLASS_NAME);
        private static readonly TextManager Errors = Package.Errors;
        /// <summary>
        /// Maps buffer name and caller id to the buffer timestamp that caller last saw in that
        /// buffer, so one id used on several buffers keeps a timestamp for each.
        /// </summary>
        private IJMap M_fetchContextID;
        /// <summary>
        /// Held around each read and each write of M_fetchContextID; the read and the later write
        /// take it separately.
        /// </summary>
        private Object M_fetchContextID_Lock;

        public HasBufferChangedExec()
        {
            _AP_Init();
        }

        public virtual XPathObject Execute(XPathObject[] objects, DocumentFinder finder)
        {
            String arg = objects[0].AsString();
            String contextId = null;
            JTimestamp lastFetchTimestamp = null;

            bool isLoggable = M_logger.IsLoggable(Level.FINER);
            XPathObject retVal = null;
            bool retAsBool = false;
            if (finder != null && finder.GetOwner() is Context)
            {
                // The id is read only when the owner is a Context.
                contextId = objects[1].AsString();
                if (isLoggable)
                {
                    M_logger.Log(Level.FINER, "checking for data in buffer {0}", contextId);
                }
                // An empty id turns off tracking for this call, so the stored timestamps are
                // neither read nor updated.
                if (contextId.Equals(""))
                {
                    contextId = null;
                }
                Context docCtx = (Context)finder.GetOwner();
                BrileRix.AgentNS.AgentConfig aConfig = docCtx.GetConfig();
                MonitoringConfigurer fConfig = (MonitoringConfigurer)aConfig.GetFacilityConfig("com.brilerix.monitoring");
                DocumentInstanceManager diManager = fConfig.GetDocumentInstanceManager();
                QName instQName = null;
                if (arg != null)
                {
                    if (arg.IndexOf(":") >= 0)
                    {
                        String instPrefix = InstrumentElement.GetPrefix(arg);
                        String instLocalName = InstrumentElement.GetLocalName(arg);
                        String instNSURI = finder.GetNamespaceForPrefix(instPrefix);
                        instQName = new QName(instNSURI, instLocalName);
                    }
                    else
                    {
                        instQName = new QName(null, arg);
                    }
                }
                if (instQName != null)
                {
                    JHashMap buffers = fConfig.GetSnapshotBuffers();
                    if (!buffers.IsEmpty())
                    {
                        SnapshotBufferHandler sbh = (SnapshotBufferHandler)buffers.Get(instQName);
                        if (sbh != null)
                        {
                            JTimestamp bufferTS = sbh.GetLastTS();
                            // The key joins the name's ToTraxString form and the id with a space,
                            // so the same id on two buffers gives two keys; it is used only when
                            // an id is present.
                            String key = instQName.ToTraxString() + " " + contextId;
                            if (contextId != null)
                            {
                                lock (M_fetchContextID_Lock)
                                {
                                    lastFetchTimestamp = (JTimestamp)M_fetchContextID.Get(key);
                                }
                            }
                            // True when the buffer has a timestamp and this caller has none
                            // stored, or has one that is before the buffer's; e.g. stored t1 and
                            // buffer t2 later than t1 gives true.
                            if (bufferTS != null && (lastFetchTimestamp == null || lastFetchTimestamp.Before(bufferTS)))
                            {
                                retAsBool = true;
                            }
                            // The buffer's timestamp is stored even when no change was reported,
                            // so the next call with this id compares against what this call saw.
                            if (contextId != null && bufferTS != null)
                            {
                                lock (M_fetchContextID_Lock)
                                {
                                    M_fetchContextID.Put(key, bufferTS);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                M_logger.Log(Level.SEVERE, Errors.GetText("err-null-finder", new object[] { arg }));
            }
            if (isLoggable)
            {
                M_logger.Log(Level.FINER, "returning {0} for id {1}", new object[] { (retAsBool == true ? "true" : "false"), contextId });
            }
            // The result is always a boolean XPath object, false unless the check above set it.
            retVal = XPathObjectFactory.Create(retAsBool);
            return retVal;
        }

        /// <summary>
        /// Creates the timestamp map and its lock in the constructor, before any call to Execute.
        /// </summary>
        private void _AP_Init()
        {
            M_fetchContextID = new JHashMap();
            M_fetchContextID_Lock = new Object();
        }
    }
}
