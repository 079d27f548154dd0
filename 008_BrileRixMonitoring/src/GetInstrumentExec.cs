/*
 * Implements an XPath function that returns instrument elements for a name argument, looked up
 * through the monitoring document manager of the calling Context. Execute turns the argument into
 * a QName, resolving any prefix through the finder, then handles three cases: "*" walks every
 * member key, a name found in the scalar member is read from the shared instrument document, and
 * any other name goes through GetInstruments. GetInstruments adds the member's document instance
 * to the context on first use, or re-adds it when the member's version number differs from the one
 * recorded for that context in M_docVersion. When the finder is missing or not owned by a Context,
 * the error is logged and an empty node set is returned.
 */
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;

namespace BrileRix.Monitoring
{
    public class GetInstrumentExec : FunctionExecutor
    {
        private const string CLASS_LOCAL = "GetInstrumentExec";
        /// <summary>
        /// Logger name built from the package prefix and the local class name.
        /// </summary>
        private static readonly String CLASS_NAME = "com.brilerix.agent.monitoring" + "." + Support.ToString(CLASS_LOCAL);
        private static Logger M_logger = Logger.GetLogger(CLASS_NAME);
        private static readonly TextManager Errors = Package.Errors;
        /// <summary>
        /// Maps each context to its own map of instrument QName to the version number last put into
        /// that context, so a later call can tell whether the document needs reloading. A context's
        /// entry goes away with the context.
        /// </summary>
        private ConditionalWeakTable<Context, IJMap> M_docVersion;
        /// <summary>
        /// Shared by all contexts; held while a document instance is added to a context and its
        /// version recorded, so both steps happen together.
        /// </summary>
        private Object M_docVersion_Lock;

        public GetInstrumentExec() : base() 
        {
            M_docVersion = new ConditionalWeakTable<Context, IJMap>();
            M_docVersion_Lock = new Object();
        }

