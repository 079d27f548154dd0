using System;
using System.Text;

using BrileRix.Awpx;
using BrileRix.Protocol;
using BrileRix.Framework.Util;
using BrileRix.Metadata;
using BrileRix.Xmlaccess;
using BrileRix.Metadata.Impl;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Products.Deved.Model.Log.Impl;
using BrileRix.Wsutility.WsClientFacade;
using OperationExtension = BrileRix.Wsutility.Wsdl.OperationExtension;


namespace BrileRix.Products.Deved.Model.Impl
{

	/// <summary> This object models an operation of a web service.
	/// </summary>
	[System.Serializable]
	public class KomOperationImpl : OperationImpl, KomOperation
    {
        /// <summary>
        /// Id is "serviceId&lt;sep&gt;name", unique within the container as long as operation names
        /// are unique per service.
        /// </summary>
        private String _id = null;

        private bool _hasSchemaErrors = false;

		private IJList _inputParts = null;
        private IJList _outputParts = null;
        private IJMap _faultPartMap = null;

        public KomOperationImpl (KomWebServiceImpl service,
									  String name, OperationExtension opExt,
									  IJList inputParts, IJList outputParts,
									  IJMap faultPartMap, bool hasSchemaErrors)
			: base(service, name, opExt)
		{
            // Resets fields first, so the assignments below take effect.
            _AP_Init();
			// For example, service id "d1|svc" and name "op" give "d1|svc|op", assuming
			// ID_SEPARATOR is "|".
			_id = service.GetId().ToString()+KomUtils.ID_SEPARATOR.ToString()+name;
        
			_inputParts = inputParts;
			_outputParts = outputParts;
			_faultPartMap = faultPartMap;
			_hasSchemaErrors = hasSchemaErrors;
		}

		public override String  GetId()
		{
			return _id;
		}
    
		public virtual OperationExtension GetWsdlOperationExtension()
		{
			return GetOperationExtension();
		}

		public virtual BrileRix.Wsutility.Wsclient.WSMessage SendMessage(BrileRix.Framework.Net.JUri address, String soapAction, DocumentInstance request)
		{
			// A fault comes with status 500 and is shown like any response.
			SOAPClient client = new SOAPClient(new BrileRix.Framework.Net.JUrl(address.ToString()), soapAction);
			HTTPSession session = new HTTPSession();
			BrileRix.Wsutility.Wsclient.WSMessage message = client.CreateMessage(session);
			message.SetContentNode(request.GetDOM().DocumentElement);
			return client.Call(session, message);
		}

		public virtual KomMetrics GetMetrics (int bufferId)
        {
			// A new metrics object on each call; the bufferId selects the bucket and nothing is
			// cached.
			KomMetricsImpl metrics = new KomMetricsImpl(this, bufferId);
			return metrics;
		}
    
		/// <summary> Get the parts of the input message.
		/// </summary>
		public virtual IJList GetInputMessageParts ()
		{
			return _inputParts;
		}

		/// <summary> Get the parts of the output message.
		/// </summary>
		public virtual IJList GetOutputMessageParts ()
		{
			return _outputParts;
		}

		/// <summary> Get the map of the fault message parts.
        /// </summary>
        public virtual IJMap GetFaultMessagePartMap()
		{
			return _faultPartMap;
		}

		/// <summary> Returns true if there schema validation completed with no errors
		/// in any of the schemas defined in the wsdl and including all
		/// imported schemas.
		/// </summary>
		public virtual bool IsSchemaValid()
		{
			return !_hasSchemaErrors;
		}

		/// <summary> Create a request for this operation's web service from the given
		/// document and its size.
		/// </summary>
		public override OmMessage CreateRequest (DocumentInstance di, long size)
		{
			// The request is built as a KomMessageImpl so it stays tied to this operation's
			// KomWebService.
			KomWebServiceImpl webService = (KomWebServiceImpl)GetWs();
			return new KomMessageImpl(webService, di, true, size);
		}
    
		public override String  ToString()
		{
			System.Text.StringBuilder buff = new System.Text.StringBuilder();
			BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buff, "Operation {"), "id=["), this._id);
			BrileRix.System_Mappings.StringBuilder.append(buff, "]}");
			return buff.ToString();
		}

        private void _AP_Init()
        {
            _id = null;
            _hasSchemaErrors = false;
            _inputParts = null;
            _outputParts = null;
            _faultPartMap = null;
        }
    }
}
