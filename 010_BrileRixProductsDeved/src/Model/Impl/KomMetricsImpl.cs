using BrileRix.Metadata.Impl;

namespace BrileRix.Products.Deved.Model.Impl
{
	/// <summary>
	/// Live metrics view. Samples are fetched from the deployment's agent on every GetSamples call
	/// and are never stored.
	/// </summary>
	[System.Serializable]
	public class KomMetricsImpl : KomMetrics
	{
        private int _bufferId;
		/// <summary>
		/// -1 marks a count not yet set, which tells it apart from a real zero.
		/// </summary>
		private int _faultCount = -1;
		private int _messageCount = -1;
    
		/// <summary> Constructor to call on web service (all operations combined)
		/// </summary>
		/// <param name="webService">web service
		/// </param>
		/// <param name="bufferId">buffer to search (hour, minute or second)
		/// </param>
		public KomMetricsImpl (KomWebServiceImpl webService, int bufferId)
		{
			// _AP_Init runs before the assignments, so the fields it resets to null do not
			// overwrite the constructor arguments.
			_AP_Init();
			_bufferId = bufferId;
			_webService = webService;
		}
		
		/// <summary> Constructor to call on operation within web service
		/// </summary>
		/// <param name="operation">operation
		/// </param>
		/// <param name="bufferId">buffer to search (hour, minute or second)
		/// </param>
		public KomMetricsImpl (KomOperationImpl operation, int bufferId)
		{
			_AP_Init();
			_bufferId = bufferId;
			_operation = operation;
			// The web service is derived from the operation, so GetSamples can always reach the
			// deployment's agent.
			_webService = (KomWebServiceImpl)operation.GetWebService();
		}
    
		/// <summary> Get metrics as xml string
		/// </summary>
		/// <param name="lastRequested">milliseconds bucket was last fetched (0 if first
		/// request)
		/// </param>
		/// <returns> metrics in xml format
		/// </returns>
		public virtual string GetSamples (long lastRequested)
        {
			KomDeploymentBase deployment = (KomDeploymentBase)_webService.GetDeployment();
			KomAgentImpl agent = deployment.GetAgent();
			string samples;
			// A null operation means whole-service metrics; otherwise the request is scoped to
			// this operation inside its service.
			if (_operation == null)
            {
				samples = agent.GetWebServiceMetrics(_webService.GetFullName(),
													 _bufferId, lastRequested);
			} 
            else 
            {
				samples = agent.GetOperationMetrics(_webService.GetFullName(),
													_operation.GetFullName(),
													_bufferId, lastRequested);
			}
			return(samples);
		}

		public virtual int GetFaultCount ()
		{
			return _faultCount;
		}

		public virtual void SetFaultCount (int faultCount)
		{
			_faultCount = faultCount;
		}

		public virtual int GetMessageCount ()
		{
			return _messageCount;
		}

		public virtual void SetMessageCount (int messageCount)
		{
			_messageCount = messageCount;
		}

		public virtual KomWebService GetWebService ()
		{
			return _webService;
		}

		public virtual KomOperation GetOperation ()
		{
			return _operation;
		}

		private KomWebServiceImpl _webService = null;
		private KomOperationImpl _operation = null;

        private void _AP_Init()
        {
            _faultCount = -1;
            _messageCount = -1;
            _webService = null;
            _operation = null;
        }
	}
}
