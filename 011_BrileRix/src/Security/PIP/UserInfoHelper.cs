/*
 * Answers who the current user is and whether they hold a role, both read from the context's
 * userInformation document. WhoAmI takes the trimmed text of the userIdentity child, in the amf
 * namespace, under that document's root element. IsUserInRole builds a call to the ap:isUserInRole
 * XPath function over the userRoles path and evaluates it against the context. The ap prefix is
 * bound in a shared static namespace map.
 */
using System.Text;
using System.Xml;

using BrileRix.AgentNS;

using BrileRix.Xmlaccess.Xml;

using BrileRix.Framework.Lang;

using XPathUtils = BrileRix.Xmlaccess.Utils.XPathUtils;

using BrileRix.Xmlaccess;

using BrileRix.Logging;

using BrileRix.Util.Text;

namespace BrileRix.Security.PIP
{
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
    public class UserInfoHelper
    {
        internal const string USER_INFO_DOC_NAME = "userInformation";
        internal const string USER_IDENTITY_TAG = "userIdentity";
        private const string XP_USER_IN_ROLE_START = "ap:isUserInRole(document::userInformation/userInformation/userRoles, ";
        private const string XP_USER_IN_ROLE_END = ")";
        private static readonly string CLASS_NAME = "com.brilerix.security.pip" + ".UserInfoHelper";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
        private static TextManager Errors = Package.Errors;
        public static NamespaceMap AP_NAMESPACE_MAP = new NamespaceMap();

        /// <summary>
        /// The map is filled once here, before any member runs, so every expression built below can
        /// resolve the ap prefix.
        /// </summary>
        static UserInfoHelper()
        {
            AP_NAMESPACE_MAP.Add("ap", "http://namespace.brilerix.com/amf");
        }

        private UserInfoHelper()
        {
        }

        public static string WhoAmI(Context ctx)
        {
            XmlDocument userInfo = ctx.GetDocument(USER_INFO_DOC_NAME);
            XmlElement identity = DOM.GetChildElement(userInfo.DocumentElement, "http://namespace.brilerix.com/amf", USER_IDENTITY_TAG);
            return DOM.GetTrimmedText(identity);
        }

        public static bool IsUserInRole(Context ctx, string roleName)
        {
            XPathExpression expression = null;
            bool inRole = false;
            try
            {
                StringBuilder xpath = new StringBuilder();
                xpath.Append(XP_USER_IN_ROLE_START);
                // The role name is added through AppendQuotedString rather than raw, so it becomes
                // a single quoted XPath argument after the userRoles path.
                XPathUtils.AppendQuotedString(xpath, roleName);
                xpath.Append(XP_USER_IN_ROLE_END);
                expression = XPathExpressionFactory.Create(xpath.ToString(), AP_NAMESPACE_MAP);
                inRole = ctx.Evaluate(expression, AP_NAMESPACE_MAP).AsBoolean();
            }
            catch (System.Xml.Xsl.XsltException e)
            {
                // Only XsltException is caught: it is logged at WARNING with the expression and
                // role, and the method answers false; other exceptions reach the caller.
                string message = Errors.GetText("userinrole-xpath-error", new object[] { expression, e, roleName });
                Logger.Log(Level.WARNING, message);
                ThrowableSupport.printStackTraceToConsole(e);
            }
            return inRole;
        }
    }
}
