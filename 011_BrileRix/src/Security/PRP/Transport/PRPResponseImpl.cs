using System;
using BrileRix.DataStore;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Security.PRP.Util;

namespace BrileRix.Security.PRP.Transport
{
	using Common = BrileRix.Security.PRP.Util.Common;
    /// <summary> The module that implements the PRPResponse interface. This module converts
    /// to/from an PRP Transport XML document.
    /// 
    /// </summary>
    /// <seealso cref="PRPResponse">
    /// </seealso>
    /// <seealso cref="PRPResponseWrapper">
    /// </seealso>
    public class PRPResponseImpl:PRPResponse, ErrorNotifier
    {
        /// <summary> Constructs an empty PRPResponseImpl.</summary>
        public PRPResponseImpl() 
        {
            Elements = new JArrayList();
            // Both arrays have one slot per PRPErrors.ERRTYPE_STRING entry, so valid error types
            // are 0 and 1. Any other index throws IndexOutOfRangeException.
            Reason = new System.String[PRPErrors.ERRTYPE_STRING.Length];
            Info = new System.String[PRPErrors.ERRTYPE_STRING.Length];
        }

        /// <summary> Returns an iterator on a set of PRPElements located in this response.
        /// 
        /// </summary>
        /// <returns> an iterator of a set of PRPElements.
        /// </returns>
        public virtual IJIterator GetElements()
        {
            return Elements.Iterator();
        }

        /// <summary>
        /// Adds a new PRPElement in the response message.
        /// 
        /// </summary>
        /// <returns> the undefined PRPElement to fill in
        /// </returns>
        /// <seealso cref="PRPElement">
        /// </seealso>
        /// <seealso cref="PRPElementImpl">
        /// </seealso>
        public virtual PRPElement AddElement()
        {
            PRPElement pe = new PRPElementImpl();
            Elements.Add(pe);
            return pe;
        }
        
        /// <summary> Adds a new PRPElement in the response message given a
        /// PRPElement. It is valid in this direction only; the
        /// client cannot use this method.
        /// 
        /// </summary>
        /// <param name="element">the PRPElement.
        /// </param>
        /// <returns> the PRPElement.
        /// </returns>
        public virtual PRPElement AddElement(PRPElement element)
        {
            // The element is stored by reference, not copied.
            Elements.Add(element);
            return element;
        }

        /// <summary> Sets the error encountered while processing the PRP request.</summary>
        /// <param name="type">the type of error.
        /// </param>
        /// <param name="reason">the error reason.
        /// </param>
        /// <seealso cref="PRPErrors.ERRTYPE_CONTROLLER">
        /// </seealso>
        /// <seealso cref="PRPErrors.ERRTYPE_PROCESSOR">
        /// </seealso>
        public virtual void SetError(int type, System.String reason)
        {
            // Overwrites any earlier reason of the same type.
            Reason[type] = reason;
        }

        /// <summary> Gets the error of the specified type.
        /// 
        /// </summary>
        /// <param name="type">the error type.
        /// </param>
        /// <returns> the error reason.
        /// </returns>
        /// <seealso cref="PRPErrors.ERRTYPE_CONTROLLER">
        /// </seealso>
        /// <seealso cref="PRPErrors.ERRTYPE_PROCESSOR">
        /// </seealso>
        public virtual System.String GetError(int type)
        {
            return Reason[type];
        }

        /// <summary> Sets the error information encountered while processing the PRP
        /// request.
        /// 
        /// </summary>
        /// <param name="type">the type of error.
        /// </param>
        /// <param name="info">the error information.
        /// </param>
        /// <seealso cref="PRPErrors.ERRTYPE_CONTROLLER">
        /// </seealso>
        /// <seealso cref="PRPErrors.ERRTYPE_PROCESSOR">
        /// </seealso>
        public virtual void SetErrorInfo(int type, System.String info)
        {
            Info[type] = info;
        }

        /// <summary> Gets the error information of the specified type.
        /// 
        /// </summary>
        /// <param name="type">the error type.
        /// </param>
        /// <returns> the error information.
        /// </returns>
        /// <seealso cref="PRPErrors.ERRTYPE_CONTROLLER">
        /// </seealso>
        /// <seealso cref="PRPErrors.ERRTYPE_PROCESSOR">
        /// </seealso>
        public virtual System.String GetErrorInfo(int type)
        {
            return Info[type];
        }

        /// <summary> Sets whether the "single" message has completed the particular
        /// request operation.
        /// 
        /// </summary>
        /// <param name="value">if yes, the value should be true; false otherwise.
        /// </param>
        public virtual void Completed(System.Boolean value)
        {
            Done = value;
        }

        /// <summary> Whether the response has an error.</summary>
        /// <returns> true if there is a reason; false otherwise.
        /// </returns>
        public virtual System.Boolean HasError()
        {
            // Only the reasons count. Error info alone does not make HasError true.
            return Common.IsStringDefined(GetError(PRPErrors.ERRTYPE_CONTROLLER))
                ||  Common.IsStringDefined(GetError(PRPErrors.ERRTYPE_PROCESSOR));
        }

        /// <summary> Whether the "single" message has completed the request operation.</summary>
        /// <returns> true if the operation has completed,
        /// false, otherwise.
        /// </returns>
        public virtual System.Boolean HasCompleted()
        {
            return Done;
        }

        /// <summary> Handle exceptions by setting the response error. </summary>
        public virtual void NotifyError(System.String reason, System.Exception e)
        {
            // Exceptions are always recorded as controller errors, replacing any earlier
            // controller reason.
            SetError(PRPErrors.ERRTYPE_CONTROLLER, Support.ToString(reason) + ": " + Support.ToString(e == null?"":e.Message));
        }

        private JArrayList Elements;
        private System.String[] Reason;
        private System.String[] Info;
        /// <summary>
        /// Defaults to false until Completed(true) is called.
        /// </summary>
        private System.Boolean Done;
    }
}
