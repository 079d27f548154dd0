using System;
using System.Text;

using BrileRix.Awpx;
using BrileRix.Protocol;
using BrileRix.Util;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Products.Deved.Model.Log.Impl;
using Port = BrileRix.Wsutility.Wsdl.Port;

namespace BrileRix.Products.Deved.Model.Impl
{
	[System.Serializable]
	public class KomWebServiceImpl:WebServiceImpl, KomWebService
	{

		// true if service is being monitored
        private bool _managed = false;

		// deployment that "owns" this web service
		private KomDeploymentBase _deployment = null;

		// log
        private KomLogImpl _log = null;
    
		// schemas<string, string> keyed by namespace with value being the URL to access the schema
		//
		private IJMap _schemas = null;

		// true if one or more schemas failed validation
		private bool _hasSchemaErrors = false;

		protected internal string _id=null;

		private OmAgent Agent;
        
		/// <summary>
		/// The full name is "relUrl/wsdlName", or just wsdlName when relUrl is null. The id is
		/// built from that full name.
		/// </summary>
		public KomWebServiceImpl (KomDeploymentBase d, string relUrl, string wsdlName,
									   string port, string wsdl, IJMap schemas,
									   Port wsdlPort, bool hasSchemaErrors)
			: base(relUrl!=null ? relUrl+"/"+wsdlName : wsdlName, wsdl, port, wsdlPort)
		{
            _AP_Init();
			_deployment = d;
			_id = d.GetId().ToString()+KomUtils.ID_SEPARATOR.ToString()+this.GetFullName();
			_log = new KomLogImpl(this);
			_schemas = new JHashMap();
			_hasSchemaErrors = hasSchemaErrors;
			// Schemas are copied only if validation passed and a map was supplied; otherwise the
			// map stays empty.
			if (!(hasSchemaErrors || schemas == null))
            {
				_schemas.PutAll(schemas);
			}
			// Asks the agent for the monitored state, so the deployment's agent must already be
			// set before construction.
			GetManagedStatus();
		}
		/// <summary>
		/// Constructor for models read from a file. The managed flag comes from the caller and the
		/// agent is not queried. The port name is the service name plus "Port".
		/// </summary>
		public KomWebServiceImpl (KomDeploymentBase d, string name, string wsdl, bool isManaged)
			: base(name, wsdl, name.ToString()+"Port", null)
        {
            _AP_Init();
			_deployment = d;
			_id = d.GetId().ToString()+KomUtils.ID_SEPARATOR.ToString()+name;
			_log = new KomLogImpl(this);
			_managed = isManaged;
			_schemas = new JHashMap();
		}

		public virtual KomDeployment GetDeployment()
		{
			return _deployment;
		}

        public virtual KomLog GetLog()
		{
			return _log;
		}
    
		/// <summary> test to see if this service is managed.
		/// </summary>
		/// <returns> returns true if this service is managed
		/// </returns>
		public virtual bool IsManaged()
		{
			return _managed;
		}

		/// <summary> Manages or unmanages a service.
		/// </summary>
		/// <param name="managed">true if service is to be managed.
		/// </param>
		public virtual void SetManaged(bool managed)
        {
			// Managing a service first activates its deployment. Unmanaging never deactivates it.
			if (managed && !_deployment.IsActive())
            {
				_deployment.SetActive(true);
			}

			// No agent call, log update or event when the state does not change.
			if (managed == this.IsManaged()) 
				return;
			
			// managed to unmanaged or unmanaged to managed
			_managed = _deployment.GetAgent().SetManaged(this.GetFullName(), managed);

			try
            {
				if (_log == null) {
					_log = new KomLogImpl(this);
				}
				_log.DetermineLogLevel();
			}
			catch (Exception ex) 
            {
				String msg = ex.ToString();
				if (ex is ExceptionWithCause) {
					if (((ExceptionWithCause)ex).InnerException != null)
						msg = ((ExceptionWithCause)ex).InnerException.ToString();
				}
				// Any failure to set the log level is rethrown as KomActivationException, using
				// the inner cause's text when there is one. _managed has already changed by this
				// point.
				Exception ex2 = new KomActivationException(
									"Failed to determine log level ["+this.GetFullName()+"] -- "+msg);
				throw ex2;
			}
			KomContainerBase container = (KomContainerBase)KomContainerFactory.GetContainer();
			// Event 1 is raised only after the state and log level are both updated.
			container.RaiseEvent(1, this);
		}

		/// <summary> set whether this service is managed or not from the Agent.
		/// </summary>
		private void GetManagedStatus()
        {
			// From Server
			_managed = _deployment.GetAgent().GetManaged(this.GetFullName());
		}

		// Get individual metrics
		public virtual KomMetrics GetMetrics (int bufferId)
        {
			KomMetricsImpl metrics = new KomMetricsImpl(this, bufferId);
			return metrics;
		}

		public virtual KomOperation GetKomOperation (String name)
        {
			// IIS containers store operation names in lower case, so lookups are lowered the same
			// way. AddOperation must use the same rule.
			String lname = (KomContainerFactory.IsIISContainer() ? name.ToLower() : name);
			KomOperation op = (KomOperation) GetOperation(lname);
			return op;
		}

		public virtual void AddOperation (KomOperationImpl op)
        {
			String opname = op.GetFullName();
			String lname = (KomContainerFactory.IsIISContainer() ? opname.ToLower() : opname);
			AddOperation(lname, op);
		}

		public virtual IJMap GetSchemas()
        {
			return _schemas;
		}

		public virtual bool IsSchemaValid()
		{
			return !_hasSchemaErrors;
		}

		/// <summary> Get the name of the log for the given web service's local name. The name will
		/// be of the form "ap:&lt;wsName&gt;TrafficLog".
		/// </summary>
		/// <param name="wsName">the name of the web service
		/// </param>
		/// <returns> the name of the web service's log
		/// </returns>
		public static  string GetLogName (string wsName)
		{
			// For example, wsName "Orders" gives "ap:OrdersTrafficLog".
			return "ap:"+wsName+"TrafficLog";
		}
    
		public override string ToString()
		{
			System.Text.StringBuilder buff = new System.Text.StringBuilder();
			BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buff, "WebService {"), "id=["), this._id), "] wsdl=["),
				GetWsdlUrl()), "] managed=").Append(BrileRix.Framework.Lang.StringSupport.ValueOf(_managed)), "}");
			return buff.ToString();
		}

		override public String  GetId()
		{
			return _id;
		}

		public virtual OmAgent GetAgent ()
		{
			return Agent;
		}

		public virtual void SetAgent (OmAgent agent)
        {
			Agent = agent;
		}

        /// <summary>
        /// Resets fields before the constructor assigns them.
        /// </summary>
        private void _AP_Init()
        {
            _deployment = null;
            _log = null;
            _schemas = new JHashMap();
            _hasSchemaErrors = false;
        }
    }
}
