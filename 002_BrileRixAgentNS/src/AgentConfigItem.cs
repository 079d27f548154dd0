using System.Xml;

namespace BrileRix.AgentNS {
    /// <summary>
    /// Base of the objects a configuration pass builds (actions, phases, log destinations and
    /// handlers, transforms, selectors): it keeps the configuration it was built
    /// for. Items built from code with a null configuration are bound later by BaseConfigure.
    /// </summary>
    public abstract class AgentConfigItem {
        private AgentConfig Config;

        public AgentConfigItem() {
        }

        public AgentConfigItem(AgentConfig conf) {
            Config = conf;
        }

        public AgentConfigItem(AgentConfig conf, XmlNode root) {
            Config = conf;
        }

        /// <summary>
        /// Binds the item to the configuration being read.
        /// </summary>
        protected internal virtual void BaseConfigure(AgentConfig conf, XmlNode root) {
            Config = conf;
        }

        public virtual AgentConfig GetConfig() {
            return Config;
        }

        public virtual object Clone() {
            return MemberwiseClone();
        }
    }
}
