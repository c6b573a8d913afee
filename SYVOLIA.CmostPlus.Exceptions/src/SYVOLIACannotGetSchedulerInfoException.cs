/*
 * Exception for failing to get scheduler information; it keeps the schedulers mode and
 * troubleshooting text beside the message and adds them, one per line, to its text form.
 */
using System;

namespace SYVOLIA.CmostPlus.Exceptions
{
    public class SYVOLIACannotGetSchedulerInfoException : Exception
    {
        /// <summary>
        /// These are private and can only be read through ToString.
        /// </summary>
        private string schedulersMode;
        private string troubleshooting;

        public SYVOLIACannotGetSchedulerInfoException(string errorMessage, string jobSchedulersMode, string troubleshootingInfo)
            : base(errorMessage)
        {
            schedulersMode = jobSchedulersMode;
            troubleshooting = troubleshootingInfo;
        }

        public override string ToString()
        {
            return Message + Environment.NewLine + "Schedulers Mode: " + schedulersMode + Environment.NewLine +
                   "Troubleshooting: " + troubleshooting;
        }
    }
}
