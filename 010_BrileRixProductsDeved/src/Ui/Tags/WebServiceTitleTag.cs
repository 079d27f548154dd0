/*
 * Prints the formatted title of a web service, using a KuiWebService object when one was set and
 * otherwise loading it from KuiModel by the inherited Id. The resolved service's id and short
 * display name then replace the base class fields before PrintTitle writes the span.
 */
using BrileRix.Awpx.Framework.View;
using BrileRix.Products.Deved.Ui.Model;

namespace BrileRix.Products.Deved.Ui.Tags
{
    /**
     * Renders the "formatted" title for a web service object
     */
    public class WebServiceTitleTag : TitleTagBase
    {
        private object WebService = null; // KuiWebService

        public virtual object GetWebService() {
            return WebService;
        }

        public virtual void SetWebService(object webService) {
            WebService = webService;
        }

        /**
         * Execute the tag
         */
        public override void Execute() {
            if(null == WebService) {
                if(null == Id) {
                    throw new TagEngineException("Please specify a either an id or a KuiWebService object");
                } 
                // Only KuiWebServiceNotFoundException is wrapped here; other exceptions from the
                // lookup pass through unchanged.
                try {
                    WebService = KuiModel.GetWebService(Id);
                } catch (KuiWebServiceNotFoundException e) {
                    throw new TagEngineException(e);
                }
            }
            // Also guards against the lookup returning null instead of throwing.
            if(null == WebService) {
                throw new TagEngineException("Non-existent WebService");
            }
            Id = ((KuiWebService)WebService).GetId();
            ShortDisplayName = ((KuiWebService)WebService).GetShortDisplayName();
            PrintTitle();
        }
    }
}
