/*
 * Renders a submit button for the current form whose click posts an encoded action, "done" unless
 * another action was set, with an optional extra confirm argument. Unlike the cancel buttons, the
 * label is the tag's own body. Execute writes the opening tag, lets the page context process the
 * enclosed content, and only then closes the button, so that order must be kept.
 */
using System.Text;

using BrileRix.Awpx.Tags;
using BrileRix.Awpx.Utils;
using BrileRix.Products.Deved.Ui.Common;

namespace BrileRix.Products.Deved.Ui.Tags
{
    /**
    * A Tag that renders a done jS button
    */
    public class DoneButtonTag : AwpxBaseTag
    {
        private string Action = null;
        private string CssClass = null;
        private string Confirm = null;
        private string Id = null;

        public virtual string GetId() {
            return Id;
        }

        public virtual void SetId(string id) {
            this.Id = id;
        }

        public virtual void SetAction(string action) {
            this.Action = action;
        }

        public virtual string GetAction() {
            return Action;
        }


        public virtual string GetConfirm() {
            return Confirm;
        }

        public virtual void SetConfirm(string confirm) {
            this.Confirm = confirm;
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
            if(null == CssClass) {
                CssClass = "dialogButton";
            }
            AwpxHtmlFormTag formTag = PageContext.GetCurrentFormTag();
            string formId = formTag.GetId();
            string doneAction = null;
            // A set Action replaces the default "done"; either one is encoded against this tag's
            // page handler.
            if (null != Action) {
                doneAction = AwpxHtmlUtils.EncodeAction(GetPageHandler(), Action);
            } else {
                doneAction = AwpxHtmlUtils.EncodeAction(GetPageHandler(), "done");
            }
            // Confirm is appended unquoted as a fourth script argument, so it must already be a
            // valid script expression. With Confirm "true" the call ends ",'',true);", and without
            // it the call has three arguments.
            string confirmStatement = null != Confirm ? "," + Confirm : "";
            string doneJsCall = "awpxSubmitHandler(event, '"+formId+"'" +
                                ",'"+doneAction+"'" +
                                ",''" + confirmStatement + ");";
            StringBuilder buffer = new StringBuilder();
            buffer.Append("<button");
            if (null != Id){
                buffer.Append(" id=\"").Append(Id).Append("\"");
            }
            buffer.Append(" onmouseover=\"awpxHighlight(AWPX_TRUE, this);\"" +
                            " onmouseout=\"awpxHighlight(AWPX_FALSE, this);\""+
                            " onClick=\"");
            buffer.Append(doneJsCall).Append("\"").Append(" class=\"").Append(CssClass).Append("\"").Append(">");
            this.Out.Write(buffer.ToString());
            // Renders the tag body between the opening and closing tags, which makes it the
            // button's label.
            PageContext.ProcessContent();
            this.Out.Write("</button>");
        }
    }
}
