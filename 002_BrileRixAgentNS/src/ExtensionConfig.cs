/*
 * Named, versioned extension hooks for a new AgentConfig. StartConfigSteps and EndConfigSteps
 * bracket the steps, and each ConfigStep has a read stage given an XML document and a process
 * stage. The run ends with ConfigurationComplete or ConfigurationAbort.
 */
using System.Xml;

namespace BrileRix.AgentNS
{
	public interface ExtensionConfig {
		string GetName();
		string GetVersion();

        void StartConfigSteps (AgentConfig newConf);
        void EndConfigSteps (AgentConfig newConf);

        void ConfigReadStep (AgentConfig newConf, XmlNode configDoc, ConfigStep step);
		void ConfigProcessStep (AgentConfig newConf, ConfigStep step);
		void ConfigurationComplete (AgentConfig newConf);
		void ConfigurationAbort (AgentConfig newConf);
	}
}
