using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Ws;

namespace BrileRix.Products.Deved.Ui.Framing
{
    /// <summary>
    ///  A <a href="{@docRoot}/BrileRix/Awpx/Page/AwpxPageHandler.html">AwpxPageHandler</a> that corresponds to the
    ///  Selector (left hand frame).  This is a IFramed helper for the <see cref="Framing.MainPageHandler" />
    ///  object.
    /// </summary>
    [Serializable]
    public class SelectorChooserPageHandler : DevedPageHandler, AwpxFramingPageHandler
    {
        public const String ACTION_HIDE_SELECTOR = "showSelectorAction";
        private const String ATTRIBUTE_HIDE_SELECTOR = "attributeSelectorAction";

        private String ActiveSelectorFrame;
        private String ExhibitFrame;

        public SelectorChooserPageHandler()
            : base()
        {
        }

        /// <summary>
        /// Method called by <see cref="BasePageHandler.ProcessCommand(String)" /> to handle
        /// any construction and processing needed here.
        /// </summary>
        /// <returns>AwpxPageHandler to forward the code on to</returns>
        public virtual AwpxFramingNavigator OnCommand()
        {
            // The selector list is added before the exhibit, and each frame name is kept for the
            // renderer to place.
            ActiveSelectorFrame = AddChildOfType(typeof(SelectorWsOpListPageHandler));

            ExhibitFrame = AddChildOfType(typeof(ExhibitPageHandler));

            return null;
        }

        /// <summary>
        /// Should the selector be shown or not
        /// </summary>
        /// <returns>True if the application flow requires that the selector not be shown
        /// like for example when the user has indicated to hide this selector ; else False, meaning
        /// that the Selector should be shown.
        /// </returns>
        public virtual Boolean IsHideSelector()
        {
            /* unlike with the toolbars, if we're rendering a help area at the bottom, then it's
             * irrelevant.  When the help is not rendered then the original value remains unchanged,
             * and vice versa.  So, which is different than the ToolBar rendering which would always
             * keep this value at its original setting.
             */
            if (AwpxHelpAreaPageHandler.GetDisplayedHelp(GetRequestContext()) != null
                    && AwpxHelpAreaPageHandler.GetDisplayedHelp(GetRequestContext()).Length > 0)
            {
                SetHideSelector(false);
                return false;
            }
            else
            {
                // The flag lives in the session, so the hide state lasts across requests; when it
                // has never been set, the selector is shown.
                JBoolean flag = (JBoolean)GetRequestContext().GetSessionAttribute(ATTRIBUTE_HIDE_SELECTOR);
                if (flag == null)
                {
                    return false;
                }
                return flag.BooleanValue();
            }
        }

        /// <summary> 
        /// Set the Hide Selector flag.
        /// </summary>
        /// <param name="hideSelector">If true, then the selector is not to be displayed; else, it's ok to display the
        /// selector.
        /// <p />
        /// If <code>true</code> then call <code>UnsetDisplayedHelp</code> on <see cref="AwpxHelpAreaPageHandler" />.
        /// </param>
        public virtual void SetHideSelector(Boolean hideSelector)
        {
            GetRequestContext().SetSessionAttribute(ATTRIBUTE_HIDE_SELECTOR, new JBoolean(hideSelector));
            // Hiding the selector also clears any displayed help; otherwise IsHideSelector would
            // see that help and force the selector back into view.
            if (hideSelector)
            {
                /* set help to empty (only applicable in showHelpImmediately (toolbar mode) */
                SetShowHelpImmediately("");
                AwpxHelpAreaPageHandler.UnsetDisplayedHelp(GetRequestContext());
            }
        }

        /// <summary>
        /// Set the active selector frame
        /// </summary>
        /// <returns>the active selector frame
        /// </returns>
        public virtual String GetActiveSelectorFrame()
        {
            return ActiveSelectorFrame;
        }

        /// <summary>
        /// Get the exhibit frame
        /// </summary> 
        /// <returns>the exhibit frame
        /// </returns> 
        public virtual String GetExhibitFrame()
        {
            return ExhibitFrame;
        }

        /// <summary>Called by the <see cref="BrileRix.Awpx.Page.BasePageHandler" /> directly <emphasis>before</emphasis>
        /// the Renderer is invoked.
        /// </summary>
        public override AwpxForward DefaultHandler()
        {
            // The action is consumed so a single request toggles the state once; the toggle starts
            // from IsHideSelector, which may itself have reset the flag because help is displayed.
            if (GetRequestContext().ConsumeAction(ACTION_HIDE_SELECTOR))
            {
                /* When showing, this needs to be set back to false */
                SetHideSelector(!IsHideSelector());
            }
            return null;
        }
    }
}
