using System;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.DataStore;
using BrileRix.Logging;
using BrileRix.Xmlaccess;

namespace BrileRix.Security.PRP.Transport
{
    /// <summary> The module that implements the PRPMessage interface. This module converts
    /// to/from an PRP Transport XML document.
    /// 
    /// </summary>
    /// <seealso cref="PRPMessage">
    /// </seealso>
    /// <seealso cref="PRPMessageWrapper">
    /// </seealso>
    public class PRPMessageImpl : PRPMessage
    {
        /// <summary> Constructs an empty operation and the reference to a
        /// PRPElement.
        /// </summary>
        public PRPMessageImpl() { }

        /// <summary> Constructs an PRPMessageImpl by copying an existing PRPMessage.</summary>
        /// <param name="msg">a PRPMessage
        /// </param>
        public PRPMessageImpl(PRPMessage msg):this()
        {
            // The element is copied into a new PRPElementImpl. The response is not copied and
            // starts empty.
            SetOperation(msg.GetOperation());
            SetElement(new PRPElementImpl(msg.GetElement()));
        }

        /// <summary> Gets the operation.
        /// 
        /// </summary>
        /// <returns> the operation
        /// </returns>
        public virtual System.String GetOperation()
        {
            return Operation;
        }

        /// <summary> Sets the operation.
        /// 
        /// </summary>
        /// <param name="operation">the operation
        /// </param>
        public virtual void SetOperation(System.String operation)
        {
            this.Operation = operation;
        }

        /// <summary> Gets the PRPElement.
        /// 
        /// </summary>
        /// <returns> the PRPElement.
        /// </returns>
        /// <seealso cref="PRPElement">
        /// </seealso>
        public virtual PRPElement GetElement()
        {
            // With no element set, an empty one is created and stored, so this never returns null.
            if (Element == null)
                return NewElement();
            return Element;
        }
        
        /// <summary> Adds a new PRPElement and returns the reference.
        /// If there exists a previously define PRPElement,
        /// the PRPElement will be replaced.  This method is basically called by
        /// the client, not the controller.
        /// 
        /// </summary>
        /// <returns> the PRPElementImpl.
        /// </returns>
        /// <seealso cref="PRPElementImpl">
        /// </seealso>
        public virtual PRPElement NewElement()
        {
            // Replaces any existing element. The old one is no longer reachable from this message.
            Element = new PRPElementImpl();
            return Element;
        }

        /// <summary> Sets the PRPElement of this message. If there exists a previously
        /// defined element, it is replaced by the argument element.
        /// This method is called by the PRP client.
        /// 
        /// </summary>
        /// <param name="element">the element to reference to
        /// </param>
        /// <returns> the element now referenced by this message.
        /// </returns>
        public virtual PRPElement SetElement(PRPElement element)
        {
            Element = element;
            return Element;
        }
        
        /// <summary> Gets the response in reply.
        /// 
        /// </summary>
        /// <returns> the response.
        /// </returns>
        /// <seealso cref="PRPResponse">
        /// </seealso>
        public virtual PRPResponse GetResponse()
        {
            // Lazily creates the response, so this never returns null and a read leaves a response
            // behind.
            if (Response == null)
                NewResponse();
            return Response;
        }
        
        /// <summary> Adds a new PRPResponse and returns the reference.
        /// If there exists a previously define PRPResponse,
        /// the PRPResponse will be replaced.
        /// 
        /// </summary>
        /// <returns> the empty PRPResponseImpl
        /// </returns>
        /// <seealso cref="PRPResponseImpl">
        /// </seealso>
        public virtual PRPResponse NewResponse()
        {
            Response = new PRPResponseImpl();
            return Response;
        }
        private System.String Operation;
        private PRPElement Element;
        private PRPResponse Response;
    }
}
