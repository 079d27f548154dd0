/*
 * Carries the record of one logged exchange as plain fields set once by a constructor. Only the
 * properties map can be changed later, and GetId reads from it when no id was given. The short
 * constructor sets the times, the response type and both messages, and leaves the service and
 * operation names, id, fault code, username and client address null. The long constructor chains
 * to it and then fills those in.
 */
using System;
using BrileRix.Framework.Util;

namespace BrileRix.Metadata.Impl
{
    /// <summary>
    /// A logged exchange of an operation: the service and operation names, its id and times, the
    /// response type and fault code, who sent it, its properties, and the request and response.
    /// </summary>
    [Serializable]
    public class OmExchangeImpl : OmExchange
    {
        private string MServiceName;
        private string MOperationName;
        private string MId;
        private long MExchangeTime;
        private long MElapsedTime;
        private int MResponseType;
        private string MFaultCode;
        private string MUsername;
        private string MClientAddress;
        private OmMessage MRequest;
        private OmMessage MResponse;
        /// <summary>
        /// Null until SetProperties is called; the map passed in is kept by reference.
        /// </summary>
        private JHashMap MProperties;

        public OmExchangeImpl(long exchangeTime, long elapsedTime, int responseType, OmMessage request, OmMessage response)
        {
            MExchangeTime = exchangeTime;
            MElapsedTime = elapsedTime;
            MResponseType = responseType;
            MRequest = request;
            MResponse = response;
        }

        public OmExchangeImpl(string serviceName, string operationName, string id, long exchangeTime, long elapsedTime,
            int responseType, string faultCode, string username, string clientAddress, OmMessage request, OmMessage response)
            : this(exchangeTime, elapsedTime, responseType, request, response)
        {
            MServiceName = serviceName;
            MOperationName = operationName;
            MId = id;
            MFaultCode = faultCode;
            MUsername = username;
            MClientAddress = clientAddress;
        }

        /// <summary>
        /// Example: built with a null id and properties holding "id" set to "42", this returns
        /// "42". A given id always wins over the map, and with neither it returns null. The stored
        /// value must be a string or the cast throws.
        /// </summary>
        public virtual string GetId() { return (MId == null && MProperties != null) ? (string) MProperties.Get("id") : MId; }
        public virtual string GetServiceName() { return MServiceName; }
        public virtual string GetOperationName() { return MOperationName; }
        public virtual long GetExchangeTime() { return MExchangeTime; }
        public virtual long GetElapsedTime() { return MElapsedTime; }
        public virtual int GetResponseType() { return MResponseType; }
        public virtual string GetFaultCode() { return MFaultCode; }
        public virtual string GetUsername() { return MUsername; }
        public virtual string GetClientAddress() { return MClientAddress; }
        public virtual OmMessage GetRequest() { return MRequest; }
        public virtual OmMessage GetResponse() { return MResponse; }
        public virtual JHashMap GetProperties() { return MProperties; }
        public virtual void SetProperties(JHashMap properties) { MProperties = properties; }
    }
}
