/*
 * Checks the ECMAScript engine. Execute runs a script and returns null when there are no errors,
 * and the script sets its result through SE.returnValue. A function the script defines can be
 * called by name later, and a compile error comes back as text or, from DirectRun, as an
 * exception.
 */
using System.Text;
using BrileRix.Util.Scripting;
using Xunit;

namespace BrileRix.Tests.Util
{
    public class ScriptingTests
    {
        [Fact]
        public void ScriptRunsAndItsFunctionsCanBeCalled()
        {
            ScriptingEngine engine = ScriptingEngineFactory.Create(ScriptingEngine_Constants.ST_ECMASCRIPT);
            StringBuilder errors = engine.Execute("function add(a, b) { return a + b; }\nSE.returnValue = add(2, 3);");
            Assert.Null(errors);
            // The return value prints with a decimal part: 2 + 3 gives "5.0".
            Assert.Equal("5.0", engine.GetReturnValue().ToString());
            engine.Call("add", new object[] { 4, 5 });
            Assert.Equal("9.0", engine.GetReturnValue().ToString());
        }

        [Fact]
        public void CompileErrorIsReturnedAndDirectRunThrows()
        {
            ScriptingEngine engine = ScriptingEngineFactory.Create(ScriptingEngine_Constants.ST_ECMASCRIPT);
            StringBuilder errors = engine.Execute("var a = 1;\nfunction (");
            // Execute reports the error as text naming the second line of the script instead of
            // throwing, while DirectRun throws ScriptingException.
            Assert.Contains("on line 2", errors.ToString());
            Assert.Throws<ScriptingException>(() => engine.DirectRun("function (", "broken", null, 0));
        }
    }
}
