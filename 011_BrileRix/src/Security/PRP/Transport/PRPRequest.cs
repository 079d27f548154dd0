using System;
using BrileRix.Framework.Util;
using BrileRix.DataStore;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Security.PRP.Transport
{
    /*
     * interface PRPRequest
     * ====================
     * Main interface that represents PRP Request message in PRPMessageBundle,
     * used by controllers
     *
     * Holds: 
     *      PRPRequestHeader
     *      PRPRequestEnvVars
     *      PRPRequestMessages
     *
     *
     */
    public interface PRPRequest : ErrorNotifier
    {
        /// <summary>
        /// Protocol version of the request.
        /// </summary>
        String      GetVersion();
        void        SetVersion(String version);

        /// <summary>
        /// Read and write flags choose the access a work unit is opened with.
        /// </summary>
        void        SetWriteAccess(bool write);
        bool        HasWriteAccess();

        void        SetReadAccess(bool read);
        bool        HasReadAccess();

        /// <summary>
        /// Iterates over the messages added to this request.
        /// </summary>
        IJIterator  GetMessages();

        PRPMessage  AddMessage ();

       /*
        * HasCompleted
        * ============
        * Returns true if PRPMessageBundle code has been executed
        */
        bool        HasCompleted();

       /*
        * GetError
        * =============
        * Should return the last error message set by SetError
        *
        * Returns empty string if no errors has been set
        */
        void        SetError(String reason);
        /// <summary>
        /// Returns an empty string when no error has been set.
        /// </summary>
        String      GetError();

        void        SetErrorInfo(String info);
        String      GetErrorInfo();           

        /// <summary>
        /// Records a SOAP fault; IsSOAPFault then reports it.
        /// </summary>
        void SetError (QName code, String @string, String detail);
        bool IsSOAPFault();

        QName GetFaultCode();
        String GetFaultReason();
        String GetFaultDetail();
    }
}
