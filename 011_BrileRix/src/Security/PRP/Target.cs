/*
 * Declares a cloneable policy target made of a web service name, an operation name and an integer
 * phase, settable together or one by one, with IsDefined and HasPhase checks and links to its
 * Policy and group name.
 */
using System;
using BrileRix.Security.PRP.Util;

namespace BrileRix.Security.PRP
{
    public interface Target : CheckReader, ICloneable
    {
        void    SetTarget           (String wsName, String opName, int phase);
        void    SetWebServiceName   (String name);
        void    SetOperationName    (String name);
        void    SetPhase            (int phase);

        String  GetWebServiceName   ();
        String  GetOperationName    ();
        int     GetPhase            ();

        bool    IsDefined();
        bool    HasPhase            (int phase);

        Policy  GetPolicy();

        String  GetGroupName();

        String  GetAsString();

        String  ValueOf();
    }
}
