namespace BrileRix.AgentNS {
    /// <summary>
    /// Constants of the agent's management protocol.
    /// </summary>
    public class Agent_Protocol {
        /// <summary>The namespace of the agent's configuration schema and management messages.</summary>
        public const string SCHEMA_URI = "http://namespace.brilerix.com/amf";
    }
}
