/*
 * Placeholder web service that stands in until its registration is initialized. Most queries
 * return empty lists, nulls or fixed flags, and the management style depends only on the managed
 * flag. Initialize, under the backplane's configuration lock, first checks that the given
 * configuration is still the current one. It then initializes the registration and, once that
 * reports initialized, builds the runtime web service from it. A failed registration
 * initialization is remembered, so later attempts stop early.
 */
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System;
using System.Xml.Schema;

namespace BrileRix.AgentNS.BackplaneNS
{
    internal class UninitializedWebService : WebService
    {
        private QName M_qname;
        private bool M_managed;
        private bool M_enabled;
        /// <summary>
        /// Set once registration initialization fails and never cleared here, so DoInitialize
        /// returns false from then on.
        /// </summary>
        private bool M_configErrors;

        private WebServiceRegistration M_registration;

        internal UninitializedWebService(QName wsName, WebServiceRegistration reg, bool managed,
            bool enabled)
        {
            this.M_qname = wsName;
            this.M_managed = managed;
            this.M_registration = reg;
            this.M_enabled = enabled;
        }

        public virtual QName GetQName()
        {
            return M_qname;
        }

        public virtual string GetName()
        {
            return M_qname.GetLocalname();
        }

        public virtual bool IsCore()
        {
            return false;
        }

        public virtual IJCollection GetOperations()
        {
            // A new empty list is returned on each call.
            return new JArrayList();
        }

        public virtual OperationExtension GetOperation(string name)
        {
            return null;
        }

        public virtual Port GetPort()
        {
            return null;
        }

        public virtual bool IsManagement()
        {
            return false;
        }

        public virtual bool IsManagementEnabled()
        {
            return M_enabled;
        }

        public virtual bool IsSendable()
        {
            return true;
        }

        public virtual bool IsManaged()
        {
            return M_managed;
        }

        public virtual int GetManagementStyle()
        {
            // Only two styles come out: registered when unmanaged, proxied when managed.
            if (!IsManaged()) return WebService_Constants.MGMT_STYLE_REGISTERED;
            else return WebService_Constants.MGMT_STYLE_PROXIED;
        }

        public virtual string GetManagementStyleText()
        {
            // The style value indexes the MGMT_STYLES array directly.
            return WebService_Constants.MGMT_STYLES[GetManagementStyle()];
        }

        public virtual bool HasManagedEndpoint()
        {
            // Since only the registered or proxied style can come back here, this is true exactly
            // when the service is managed.
            switch (GetManagementStyle())
            {
                case WebService_Constants.MGMT_STYLE_SYNTHETIC:
                case WebService_Constants.MGMT_STYLE_EMBEDDED:
                case WebService_Constants.MGMT_STYLE_PROXIED:
                    return true;
                default:
                    return false;
            }
        }

        public virtual bool HasUnmanagedEndpoint()
        {
            int style = GetManagementStyle();
            // Both possible styles satisfy this test, so every instance reports true.
            return style == WebService_Constants.MGMT_STYLE_REGISTERED || style == WebService_Constants.MGMT_STYLE_PROXIED;
        }
		
        public virtual bool IsManagementPassive()
        {	
            return false;
        }
		
        public virtual bool IsEmbedded(AgentConfig conf)
        {	
            // Embedded means managed inside an in-server agent.
            return (M_managed && conf.GetBackplane().GetAgentType() == AgentType.IN_SERVER);
        }

        public virtual bool IsSynthetic(AgentConfig conf)
        {	
            return false;
        }

        public virtual bool IsExternal(AgentConfig conf)
        {	
            // External means unmanaged, or running in a proxy agent. A managed service in a proxy
            // is therefore external and not embedded.
            return (!M_managed || conf.GetBackplane().GetAgentType() == AgentType.PROXY);
        }
		
        public virtual bool IsInitialized()
        {	
            return false;
        }

        public virtual bool Initialize(AgentConfig conf, Digester errorList)
        {	
            Backplane backplane = conf.GetBackplane();
            System.Object syncTarget = backplane.GetConfigurationLock();
            // Holding the configuration lock keeps the configuration from being replaced between
            // the check below and the build.
            lock (syncTarget)
            {	
                AgentConfig cfg = backplane.GetConfig();
                // Reference comparison: a configuration that has since been replaced gets false
                // without touching the registration.
                if (conf != cfg)
                {	
                    //Not our config any more!
                    return false;
                }
                if (DoInitialize(conf, errorList))
                {	
                    return true;
                }
                return false;
            }
        }

        private bool DoInitialize(AgentConfig conf, Digester errorList)
        {	
            if (M_registration == null || M_configErrors)
            {	
                // no registration or already determined to have errors
                return false;
            }
            // Only an explicit initialization failure sets the error flag. A registration that
            // does not fail but is not yet initialized returns false without the flag, so a later
            // call can try again.
            if (!M_registration.Initialize(errorList, null))
            {
                M_configErrors = true;
                return false;
            }
            if (M_registration.IsInitialized())
            {	
                // The runtime service is built from the registration using the configuration cast
                // to AgentConfigStandard.
                M_registration.BuildRuntimeWebService((AgentConfigStandard) conf, null, null, true);
                return true;
            }
            return false;
        }

        public virtual bool HasConfigErrors()
        {	
            return M_configErrors;
        }

        public virtual WSEndpoint CreateDirectEndpoint(OperationExtension opExt)
        {	
            return null;
        }

        public virtual WSEndpoint CreateTargetEndpoint(OperationExtension opExt)
        {	
            return null;
        }

        public virtual AuthenticationReference GetDefaultAuthnReference()
        {	
            return null;
        }
    }
}
