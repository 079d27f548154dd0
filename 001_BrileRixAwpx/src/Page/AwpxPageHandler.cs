/*
 * Acts as the base page handler. It fills in the PageHandlerBase lifecycle hooks with no-op
 * defaults that return a null forward, seals the two handler-registration methods so subclasses
 * can call them but not replace them, and gives a default style class based on the type name.
 * DumpChildren produces an indented text tree of the child handlers for debugging.
 */
using System;
using System.Text;
using JStringWriter = BrileRix.Framework.IO.JStringWriter;
using JPrintWriter = BrileRix.Framework.IO.JPrintWriter;
using JSystem = BrileRix.Framework.Lang.JSystem;
using IJMap = BrileRix.Framework.Util.IJMap;
using IJIterator = BrileRix.Framework.Util.IJIterator;
using JHashMap = BrileRix.Framework.Util.JHashMap;
using IJList = BrileRix.Framework.Util.IJList;
using JArrayList = BrileRix.Framework.Util.JArrayList;
using Logger = BrileRix.Logging.Logger;
using AwpxHtmlUtils = BrileRix.Awpx.Utils.AwpxHtmlUtils;
using AwpxReflectionUtil = BrileRix.Awpx.Utils.AwpxReflectionUtil;
using AwpxErrors = BrileRix.Awpx.Utils.AwpxErrors;
using PageHandlerBase = BrileRix.Awpx.Framework.Controller.PageHandlerBase;
using AwpxForward = BrileRix.Awpx.Page.AwpxForward;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Page {
    public class AwpxPageHandler : PageHandlerBase {
        private const String DUMP_INDENT = "  ";
        private static readonly string NL = JSystem.GetProperty("line.separator");

        public AwpxPageHandler(){
        }

        public virtual string GetDefaultStyleClass()
        {
            // The unqualified class name, for example "LoginPage" for a namespaced LoginPage type,
            // is used as the default CSS style class.
            return AwpxReflectionUtil.GetUnqualifiedName(GetType());
        }

        public override void Init()
        {
            base.Init();
        }

        public override AwpxForward DefaultHandler() {
            return null;
        }

        public override AwpxForward Validate(AwpxErrors errors) {
            return null;
        }

        public override AwpxForward OnEnter() {
            return null;
        }

        public override AwpxForward OnExit(bool processingException) {
            return null;
        }

        public override void PreRender(){
        }

        public override void Destroy() {
        }

        protected internal sealed override void RegisterParamHandler(String inputName, String handlerMethodName) {
            base.RegisterParamHandler(inputName, handlerMethodName);
        }

        protected internal sealed override void RegisterSubmitHandler(string inputName, String handlerMethodName) {
            base.RegisterSubmitHandler(inputName, handlerMethodName);
        }

        public virtual String DumpChildren() {
            return DumpChildren("");
        }

        private String DumpChildren(String indent) {
            StringBuilder sb = new StringBuilder();
            // The "Children of" header is always written at the top level, but nested levels only
            // write it for handlers that have children of their own. This keeps leaf nodes down to
            // a single line each in the output.
            if (!(indent.Length != 0 && GetChildren().Size() == 0)) {
                sb.Append(indent).Append("Children of ").Append(this).Append(NL);
            }
            IJIterator i = GetChildren().Iterator();
            while (i.HasNext()) {
                AwpxPageHandler h = (AwpxPageHandler)i.Next();
                sb.Append(indent).Append(DUMP_INDENT).Append(h).Append(NL);
                // Each recursive call adds two spaces to the indent, so every deeper level of the
                // tree is indented two spaces further.
                sb.Append(h.DumpChildren(indent + DUMP_INDENT));
            }
            return sb.ToString();
        }
    }
}
