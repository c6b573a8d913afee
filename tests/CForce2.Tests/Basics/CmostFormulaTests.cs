using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using SYVOLIA.CmostPlus.Basics;
using Xunit;
using Xunit.Abstractions;

namespace CForce2.Tests.Basics
{
    public class CmostFormulaTests
    {
        private readonly ITestOutputHelper output;

        public CmostFormulaTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void PythonFormulasEvaluateWithParameterValues()
        {
            var pars = new Dictionary<string, string> { ["PERM"] = "3", ["POR"] = "0.25", ["GRID"] = "\"grid_a.inc\"" };

            Assert.True(new CmostFormula("this[100]=PERM * 2 + POR", pars, FormulaLanguages.Python).EvaluateToDouble(out double value, out string error), error);
            Assert.Equal(6.25, value);
            Assert.True(new CmostFormula("k = PERM + 1\nif k > 3:\n    k = k * 10\nk", pars, FormulaLanguages.Python).EvaluateToString(out string text, out error), error);
            Assert.Equal("40", text);
            Assert.Equal("*INCLUDE 'grid_a.inc' ** 6", CmostFormula.EvaluateStringWithCmostStatements("*INCLUDE '<cmost>this[\"g.inc\"]=GRID</cmost>' ** <CMOST>PERM*2</CMOST>", pars));

            new CmostFormula("this[100]=PERM").GetTokensForFindingCmostParameters(out string[] names, out string defaultValue, out string objName);
            Assert.Equal(new[] { "PERM" }, names);
            Assert.Equal(("100", "PERM"), (defaultValue, objName));
            new CmostFormula("pow(K1, 2) + K2 * \"K3\"").GetTokensForFindingCmostParameters(out names, out defaultValue, out objName);
            Assert.Equal(new[] { "K1", "K2" }, names);
            Assert.Equal("", defaultValue);
            new CmostFormula("this[2]=SKINHI if KV > 0.5 and not LOWK else None").GetTokensForFindingCmostParameters(out names, out _, out _);
            Assert.Equal(new[] { "SKINHI", "KV", "LOWK" }, names);

            Assert.False(new CmostFormula("PERM +* 2", pars, FormulaLanguages.Python).EvaluateToString(out _, out error));
            Assert.Contains("SyntaxError", error);
            Assert.False(new CmostFormula("GRID", pars, FormulaLanguages.Python).EvaluateToDouble(out _, out error));
            Assert.Equal("The formula result 'grid_a.inc' is not a number.", error);
            // CmostExpression is kept for stored settings only and is not offered in lists
            Assert.Equal(new object[] { FormulaLanguages.Python, FormulaLanguages.SyvoliaBuilder },
                TypeDescriptor.GetConverter(typeof(FormulaLanguages)).GetStandardValues().Cast<object>());
        }

        [Fact]
        public void CmostExpressionsEvaluateInV8()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                output.WriteLine($"Not run: V8 has a native package for linux-x64 only, this process is {RuntimeInformation.ProcessArchitecture}.");
                return;
            }

            var pars = new Dictionary<string, string> { ["PERM"] = "3" };
            Assert.True(new CmostFormula("IF(PERM > 1, POWER(PERM, 2), 0)", pars, FormulaLanguages.CmostExpression).EvaluateToDouble(out double value, out string error), error);
            Assert.Equal(9, value);
            Assert.True(V8ScriptEvaluator.Evaluate("LOOKUP(2, [1, 2], ['a', 'b'])", out string text, out error), error);
            Assert.Equal("b", text);
            Assert.True(V8ScriptEvaluator.Evaluate("Math.floor(LOG10(1000))", out text, out error), error);
            Assert.Equal("3", text);
            Assert.False(V8ScriptEvaluator.Evaluate("1 +", out _, out error));
            Assert.Contains("SyntaxError", error);
        }
    }
}
