using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.DataStore;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Security.PRP.Util;

namespace BrileRix.Security.PRP.Transport
{
	using Common = BrileRix.Security.PRP.Util.Common;
    /// <summary> The API to create and manipulate the Request element of an PRP
    /// Transport dataModel. A wrapper view of the DOM tree for Request message.
    /// 
    /// This interface maps to a virtual request element of an PRPTransport.
    /// An XML node is used to create instances of this interface.  The idea is that
    /// this wrapper uses the getter and setter methods to update the underlining XML
    /// node with the separate information of every tag element.
    /// 
    /// </summary>
    /// <seealso cref="PRPWrapper">
    /// </seealso>
    /// <seealso cref="PRPRequest">
    /// </seealso>
    public class PRPRequestWrapper : PRPWrapper, PRPRequest, ErrorNotifier
    {
        /// <summary> Constructs an empty wrapper with the root element tag name correct.
        /// The version is left to the caller to decide.
        /// </summary>
        /// <seealso cref="SetVersion">
        /// </seealso>
        public PRPRequestWrapper()
        {
            XmlDocument doc = null;
            try
            {
                // Parses the fixed NEW_REQUEST text, so the root is always ap:request with the
                // namespace bound.
                doc = DocumentInstanceFactory.Create(NEW_REQUEST, false).GetDOM();
            }
            catch (System.Exception)
            {
                // The parse exception is replaced, and its message and stack are not carried over.
                throw new System.SystemException("Failed to create an empty new request document");
            }
            SetNode(doc.DocumentElement);
        }

      /// <summary> Creates a wrapper instance from an XmlNode instance</summary>
      /// <param name="n">
      /// </param>
      /// <throws>  IllegalArgumentException if the node object given is not
      /// rooted in the form of the expected request message.
      /// </throws>
      public PRPRequestWrapper(XmlNode n): base(n)
      {
        // A whole document is accepted and narrowed to its root element before the name check.
        if (n is XmlDocument)
        {
          SetNode(((XmlDocument) n).DocumentElement);
        }
        // Compares the qualified name, so the root must use the "ap" prefix exactly. Any other
        // prefix fails even if it maps to the same namespace.
        if (!Node.Name.Equals(REQUEST))
          {
            throw new ArgumentException("document is not rooted by " + REQUEST + ": " + Node.Name);
          }
      }

        /// <summary> Gets the version of the PRP Request.
        /// The message version is kept in the following format:
        /// 
        /// <version>[messagePayload version int].[message internal version int]</version>
        /// 
        /// The internal message version is used to keep track of modification to the actual dataModel message.
        /// 
        /// </summary>
        /// <returns> version
        /// </returns>
        public virtual System.String GetVersion()
        {
            return Common.GetPathValue(Node, VERSION, "http://namespace.brilerix.com/amf");
        }

        /// <summary> Sets the version of the PRP Request.
        /// 
        /// </summary>
        /// <param name="version">the version
        /// </param>
        public virtual void SetVersion(System.String version)
        {
            Common.SetPathValue(Node, VERSION, version, "http://namespace.brilerix.com/amf");
        }

        /// <summary> Sets the write access privilege according to the
        /// boolean value given.
        /// 
        /// If the value is true, the PRP wrapper changes the XML node
        /// such that an element tag 'writeAccess' is present.
        /// 
        /// </summary>
        /// <param name="write">whether this message has write access
        /// </param>
        public virtual void SetWriteAccess(System.Boolean write)
        {
            // False leaves an existing ap:writeAccess in place. Through this method the flag can
            // only be switched on.
            if (write)
            {
                Common.SetPathValue(Node, WRITE_ACCESS, "", "http://namespace.brilerix.com/amf");
            }
        }

        /// <summary> Sets the read access privilege according to the
        /// boolean value given.
        /// 
        /// If the value is true, the PRP wrapper changes the XML node
        /// such that an element tag 'readAccess' is present.
        /// 
        /// </summary>
        /// <param name="read">whether this message has read access
        /// </param>
        public virtual void SetReadAccess(System.Boolean read)
        {
            // Same rule as SetWriteAccess: false never removes an existing ap:readAccess.
            if (read)
            {
                Common.SetPathValue(Node, READ_ACCESS, "", "http://namespace.brilerix.com/amf");
            }
        }

