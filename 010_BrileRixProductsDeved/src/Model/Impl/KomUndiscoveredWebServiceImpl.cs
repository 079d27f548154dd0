/*
 * Describes a web service that is known only by its name and WSDL URL within a deployment. Its id
 * is the deployment id, the shared separator and the service name, and its full name is the name
 * alone.
 */
using System;
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Model.Impl
{
    [System.Serializable]
    public class KomUndiscoveredWebServiceImpl : KomUndiscoveredObjectImpl, KomUndiscoveredWebService
    {
        private KomDeploymentBase _deployment = null;
        private String _wsdlUrl = null;

        public KomUndiscoveredWebServiceImpl(KomDeploymentBase deployment, String name, String wsdlUrl)
            : base(deployment.GetId() + KomUtils.ID_SEPARATOR + name, name)
        {
            // _AP_Init clears the deployment and the URL, so it has to run before they are
            // assigned here.
            _AP_Init();
            _wsdlUrl = wsdlUrl;
            _deployment = deployment;
        }

        public virtual KomDeployment GetDeployment()
        {
            return _deployment;
        }

        public virtual String GetWsdlUrl()
        {
            return _wsdlUrl;
        }

        private void _AP_Init()
        {
            _deployment = null;
            _wsdlUrl = null;
        }
    }
}
