/*
 * Reads and writes XML-backed files. The version check scans the first lines of a database or
 * config file for Major and Minor tags to decide whether conversion is needed, and the other
 * methods deserialize an object from a file, ensure a directory exists, and serialize an object to
 * a file. Read failures quietly return default(T), while directory and write failures are shown
 * through CmostRootObject.ShowCustomMessage and reported as false.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using SYVOLIA.CmostPlus.Validation;

namespace SYVOLIA.CmostPlus.Basics
{
    public static class XmlFileHelper
    {
        #region fields
        /// <summary>
        /// Matching runs one line at a time, so a tag pair split across lines is not found; the
        /// lazy group takes the text between the first pair on a line.
        /// </summary>
        private static readonly Regex regMajor = new Regex(@"<Major>(.*?)</Major>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex regMinor = new Regex(@"<Minor>(.*?)</Minor>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        #endregion fields
        #region public methods
        /// <summary>
        /// Cmost application database file (or .exe.config) could be either 2010 or 2011, as indicated by Major and Minor values.
        /// 2010.3 and 2011.0 are equal 
        /// </summary>
        public static bool IsCmsConversionNeeded(string cmsFileName, out string version)
        {
            int intMajor = 0;
            int intMinor = 0;

            // FileShare.ReadWrite lets the file be read even while another process has it open for
            // writing.
            using (FileStream fs = new FileStream(cmsFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs, Encoding.Default))
                {
                    // Only the first 100 lines are scanned; a tag lying further down leaves its
                    // value at 0.
                    for (int i = 0; i < 100; i++)//major, minor都在前100行
                    {
                        string line = sr.ReadLine();
                        if (line == null)//当 txt文件最后一行也读完时，line===null
                        {
                            break;
                        }

                        Match matchMajor = regMajor.Match(line);
                        if (matchMajor.Success)
                        {
                            // Each matching line reassigns the value, so a later tag overwrites an
                            // earlier one.
                            StringExtensionMethods.CmostIsInt32(matchMajor.Groups[1].Value, out intMajor);
                        }

                        Match matchMinor = regMinor.Match(line);
                        if (matchMinor.Success)
                        {
                            StringExtensionMethods.CmostIsInt32(matchMinor.Groups[1].Value, out intMinor);
                        }

                        if (intMajor > 0 && intMinor > 0)//只有当两个值都读取后才停止读取
                        {
                            break;
                        }
                    }

                    sr.Close();
                    fs.Close();

                    version = string.Format("{0}.{1}", intMajor, intMinor);
                    // Example: Major 2011 and Minor 0 give version "2011.0", and the result is
                    // true because 0 < 2011 ≤ Constants.MajorVersion2016; a file with no Major tag
                    // gives false.
                    return (intMajor > 0) && (intMajor <= Constants.MajorVersion2016);
                }
            }
        }

        public static T ReadObjectFromFile<T>(string fileFullPath)
        {
            T objectFromFile = default(T);

            // A missing file returns default(T), which is null for reference types, without trying
            // to deserialize.
            bool isFileExists = fileFullPath.CmostIsFileExists();
            if (!isFileExists)
            {
                return objectFromFile;
            }

            try
            {
                using (FileStream readFileStream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read))
                {
                    var serializer = new XmlSerializer(typeof(T));

                    objectFromFile = (T)serializer.Deserialize(readFileStream);
                }
            }
            catch
            {
                // Any read or deserialization error also yields default(T), so callers cannot tell
                // a corrupt file from a missing one.
                objectFromFile = default(T);
            }

            return objectFromFile;
        }

        /// <summary>
        ///  to make sure there is no error to create directory no matter what the path is
        /// </summary>
        public static bool DirectoryExistence(string path)
        {
            // An invalid path returns false before any file system call and shows no message.
            if(path.CmostIsValidPath() == false)
            {
                return false;
            }

            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                CmostRootObject.ShowCustomMessage(null, ex.ToString(), null, CmostMessageTypes.Information, MessageButtons.Ok);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses xmlWriter to avoid SYVOLIA writing problem.
        /// </summary>
        public static bool WriteObjectToFile<T>(T objectToWrite, string fileFullPath, string errorMessageToInclude)
        {
            string errorMessageToShow = errorMessageToInclude + "\n";
            try
            {
                using (FileStream writeFileStream = new FileStream(fileFullPath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // OpenOrCreate does not truncate, so the length is reset to zero; otherwise a
                    // shorter new document would leave stale bytes after its end.
                    writeFileStream.Position = 0;
                    writeFileStream.SetLength(0);

                    var settings = new XmlWriterSettings();
                    settings.Indent = true;
                    using (XmlWriter xmlWriter = XmlWriter.Create(writeFileStream, settings))
                    {
                        var serializer = new XmlSerializer(typeof(T));
                        serializer.Serialize(xmlWriter, objectToWrite);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Only access errors include the caller's message and the path; other exceptions
                // show ex.ToString() without it.
                errorMessageToShow = errorMessageToShow + @"Cannot access file '" + fileFullPath + @"'.";
                CmostRootObject.ShowCustomMessage(null, errorMessageToShow, null, CmostMessageTypes.Information, MessageButtons.Ok);
                return false;
            }
            catch (Exception ex)
            {
                CmostRootObject.ShowCustomMessage(null, ex.ToString(), null, CmostMessageTypes.Information, MessageButtons.Ok);
                return false;
            }
            return true;
        }
        #endregion public methods
    }
}
