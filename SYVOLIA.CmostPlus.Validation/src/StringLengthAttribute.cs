/*
 * Rejects strings longer than the length passed to the constructor; null, non-string, empty and
 * whitespace-only values pass.
 */
namespace SYVOLIA.CmostPlus.Validation
{
    public class StringLengthAttribute : CmostValidationAttribute
    {
        private int allowedLength = 256;
        public StringLengthAttribute(int length)
        {
            allowedLength = length;
        }

        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            var stringValue = value as string;
            // Whitespace-only strings skip the length check, so 300 spaces pass a limit of 256.
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return ValidationResult.Success;
            }

            if (stringValue.Length > allowedLength)
            {
                return new ValidationResult($"The allowed length is {allowedLength}");
            }

            return ValidationResult.Success; 
        }
    }
}
