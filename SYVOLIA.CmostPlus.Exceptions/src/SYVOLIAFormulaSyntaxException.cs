/*
 * Exception for a formula that failed syntax checking; it keeps both the formula as written and
 * the script it was translated into, so both can be shown before the message in the text form.
 */
using System;

namespace SYVOLIA.CmostPlus.Exceptions
{
    public class SYVOLIAFormulaSyntaxException : Exception
    {
        public string OriginalFormula
        {
            get{ return originalFormula; }
        }

        public string TranslatedScript
        {
            get{ return translatedScript; }
        }

        private string originalFormula = string.Empty;
        private string translatedScript = string.Empty;

        public SYVOLIAFormulaSyntaxException(string formula, string script, string message)
            :base(message)
        {
            originalFormula = formula;
            translatedScript = script;
        }
        public override string ToString()
        {
            // Message comes last, after the two formula lines; no stack trace or inner exception
            // text is included.
            return "Details of SYVOLIAFormulaSyntaxException." + Environment.NewLine +
                "OriginalFormula: " + originalFormula + Environment.NewLine +
                "TranslatedScript: " + translatedScript + Environment.NewLine +
                Message;
        }
    }
}