      /// <summary> Whether this message object has write access.
      /// The wrapper checks if the XML node has the element 'writeAccess'.
      /// 
      /// </summary>
      /// <returns> a boolean value indicating whether it has write access.
      /// </returns>
      public virtual System.Boolean HasWriteAccess()
      {
        // Only the presence of the element counts; its content is ignored.
        return Common.HasPath(Node, WRITE_ACCESS, "http://namespace.brilerix.com/amf");
      }

      public virtual System.Boolean HasReadAccess()
      {
        return Common.HasPath(Node, READ_ACCESS, "http://namespace.brilerix.com/amf");
      }

      /// <summary> Returns an iterator on the message elements of the wrapped XML node,
      /// each one given as a PRPMessageWrapper.
      /// 
      /// A sub-level iterator is then obtained to differentiate each operation and its
      /// own PRPElement.
      /// 
      /// </summary>
      /// <returns> an iterator on a set of operations and their PRPElement.
      /// </returns>
      /// <seealso cref="IJIterator">
      /// </seealso>
      public virtual IJIterator GetMessages()
      {
        // Each ap:message child is exposed as a PRPMessageWrapper built over that node.
        return new IteratorWrapper(Node, MESSAGE, typeof(PRPMessageWrapper));
      }

      /// <summary> Adds a new operation and its PRPElement given a PRPMessage object.
      /// The wrapper creates a new node and inserts it into the XML node/document it currently
      /// wraps.  It creates a new PRPMessageWrapper with the new inserted XML node.
      /// 
      /// </summary>
      /// <returns> the PRP Message object constructed from the XML node updated.
      /// </returns>
      /// <seealso cref="PRPMessage">
      /// </seealso>
      public virtual PRPMessage AddMessage()
      {
        // Appends a new ap:message on every call, unlike the SetPathNode calls that reuse one
        // child.
        XmlNode node = Common.AddPathNode(Node, MESSAGE, "http://namespace.brilerix.com/amf");
        return new PRPMessageWrapper(node);
      }

      /// <summary> Whether the request has been completed. </summary>
      public virtual System.Boolean HasCompleted()
      {
        IJIterator it = GetMessages();
        while (it.HasNext())
        {
          PRPMessage msg = (PRPMessage) it.Next();
          PRPResponse resp;
          // A null entry makes the request incomplete instead of being skipped.
          if (msg != null)
          {
            resp = msg.GetResponse();
            // A null response is not treated as incomplete here, unlike in PRPRequestImpl.
            if (resp != null && !resp.HasCompleted())
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        // An error reason makes the request incomplete even when every response has completed.
        if (Common.HasPath(Node, ERROR + "/" + REASON, "http://namespace.brilerix.com/amf"))
        {
          return false;
        }
        return true;
      }

        /// <summary> Sets the error reason in the request message.
        /// The wrapper inserts an element with the name 'error/reason' if there isn't one
        /// already.
        /// </summary>
        /// <param name="reason">the error reason.
        /// </param>
        public virtual void SetError(System.String reason)
        {
            Common.SetPathValue(Node, ERROR + "/" + REASON, reason, "http://namespace.brilerix.com/amf");
        }

        public virtual System.String GetError()
        {
            return Common.GetPathValue(Node, ERROR + "/" + REASON, "http://namespace.brilerix.com/amf") ?? "";
        }

        public virtual void SetErrorInfo(System.String info)
        {
            Common.SetPathValue(Node, ERROR + "/" + INFO, info, "http://namespace.brilerix.com/amf");
        }

        public virtual System.String GetErrorInfo()
        {
            return Common.GetPathValue(Node, ERROR + "/" + INFO, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Sets the fault code, localized string and detail. </summary>
        public virtual void  SetError(QName code, System.String @string, System.String detail)
        {
            // Fault fields live only on this wrapper object. They are not written to the XML, so a
            // new wrapper over the same node loses them.
            this.FaultCode = code;
            this.FaultReason = @string;
            this.FaultDetail = detail;
        }
        
        /// <summary> Returns true if an error is a SOAP fault. </summary>
        public virtual System.Boolean  IsSOAPFault()
        {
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
            SetError(Support.ToString(reason) + ": " + Support.ToString(e == null ? "" : e.Message));
        }
        private static System.String NEW_REQUEST;
        private QName FaultCode;
        private System.String FaultReason;
        private System.String FaultDetail;
        
    static PRPRequestWrapper()
    {
            NEW_REQUEST = "<" + REQUEST + " xmlns:" + "ap" + "=\"" + "http://namespace.brilerix.com/amf" + "\"" + "/>";
    }

  }
}
