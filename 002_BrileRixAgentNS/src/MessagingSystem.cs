/*
 * Extends MessageService. It binds Actions to operation names, optionally flagged
 * runWithoutConfig, runs a collection of actions on a Context with a Logger, and builds a Context
 * from a configuration, an event code, a request document and an OpInfo.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Xmlaccess.Utils;
using BrileRix.AgentNS.ActionNS;
using BrileRix.Logging;
using BrileRix.Xmlaccess;

namespace BrileRix.AgentNS
{
	public interface MessagingSystem : MessageService
	{
		void RegisterMessageHandler (String operationName, Action action);

		void RegisterMessageHandler (String operationName, Action action, Boolean runWithoutConfig);

		void ProcessActions (Context ctx, IJCollection actions, Logger logger);

        Context BuildContext (AgentConfig config,
                              int @event,
                              DocumentInstance request,
                              OpInfo operationInformation);
	}
}
