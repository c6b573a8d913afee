/*
 * Defines an exception that passes only a message string to Exception.
 */
using System;

namespace SYVOLIA.CmostPlus.Exceptions
{
    public class SYVOLIASr3FhfDataException : Exception
    {

        public SYVOLIASr3FhfDataException(string message) : base(message)
        {
        }

    }
}
