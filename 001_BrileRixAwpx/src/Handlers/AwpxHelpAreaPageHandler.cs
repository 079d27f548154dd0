/*
 * Serves the help area. A close parameter clears the remembered help id and returns no forward.
 * Otherwise an id parameter selects the module's help page, and a missing or empty result falls
 * back to the module's default help page. Which help is shown is kept in a session attribute that
 * the static helpers read or remove.
 */
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Handlers
{
    public class AwpxHelpAreaPageHandler : AwpxPageHandler
    {
        public const string HANDLER_NAME = "AwpxHelpAreaPageHandler.awpx";

        private const string ATTRIBUTE_HELP_ID_DISPLAYED = "AwpxHelpAreaHelpIdDisplayed";

        public override AwpxForward OnEnter()
        {
            AwpxRequestContext requestContext;
            string page;
            string id;
            string close;

            requestContext = GetRequestContext();

            page = null;

            // Only the presence of close matters; its value, even an empty one, is ignored.
            close = requestContext.GetRawParameter("close");
            if (null != close)
            {
                SetDisplayedHelp(null);
                return null;
            }

            id = requestContext.GetRawParameter("id");
            if (null != id)
            {
                page = GetModule().GetHelpString(id, requestContext);
                SetDisplayedHelp(id);
            }

            // Covers both a missing id and an id with no help text. In the second case the id
            // stored just before is overwritten with helpArea_defaultPage.
            if (null == page || page.Length == 0)
            {
                page = GetModule().GetDefaultHelpPage(requestContext);
                SetDisplayedHelp("helpArea_defaultPage");
            }
            return CreateForwardToPage(GetModule().GetId(), page, false);
        }

        private void SetDisplayedHelp(string helpId)
        {
            if (null == helpId)
            {
                GetRequestContext().RemoveSessionAttribute(ATTRIBUTE_HELP_ID_DISPLAYED);
            }
            else
            {
                GetRequestContext().SetSessionAttribute(ATTRIBUTE_HELP_ID_DISPLAYED, helpId);
            }
        }

        public static void UnsetDisplayedHelp(AwpxRequestContext requestContext)
        {
            requestContext.RemoveSessionAttribute(ATTRIBUTE_HELP_ID_DISPLAYED);
        }

        public static string GetDisplayedHelp(AwpxRequestContext requestContext)
        {
            return (string)requestContext.GetSessionAttribute(ATTRIBUTE_HELP_ID_DISPLAYED);
        }

        public AwpxHelpAreaPageHandler()
        {
        }
    }
}
