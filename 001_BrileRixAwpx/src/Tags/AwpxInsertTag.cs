/*
 * Renders another page's content in place, between INSERT BEGIN and INSERT END HTML comments. The
 * page name is either absolute, '/module/page', or relative to the current page's folder. It is
 * turned into a module name and page name for the tag engine's descriptor lookup. The found
 * descriptor is pushed onto the page context while its document root element is processed, then
 * popped, so the inserted tags run against that page.
 */
namespace BrileRix.Awpx.Tags {
    using BrileRix.Awpx.Framework.View;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;

    using System;

    public class AwpxInsertTag : AwpxBaseTag {
        private String PageName;
        public virtual String GetPage() {
            return this.PageName;
        }

        public virtual void SetPage(String value) {
            this.PageName = value;
        }

        public override void Execute() {
            String moduleName = null;
            // The pageName may be "/moduleName/actualPageName" or a name
            // relative to the current page.
            if (PageName[0] == '/') {
                int slash = PageName.IndexOf('/', 1);
                if (slash > 0) {
                    moduleName = StringSupport.Substring(PageName, 1, slash);
                } else {
                    moduleName = "unspecified";
                }
            } else {
                // Assume relative pageName
                String curPageName = this.PageContext.GetCurrentWebPageName(false);
                // Switch pageName to be an absolute name
                int lastPath = curPageName.LastIndexOf('/');
                // Example: current page '/shop/cart/view' and page 'items' give
                // '/shop/cart/items'. The field itself is rewritten, and a current name without
                // any slash leaves the page name unchanged.
                if (lastPath > -1) {
                    PageName = StringSupport.Substring(curPageName, 0, lastPath + 1)
                               + Support.ToString(PageName);
                }
                // A relative name always belongs to the module of the page currently being
                // rendered.
                moduleName = PageContext.GetPageDescriptor().GetModuleName();
            }
            try {
                TagEngine pageEngine = PageContext.GetTagEngine();
                PageDescriptor pageDescr =
                    pageEngine.GetPageDescriptor(PageContext.GetRequestContext(), moduleName, PageName);
                // A null descriptor writes nothing and raises no error.
                if (pageDescr != null) {
                    this.Out.WriteLiteralText(
                        "<!-- INSERT BEGIN: " + Support.ToString(pageDescr.GetPageName()) + " -->");
                    // insert with new page context
                    PageContext.PushPageDescriptor(pageDescr);
                    // Start evaluating the pageDescr's DOM from the "root node."
                    PageContext.ProcessContent(
                        (System.Xml.XmlNode) (pageDescr.
                            GetDocumentInstance().
                                GetDOM().DocumentElement));
                    PageContext.PopPageDescriptor();
                    this.Out.WriteLiteralText(
                        "<!-- INSERT END: " + Support.ToString(pageDescr.GetPageName()) + " -->");
                }
            } catch (TagEngineException tee1) {
                // Engine errors are rethrown wrapped with the page name, which shows which
                // inserted page failed.
                throw new TagEngineException(this.PageName, tee1);
            }
        }
    }
}
