using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace SYVOLIA.CmostPlus.Basics
{
    /// <summary>
    /// A formula as written in a &lt;cmost&gt; statement or a formula box, optionally in the form
    /// this[default]=expression. Variable values are code literals (numbers or quoted text).
    /// Python runs in IronPython; CmostExpression and SyvoliaBuilder run in V8ScriptEvaluator.
    /// In Python the last line is the result; earlier lines are run first as statements.
    /// </summary>
    public class CmostFormula
    {
        private static readonly Regex regThis = new Regex(@"^\s*this\[(.*?)\]\s*=", RegexOptions.Compiled);
        private static readonly Regex regCmost = new Regex("<cmost>(.*?)</cmost>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex regToken = new Regex(@"""[^""]*""|'[^']*'|(?<![\w.])[A-Za-z_]\w*\b(?!\s*\()", RegexOptions.Compiled);
        private static readonly HashSet<string> pythonKeywords = new HashSet<string> { "False", "None", "True", "and", "as", "assert", "break", "class", "continue", "def", "del", "elif", "else", "except", "finally", "for", "from", "global", "if", "import", "in", "is", "lambda", "nonlocal", "not", "or", "pass", "raise", "return", "try", "while", "with", "yield" };
        private static readonly object pythonLocker = new object();
        private static readonly ScriptEngine pythonEngine = Python.CreateEngine();

        private readonly string formula;
        private readonly Dictionary<string, string> variables;
        private readonly FormulaLanguages language;

        public CmostFormula(string formula) : this(formula, null, FormulaLanguages.Python)
        {
        }

        public CmostFormula(string formula, Dictionary<string, string> variables, FormulaLanguages language)
        {
            this.formula = formula ?? string.Empty;
            this.variables = variables ?? new Dictionary<string, string>();
            this.language = language;
        }

        /// <summary>
        /// names: the distinct variable names in the expression (not functions, members, text or keywords);
        /// defaultValue: the text inside this[...] or empty; objName: the trimmed expression.
        /// </summary>
        public void GetTokensForFindingCmostParameters(out string[] names, out string defaultValue, out string objName)
        {
            objName = splitDefault(out defaultValue).Trim();
            names = regToken.Matches(objName).Select(m => m.Value)
                .Where(token => token[0] != '"' && token[0] != '\'' && !pythonKeywords.Contains(token)).Distinct().ToArray();
        }

        public bool EvaluateToDouble(out double result, out string error)
        {
            result = double.NaN;
            if (!EvaluateToString(out string text, out error))
            {
                return false;
            }

            if (text.CmostIsDouble(out result))
            {
                return true;
            }

            error = "The formula result '" + text + "' is not a number.";
            return false;
        }

        public bool EvaluateToString(out string result, out string error)
        {
            string expression = splitDefault(out _);
            if (language != FormulaLanguages.Python)
            {
                var code = new StringBuilder();
                foreach (var kv in variables)
                {
                    code.AppendLine("var " + kv.Key + " = " + kv.Value + ";");
                }
                return V8ScriptEvaluator.Evaluate(code + expression, out result, out error);
            }

            try
            {
                List<string> lines = expression.Replace("\r\n", "\n").Split('\n').ToList();
                while (lines.Count > 1 && string.IsNullOrWhiteSpace(lines[lines.Count - 1]))
                {
                    lines.RemoveAt(lines.Count - 1);
                }

                string statements = string.Join("\n", variables.Select(kv => kv.Key + " = " + kv.Value).Concat(lines.Take(lines.Count - 1)));
                lock (pythonLocker)
                {
                    ScriptScope scope = pythonEngine.CreateScope();
                    pythonEngine.CreateScriptSourceFromString(statements, SourceCodeKind.Statements).Execute(scope);
                    object value = pythonEngine.CreateScriptSourceFromString(lines[lines.Count - 1].Trim(), SourceCodeKind.Expression).Execute(scope);
                    result = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                error = string.Empty;
                return true;
            }
            catch (Exception e)
            {
                result = string.Empty;
                error = "Python Evaluation Exception: " + pythonEngine.GetService<ExceptionOperations>().FormatException(e);
                return false;
            }
        }

        /// <summary>
        /// Each &lt;cmost&gt;...&lt;/cmost&gt; is replaced by its value as a Python formula with the
        /// given parameter values; a statement that fails to evaluate is left as written.
        /// </summary>
        public static string EvaluateStringWithCmostStatements(string line, Dictionary<string, string> parameters)
        {
            return regCmost.Replace(line, match =>
                new CmostFormula(match.Groups[1].Value, parameters, FormulaLanguages.Python).EvaluateToString(out string value, out _) ? value : match.Value);
        }

        private string splitDefault(out string defaultValue)
        {
            Match match = regThis.Match(formula);
            defaultValue = match.Success ? match.Groups[1].Value.Trim() : string.Empty;
            return match.Success ? formula.Substring(match.Length) : formula;
        }
    }
}
