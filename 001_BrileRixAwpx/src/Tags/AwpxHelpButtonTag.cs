/*
 * Renders an HTML button that calls the client-side awpxHelp_displayHelpUrl function with a help
 * area id, and also calls awpxHelp_activateHelpArea when the root page handler's navigation state
 * marks help authoring mode. The id defaults to helpArea_defaultPage and the CSS class to
 * dialogButton. The button label is the tag's nested content when it has any, and otherwise a
 * localized text or " ? ".
 */
using System;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Page;

namespace BrileRix.Awpx.Tags
{
	/// <summary>
	/// TagLib: awpx.helpbutton Implementation
	/// </summary>
    /// 
    /// <seealso cref="AwpxHelpButtonTag"/>
    public class AwpxHelpButtonTag : AwpxBaseTag
    {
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
        /// getDefaultHelpId
        /// </summary>
        /// <returns> String -- defaultHelpId
        /// 
        /// </returns>
        public virtual System.String GetDefaultHelpId()
        {
            return this.DefaultHelpId;
        }
        
        /// <summary> 
        /// setDefaultHelpId
        /// </summary>
        /// <params> String -- defaultHelpId
        /// 
        /// </params>
        public virtual void SetDefaultHelpId(System.String defaultHelpId)
        {
            this.DefaultHelpId = defaultHelpId;
        }
        
        /// <summary> 
        /// Evaluates the tag and processes nested instances of its body content
        /// and tag classes.
        /// </summary>
        public override void Execute()
        {
            // A null class is replaced by dialogButton and stored in the field, so later calls on
            // the same instance see it as already set.
            if ((System.Object) this.CssClass == null)
                this.CssClass = "dialogButton";
            
            this.Out.Write("<button");
            
            this.Out.Write(" onMouseOver=\"awpxHighlight(AWPX_TRUE, this);\"");
            this.Out.Write(" onMouseOut=\"awpxHighlight(AWPX_FALSE, this);\"");
            
            // The onClick attribute stays open until the closing quote below, so the help id and
            // the optional authoring call both go inside it.
            this.Out.Write(" onClick=\"awpxHelp_displayHelpUrl('");
            
            // Add the help area
            if (DefaultHelpId == null || DefaultHelpId.Length == 0)
                DefaultHelpId = "helpArea_defaultPage";
            
            this.Out.Write(DefaultHelpId);
            
            this.Out.Write("');");
            bool _isAuthoringMode = false;
            // Authoring mode comes from the root page handler's navigation state; without the
            // attribute, the mode stays false.
            System.String modeValue = GetRootPageHandler().GetNavigationStateAttribute(AUTHORING_MODE);
            if ((System.Object) modeValue != null)
                _isAuthoringMode = BrileRix.Framework.Lang.JBoolean.ValueOf(modeValue).BooleanValue();
            
            if (_isAuthoringMode)
                this.Out.Write("awpxHelp_activateHelpArea();");
            
            this.Out.Write("\"");
            this.Out.Write(" class=\"");
            this.Out.Write(CssClass);
            this.Out.Write("\">");
            
            // Nested content becomes the button label. The localized text is looked up only when
            // the tag has no children.
            if (this.GetCurrentNode().HasChildNodes)
            {
                this.PageContext.ProcessContent();
            }
            else
            {
                AwpxRequestContext reqContext = this.PageContext.GetRequestContext();
                // The tag-help-button-label text is used if it exists, with " ? " as the fallback.
                System.String helpLabel = reqContext.GetTextOrNull("tag-help-button-label");
                if ((System.Object) helpLabel == null)
                    helpLabel = " ? ";
                this.Out.Write(helpLabel);
            }
            
            this.Out.Write("</button>");
        } //-- execute
        #region Variables
        /// <summary>
        /// Name of the navigation state attribute that switches on help authoring mode.
        /// </summary>
        private const System.String AUTHORING_MODE = "HelpAuthor";
        private System.String CssClass;
        private System.String DefaultHelpId;
        #endregion
	} //-- AwpxHelpButtonTag
}
