/*
 * Describes the isUserInRole function: its name, description, namespace URI, argument count and
 * return type code; IsUserInRoleExec does the evaluation.
 */
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.Security.PIP.Default
{
    /// <summary>Descriptor for the standard isUserInRole function for security within
    /// BrileRix
    /// 
    /// @version 3.1
    ///
    /// </summary>
    public class IsUserInRoleDesc : FunctionDescriptor
    {
        private const string FUNCTION_NAME = "isUserInRole";
        private const string FUNCTION_DESC = "Returns a boolean indicating whether the authenticated user is included in the specified logical role.";

        public virtual string GetName()
        {
            return FUNCTION_NAME;
        }
        public virtual string GetDescription()
        {
            return FUNCTION_DESC;
        }
        /// <summary>
        /// With GetMaxArgs this allows one or two arguments; IsUserInRoleExec reads the role from
        /// the second argument when it is present and not null, otherwise from the first.
        /// </summary>
        public virtual int GetMinArgs()
        {
            return 1;
        }
        public virtual int GetMaxArgs()
        {
            return 2;
        }
        public virtual bool CurrentNodeIsDefaultArg()
        {
            return false;
        }

        public virtual string GetURI()
        {
            return "http://namespace.brilerix.com/amf";
        }

        public virtual int GetReturnType()
        {
            return 1;
        }
    }
}
