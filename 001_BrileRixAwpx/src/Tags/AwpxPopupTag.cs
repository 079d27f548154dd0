/*
 * Renders a popup as a div carrying the given id and style class and any extra attributes. The div
 * holds an optional title bar and the body, which is wrapped in a 'popup-content' div. The title
 * bar comes from AwpxPopupTitleTag.WriteTitle, which ties its close link to the same id.
 * Indentation is raised for the inner markup and lowered again before the closing div.
 */
namespace BrileRix.Awpx.Tags {
    using System;

    using BrileRix.Framework.Lang;

    public class AwpxPopupTag : AwpxBaseTag {
        private String Id;
        private String StyleClass;
        private String Title;
        private String IncludeTitle;

        public AwpxPopupTag() {
            this._AP_Init();
        }

        public override void Execute() {
            Out.Write("<div id=\"");
            Out.Write(GetId());
            Out.Write("\" class=\"");
            Out.Write(GetStyleClass());
            Out.Write('"');

            EmitUndefinedAttributes();

            Out.Write('>');

            Out.IncrementIndentLevel();
            Out.WriteLine();

            // Only the exact lower-case string 'true' enables the title bar; values such as 'True'
            // or 'yes' do not.
            if (IsIncludeTitle()) {
                AwpxPopupTitleTag.WriteTitle(Out, GetId(), GetTitle());
            }

            Out.Write("<div class=\"popup-content\">");
            PageContext.ProcessContent();
            Out.Write("</div>");

            Out.DecrementIndentLevel();
            Out.WriteLine();
            Out.Write("</div>");
        }

        public virtual String GetTitle() {
            return this.Title;
        }

        public virtual void SetTitle(String value) {
            this.Title = value;
        }

        public virtual String GetStyleClass() {
            return this.StyleClass;
        }

        public virtual void SetStyleClass(String value) {
            this.StyleClass = value;
        }

        public virtual String GetId() {
            return this.Id;
        }

        public virtual void SetId(String value) {
            this.Id = value;
        }

        public virtual String GetIncludeTitle() {
            return this.IncludeTitle;
        }

        public virtual void SetIncludeTitle(String value) {
            this.IncludeTitle = value;
        }

        private bool IsIncludeTitle() {
            return IncludeTitle != null && IncludeTitle.Equals("true");
        }

        /// <summary>
        /// Defaults: style class 'popup' and no title bar unless includeTitle is set.
        /// </summary>
        private void _AP_Init() {
            this.Id = null;
            this.StyleClass = "popup";
            this.Title = null;
            this.IncludeTitle = null;
        }
    }
}
