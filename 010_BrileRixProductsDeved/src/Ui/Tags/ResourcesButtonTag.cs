/*
 * Renders a button that leads to the resources page of the current module. Execute asks the page
 * handler for a forward to that page and emits two elements. The first is a button whose click
 * calls gotoElementHref on a fixed element id, and the second is an empty anchor carrying that id
 * and the forward URL.
 */
using System.Text;

using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Tags;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Framing;

namespace BrileRix.Products.Deved.Ui.Tags
{
    /**
    * A Tag that renders a resources jS button
    */
    public class ResourcesButtonTag : AwpxBaseTag
    {
        private string CssClass = null;

        public virtual string GetCssClass() {
            return CssClass;
        }

        public virtual void SetCssClass(string cssClass) {
            CssClass = cssClass;
        }

        /**
        * Executes the tag.
        */
        public override void Execute() {
            if(null == CssClass)
                CssClass = "dialogButton";
            string url = BrileRixResourcesPageHandler.MakeLink();
            // Both casts assume the page handler derives from PageHandlerBase and its module from
            // ModuleBase; otherwise they throw InvalidCastException.
            PageHandlerBase pageHandler = (PageHandlerBase)GetPageHandler();
            AwpxForward pageForward = pageHandler.CreateForwardToPage(((ModuleBase)pageHandler.GetModule()).GetId(),
                                                                      url, true);
            StringBuilder buffer = new StringBuilder();
            buffer.Append("<button")
                    .Append(" onmouseover=\"awpxHighlight(AWPX_TRUE, this);\"" +
                            " onmouseout=\"awpxHighlight(AWPX_FALSE, this);\""+
                            " onClick=\"gotoElementHref('devedResourcesLink');return false;\"" +
                            " class=\""+CssClass+"\">")
                    .Append(PageContext.GetTextOrKey("button.label.resources"))
                    .Append("</button>")
                    .Append("<a href=\"").Append(pageForward.GetUrl()).Append("\"")
                    .Append(" id=\"devedResourcesLink\"></a>");
            this.Out.Write(buffer.ToString());
        }
    }
}
