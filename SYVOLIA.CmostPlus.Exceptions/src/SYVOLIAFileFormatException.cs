/*
 * Exception for a file that could not be read in the expected format; the file name and content
 * are set once by the constructor and then exposed read-only. Its text form lists the name,
 * content and message, then either the inner exception's text or, when there is none, a fixed list
 * of common causes.
 */
using System;

namespace SYVOLIA.CmostPlus.Exceptions
{
    public class SYVOLIAFileFormatException : Exception
    {
        public string FileName
        {
            get{ return fileName; }
        }
        public string FileContent
        {
            get{ return fileContent; }
        }

        /// <summary>
        /// The empty defaults only hold until the constructor runs, and it overwrites both with
        /// whatever is passed, null included.
        /// </summary>
        private string fileName = string.Empty;
        private string fileContent = string.Empty;

        public SYVOLIAFileFormatException(string fileName, string fileContent, string message, Exception inner)
            :base(message, inner)
        {
            this.fileName = fileName;
            this.fileContent = fileContent;
        }
        public override string ToString()
        {
            string msg = "Details of SYVOLIAFileFormatException.";
            msg += Environment.NewLine + "FileName: " + fileName;
            msg += Environment.NewLine + "FileContent: " + fileContent;
            msg += Environment.NewLine + Message;
            // The inner exception's text and the list of common causes never both appear: an inner
            // exception takes the place of the list.
            if (InnerException != null)
            {
                msg += Environment.NewLine + InnerException.ToString();
            }
            else
            {
                msg += Environment.NewLine + "Some common causes of the problem: ";
                msg += Environment.NewLine + "1. The first reference time immediately after the *RUN keyword was not specified with *DATE. CMOST AI requires that the first reference time must be specified with *DATE.";
                msg += Environment.NewLine + "2. Incorrect syntax in the file.";
                msg += Environment.NewLine + "3. Some required files are missing.";
                msg += Environment.NewLine + "4. You are trying to open a file that is created by a newer version of the software.";
                msg += Environment.NewLine + "5. SYVOLIA dictionary files are out-of-date.";
            }
            return msg;
        }
    }
}
