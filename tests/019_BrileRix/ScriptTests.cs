/*
 * Runs script source through `ScriptContext` against host objects and XML values, checking what
 * comes back and what changed on the host side. Each test compiles source and then calls `Enter`.
 * `Execute` runs the top-level code, which defines the functions and returns the last expression's
 * value. `Call` runs a named function, and `Exit` runs in a `finally` block so it happens even
 * when an assertion fails. Script numbers reach the host as `JDouble`, and script failures surface
 * as exceptions carrying the script's message.
 */
using BrileRix.Ecmascript;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Ecmascript
{
    public class ScriptTests
    {
        /// <summary>
        /// `run` reads the first input `quote`, raises the host's `count`, changes the `id`
        /// attribute, appends a `note` child and reports the result in one string. `fail` picks an
        /// error type from `kind`. The closing `'compiled'` is the value `Execute` returns.
        /// </summary>
        private const string Rules =
            "var calls = 0;\n" +
            "function run(ctx) {\n" +
            "  calls++;\n" +
            "  var quote = ctx.svc.op.input[0];\n" +
            "  ctx.svc.count = ctx.svc.count + 1;\n" +
            "  quote['@id'] = 'q2';\n" +
            "  quote.appendChild(SE.CreateXML('<note>checked</note>'));\n" +
            "  return quote.symbol[0].text() + ' ' + quote.price[0].text() * 2 + ' ' + quote.length + ' ' +\n" +
            "         quote.child(2).tagName() + ' ' + quote['@id'] + ' ' + ctx.svc.op.input.length;\n" +
            "}\n" +
            "function fail(kind, ctx) {\n" +
            "  if (kind == 'type') return null.x;\n" +
            "  if (kind == 'throw') throw 'stopped by rule';\n" +
            "  return ctx.svc.nothing.x;\n" +
            "}\n" +
            "'compiled'";

        /// <summary>
        /// Builds the tree `ctx.svc.op.input`, holding one `quote` element, with `count` starting
        /// at 1.0. `service` and `quote` are handed out through `out` parameters so the test can
        /// inspect them after the script has changed them.
        /// </summary>
        private static ScriptObject Context(out ScriptObject service, out XML quote)
        {
            ScriptObject ctx = new ScriptObject("ctx", null);
            service = new ScriptObject("svc", null);
            ctx.AddChild("svc", service);
            ScriptObject op = new ScriptObject("op", null);
            service.AddChild("op", op);
            service.Put("count", 1.0);
            XMLList input = new XMLList();
            quote = XML.Build(DocumentInstanceFactory.Create(
                "<quote id='q1'><symbol>ACME</symbol><price>12.5</price></quote>", false));
            input.Add(quote);
            op.Put("input", input);
            return ctx;
        }

        [Fact]
        public void ScriptReadsAndChangesHostObjectsAndXml()
        {
            ScriptContext script = new ScriptContext(Logger.GetLogger("test.ecmascript"));
            ScriptObject service;
            XML quote;
            ScriptObject ctx = Context(out service, out quote);
            script.Compile(Rules, "rules.js");
            script.Enter();
            try
            {
                Assert.Equal("compiled", script.Execute());
                // Traced through `run`: the price 12.5 times 2 gives 25. `length` is 3 once `note`
                // has been added after `symbol` and `price`. `child(2)` is therefore `note`, the
                // new `id` is `q2`, and the input list holds 1 item.
                Assert.Equal("ACME 25 3 note q2 1", script.Call("run", new object[] { ctx }));
                // The top-level `calls` variable was incremented once, and script numbers come
                // back as `JDouble`.
                Assert.Equal(new JDouble(1.0), script.GetVariableValue("calls"));
                // A name the script never defined returns the `UNKNOWN` sentinel, not null.
                Assert.Same(ScriptContext.UNKNOWN, script.GetVariableValue("nothing"));
            }
            finally
            {
                script.Exit();
            }
            // The script's `count + 1` was written back to the host object: 1 + 1 gives 2.
            Assert.Equal(new JDouble(2.0), service.Get("count"));
            Assert.Equal("q2", ((XMLAttribute)quote.Attribute("id")).GetValue());
            // `ToXMLString` indents children by two spaces and, unlike `VNode.EmitXML`, adds no
            // final newline.
            Assert.Equal("<quote id=\"q2\">\n  <symbol>ACME</symbol>\n  <price>12.5</price>\n  <note>checked</note>\n</quote>",
                         quote.ToXMLString());
        }

        [Fact]
        public void ScriptBuildsAndPrintsXml()
        {
            ScriptContext script = new ScriptContext(Logger.GetLogger("test.ecmascript"));
            // `prependChild` given a child list inserts `a` and `b` ahead of `c`. Passing an
            // element's own children to `innerXML` leaves `o` unchanged. `text()` skips the
            // comment and keeps the CDATA `&` unescaped, while `toXMLString` escapes `&`, `<` and
            // the quote in the attribute.
            script.Compile(
                "function shape() {\n" +
                "  var r = SE.CreateXML('<r><c>3</c></r>');\n" +
                "  r.prependChild(SE.CreateXML('<l><a>1</a><b>2</b></l>').children());\n" +
                "  var o = SE.CreateXML('<o id=\"7\"><i>2</i></o>');\n" +
                "  o.innerXML(o.children());\n" +
                "  return SE.CreateXML(\"<o><j b='y'/><q k='x&quot;y'>a &amp; b &lt; c</q></o>\").toXMLString() + ' ' +\n" +
                "         SE.CreateXML('<p>one <!--c-->two<![CDATA[ & three]]></p>').text() + ' ' + r.toXMLString() + ' ' + o.toXMLString();\n" +
                "}", "xml.js");
            script.Enter();
            try
            {
                script.Execute();
                Assert.Equal("<o>\n  <j b=\"y\"/>\n  <q k=\"x&quot;y\">a &amp; b &lt; c</q>\n</o> one two & three <r>\n  <a>1</a>\n  <b>2</b>\n  <c>3</c>\n</r> <o id=\"7\">\n  <i>2</i>\n</o>",
                             script.Call("shape", null));
            }
            finally
            {
                script.Exit();
            }
        }

        [Fact]
        public void DotNameSearchLooksInsideAMatchingElement()
        {
            ScriptContext script = new ScriptContext(Logger.GetLogger("test.ecmascript"));
            script.Compile("function parts(order) { return '' + order['.part'].length; }", "parts.js");
            XML order = XML.Build(DocumentInstanceFactory.Create(
                "<order><part><part/></part><box><part><part/></part></box></order>", false));
            script.Enter();
            try
            {
                script.Execute();
                // The search for `.part` reaches every `part` at any depth, including one nested
                // inside another `part` and those under `box`, for 4 in total.
                Assert.Equal("4", script.Call("parts", new object[] { order }));
            }
            finally
            {
                script.Exit();
            }
        }

        [Fact]
        public void ScriptErrorsReachTheCaller()
        {
            ScriptContext script = new ScriptContext(Logger.GetLogger("test.ecmascript"));
            // A syntax error is raised by `Compile` itself. The message gives the error type and
            // the source name with its line as `bad.js#1`.
            ScriptException syntax = Assert.Throws<ScriptException>(() => script.Compile("function f( {", "bad.js"));
            Assert.Contains("SyntaxError", syntax.Message);
            Assert.Contains("bad.js#1", syntax.Message);

            ScriptObject service;
            XML quote;
            ScriptObject ctx = Context(out service, out quote);
            script.Compile(Rules, "rules.js");
            script.Enter();
            try
            {
                script.Execute();
                // Reading a property of null surfaces as a `TypeError`.
                Assert.Contains("TypeError", Assert.Throws<ScriptException>(() => script.Call("fail", new object[] { "type", ctx })).Message);
                // A thrown string becomes the exception message unchanged.
                Assert.Equal("stopped by rule", Assert.Throws<ScriptException>(() => script.Call("fail", new object[] { "throw", ctx })).Message);
                // A missing host property raises `ScriptReferenceException`, whose message names
                // the host path `ctx.svc` and the property.
                ScriptReferenceException missing = Assert.Throws<ScriptReferenceException>(() => script.Call("fail", new object[] { "host", ctx }));
                Assert.Equal("ScriptReferenceException: ctx.svc has no property 'nothing'", missing.Message);
                // `calls` is a variable, not a function, so calling it is rejected with
                // `InvalidOperationException`.
                Assert.Throws<System.InvalidOperationException>(() => script.Call("calls", null));
                // An unclosed tag passed to `CreateXML` raises `XMLParseException`.
                Assert.Throws<XMLParseException>(() => script.GetScriptEnvironment().CreateXML("<open>"));
            }
            finally
            {
                script.Exit();
            }
        }
    }
}
