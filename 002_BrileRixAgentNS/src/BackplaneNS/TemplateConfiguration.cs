/*
 * Message-event object for a template in the configuration's current namespace, named with the
 * wildcard local name "*". It keeps the message event statement applied to it for later retrieval,
 * reports itself as a template, and does not apply patterns to unnamed operations. Its
 * name-to-operation map is a single static map shared by every instance.
 */
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.BackplaneNS
{	
    internal class TemplateConfiguration : MessageEventObject
    {	
        private static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".TemplateConfiguration";
        private static readonly TextManager TxtMgr = Package.Errors;
        /// <summary>
        /// Static, so all templates share this one map.
        /// </summary>
        private static readonly JHashMap M_map = new JHashMap();

        private MessageEventStmt M_msgEvt;
        private string M_owningNS;
        private QName M_qname;
        public TemplateConfiguration(AgentConfig newConf)
        {
            // The namespace is captured at construction. Later namespace changes on the
            // configuration do not alter this object's name.
            M_owningNS = newConf.GetCurrentNS();
            M_qname = new QName(M_owningNS, "*");
        }

        public override QName GetName()
        {	
            return M_qname;
        }

        internal override IJMap GetNameToOpMap()
        {	
            return M_map;
        }

        internal override void CheckOperation(AgentConfig conf, MessageEventOperation
             op, System.Xml.XmlNode atNode)
        {	
            // The branch is empty, so no operation, pattern or named, is rejected here.
            if (!op.IsPattern())
            {	
                /* Template doesn't care about others */
            }
        }

        internal override bool ApplyPatternsToUnnamedOps()
        {	
            return false;
        }

        internal override bool IsTemplate()
        {	
            return true;
        }

        protected internal override void ApplyMsgEvt(MessageEventStmt msgEvt)
        {
            this.M_msgEvt = msgEvt;
        }
		
        internal virtual MessageEventStmt GetMessageEventStmt()
        {	
            return M_msgEvt;
        }
    }
}
