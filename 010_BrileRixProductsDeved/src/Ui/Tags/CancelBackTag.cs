/*
 * Renders a cancel-labelled HTML button that returns the browser to the previous page with
 * history.back(), without submitting any form. Execute writes the whole element to Out in one
 * piece, and the id and CSS class set beforehand through the setters shape its attributes.
 */
using System.Text;

using BrileRix.Awpx.Tags;
using BrileRix.Products.Deved.Ui.Common;

namespace BrileRix.Products.Deved.Ui.Tags
{
    /**
    * A Tag that renders a back jS button
    */
    public class CancelBackTag : AwpxBaseTag
    {
        private string CssClass = null;
        private string Id = null;

        public virtual string GetId() {
            return Id;
        }

        public virtual void SetId(string id) {
            this.Id = id;
        }

        public virtual string GetCssClass() {
            return CssClass;
        }

        public virtual void SetCssClass(string cssClass) {
            this.CssClass = cssClass;
        }

        /**
        * Executes the tag.
        */
        public override void Execute() {
            // The default is stored in the field itself, so GetCssClass returns "dialogButton"
            // after the first Execute.
            if(null == CssClass) {
                CssClass = "dialogButton";
            }
            StringBuilder buffer = new StringBuilder();
            buffer.Append("<button");
            // The id attribute is written only when an id was set; otherwise the button has none.
            if (null != Id){
                buffer.Append(" id=\"").Append(Id).Append("\"");
            }
            string label = PageContext.GetTextOrKey("button.label.cancel");
            buffer.Append(" onmouseover=\"awpxHighlight(AWPX_TRUE, this);\"" +
                            " onmouseout=\"awpxHighlight(AWPX_FALSE, this);\""+
                            " class=\"").Append(CssClass).Append("\"").Append(" onClick=\"history.back();\"")
                    .Append(">").Append(label).Append("</button>");
            this.Out.Write(buffer.ToString());
        }
    }
}
