/*
 * Evaluates JavaScript text on one V8 engine shared by all callers, after prepending a set of
 * upper-case helper functions such as IF, LOOKUP and POWER. Calls are serialized by a lock because
 * the engine is a single static instance, and globals a script defines stay in that engine for
 * later calls. Evaluate returns the result as text, or on any exception returns false together
 * with an error text that holds the exception and the script.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.ClearScript.V8;

namespace SYVOLIA.CmostPlus.Basics
{
    public static class V8ScriptEvaluator
    {
        private static readonly object locker = new object();
        /// <summary>
        /// The static constructor exposes double and int to scripts as host types before first use.
        /// </summary>
        private static readonly V8ScriptEngine engine = new V8ScriptEngine();

        private const string ABS = "function ABS(x)  {  return Math.abs(x); }";
        private const string COS = "function COS(x)  {  return Math.cos(x); }";
        private const string EXP = "function EXP(x)  {  return Math.exp(x); }";
        private const string LN = "function LN(x)  {  return Math.log(x); }";
        /// <summary>
        /// Base-10 log, exact for powers of ten, e.g. LOG10(1000) is 3.
        /// </summary>
        private const string LOG10 = "function LOG10(x)  { return Math.log10(x); }";
       
        private const string MAX = "function MAX(...args)  {  return Math.max(...args); }";
        private const string MIN = "function MIN(...args)  {  return Math.min(...args); }";
        private const string POWER = "function POWER(number, power)  {  return Math.pow(number, power); }";
        private const string SIN = "function SIN(x)  {  return Math.sin(x); }";
        private const string SQRT = "function SQRT(x)  {  return Math.sqrt(x); }";
        private const string TAN = "function TAN(x)  {  return Math.tan(x); }";

        /// <summary>
        /// IF is an ordinary function, so both value arguments are evaluated before the choice is
        /// made.
        /// </summary>
        private const string IF = "function IF(condition, valueTrue, valueFalse) { if(condition) {return valueTrue;} else {return valueFalse;} }";
        /// <summary>
        /// Returns b at the first index where a equals x under loose ==, so LOOKUP(2, [1,2],
        /// [10,20]) is 20; with no match it returns undefined.
        /// </summary>
        private const string LOOKUP = "function LOOKUP(x, a, b) {for (var i = 0; i < a.length; i++) {if (x == a[i]) {return b[i];} } }";
        
        private static readonly string[] helperFunctions = new string[] { ABS, COS, EXP, LN, LOG10, MAX, MIN, POWER, SIN, SQRT, TAN, IF, LOOKUP };
        /// <summary>
        /// The helpers are joined by line breaks and prepended to every script, so they are
        /// declared again on each call.
        /// </summary>
        private static readonly string predefined = string.Join(Environment.NewLine, helperFunctions);

        static V8ScriptEvaluator()
        {
            engine.AddHostType("double", typeof(double));
            engine.AddHostType("int", typeof(int));
        }

        public static bool Evaluate(string code, out string result, out string error)
        {
            try
            {
                lock (locker)
                {
                    // CollectGarbage(false) asks for a non-exhaustive collection after each
                    // successful run.
                    result = engine.Evaluate(predefined + Environment.NewLine + code).ToString();
                    engine.CollectGarbage(false);
                    error = string.Empty;
                    return true;
                }
            }
            catch (Exception e)
            {
                result = string.Empty;
                var errorBuilder = new StringBuilder();
                // Both the exception and the full script go into the error text, so the failing
                // code can be seen next to the message.
                errorBuilder.AppendLine($"V8ScriptEngine Evaluation Exception: {e}");
                errorBuilder.AppendLine("-------JavaScript Code Start----------------------");
                errorBuilder.AppendLine(code);
                errorBuilder.AppendLine("-------JavaScript Code End----------------------");
                error = errorBuilder.ToString();
                return false;
            }
        }
    }
}
