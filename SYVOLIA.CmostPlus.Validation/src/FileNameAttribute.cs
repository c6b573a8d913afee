/*
 * Validates a string property as a file name or, when IsFullPath is set, as a full path, using the
 * StringExtensions helpers. The checks run in order and the first failure returns its message,
 * which includes the display name or the value.
 */
using System.IO;

namespace SYVOLIA.CmostPlus.Validation
{
    public class FileNameAttribute : CmostValidationAttribute
    {
        public FileNameAttribute()
        {
            // IsFullPath starts as the opposite of IsFileName, so a default attribute checks only
            // the file name and never touches the existence flags.
            IsFileName = true;
            IsFullPath = !IsFileName;
            MustExist = false;
            MustNotExist = false;
            IsAllowRelativePath = false;
        }

        public bool IsFileName { get; set; }

        public bool IsFullPath { get; set; }

        public bool IsAllowRelativePath { get; set; }

        public bool MustExist { get; set; }

        public bool MustNotExist { get; set; }


        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            var fileName = value as string;
            // Null, non-string and empty values all pass here.
            if (string.IsNullOrEmpty(fileName))
            {
                return ValidationResult.Success;
            }

            if (IsFileName && !fileName.CmostIsValidFileName())
            {
                return new ValidationResult(context.DisplayName + " (" + fileName + ") contains invalid characters");
            }

            // This runs in every mode, so a value naming an existing directory is rejected even
            // when only the file name is checked.
            if (Directory.Exists(fileName))
            {
                return new ValidationResult(context.DisplayName + " (" + fileName + ") cannot be an existing directory.");
            }

            // The existence flags only take effect together with IsFullPath.
            if (IsFullPath && MustExist)
            {
                if (!fileName.CmostIsFileExists())
                {
                    return new ValidationResult("The given file (" + fileName + ") could not be found");
                }
            }

            // MustNotExist first needs a valid, existing containing directory, and only then
            // checks that the file itself is absent.
            if (IsFullPath && MustNotExist)
            {
                if (!fileName.CmostIsValidDirectory(IsAllowRelativePath))
                {
                    return new ValidationResult("The given path (" + fileName + ") is not valid");
                }
                if (fileName.CmostIsFileExists())
                {
                    return new ValidationResult("The given file (" + fileName + ") should not exist");
                }
            }

            if (IsFullPath && !fileName.CmostIsValidFullPath(IsAllowRelativePath))
            {
                return new ValidationResult("The given directory and/or path (" + fileName + ") is not valid");
            }

            return ValidationResult.Success;
        }
    }
}