        /// <summary>
        /// objects[0] is read before the finder is checked, so at least one argument must be
        /// passed; the result is always a node set, empty when no case below appends anything.
        /// </summary>
        public virtual BrileRix.Xmlaccess.Intrinsics.XPathObject Execute(BrileRix.Xmlaccess.Intrinsics.XPathObject[] objects, BrileRix.Xmlaccess.Intrinsics.DocumentFinder finder)
        {
            NodeArray docArray = NodeArrayFactory.Create(finder);

            Context docCtx;
            String arg = objects[0].AsString();
            bool isLoggable = M_logger.IsLoggable(Level.FINER);
            if (finder != null && finder.GetOwner() is Context)
            {
                docCtx = (Context)finder.GetOwner();
                BrileRix.AgentNS.AgentConfig aConfig = docCtx.GetConfig();
                MonitoringConfigurer fConfig = (MonitoringConfigurer)aConfig.GetFacilityConfig("com.brilerix.monitoring");
                DocumentInstanceManager diManager = fConfig.GetDocumentInstanceManager();
                QName instQName = null;
                if (arg != null)
                {
                    // A prefixed name such as "p:cpu" takes its namespace URI from the prefix
                    // mapping known to the finder; a name without a colon gets a null namespace.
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

                if (instQName != null && diManager != null)
                {
                    // The wildcard is tested on the raw argument: "*" has no colon, so it first
                    // becomes QName(null, "*"), which only serves to pass the null check above.
                    if (arg.Equals("*"))
                    {
                        IJIterator iterator = diManager.GetMemberKeyIterator();
                        while (iterator.HasNext())
                        {
                            QName instrumentKey = (QName)iterator.Next();
                            docArray.Append(GetInstruments(docCtx, instrumentKey, diManager)); 
                        }
                    }
                    else
                    {
                        // Names registered in the scalar member are read out of the shared
                        // instrument document, not from a document instance of their own.
                        InstrumentElement scalarElement = (InstrumentElement)diManager.GetScalarMember().GetInstsMap().Get(instQName);
                        if (scalarElement != null)
                        {
                            if (isLoggable)
                            {
                                M_logger.Log(Level.FINER, Errors.GetText("working-on-scalar", new object[] { instQName, instQName.GetLocalname() }));
                            }
                            XmlNode e = scalarElement.GetElement();
                            docArray.Append(GetScalarInstrument(docCtx.GetDocumentFinder(), instQName));
                        }
                        else
                        {
                            docArray.Append(GetInstruments(docCtx, instQName, diManager));
                        }
                        
                    }
                }
            }
            else if (finder == null)
            {
                M_logger.Log(Level.SEVERE, Errors.GetText("err-null-finder", new object[] { arg }));
            }
            else
            {
                M_logger.Log(Level.SEVERE, Errors.GetText("err-finder-not-context", new object[] { finder.GetType().FullName, arg }));
            }

            return docArray.AsNodeSet();
        }

        /// <summary>
        /// Returns the children of the top node's children in the member's document, or an empty
        /// array built on the context's finder when the manager has no member for the name.
        /// </summary>
        private NodeArray GetInstruments(Context docCtx, QName instQName, DocumentInstanceManager diManager)
        {
            DocumentInstanceMember docMember = diManager.GetMember(instQName);
            bool isLoggable = M_logger.IsLoggable(Level.FINER);
            if (isLoggable)
            {
                M_logger.Log(Level.FINER, Errors.GetText("get-dtmHandle", new object[] { instQName, instQName.GetLocalname()}));
            }
            if (docMember != null)
            {
                String instrDocName = instQName.GetFullname();
                bool foundViaGuess = false;
                // When the name's original form equals the local name of the instrument document,
                // the plain name becomes the context key, and an existing entry under it skips the
                // version check below.
                if (instQName.GetOriginalName().Equals(InstrumentConstants.INSTRUMENT_DOC_NAME.GetLocalname()))
                {
                    instrDocName = instQName.GetOriginalName();
                    foundViaGuess = true;
                }
                DocumentInstance di = docCtx.Get(instrDocName);
                // GetValue creates the context's version map on first use and is called outside
                // the lock; reads and writes of that map happen inside it.
                IJMap ctxVersion = M_docVersion.GetValue(docCtx, k => new JHashMap());

                // First request for this document in the context: the member's current instance is
                // added and its version recorded, e.g. version 3, so a later call that finds
                // version 4 re-adds it.
                if (di == null)
                {
                    lock (M_docVersion_Lock)
                    {
                        di = docMember.GetDocumentInstance();
                        docCtx.Add(instrDocName, di);
                        ctxVersion.Put(instQName, new JInteger(docMember.GetVersionNumber()));
                        if (isLoggable)
                        {
                            M_logger.Log(Level.FINER, Errors.GetText("add-to-context", new object[] { instrDocName }));
                        }
                    }
                }
                else
                {
                    if (!foundViaGuess)
                    {
                        lock (M_docVersion_Lock)
                        {
                            // A document that another path put into this context has no version
                            // recorded here yet, so it is reloaded too.
                            JInteger showCurrentVersion = (JInteger)ctxVersion.Get(instQName);
                            if (showCurrentVersion == null || docMember.GetVersionNumber() != showCurrentVersion.IntValue())
                            {
                                // A changed version replaces the context entry under the same
                                // name, and the new number is recorded in place of the old one.
                                di = docMember.GetDocumentInstance();
                                docCtx.Add(instrDocName, di);
                                ctxVersion.Remove(instQName);
                                ctxVersion.Put(instQName, new JInteger(docMember.GetVersionNumber()));
                                if (isLoggable)
                                {
                                    M_logger.Log(Level.FINER, Errors.GetText("readd-to-context", new object[] { instrDocName }));
                                }
                            }
                        }
                    }
                }
                // The lookup goes through the context's own finder by document name, so it sees an
                // instance added above.
                NodeArray instrDocNode = NodeArrayFactory.GetTopNode(docCtx.GetDocumentFinder(), instrDocName);
                NodeArray instrTopNode = instrDocNode.FindChildren();
                return instrTopNode.FindChildren();
            }
            else
            {
                return NodeArrayFactory.Create(docCtx.GetDocumentFinder());
            }
        }

        /// <summary>
        /// Walks from the instrument document's top node to its "instruments" children with no
        /// namespace, then to the children matching both the name's namespace and its local name.
        /// </summary>
        private NodeArray GetScalarInstrument(DocumentFinder finder, QName instQName)
        {
            NodeArray instrDocNode = NodeArrayFactory.GetTopNode(finder, InstrumentConstants.INSTRUMENT_DOC_NAME);
            NodeArray instsNode = instrDocNode.FindChildren(null,"instruments");
            return instsNode.FindChildren(instQName.GetNamespace(), instQName.GetLocalname()); 
        }
    }
}
