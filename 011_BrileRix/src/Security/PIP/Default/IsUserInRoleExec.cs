/*
 * Evaluates isUserInRole by asking the UserRoleProvider given at construction whether the user of
 * the current Context holds the role, and wraps the answer as a boolean XPath result. When no
 * Context can be found, the result stays false.
 */
using BrileRix.AgentNS;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.Security.PIP.Default
{
    /// <summary>Executor for the standard isUserInRole function for security within
    /// BrileRix
    /// 
    /// @version 3.1
    ///
    /// </summary>
    public class IsUserInRoleExec : FunctionExecutor
    {
        private const string PACKAGE_NAME = "com.brilerix.security.pip.j2ee";

        // class name should not include full package name
        private const string CLASS_LOCAL = "IsUserInRoleExec";

        private static readonly string CLASS_NAME = PACKAGE_NAME + "." + CLASS_LOCAL;
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        // User role provider
        private UserRoleProvider UserRoleProvider;

        public IsUserInRoleExec(UserRoleProvider urp)
        {
            _AP_Init();
            UserRoleProvider = urp;
        }

        public virtual XPathObject Execute(XPathObject[] objects, DocumentFinder finder)
        {
            var ret = false;
            string role;
            // Two arguments with a non-null second one take the role from the second, so ("x",
            // "admin") checks "admin"; in every other case the first argument is used.
            if (objects.Length == 2 && (object)objects[1] != null)
            {
                role = objects[1].AsString();
            }
            else
            {
                role = objects[0].AsString();
            }

            // The provider needs a Context, so a null finder, or an owner of any other type, skips
            // the check and returns false.
            if ((object)finder != null && finder.GetOwner() is Context)
            {
                // Locking on the executor lets only one provider call at a time run through this
                // instance.
                lock (this)
                {
                    var ctx = (Context)finder.GetOwner();
                    ret = UserRoleProvider.IsUserInRole(ctx, role);
                }
            }

            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Log(Level.FINE, "isUserInRole() for role " + Support.ToString(role) + ": " + Support.ToString(ret));
            }

            return XPathObjectFactory.Create(ret);
        }


        private void _AP_Init()
        {
            UserRoleProvider = null;
        }
    }
}
