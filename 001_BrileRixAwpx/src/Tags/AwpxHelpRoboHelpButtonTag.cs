/*
 * Renders a context-help button whose click calls RH_ShowHelp with a resolved map id. Rendering is
 * skipped entirely when not in authoring mode and the module reports no help. The id is taken from
 * the tag attribute, then a request attribute, then a help-string lookup on the Key attribute.
 * Failing those, it comes from a walk over the root page handler's children, where each page's
 * view name is tried before its id. In authoring mode a second "??" button is added. Its alert
 * shows the mapping found and every candidate key collected during the walk.
 */
using System;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Page;
using BrileRix.System_Mappings;
using BrileRix.Framework.Util;
namespace BrileRix.Awpx.Tags
{
	/// <summary>
	/// TagLib: awpx.helpButton Implementation
	/// </summary>
    /// 
    /// <seealso cref="AwpxHelpRoboHelpButtonTag"/>
    public class AwpxHelpRoboHelpButtonTag : AwpxBaseTag
    {
        /// <summary> 
        /// getRobotHelpMapId
        /// </summary>
        /// <returns> String -- RobotHelpMapId
        /// 
        /// </returns>
        public virtual System.String GetRoboHelpMapId()
        {
            return this.RoboHelpMapId;
        }
        
        /// <summary> 
        /// setRobotHelpMapId
        /// </summary>
        /// <params> String -- RobotHelpMapId
        /// 
        /// </params>
        public virtual void SetRoboHelpMapId(System.String roboHelpMapId)
        {
            this.RoboHelpMapId = roboHelpMapId;
        }
        
        /// <summary> 
        /// getKey
        /// </summary>
        /// <returns> String -- getKey
        /// 
        /// </returns>
        public virtual System.String GetKey()
        {
            return this.Key;
        }
        
        /// <summary> 
        /// setKey
        /// </summary>
        /// <params> String -- value
        /// 
        /// </params>
        public virtual void SetKey(System.String key)
        {
            this.Key = key;
        }
        
        /// <summary> 
        /// getCssClass
        /// </summary>
        /// <returns> String -- cssClass
        /// 
        /// </returns>
        public virtual System.String GetCssClass()
        {
            return this.CssClass;
        }
        
        /// <summary> 
        /// setCssClass
        /// </summary>
        /// <params> String -- cssClass
        /// 
        /// </params>
        public virtual void SetCssClass(System.String cssClass)
        {
            this.CssClass = cssClass;
        }
        
