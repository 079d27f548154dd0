/*
 * Host container contract extending ModmanContainer. It provides log and persistent directories, a
 * Log sink for LogRecord, and named document get and put, the latter taking a DocumentInstance or
 * a raw XmlNode. It also supplies the agent type, module and configuration-loader URLs, and the
 * PersistentStorage.
 */
using System.Xml;
using BrileRix.AgentNS.BackplaneNS.Intrinsics;
using BrileRix.AgentNS.Storage;
using BrileRix.Framework.Net;
using BrileRix.Modman;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;

namespace BrileRix.AgentNS.BackplaneNS
{
	public interface Container : ModmanContainer {
		string GetLogDirectory();
		string GetPersistentDirectory();

		void Log(LogRecord rec);

		DocumentInstance GetDocument(string name);
		void PutDocument(string name, DocumentInstance doc);
        	void PutDocument(string name, XmlNode doc);

        AgentType GetAgentType();

		JUrl GetAllModules();
		void AboutToReadWSDL(string wsdlURL);
		JUrl GetConfigurationLoader();

        PersistentStorage GetPersistentStorage();
	}
}
