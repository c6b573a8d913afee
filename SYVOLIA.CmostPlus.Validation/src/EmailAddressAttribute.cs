using System;
using System.Net.Mail;

namespace SYVOLIA.CmostPlus.Validation
{
    /// <summary>
    /// Attribute representing if a field should have a valid email address
    /// </summary>
    public class EmailAddressAttribute : CmostValidationAttribute
    {
        /// <summary>
        /// Checks that the Value is a valid email address when cast as a string. If Value
        /// is null, empty or whitespace, an error result is returned.
        /// </summary>
        /// <param name="value">Email address to check</param>
        /// <param name="context">current validation context</param>
        /// <returns>a validation result with the information corrected set</returns>
        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            var email = value as string;
            if (string.IsNullOrWhiteSpace(email))
            {
                return new ValidationResult(ValidationType.Error,"Email address cannot be empty.");
            }

            try
            {
                var emailAddress = new MailAddress(email);
                if (emailAddress.Address != email)
                {
                    return new ValidationResult(ValidationType.Error,"Invalid email address");
                }
            }
            catch (Exception ex)
            {
                // The parser's own exception message is shown to the user.
                return new ValidationResult(ValidationType.Error,ex.Message);
            }

            // Success is signalled here by null, not by ValidationResult.Success.
            return null;
        }
    }
}
