/*
 * Tests the expression parser. Infix text is parsed into an expression and evaluated against an
 * EvaluatorVariables context, which holds local variables and context values. A global instance
 * holds registered getters and functions. The tests cover operator precedence, short-circuiting,
 * increments that write back into the context, RPN parsing, the parse cache and the null result
 * for bad text.
 */
using Rebar.Util;
using Xunit;

namespace Tests
{
    public class ExpressionParserTests
    {
        static double Eval(string text, EvaluatorVariables context)
        {
            return ExpressionParser.ParseInfixToExpression<double>(text).GetValue(context);
        }

        [Fact]
        public void GlobalGetterLocalVariableContextValueAndFunction()
        {
            // The global getter Test.Level reads the context value Level on each evaluation, so
            // the same expression gives different results in different contexts.
            EvaluatorVariables.Instance.SetVariable("Test.Level", new ContextVariableGetter((ref EvaluatorVariables c) => c.GetContextValue("Level", 0)));
            // Functions are registered globally under their @ name and receive the context, which
            // lets this one add the local bonus variable.
            EvaluatorFunctions.AddFunction("@Test.Length", (EvaluatorVariables c, string s) => s.Length + c["bonus"]);
            var context = new EvaluatorVariables { { "bonus", 10 } };
            context.SetContextValue("Level", 5);
            context.SetContextValue("Name", " fish ");
            // 5 * 2 + (3 + 10) + 4
            Assert.Equal(27, Eval("Test.Level * 2 + @Test.Length('abc') + ((string)$Name).Trim().Length", context));
        }

        [Theory]
        [InlineData("1 + 2 * 3 - 4 / 2", 5)]
        [InlineData("(1 + 2) * 3", 9)]
        [InlineData("-x * 2 + 10 % 4", -4)]
        [InlineData("1 + 1 == 2 && x > 2 || 0", 1)]
        [InlineData("!0 + !x", 1)]
        [InlineData("x < 1 ? 10 : x == 3 ? 20 : 30", 20)]
        [InlineData("x ?? 7", 3)]
        [InlineData("unknown ?? 7", 7)]
        [InlineData("unknown", 0)]
        [InlineData("@lerp(0, 10, x / 6) + @lerp(0, 10, x) + @rand() * 0", 15)]
        public void PrecedenceConditionalAndCoalescing(string text, double expected)
        {
            // Each row runs with x set to 3. For example, x ?? 7 gives 3 because x is set, unknown
            // ?? 7 gives 7, and a bare unknown variable reads as 0.
            Assert.Equal(expected, Eval(text, new EvaluatorVariables { { "x", 3 } }));
        }

        [Fact]
        public void AndOrSkipTheirRightSide()
        {
            var context = new EvaluatorVariables { { "n", 0 } };
            // In n && n++ the false left side stops evaluation, and in n == 0 || n++ the true left
            // side does. So n is never incremented and stays 0.
            Assert.Equal(0, Eval("n && n++", context));
            Assert.Equal(1, Eval("n == 0 || n++", context));
            Assert.Equal(0, context["n"]);
        }

        [Fact]
        public void IncrementWritesTheVariable()
        {
            var context = new EvaluatorVariables { { "x", 3 } };
            // x++ yields 3 and writes 4, so x++ + x is 3 + 4 = 7. Then --x lowers the stored 4
            // back to 3 and yields 3.
            Assert.Equal(7, Eval("x++ + x", context));
            Assert.Equal(3, Eval("--x", context));
            Assert.Equal(3, context["x"]);
        }

        [Fact]
        public void FunctionsRpnAndCache()
        {
            bool constant;
            // The RPN 1 2 + 3 * means (1 + 2) * 3 = 9. It has no variables, so it is reported
            // constant.
            Assert.Equal(9, ExpressionParser.ParseRPNToFunction<double>("1 2 + 3 *", out constant, false)());
            Assert.True(constant);
            // With a null context, x > 1 evaluates to 0, and because the text uses a variable it
            // is reported non-constant.
            Assert.Equal(0, ExpressionParser.ParseInfixToFunction<double>("x > 1", out constant)(null));
            Assert.False(constant);
            // With caching on, the same text returns the same expression object.
            Assert.Same(ExpressionParser.ParseInfixToExpression<double>("x + 1", true), ExpressionParser.ParseInfixToExpression<double>("x + 1", true));
        }

        [Theory]
        [InlineData("1 +")]
        [InlineData("(1 + 2")]
        [InlineData("2 # 3")]
        [InlineData("@Test.Missing('a')")]
        [InlineData("missing(1)")]
        public void BadTextOrUnknownFunctionGivesNull(string text)
        {
            bool constant;
            // Incomplete text, an unknown operator and an unregistered function all yield null
            // from both parse entry points instead of throwing.
            Assert.Null(ExpressionParser.ParseInfixToExpression<double>(text));
            Assert.Null(ExpressionParser.ParseInfixToFunction<double>(text, out constant));
        }
    }
}
