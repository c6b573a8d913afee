/*
 * Exception for a property whose column could not be created, optionally with the binding that was
 * expected; its text form reports the binding and property name rather than the base message.
 */
using System;

namespace SYVOLIA.CmostPlus.Exceptions
{
    public class SYVOLIACannotCreateColumnException : Exception
    {
        public SYVOLIACannotCreateColumnException(string propertyName)
        {
            PropertyName = propertyName;
        }
        public SYVOLIACannotCreateColumnException(string propertyName, string errorMessage) : base(errorMessage) 
        {
            PropertyName = propertyName;
        }
        public SYVOLIACannotCreateColumnException(string propertyName, string expectedBinding, string errorMessage) : base(errorMessage) 
        {
            ExpectedBinding = expectedBinding;
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }

        public string ExpectedBinding { get; set; }

        public override string ToString()
        {
            // Message is not part of this text, and a null ExpectedBinding (the first two
            // constructors never set it) shows as empty quotes.
            return $"Expected binding \"{ExpectedBinding}\" for property \"{PropertyName}\"";
        }
    }
}
