/*
 * Renders a cancel button that submits the page's current form with an encoded "cancel" action
 * instead of navigating back. Execute reads the enclosing form's id from the page context, so the
 * tag must be used inside a form tag. It then builds the awpxSubmitHandler call and writes the
 * finished button to Out in one piece.
 */
using System.Text;

using BrileRix.Awpx.Tags;
using BrileRix.Awpx.Utils;
using BrileRix.Products.Deved.Ui.Common;

namespace BrileRix.Products.Deved.Ui.Tags
{
    /**
    * A Tag that renders a cancel jS button
    */
    public class CancelButtonTag : AwpxBaseTag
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
            if(null == CssClass)
                CssClass = "dialogButton";
            // Precondition: a form tag must be current, because the result is dereferenced
            // directly by the GetId call below.
            AwpxHtmlFormTag formTag = PageContext.GetCurrentFormTag();
            string formId = formTag.GetId();
            string cancelAction = AwpxHtmlUtils.EncodeAction(GetPageHandler(), "cancel");
            // For form "f1" and encoded action A this yields awpxSubmitHandler(event,'f1','A','');
            // and the third argument is always empty here.
            string cancelJsCall = "awpxSubmitHandler(event," +
                                 "'"+ formId +"'" +
                                 ",'"+ cancelAction +"'" +
                                 ",'');";
            StringBuilder buffer = new StringBuilder();
            buffer.Append("<button");
            if (null != Id){
                buffer.Append(" id=\"").Append(Id).Append("\"");
            }
            string label = PageContext.GetTextOrKey("button.label.cancel");
            buffer.Append(" onmouseover=\"awpxHighlight(AWPX_TRUE, this);\"" +
                            " onmouseout=\"awpxHighlight(AWPX_FALSE, this);\"");

            buffer.Append(
                    " onClick=\"" + cancelJsCall +
                    "\""+
                    " class=\"" + CssClass +
                    "\"" +
                    ">" + label + "</button>"
            );
            this.Out.Write(buffer.ToString());
        }
    }
}
