/*
 * Base for configuration objects that can carry a message event statement. ConfigureMessageEvent
 * runs an XPath over an element, builds a MessageEventStmt from the first match, and passes it to
 * the subclass through ApplyMsgEvt. The other virtual members give defaults that subclasses can
 * override: no operation check, patterns applied to unnamed operations, and not a template.
 */
using System;
using System.Xml;

using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Utils;

using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Framework.Text;

using BrileRix.Wsutility;
using BrileRix.Wsutility.Wsdl;

using BrileRix.Util;
using BrileRix.Util.Text;

using BrileRix.DOM;
using BrileRix.Framework.Util;

namespace BrileRix.AgentNS.BackplaneNS
{
    internal abstract class MessageEventObject
    {
        private static readonly string CLASS_NAME = "com.brilerix.agent.backplane"
				+ ".MessageEventObject";
	private static readonly TextManager M_txtMgr = Package.Errors;

	internal MessageEventObject()
	{
	}

        public abstract QName GetName();

        internal abstract IJMap GetNameToOpMap();

        protected internal abstract void ApplyMsgEvt(MessageEventStmt msgEvt);

	internal virtual void CheckOperation(AgentConfig conf,
					     MessageEventOperation	op,
					     XmlNode			atNode)
	{
	    // default implementation is no-op
	}

	internal virtual bool ApplyPatternsToUnnamedOps()
	{
	    return true;
	}

	internal virtual void ConfigureMessageEvent(WebServiceConfigurator	wsConfig,
	                                            AgentConfig			conf,
						    XmlNode				elm)
	{
		// A null iterator means nothing is applied and no error is raised.
		NodeIterator	iter
			= XMLUtil.GetNodeIterator(elm,
					      WebServiceConfigurator.OP_EVT_XPATH);
		if (iter != null)
		{
    		XmlNode node = iter.NextNode();
    		if (node != null)
    		{
    		    MessageEventStmt msgEvt
    			= new MessageEventStmt(wsConfig, this, conf, node);
    		    ApplyMsgEvt(msgEvt);
    		}
    
    		// Only the second match is reported, as "multiple-msg-evt" with the current namespace
    		// as its argument; any further matches are not read.
    		if ((node = iter.NextNode()) != null)
    		{
    		    conf.ReportError(AgentConfig_Constants.ERROR,
    				     node,
    				     null,
    				     MessageEventObject.M_txtMgr,
    				     "multiple-msg-evt",
    				     new Object[] 
    				     { 
    				         conf.GetCurrentNS()
    				     });
    		}
		}
	}

	internal virtual bool IsTemplate()
	{
	    return false;
	}
    }
}
