/*
 * Declares an operation outcome: a status code and error info, plus settable SOAP fault code,
 * reason and detail, and an IsSOAPFault flag.
 */
using System;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Security.PRP
{
    public interface PRPStatus
    {

        int GetStatus();
        String GetErrorInfo();
        void SetFaultCode(QName s);
        void SetFaultReason(String s);
        void SetFaultDetail(String s);
        QName GetFaultCode();
        String GetFaultReason();
        String GetFaultDetail();
        bool IsSOAPFault();

    }
}
