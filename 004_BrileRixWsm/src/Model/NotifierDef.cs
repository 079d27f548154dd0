/*
 * Defines an agent whose definition adds an email server and an email sender to the base agent.
 * Init reads both from attributes of the agent's XML element, and PopulateDocument writes them
 * back under the same attribute names.
 */
namespace BrileRix.Wsm.Model {
    
    using System;
    using System.Xml;
    using BrileRix.Xmlaccess.Xml;
    using BrileRix.Framework.Util;
    
    [Serializable()]
    public class NotifierDef : AgentDef, Validatable {
        
        private string MEmailServer;
        
        private string MEmailSender;
        
		public static string NOTIFIER_NAME = "notifier";
        
        public NotifierDef() {
        }
        
        public NotifierDef(string name, string url) : 
                base(name, url) {
        }
        
        public override void Init(System.Xml.XmlElement agentElem) {
            base.Init(agentElem);
            string sender = DOM.GetAttr(agentElem, null, "emailsender");
            string server = DOM.GetAttr(agentElem, null, "emailserver");
            // Init always calls SetInvisibleToUser(true), whatever the element contains.
            SetInvisibleToUser(true);
            SetEmailSender(sender);
            SetEmailServer(server);
        }
        
        public virtual string GetEmailServer() {
            return MEmailServer;
        }
        
        public virtual void SetEmailServer(string server) {
            MEmailServer = server;
        }
        
        public virtual string GetEmailSender() {
            return MEmailSender;
        }
        
        public virtual void SetEmailSender(string sender) {
            MEmailSender = sender;
        }
        
        /// <summary>
        /// Validate leaves errors untouched, so neither the server nor the sender is checked here.
        /// </summary>
        public override void Validate(ExceptionManager model, IJCollection errors) {
        }
        
        public override System.Xml.XmlElement PopulateDocument(XmlDocument doc, XmlNode parent, string nsPrefix, string ns) {

            // The base element is built first so that the two email attributes can be added to it;
            // the prefix and namespace arguments are passed only to the base call.
            XmlElement result = base.PopulateDocument(doc, parent, nsPrefix, ns);

            System_Mappings.Xml_Mappings.XmlElement.setAttribute(result, "emailserver", MEmailServer);
            System_Mappings.Xml_Mappings.XmlElement.setAttribute(result, "emailsender", MEmailSender);

            return result;
        }
    }
}
