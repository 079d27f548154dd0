using System;
using BrileRix.DataStore;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Security.PRP.Transport
{
    /// <summary> It defines the errors that the PRP can return. Separates the error of the
    /// "controller" from the error of the "processor".
    /// 
    /// It may be extended to have constant dataModel errors, for consistent with
    /// external applications using catch-error methods.
    /// </summary>
    public class PRPErrors
    {

        /// <summary> The error type of the "controller"</summary>
        public static int ERRTYPE_CONTROLLER = 0;

        /// <summary> The error type of the "processor"</summary>
        public static int ERRTYPE_PROCESSOR = 1;

        /// <summary>
        /// Indexed by ERRTYPE_CONTROLLER (0) and ERRTYPE_PROCESSOR (1). Its length also sizes the
        /// per-type error arrays in PRPResponseImpl, so adding a type means adding a string here.
        /// </summary>
        public static System.String[] ERRTYPE_STRING = new System.String[]{"controller", "processor"};
    }
}
