using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.Security.PIP.Default
{
    /// <summary>Executor for the standard isUserInRole function when used within the 
    ///  Portal Builder.
    /// 
    /// @version 3.1
    ///
    ///
    /// </summary>
    public class IsUserInRoleUIExec : FunctionExecutor
    {
        public virtual XPathObject Execute(XPathObject[] objects, DocumentFinder finder)
        {
            /* In the Portal Builder, a query is executed in order to
             * popoulate a list of Input elements that allow a user to
             * edit the values of the instances of a Master.  Some of
             * the choices may or may not exist depending on the data
             * context and the expression used in the Input element's
             * choices attribute.  If a choice set is set to be a peer of
             * the item, its group is presented; otherwise, the actual
             * items are shown.
             * 
             * When the choice set is a collaboration binding using
             * an expression based on user roles, the item selected
             * is used by the Portal to derive the surrogate instance.
             * The Portal Runtime then executes a query with a new data
             * context.  Since the Portal Builder is active here instead,
             * it is not as important to refine the choices beyond what
             * will save on execution time since the user may select any
             * of the choices.  If the roles are not determined to be valid
             * once the user selects a choice within the Portal Builder,
             * the Portal Runtime will evaluate the query.  If the user
             * is not associated with any of the roles, nothing will show
             * up at runtime.  Thus we simply no-op this processing while
             * in the Portal Builder.
             */
            bool ret = true;
            // Always true, whatever the role argument. Filtering by role is left to the later
            // runtime query.
            return XPathObjectFactory.Create(ret);
        }
    }
}
