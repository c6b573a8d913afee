/*
 * Fails validation for a Guid property that is null or equal to Guid.Empty, and returns a message
 * built from the property's display name.
 */
using System;
using SYVOLIA.CmostPlus.Validation;

namespace SYVOLIA.CmostPlus.Basics
{
    [AttributeUsage(AttributeTargets.Property)]
    public class GuidRequiredAttribute : CmostValidationAttribute
    {
        public GuidRequiredAttribute()
        {
            ErrorMessageString = "A value for {0} is required";
        }

        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            bool isNull = (value == null);
            // The Guid cast only runs when value is non-null, because && short-circuits; a
            // non-null value that is not a Guid throws here.
            bool isEmpty = (value != null && (Guid)value == Guid.Empty);
            if (isNull || isEmpty)
            {
                var errorMessage = FormatErrorMessage(context.DisplayName, value);
                return new ValidationResult(errorMessage);
            }
            else
            {
                return ValidationResult.Success;
            }
        }
    }
}