        /// <summary> 
        /// Evaluates the tag and processes nested instances of its body content
        /// and tag classes.
        /// </summary>
        public override void Execute()
        {
            // The controller and request context are fetched once and reused for every help lookup
            // and for the base URL.
            AwpxModule controller = this.GetModule();
            AwpxRequestContext reqContext = this.GetPageContext().GetRequestContext();
            
            if ((System.Object) this.CssClass == null)
                this.CssClass = "dialogButton";
            
            // help string key the mapping was found for
            System.String helpId = "";
            
            // get _isAuthoringMode Flag
            System.String modeValue = GetRootPageHandler().GetNavigationStateAttribute(AUTHORING_MODE);
            // AuthoringMode is a field that is only assigned when the navigation state attribute
            // exists, so otherwise it keeps its current value, false on a new instance. The next
            // step returns without writing anything when authoring is off and the module reports
            // no help.
            if ((System.Object) modeValue != null)
                AuthoringMode = BrileRix.Framework.Lang.JBoolean.ValueOf(modeValue).BooleanValue();
            
            // If we are not in "authoring mode", then only show the help button if there actually 
            // are any available help items.
            if (!AuthoringMode && !controller.IsHelpAvailable(reqContext))
                return ;
            
            System.Text.StringBuilder allCandidateHelpStringKeysInReverseOrder = null;
            
            // The request attribute is consulted only when neither a map id nor a Key was given on
            // the tag.
            if ((System.Object) this.RoboHelpMapId == null && (System.Object) this.Key == null)
            {
                System.String _roboHelpMapId = (System.String) reqContext.GetAttribute("com.brilerix.awpx.framework.controller.ModuleBase.SPECIFIED_MAP_ID");
                if ((System.Object) _roboHelpMapId != null)
                    RoboHelpMapId = _roboHelpMapId;
            }
            
            if ((System.Object) this.RoboHelpMapId == null && (System.Object) this.Key != null)
            {
                // The Key is looked up as a help string. If that fails, authoring mode gets the
                // empty string and normal mode gets the module's default map id.
                this.RoboHelpMapId = controller.GetHelpString(Key, reqContext);
                
                if ((System.Object) this.RoboHelpMapId == null)
                {
                    if (AuthoringMode)
                        RoboHelpMapId = "";
                    else
                        RoboHelpMapId = controller.GetDefaultRoboHelpMapId(reqContext);
                }
            }
            
            // The page walk runs when there is still no usable id, and always in authoring mode so
            // the candidate list gets filled. Lookups inside it happen only while the id is null.
            // For example, an unknown Key in authoring mode leaves the id as "", so candidates are
            // collected but no page lookup replaces it.
            if ((System.Object) this.RoboHelpMapId == null || this.RoboHelpMapId.Length == 0 || AuthoringMode)
            {
                // HELP STRING KEY LOOKUP -- order of precedence:
                //        currently active page view
                //        Page Id specific notation
                IJCollection pageHandlers = GetPageHandler().GetRoot().GetChildren(true);
                allCandidateHelpStringKeysInReverseOrder = new System.Text.StringBuilder();
                int size = pageHandlers.Size();
                for (int ix = 0; ix < size; ix++)
                {
                    // The children collection is cast to IJList for indexed access, so GetChildren
                    // must return a list here.
                    AwpxPageHandler pageHandler = (AwpxPageHandler) ((IJList) pageHandlers).Get(ix);
                    
                    // Each candidate adds the view name and the page id. The C# text "\\n" writes
                    // a backslash and an n, which the JavaScript alert string later turns into
                    // line breaks.
                    StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(allCandidateHelpStringKeysInReverseOrder, "\\n\\n"), pageHandler.GetPageConfig().GetView()), "\\n"), pageHandler.GetId());
                    // Once a page matches, the id is no longer null, so the first matching page
                    // wins. helpId records which key matched.
                    if ((System.Object) this.RoboHelpMapId == null)
                    {
                        System.String val = controller.GetHelpString(pageHandler.GetPageConfig().GetView(), reqContext);
                        if ((System.Object) val == null)
                        {
                            val = controller.GetHelpString(pageHandler.GetId(), reqContext);
                            
                            if ((System.Object) val != null)
                            {
                                helpId = pageHandler.GetId();
                                RoboHelpMapId = val;
                            }
                        }
                        else
                        {
                            helpId = pageHandler.GetPageConfig().GetView();
                            RoboHelpMapId = val;
                        }
                    }
                }
            }
            
            this.Out.Write("<button");
            this.Out.Write(" onClick=\""); //AWPX_IGNORE
            
            // An empty id, such as the authoring sentinel above, is treated as no mapping from
            // here on.
            if ((System.Object) this.RoboHelpMapId != null && this.RoboHelpMapId.Length == 0)
                this.RoboHelpMapId = null;
            
            if ((System.Object) this.RoboHelpMapId != null)
            {
                this.Out.Write("RH_ShowHelp(0,'");
                this.Out.Write(controller.GetHelpBaseUrl(reqContext));
                // The base URL and ">CSH_Window" share one quoted argument. The map id follows
                // unquoted, so it is written into the script exactly as resolved.
                this.Out.Write(">CSH_Window', HH_HELP_CONTEXT , ");
                
                this.Out.Write(RoboHelpMapId);
                this.Out.Write(");\"");
                this.Out.Write(" onmouseover=\"awpxHighlight(AWPX_TRUE, this);\"");
                this.Out.Write(" onmouseout=\"awpxHighlight(AWPX_FALSE, this);\"");
            }
            else if (AuthoringMode)
            {
                // In authoring mode an unmapped button explains itself instead of doing nothing.
                this.Out.Write("alert('No mapping found -- click the next button to see the possible candidates.');");
            }
            else
            {
                // Without a mapping outside authoring mode, the click does nothing.
                this.Out.Write("return false;");
            }
            
            this.Out.Write("\"");
            this.Out.Write(" class=\"");
            this.Out.Write(CssClass);
            this.Out.Write("\">");
            
            // The red font marks an unmapped button for authors. It is closed after the label with
            // the same condition.
            if (AuthoringMode && (System.Object) RoboHelpMapId == null)
                this.Out.Write("<font color=\"red\">");
            
            if (this.GetCurrentNode().HasChildNodes)
            {
                this.PageContext.ProcessContent();
            }
            else
            {
                // The fallback label is the literal Help, unlike the localized label used by the
                // plain help button tag.
                this.Out.Write("Help");
            }
            
            if (AuthoringMode && (System.Object) RoboHelpMapId == null)
                this.Out.Write("</font>");
            
            this.Out.Write("</button>");
            
            if (AuthoringMode)
            {
                // This second button only shows diagnostics in an alert. helpId stays empty unless
                // the page walk found the match, so an id from the tag, the request or the Key
                // shows empty brackets.
                System.Text.StringBuilder buttonOutput = new System.Text.StringBuilder();
                StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(buttonOutput, "<button onmouseover=\"awpxHighlight(AWPX_TRUE, this);\""), " onmouseout=\"awpxHighlight(AWPX_FALSE, this);\""), " onClick=\""), "alert('");
                if ((System.Object) this.RoboHelpMapId == null)
                    StringBuilder.append(buttonOutput, "No mapping roboHelpMapId found");
                else
                {
                    StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(buttonOutput, "mapping roboHelpMapId = ["), this.RoboHelpMapId), "] FOUND FOR ["), helpId), "]");
                }
                // The candidate builder is never null here, because authoring mode always forces
                // the page walk. The "??" label is red when nothing was mapped and green
                // otherwise.
                StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(buttonOutput, " \\n\\nPossible Candidates (in reverse order): "), allCandidateHelpStringKeysInReverseOrder), "');"), "\""), " class=\""), CssClass), "\">"), "<font color=\""), ((System.Object) this.RoboHelpMapId == null)?"red":"green"), "\">"), "??"), "</font>"), "</button>");
                
                this.Out.Write(buttonOutput.ToString());
            }
        } //-- execute
        #region Variables
        /// <summary>
        /// Name of the navigation state attribute that switches on help authoring mode.
        /// </summary>
        private const System.String AUTHORING_MODE = "HelpAuthor";
        private System.String CssClass;
        private System.String RoboHelpMapId;
        private System.String Key;
        
        /// <summary>
        /// The value persists on the instance between calls to Execute because it is only ever set,
        /// never reset.
        /// </summary>
        private bool AuthoringMode = false;
        
        #endregion
	} //-- AwpxHelpRoboHelpButtonTag
}
