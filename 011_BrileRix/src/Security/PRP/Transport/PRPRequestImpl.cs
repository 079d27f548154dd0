using System;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.DataStore;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Security.PRP.Transport
{
    /// <summary> The module that implements the PRPRequest interface. This module converts
    /// to/from an PRP Transport XML document.
    /// 
    /// </summary>
    /// <seealso cref="PRPRequest">
    /// </seealso>
    /// <seealso cref="PRPRequestWrapper">
    /// </seealso>
    public class PRPRequestImpl:PRPRequest, ErrorNotifier
    {
        /// <summary> Constructs an empty element.</summary>
        public PRPRequestImpl() 
        {
            // Starts with no messages, so HasCompleted is true until a message is added.
            Messages = new JArrayList();
        }

        /// <summary> Constructs an PRPRequestImpl by copying an existing PRPRequest.</summary>
        /// <param name="req">the request to copy
        /// </param>
        public PRPRequestImpl(PRPRequest req):this()
        {
            // Only the version and the messages are copied. Access flags, error text and fault
            // fields stay at their defaults.
            Version = req.GetVersion();
            IJIterator it = req.GetMessages();
            while (it.HasNext())
            {
                // Each message is deep-copied, so later changes to the source request do not reach
                // this one.
                Messages.Add(new PRPMessageImpl((PRPMessage) it.Next()));
            }
        }

        /// <summary> Gets the version of the PRP Request.
        /// 
        /// </summary>
        /// <returns> version
        /// </returns>
        public virtual System.String GetVersion()
        {
            return Version;
        }

        /// <summary> Sets the version of the PRP Request.
        /// 
        /// </summary>
        /// <param name="version">the version
        /// </param>
        public virtual void SetVersion(System.String version)
        {
            this.Version = version;
        }

        /// <summary> Sets the write access permission according to the boolean value
        /// given.
        /// 
        /// </summary>
        /// <param name="write">whether this message has write acces
        /// </param>
        public virtual void SetWriteAccess(System.Boolean write)
        {
            WriteAccess = write;
        }

        public virtual void SetReadAccess(System.Boolean read)
        {
            ReadAccess = read;
        }

        /// <summary> Whether this message object has write access.
        /// 
        /// </summary>
        /// <returns> a boolean value indicating whether it has write access
        /// </returns>
        public virtual System.Boolean HasWriteAccess()
        {
            return WriteAccess;
        }

        public virtual System.Boolean HasReadAccess()
        {
            return ReadAccess;
        }

        /// <summary> Returns an iterator on a set of operations and their PRPElement.
        /// A sub-level iterator is then obtained to differentiate each
        /// operation and its own PRPElement.
        /// 
        /// </summary>
        /// <returns> an iterator on a set of operations and their PRPElement.
        /// </returns>
        /// <seealso cref="IJIterator">
        /// </seealso>
        public virtual IJIterator GetMessages()
        {
            return Messages.Iterator();
        }

        /// <summary> Adds a new operation and its PRPElement.</summary>
        /// <returns> the.PRPMessage
        /// </returns>
        /// <seealso cref="PRPMessage">
        /// </seealso>
        public virtual PRPMessage AddMessage()
        {
            PRPMessage msg = new PRPMessageImpl();
            Messages.Add(msg);
            return msg;
        }

        /// <summary> Whether the "whole" message has completed the request operation(s).</summary>
        /// <returns> true if the operation(s) has completed,
        /// false, otherwise.
        /// </returns>
        public virtual System.Boolean HasCompleted()
        {
            // Starts true, so a request with no messages counts as completed.
            System.Boolean completed = true;
            for (int x = 0; x < Messages.Size(); x++)
            {
                PRPMessage msg = (PRPMessage) Messages.Get(x);
                // GetResponse creates a response if none exists. A message without a response then
                // reads as not completed, since Done defaults to false.
                PRPResponse resp = msg.GetResponse();
                completed = completed && resp.HasCompleted();
            }
            return completed;
        }

        /// <summary>
        /// The reason is stored only. It does not affect HasCompleted or IsSOAPFault.
        /// </summary>
        public virtual void SetError(System.String reason)
        {
            Reason = reason;
        }

        public virtual System.String GetError()
        {
            return Reason ?? "";
        }

        public virtual void SetErrorInfo(System.String info)
        {
            Info = info;
        }

        public virtual System.String GetErrorInfo()
        {
            return Info;
        }
        
        /// <summary> Sets the fault code, localized string and detail. </summary>
        public virtual void  SetError(QName code, System.String @string, System.String detail)
        {
            this.FaultCode = code;
            this.FaultReason = @string;
            this.FaultDetail = detail;
        }
        
        /// <summary> Returns true if an error is a SOAP fault. </summary>
        public virtual System.Boolean  IsSOAPFault()
        {
            // Only the three-argument SetError sets FaultCode. A plain reason never makes this a
            // SOAP fault.
            return !(FaultCode == null);
        }
        
        /// <summary> Returns the fault code. </summary>
        public virtual QName  GetFaultCode()
        {
            return FaultCode;
        }

        /// <summary> Returns the fault reason. </summary>
        public virtual System.String GetFaultReason()
        {
          return FaultReason;
        }

        /// <summary> Returns the fault detail. This isn't really expected to be used
        /// except for logging purposes and for assertions in tests.
        /// </summary>
        public virtual System.String GetFaultDetail()
        {
            return FaultDetail;
        }

        /// <summary> Handle exceptions by setting the request error. </summary>
        public virtual void NotifyError(System.String reason, System.Exception e)
        {
            // A null exception still yields text, for example "reason: " with nothing after the
            // colon.
            SetError(Support.ToString(reason) + ": " + Support.ToString(e == null ? "" : e.Message));
        }
        
        private System.String Version;
        private System.String Reason;
        private System.String Info;
        private System.Boolean WriteAccess;
        private System.Boolean ReadAccess;
        private JArrayList Messages;
        private QName FaultCode;
        private System.String FaultReason;
        private System.String FaultDetail;
    }
}
