using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS {
    /// <summary>
    /// The context of one message exchange: the named documents the actions work on ("request",
    /// "response", "operationInformation", global and managed documents), the variables, the
    /// action status and faults, the attachments and the facilities' private slots.
    /// </summary>
    public abstract class Context {

        /// <summary>
        /// The status of the actions run so far: set by setActionStatus and by the error status
        /// that failing actions record.
        /// </summary>
        public class ActionStatus {
            public static readonly ActionStatus OK = new ActionStatus("ok");
            public static readonly ActionStatus WARNING = new ActionStatus("warning");
            public static readonly ActionStatus ERROR = new ActionStatus("error");

            private static readonly ActionStatus[] ALL = { OK, WARNING, ERROR };

            private readonly string Name;

            private ActionStatus(string name) {
                Name = name;
            }

            /// <summary>
            /// Finds a status by its name, ignoring surrounding space; an unknown name throws
            /// ArgumentException.
            /// </summary>
            public static ActionStatus GetInstance(string name) {
                string key = name == null ? null : name.Trim();
                foreach (ActionStatus status in ALL) {
                    if (status.Name.Equals(key)) {
                        return status;
                    }
                }
                throw new ArgumentException("Unknown action status \"" + name + "\"");
            }

            public override string ToString() {
                return Name;
            }
        }

        /// <summary>
        /// A slot a facility allocated once for its own per-message object.
        /// </summary>
        public class SlotIndex {
            internal readonly int Index;
            internal readonly string Name;
            internal readonly object Owner;

            internal SlotIndex(int index, string name, object owner) {
                Index = index;
                Name = name;
                Owner = owner;
            }

            public override string ToString() {
                return Name;
            }
        }

        private static readonly object SlotLock = new object();
        internal static int SlotCount = 0;

        public static SlotIndex AllocateSlot(string name, object owner) {
            lock (SlotLock) {
                return new SlotIndex(SlotCount++, name, owner);
            }
        }

        // documents
        public abstract DocumentInstance Add(string name, DocumentInstance doc);
        public abstract DocumentInstance Add(QName name, DocumentInstance doc);
        public abstract DocumentInstance Get(string name);
        public abstract DocumentInstance Get(QName name);
        public abstract XmlDocument GetDocument(string name);
        /// <summary>The DOM of the document of that name; null when the context holds none.</summary>
        public virtual XmlDocument GetDocument(QName name) {
            DocumentInstance doc = Get(name);
            return doc == null ? null : doc.GetDOM();
        }
        public abstract void Invalidate(string name);
        public abstract IJSet GetNames();
        public abstract DocumentFinder GetDocumentFinder();
        public abstract XmlDocument GetSnapshot();
        public abstract XmlNode GetMessageBody();
        public abstract XmlNode GetMessageHeader();

        // XPath and XSLT over the documents
        public abstract XPathObject Evaluate(XPathExpression expr);
        public abstract XPathObject Evaluate(XPathExpression expr, NamespaceResolver res);
        public abstract XmlElement Evaluate(XPathDestination dest);
        public abstract XmlNode ExpectNode(XPathExpression expr);
        public abstract string ExpectString(XPathExpression expr);
        public abstract byte[] TransformToBytes(XSLTTransformer transform, XmlNode node);
        public abstract VariableScopeManager GetScopeManager();

        // configuration and messages
        public abstract AgentConfig GetConfig();
        public abstract void SetConfig(AgentConfig config);
        public abstract OpInfo GetOpInfo();
        public abstract RequestMessage GetRequestMessage();
        public abstract ResponseMessage GetResponseMessage();
        public abstract Attachments GetRequestAttachments();
        public abstract void SetRequestAttachments(Attachments attachments);
        public abstract Attachments GetResponseAttachments();
        public abstract void SetResponseAttachments(Attachments attachments);
        public abstract object GetSlot(SlotIndex slot);
        public abstract void PutSlot(SlotIndex slot, object value);

        // status and faults
        public abstract ActionStatus GetOverallStatus();
        public abstract XmlNode GetActionStatusFaults();
        public abstract void SetErrorStatus(Action action, XmlNode fault);
        public abstract void SetErrorStatus(Action action, string faultCode, Exception exc, string message, params object[] args);
        public abstract Action.Result SetProcessingFault(Action action, string faultCode, Exception exc, string message, params object[] args);
        public abstract Action.Result SetProcessingFault(Action action, string faultCode, string faultString, string actor, object detail);

        public virtual Action.Result SetProcessingFault(string faultCode, string message) {
            return SetProcessingFault(null, faultCode, (Exception) null, message);
        }
        public abstract DocumentInstance BuildFault(string faultCode, Exception exc, string message, params object[] args);
    }
}
