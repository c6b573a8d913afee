/*
 * Requires a string naming an existing folder, and returns an Error result for empty or whitespace
 * input, invalid characters, or a missing folder.
 */
namespace SYVOLIA.CmostPlus.Validation
{    
    public class FolderNameAttribute : CmostValidationAttribute
    {
        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            var folderName = value as string;
            if (string.IsNullOrWhiteSpace(folderName))
            {
                return new ValidationResult(ValidationType.Error,"Folder name cannot be empty");
            }

            if (!folderName.CmostIsValidPath())
            {
                return new ValidationResult(ValidationType.Error, "Folder name contains invalid characters");
            }

            // The lookup gives up after five seconds, which reads as not existing. Success returns
            // null, not ValidationResult.Success.
            if (!StringExtensions.CmostDoesDirectoryExist(folderName).Result)
            {
                return new ValidationResult(ValidationType.Error,"Folder does not exist");
            }

            return null;
        }
    }
}
