using System;
using System.Reflection; 

namespace SYVOLIA.CmostPlus.Validation
{
    /// <summary>
    /// Attribute to use to defer validation to a public static function on another class
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class CustomValidationAttribute : CmostValidationAttribute
    {
        private readonly Type classType;
        private readonly MethodInfo methodInfo;

        ///  <param name="validatorType">Type of class to call the static function on</param>
        ///  <param name="method">Name of the static function to call</param> 
        public CustomValidationAttribute(Type validatorType, string method)
        {
            classType = validatorType;
            if (classType == null)
                throw new ArgumentException("A valid class type needs to be specified");

            // Only a public static method with this exact name is found. It is invoked with
            // (value, context), so its parameters must accept those two arguments. Overloads
            // sharing the name make GetMethod throw AmbiguousMatchException.
            methodInfo = classType.GetMethod(method, BindingFlags.Static | BindingFlags.Public);
            if (methodInfo == null)
                throw new ArgumentException($"Could not find a static method {method} on {classType}");
        }

        /// <summary>
        /// Will call the passed in function and if it does not return ValidationResult.Success, it will return
        /// that value for the validate 
        /// </summary>
        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            // Exceptions thrown by the target method reach the caller wrapped in
            // TargetInvocationException.
            var result = methodInfo.Invoke(null, new[] { value, context });
            if (result == ValidationResult.Success)
                return ValidationResult.Success;

            if (result is ValidationResult customResult)
            {
                // The text is stored on the attribute so the IDataErrorInfo indexer can show it.
                // An empty custom message falls back to the formatted default.
                ErrorMessage = string.IsNullOrEmpty(customResult.Message)
                    ? FormatErrorMessage(context.DisplayName, value)
                    : customResult.Message;
                return customResult;
            }

            // Any return value that is not a ValidationResult, such as a bool, counts as a failure
            // with the default message.
            return new ValidationResult(FormatErrorMessage(context.DisplayName, value));
        }
    }
}
