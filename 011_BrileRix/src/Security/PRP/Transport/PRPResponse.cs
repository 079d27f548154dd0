/*
 * Declares a response, also an ErrorNotifier, that collects PRPElements and keeps error text and
 * error info per integer type, alongside completion and error flags.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.DataStore;

namespace BrileRix.Security.PRP.Transport
{
    public interface PRPResponse : ErrorNotifier
    {
        IJIterator  GetElements();

        PRPElement  AddElement(PRPElement element);
        PRPElement  AddElement();

        void        SetError(int type, String reason);
        String      GetError(int type);

        void        SetErrorInfo(int type, String info);
        String      GetErrorInfo(int type);

        void        Completed(bool value);
        bool        HasError();
        bool        HasCompleted();
    }
}
