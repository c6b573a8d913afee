using System;

namespace SYVOLIA.CmostPlus.Validation
{
    /// <summary>
    /// Validates that a property is not null or empty
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : CmostValidationAttribute
    {
        public RequiredAttribute()
        {
            ErrorMessageString = "A value for {0} is required";
        }

        /// <summary>
        /// Validates that the value isn't null or empty
        /// </summary>
        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            // Only null and "" fail. Whitespace such as "  ", zero and empty collections all pass.
            if (value == null || (value is string stringValue && string.IsNullOrEmpty(stringValue)))
            {
                return new ValidationResult(
                    FormatErrorMessage(context.DisplayName, value));
            }

            return ValidationResult.Success;
        }
    }
}
