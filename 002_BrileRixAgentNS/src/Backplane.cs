/*
 * Agent hub contract. It exposes facilities and modules, by name or as collections, along with the
 * MessagingSystem, the agent type, the current AgentConfig and the base URL. It also serves
 * configuration work: it bumps a serial number, hands out a lock object, registers configuration
 * node names by namespace and tag, and adds and orders subphases within a Phase.
 */
using System;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS
{
    public interface Backplane
    {
        IJCollection GetFacilities();

        Facility GetFacility (String name);

        IJCollection GetModules();

        Module GetModule (String name);

        long BumpConfigSerialNumber();

        MessagingSystem GetMessagingSystem();

        AgentType GetAgentType();

        void AddSubphase (Phase phase, QName name);

        void OrderSubphases (Phase phase, QName before, QName after);

        void RegisterConfigurationNode (String @namespace, String tagname, String targetNS);

        AgentConfig GetConfig();

        Object GetConfigurationLock();

        String GetBaseURL();

        Boolean EnforcesActionRules();
    }
}
