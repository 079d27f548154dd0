/*
 * Handler contract: Notify turns XML arguments into an Action.Result; GetErrorList returns the
 * handler's errors.
 */
using System;
using System.Xml;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.AgentNS.ActionNS
{
	public interface MessageHandler {
		Action.Result Notify(XmlNode arguments);
        ErrorList GetErrorList();
    }
}
