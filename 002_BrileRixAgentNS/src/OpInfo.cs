using System;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS {
    ///<summary>
    /// Description of an operation.
    /// </summary>
    ///<since>3.3</since>
    public class OpInfo {
        /// <summary>
        /// The qname of the service that contains this operation
        /// </summary>
        private QName WsName;
        /// <summary>
        /// The operation name
        /// </summary>
        private String OpName;
        /// <summary>
        /// Whether or not this is a one way message
        /// </summary>
        private bool Oneway;

        /// <summary>
        /// The parameterless constructor leaves the QName and operation name null and the op
        /// two-way, so GetWebServiceName throws until SetWebServiceQName is called.
        /// </summary>
        public OpInfo() {}
        /// <summary>
        /// Stores the arguments as given with no null checks; a null wsName is accepted here but
        /// makes GetWebServiceName throw later.
        /// </summary>
        public OpInfo(QName wsName, String opName, bool oneWay) {
            this.WsName = wsName;
            this.OpName = opName;
            this.Oneway = oneWay;
        }
        /// <summary>
        /// Gets the webservice's QName defined in the Xml Document.
        /// </summary>
        ///<since>3.3</since>
        public virtual QName GetWebServiceQName() { return WsName; }
        /// <summary>
        /// Gets the webservice's name.
        /// </summary>
        ///<since>3.3</since>
        public virtual String GetWebServiceName() { return WsName.GetLocalname(); }
        /// <summary>
        /// Sets the webservice's QName defined in the Xml Document.
        /// </summary>
        ///<since>3.3</since>
        public virtual void SetWebServiceQName(QName wsName) { this.WsName = wsName; }
        /// <summary>
        /// Gets the operation's name.
        /// </summary>
        ///<since>3.3</since>
        public virtual String GetOperationName() { return OpName; }
        /// <summary>
        /// Sets the operation's name.
        /// </summary>
        ///<since>3.3</since>
        public virtual void SetOperationName(String opName) { this.OpName = opName; }
        /// <summary>
        /// Returns whether or not this is a one way op.
        /// </summary>
        ///<since>3.3</since>
        public virtual bool IsOneWay() { return Oneway; }
        /// <summary>
        /// Sets the one way status of this op.
        /// </summary>
        ///<since>3.3</since>
        public virtual void SetOneWay(bool oneway) { this.Oneway = oneway; }
    } //:~class OpInfo
} //:~namespace BrileRix.AgentNS
