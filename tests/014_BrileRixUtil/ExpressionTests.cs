/*
 * Compiles and evaluates small expressions against a callback in which x, ORDER and four() all
 * yield 4.0. Each test calls Compile before Evaluate.
 */
using BrileRix.Framework.Util;
using BrileRix.Util.Expression;
using Xunit;

namespace BrileRix.Tests.Util
{
    public class ExpressionTests
    {
        /// <summary>
        /// Returns 4.0 at the token's column for every variable and every call, whatever the name
        /// or arguments. The Exists checks accept only x, ORDER and four.
        /// </summary>
        private class Variables : CallBack
        {
            public OperandToken VarValue(OperandToken t)
            {
                return new OperandToken(t.GetColumn(), OperandToken.FLOAT, 4.0);
            }

            public OperandToken FuncValue(OperandToken t, JArrayList args)
            {
                return new OperandToken(t.GetColumn(), OperandToken.FLOAT, 4.0);
            }

            public bool VarExists(string name)
            {
                return name == "x" || name == "ORDER";
            }

            public bool FuncExists(string name)
            {
                return name == "four";
            }
        }

        [Fact]
        public void ExpressionIsEvaluatedWithTheCallersVariables()
        {
            // With x = 4, 4 * (2 + 3) = 20 > 19, so the result is true.
            Expression e = new Expression("x * (2 + 3) > 19", new Variables());
            e.Compile();
            Assert.True(e.Evaluate().GetAsBoolean());
        }

        [Fact]
        public void BooleansCompareWithNotEqual()
        {
            // NE compares two booleans: true NE false gives true.
            Expression e = new Expression("x > 1 NE x > 9", new Variables());
            e.Compile();
            Assert.True(e.Evaluate().GetAsBoolean());
        }

        [Fact]
        public void OperatorWordDoesNotRunIntoAnIdentifier()
        {
            // This holds only if ORDER, which starts with the letters of OR, is read as one
            // variable: 4 + 1 == 5.
            Expression e = new Expression("ORDER + 1 == 5 AND x == 4", new Variables());
            e.Compile();
            Assert.True(e.Evaluate().GetAsBoolean());
        }

        [Fact]
        public void StringTooLargeForADoubleIsStillAString()
        {
            // Both literals are beyond double range, so these equalities hold only if each operand
            // stays a string.
            Expression e = new Expression("'8E310' == '8E310' AND '1e400' != 'A1'", new Variables());
            e.Compile();
            Assert.True(e.Evaluate().GetAsBoolean());
        }

        [Fact]
        public void BuiltInFunctionCompilesWithOnlyAnOperatorCallBack()
        {
            // The long 8 shows that '7' comes back as a number, not as text joined to 1.
            Expression e = new Expression("toFixed('7') + 1", new OpOverloadCallBackImpl());
            e.Compile();
            Assert.Equal(8L, e.Evaluate().GetAsLong());
        }

        [Fact]
        public void FunctionArgumentMayBeASum()
        {
            // With x = 4 the conditional gives 2, so 3 * 2 = 6.
            Expression e = new Expression("toFixed(1 + 2) * toFixed(x > 1 ? 2 : 3)", new Variables());
            e.Compile();
            Assert.Equal(6L, e.Evaluate().GetAsLong());
        }

        [Fact]
        public void NumberMayStartWithAPeriod()
        {
            Expression e = new Expression(".5 * 3", new Variables());
            e.Compile();
            Assert.Equal(1.5, e.Evaluate().GetAsDouble());
        }

        [Fact]
        public void ConditionalsChainRightToLeft()
        {
            // Parsed as x > 1 ? 'a' : (x > 9 ? 'b' : 'c'), which gives 'a'.
            Expression e = new Expression("x > 1 ? 'a' : x > 9 ? 'b' : 'c'", new Variables());
            e.Compile();
            Assert.Equal("a", e.Evaluate().GetAsString());
        }

        [Fact]
        public void EmptyCallMayStandInsideParentheses()
        {
            Expression e = new Expression("(four()) * 2", new Variables());
            e.Compile();
            Assert.Equal(8.0, e.Evaluate().GetAsDouble());
        }

        [Fact]
        public void UnaryOperatorsMayFollowEachOther()
        {
            // -(-4) + 1 = 5.
            Expression e = new Expression("- -x + 1", new Variables());
            e.Compile();
            Assert.Equal(5.0, e.Evaluate().GetAsDouble());
        }

        [Fact]
        public void BadExpressionIsASyntaxError()
        {
            Expression e = new Expression("x * 2)", new Variables());
            // The constructor accepts the stray parenthesis, and only Compile throws.
            Assert.Throws<ExSyntax>(() => e.Compile());
        }
    }
}
