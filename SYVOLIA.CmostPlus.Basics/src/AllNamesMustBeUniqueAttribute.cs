/*
 * Turns a bool property that reports whether all names are unique into a validation error when it
 * is false.
 */
using System;
using SYVOLIA.CmostPlus.Validation;

namespace SYVOLIA.CmostPlus.Basics
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AllNamesMustBeUniqueAttribute : CmostValidationAttribute
    {
        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            // Unboxing needs a boxed bool, so a null value or a value of any other type throws
            // instead of failing validation.
            var areAllNamesUnique = (bool) value;
            if (areAllNamesUnique)
            {
                return ValidationResult.Success;
            }
            else
            {
                return new ValidationResult(ValidationType.Error, context.DisplayName);
            }
        }
    }
}
