/*
 * Writes a popup's title bar as a one-row table holding a title cell and a close link. The static
 * WriteTitle is shared with AwpxPopupTag, which calls it when its includeTitle is 'true'. Execute
 * uses it for a standalone title with this tag's own values.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;

    using System;

    public class AwpxPopupTitleTag : AwpxBaseTag {
        private String Title;

        private String PopupId;

        public AwpxPopupTitleTag() {
            this._AP_Init();
        }

        public override void Execute() {
            WriteTitle(Out, GetPopupId(), GetTitle());
        }

        public static void WriteTitle(
            PageWriter @out,
            String popupId,
            String title) {

            @out.Write("<table class=\"popup-title-bar\" cellspacing=\"0\" cellpadding=\"0\">");
            @out.WriteLine();
            @out.Write("<tr>");
            @out.IncrementIndentLevel();
            @out.WriteLine();

            @out.Write("<td class=\"popup-title\">");
            // A null title leaves the cell empty. For this tag used on its own, the title defaults
            // to 'Popup' through _AP_Init.
            if (title != null) {
                @out.Write(title);
            }
            @out.Write("</td>");
            @out.WriteLine();

            @out.Write("<td class=\"popup-close\">");
            // The close link passes the popup id to the page's awpxPopupClose script function, so
            // popupId must match the popup div's id.
            @out.Write("<a href=\"javascript:awpxPopupClose('");
            @out.Write(popupId);
            @out.Write("', true)\">X</a>");
            @out.Write("</td>");

            @out.DecrementIndentLevel();
            @out.WriteLine();
            @out.Write("</tr>");
            @out.WriteLine();
            @out.Write("</table>");
        }

        public virtual String GetTitle() {
            return this.Title;
        }

        public virtual void SetTitle(String value) {
            this.Title = value;
        }

        public virtual String GetPopupId() {
            return this.PopupId;
        }

        public virtual void SetPopupId(String value) {
            this.PopupId = value;
        }

        private void _AP_Init() {
            this.Title = "Popup";
            this.PopupId = null;
        }
    }
}
