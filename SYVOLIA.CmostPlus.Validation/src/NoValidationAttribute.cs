using System;

namespace SYVOLIA.CmostPlus.Validation
{
    /// <summary>
    /// Used to indicate that a ValidatableObject should not perform 
    /// validation when checking nested objects
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class NoValidationAttribute : CmostValidationAttribute
    {
        /// <summary>
        /// This attribute always passes. GetValidations also drops it from property lists, and
        /// IsValidatableObject skips properties marked with it.
        /// </summary>
        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            return ValidationResult.Success;
        }
    }
}
