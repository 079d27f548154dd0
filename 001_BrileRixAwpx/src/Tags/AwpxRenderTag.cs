/*
 * Renders one child page handler of the current handler at the tag's position. Exactly one of Name
 * or Handler must be set. A name, or a string Handler, is looked up among the current handler's
 * children, while a handler object must already be one of them. A missing named child is not an
 * error: it produces a warning and a note in the output, and nothing else is rendered. The child's
 * output sits between START and END HTML comments. When the root handler's ShowHandlers navigation
 * state is 'true', in any case, the child is also boxed with its id, view and path.
 */
namespace BrileRix.Awpx.Tags {
    using System;

    using BrileRix.Awpx.Framework.View;
    using BrileRix.Awpx.Page;
    using BrileRix.Awpx.Utils;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;

    public class AwpxRenderTag : AwpxBaseTag {
        /// <summary>
        /// Navigation state attribute read from the root handler; a value of 'true', ignoring case,
        /// turns on the visible debugging output.
        /// </summary>
        public const String STATE_SHOW_HANDLERS = "ShowHandlers";
        private String Name;
        private Object Handler;

        public AwpxRenderTag() {
            this._AP_Init();
        }

        public virtual String GetName() {
            return this.Name;
        }

        public virtual void SetName(String name) {
            this.Name = name;
        }

        public virtual Object GetHandler() {
            return Handler;
        }

        public virtual void SetHandler(Object value) {
            Handler = value;
        }

        /// <summary>
        /// Logs a warning and writes the missing-child note, as a visible red span in ShowHandlers
        /// mode or otherwise as an HTML comment, so the page still renders.
        /// </summary>
        private void LogMissingChild(String name) {
            Lgr.Warning(
                "Child '"
                + Support.ToString(name)
                + "' not found in parent: "
                + Support.ToString(GetPageHandler()));
            String showHandlersState =
                GetRootPageHandler().GetNavigationStateAttribute(
                    STATE_SHOW_HANDLERS);
            bool showHandlers =
                showHandlersState != null
                && StringSupport.EqualsIgnoreCase(
                    showHandlersState,
                    "true");
            if (showHandlers) {
                Out.Write(
                    "<span style=\"{font-size: 9px; color: #cc0000;}\">");
            } else {
                Out.Write("<!-- ");
            }
            Out.Write(
                "Handler '"
                + Support.ToString(name)
                + "' not found in '"
                + Support.ToString(
                    GetPageHandler().GetHandlerPath())
                + "'");

            if (showHandlers) {
                Out.Write("</span>");
            } else {
                Out.Write(" -->");
            }
            Out.WriteLine();
        }

        public override void Execute() {
            // Both misuse checks produce localized messages through GetTextOrKey rather than fixed
            // text.
            if (GetName() == null
                && GetHandler() == null) {

                throw new TagEngineException(
                    PageContext.GetTextOrKey(
                        "render-no-child-specified"));
            }
            if (GetName() != null
                && GetHandler() != null) {

                throw new TagEngineException(
                    PageContext.GetTextOrKey(
                        "render-name-handler-conflict"));
            }

            try {
                AwpxPageHandler parent = GetPageHandler();
                AwpxPageHandler h = null;
                // The checks above guarantee that exactly one of Name and Handler is set at this
                // point.
                if (GetName() != null) {
                    h = parent.GetChild(GetName());
                    if (h == null) {
                        LogMissingChild(GetName());
                        // Don't report errors for missing children
                        // -- natural for conditional rendering
                        return;
                    }
                } else {
                    Object handlerObj = GetHandler();
                    // A string Handler is treated like Name; any other type that is not a page
                    // handler is rejected.
                    if (handlerObj is String) {
                        String name = (String) handlerObj;
                        h = parent.GetChild(name);
                        if (h == null) {
                            LogMissingChild(name);
                            // Don't report errors for missing children
                            // -- natural for conditional rendering
                            return;
                        }
                    } else if (
                        handlerObj is AwpxPageHandler) {

                        h = (AwpxPageHandler) handlerObj;
                        // A handler object passed directly is not looked up, so it is checked to
                        // belong to this parent before rendering.
                        if (!parent.HasChild(h)) {
                            throw new TagEngineException(
                                PageContext.GetTextOrKey(
                                    "render-not-child",
                                    handlerObj,
                                    parent));
                        }
                    } else {
                        throw new TagEngineException(
                            PageContext.GetTextOrKey(
                                "render-unknown-child",
                                handlerObj));
                    }
                }

                Out.Write(
                    "<!-- START Child: "
                    + Support.ToString(h.GetHandlerPath())
                    + " -->");
                Out.WriteLine();

                String showHandlersState =
                    GetRootPageHandler().GetNavigationStateAttribute(
                        STATE_SHOW_HANDLERS);
                bool showHandlers =
                    showHandlersState != null
                    && StringSupport.EqualsIgnoreCase(
                        showHandlersState,
                        "true");

                // Debug mode wraps the child in a bordered div, captioned with its id, configured
                // view and handler path.
                if (showHandlers) {
                    Out.Write(
                        "<div style=\"{border: 1px solid #000000; margin: 0px; padding: 0px;}\">");
                    Out.WriteLine();

                    Out.Write(
                        "<span style=\"{font-size: 9px; color: #666666;}\">");
                    Out.Write("Handler:" + Support.ToString(h.GetId()));
                    Out.Write(" -- Page:" + Support.ToString(h.GetPageConfig().GetView()));
                    Out.Write(" -- Path: " + Support.ToString(h.GetHandlerPath()));
                    Out.Write("</span>");
                    Out.WriteLine();
                }

                Out.Flush();
                // PreRender runs before Render on the child. An AwpxException from the lookup or
                // from rendering is rethrown as a TagEngineException.
                h.PreRender();
                h.Render();

                if (showHandlers) {
                    Out.Write("</div>");
                    Out.WriteLine();
                }

                Out.Write(
                    "<!-- END Child: "
                    + Support.ToString(h.GetHandlerPath())
                    + " -->");
            } catch (AwpxException ce) {
                throw new TagEngineException(ce);
            }
        }

        private void _AP_Init() {
            this.Name = null;
            this.Handler = null;
        }
    }
}
