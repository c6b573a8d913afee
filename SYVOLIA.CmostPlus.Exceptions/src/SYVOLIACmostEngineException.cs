/*
 * Exception raised around an engine action; it records the action name and related content, with
 * an optional inner exception that is passed to the base constructor.
 */
using System;

namespace SYVOLIA.CmostPlus.Exceptions
{
    public class SYVOLIACmostEngineException : Exception
    {
        public string Action { get; }
        public string Content { get; }
        public SYVOLIACmostEngineException(string action, string errorMessage, string content, Exception innerException = null) : base(errorMessage, innerException)
        {
            Action = action;
            Content = content;
        }
        public override string ToString()
        {
            string msg = "Details of SYVOLIACmostEngineException:";
            msg += Environment.NewLine + "Source: " + Source;
            msg += Environment.NewLine + "Action: " + Action;
            msg += Environment.NewLine + "ErrorMessage: " + Message;
            msg += Environment.NewLine + "ErrorContent: " + Content;
            // The inner exception's full ToString text goes after a header line, so any chain of
            // nested causes is shown one after another.
            if (InnerException != null)
            {
                msg += Environment.NewLine + "Inner exception:";
                msg += Environment.NewLine + InnerException.ToString();
            }
            return msg;
        }
    }
}
