/*
 * Handles the "-cmd" command parameter for framing page handlers: it reads the command from the
 * request or the navigation state, stores it back into the navigation state, and adds it to URLs
 * or navigator clones. A page handler's OnCommand result drives InvokeOnCommandForAllChildren,
 * which walks down the handler tree through framing children. ReplaceUrl looks up a substitute for
 * a requested URL in a ReplaceableUrls object stored in the session.
 */
using System;
using IJMap = BrileRix.Framework.Util.IJMap;
using IJIterator = BrileRix.Framework.Util.IJIterator;
using JHashMap = BrileRix.Framework.Util.JHashMap;
using IJList = BrileRix.Framework.Util.IJList;
using AwpxPageHandler = BrileRix.Awpx.Page.AwpxPageHandler;
using AwpxNavigator = BrileRix.Awpx.Page.AwpxNavigator;
using AwpxHtmlUtils = BrileRix.Awpx.Utils.AwpxHtmlUtils;

namespace BrileRix.Awpx.Framing {
    public class AwpxFramingNavigator : BrileRix.Awpx.Framework.Common.AwpxConstants_Constants {

        private const String PARAM_CMD = "-cmd";
        /// <summary>
        /// The URL parameter and the navigation-state attribute use the same key, so a command can
        /// come from either place.
        /// </summary>
        private const String PAGE_SESSION_ATTRIBUTE_CMD = "-cmd";

        private AwpxPageHandler PageHandler;
        private AwpxPageHandler Root;
        private String Cmd;
        public static readonly String SESSION_ATTR_REPLACEABLE_URLS = "com.brilerix.awpx." + "replaceableUrls";

        public AwpxFramingNavigator(AwpxPageHandler pageHandler) {
            PageHandler = pageHandler;
            Root = pageHandler.GetRoot();
        }

        public virtual AwpxPageHandler GetPageHandler() {
            return PageHandler;
        }

        /// <summary>
        /// The command is cached in Cmd after the first lookup. The request parameter wins over the
        /// stored navigation state, and the value found is written back to the navigation state so
        /// it carries over to later requests.
        /// </summary>
        public virtual string GetCommand() {
            if (Cmd != null) return Cmd;
            Cmd = PageHandler.GetRequestContext().GetRawParameter(PARAM_CMD);
            if (Cmd == null) {
                Cmd = PageHandler.GetNavigationStateAttribute(PAGE_SESSION_ATTRIBUTE_CMD);
            }
            SetCommand(Cmd);
            return Cmd;
        }

        /// <summary>
        /// A null command only clears the cached field. Any stored navigation-state value is left
        /// in place, so a later GetCommand call with no request parameter will pick it up again.
        /// </summary>
        public virtual void SetCommand(String command) {
            this.Cmd = command;
            if (command != null) {
                PageHandler.RemoveNavigationStateAttribute(PAGE_SESSION_ATTRIBUTE_CMD);
                PageHandler.SetNavigationStateAttribute(PAGE_SESSION_ATTRIBUTE_CMD, Cmd);
            }
        }

        /// <summary>
        /// Recurses depth-first through child names. Only children that implement
        /// AwpxFramingPageHandler get OnCommand called on them, and children of any other type,
        /// together with everything below them, are not visited. When OnCommand returns null, a
        /// plain navigator for that child is used, so the recursion still goes on.
        /// </summary>
        public void InvokeOnCommandForAllChildren() {
            IJList children = PageHandler.GetChildNames();
            IJIterator i = children.Iterator();
            while (i.HasNext()) {
                String name = (String)i.Next();
                AwpxPageHandler child = PageHandler.GetChild(name);
                if (child is AwpxFramingPageHandler) {
                    AwpxFramingNavigator nav = ((AwpxFramingPageHandler)child).OnCommand();
                    if (nav == null) {
                        nav = new AwpxFramingNavigator(child);
                    }
                    nav.InvokeOnCommandForAllChildren();
                }
            }
        }

        /// <summary>
        /// Any existing "-cmd" is removed before the new one is added, so the URL ends up with one
        /// command parameter. The flag picks between the navigator's URL helpers, which deal with
        /// navigation state, and the plain HTML URL helpers.
        /// </summary>
        protected internal static String AddCommand(String url, String command, bool encodeNavigationState) {
            if (encodeNavigationState) {
                url = AwpxNavigator.RemoveUrlParameter(url, PARAM_CMD);
                return AwpxNavigator.AddUrlParameter(url, PARAM_CMD, command);
            } else {
                url = AwpxHtmlUtils.RemoveUrlParameter(url, PARAM_CMD);
                return AwpxHtmlUtils.AddUrlParameter(url, PARAM_CMD, command);
            }
        }

        public static String AddUrlParameter(String url, String paramName, String value) {
            url = RemoveUrlParameter(url, paramName);
            return AwpxNavigator.AddUrlParameter(url, paramName, value);
        }

        public static String RemoveUrlParameter(String url, String paramName) {
            return AwpxNavigator.RemoveUrlParameter(url, paramName);
        }

        /// <summary>
        /// Returns an empty map for a null command, so callers always get a map back.
        /// </summary>
        public static IJMap CommandMap(String command) {
            IJMap map = new JHashMap();
            if (command != null) {
                map.Put(PARAM_CMD, command);
            }
            return map;
        }

        /// <summary>
        /// Works on a clone, so the command is set on the copy and the navigator passed in keeps
        /// its own state.
        /// </summary>
        public static AwpxNavigator GetNavigatorCloneForCommand(AwpxNavigator navigator, String command) {
            AwpxNavigator clone = navigator.GetClone();
            clone.SetStateAttribute(PAGE_SESSION_ATTRIBUTE_CMD, command);
            return clone;
        }

        protected internal static String GetUrl(AwpxNavigator navigator, String url) {
            return navigator.EncodeNavigation(url);
        }

        /// <summary>
        /// The root page handler must be an AwpxMainPageHandler; any other root type makes this
        /// cast throw InvalidCastException.
        /// </summary>
        public void SetRootTitle(String text) {
            ((AwpxMainPageHandler)Root).SetTitle(text);
        }

        public virtual void SetReplaceableUrl(String intendedUrl) {

        }
        /// <summary>
        /// Returns null when there is no URL, when no ReplaceableUrls object is stored in the
        /// session under SESSION_ATTR_REPLACEABLE_URLS, or when that object has no replacement for
        /// the URL.
        /// </summary>
        internal virtual String ReplaceUrl(String intendedUrl) {
            if (intendedUrl == null) {
                return null;
            }
            ReplaceableUrls session = (ReplaceableUrls)PageHandler.GetRequestContext().GetSessionAttribute(SESSION_ATTR_REPLACEABLE_URLS);
            if (session == null) {
                return null;
            }
            String replacementUrl = session.FindReplacement(intendedUrl);
            if (replacementUrl == null) {
                return null;
            }
            return replacementUrl;
        }
    }
}
