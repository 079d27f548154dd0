/*
 * Serves as the base for the main framing page. Init gets a framing navigator from the subclass's
 * OnCommand and sends the command down to the framing children. OnEnter then rebuilds the
 * requested URL and, if the framing navigator knows a replacement for it, forwards to that page.
 * Init must run before OnEnter, because OnEnter uses FramingNavigator.
 */
using System;
using JFile = BrileRix.Framework.IO.JFile;
using JPrintWriter = BrileRix.Framework.IO.JPrintWriter;
using JStringReader = BrileRix.Framework.IO.JStringReader;
using IJIterator = BrileRix.Framework.Util.IJIterator;
using IJMap = BrileRix.Framework.Util.IJMap;
using JArrayList = BrileRix.Framework.Util.JArrayList;
using JHashMap = BrileRix.Framework.Util.JHashMap;
using Logger = BrileRix.Logging.Logger;
using AwpxForward = BrileRix.Awpx.Page.AwpxForward;
using AwpxHtmlUtils = BrileRix.Awpx.Utils.AwpxHtmlUtils;
using AwpxPageHandler = BrileRix.Awpx.Page.AwpxPageHandler;

namespace BrileRix.Awpx.Framing {
    public abstract class AwpxMainPageHandler : AwpxPageHandler, AwpxFramingPageHandler {
        protected internal String Title;

        protected internal AwpxFramingNavigator FramingNavigator;

        public abstract AwpxFramingNavigator OnCommand();
        public abstract void SetTitle(string text);

        public AwpxMainPageHandler(){
        }

        public override void Init() {
            // OnCommand must return a non-null navigator, because it is used on the next line and
            // again in OnEnter.
            FramingNavigator = OnCommand();
            FramingNavigator.InvokeOnCommandForAllChildren();
        }

        public virtual AwpxFramingNavigator GetFramingNavigator() {
            return FramingNavigator;
        }

        public override AwpxForward OnEnter() {
            String queryString = GetRequestContext().GetQueryString();
            // A query string that is empty or only whitespace skips the replacement check. A
            // leading "?" is removed so the URL below ends up with just one; for example
            // "/app/page" with "?a=1" becomes "/app/page?a=1".
            if (queryString != null && queryString.Trim().Length > 0) {
                if (queryString.StartsWith("?")) {
                    queryString = queryString.Substring(1);
                }
                String intendedUrl = GetRequestContext().GetApplicationRelativeUrl() + "?" + queryString;
                String replacementUrl = FramingNavigator.ReplaceUrl(intendedUrl);
                if (replacementUrl != null) {
                    // Returning null instead means no forward, and the request goes on to this
                    // page as normal.
                    return CreateForwardToPage(null, replacementUrl, false);
                }
            }
            return null;
        }

        public virtual string GetTitle() {
            return Title;
        }
    }
}
