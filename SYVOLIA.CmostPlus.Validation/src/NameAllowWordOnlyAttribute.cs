/*
 * Holds two name rules for strings. One accepts only ASCII letters, digits, underscore and,
 * optionally, space. The other requires the first character to be a letter. Both let null,
 * non-string and empty values pass.
 */
using System.Text;

namespace SYVOLIA.CmostPlus.Validation
{
    public class NameAllowWordOnlyAttribute : CmostValidationAttribute
    {
        /// <summary>
        /// ASCII codes for the range bounds and the two allowed punctuation characters, compared
        /// against each UTF-8 byte.
        /// </summary>
        private const byte A_value = 65;
        private const byte Z_value = 90;
        private const byte a_value = 97;
        private const byte z_value = 122;
        private const byte zero_value = 48;
        private const byte nine_value = 57;
        private const byte space_value = 32;
        private const byte underscore_value = 95;

        /// <summary>
        /// This flag decides both whether the space byte passes and which message is returned.
        /// </summary>
        private bool isSpaceAllowed = true;
        public NameAllowWordOnlyAttribute(bool isSpaceAllowed = true)
        {
            this.isSpaceAllowed = isSpaceAllowed;
        }

        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            var stringValue = value as string;

            if (string.IsNullOrEmpty(stringValue))
            {
                return ValidationResult.Success;
            }

            string msg = isSpaceAllowed ? "The Name can only contain alphabetic characters, numeric values, space and underscore"
                            : "The Name can only contain alphabetic characters, numeric values, and underscore";

            // UTF-8 encodes every non-ASCII character as bytes of 128 or more, so a letter such as
            // 'é' falls outside all the ranges and fails.
            var bytes = Encoding.UTF8.GetBytes(stringValue.ToCharArray());

            foreach (var b in bytes)
            {
                // With spaces allowed, "my_name 2" passes byte by byte, while "my-name" fails at
                // the hyphen.
                if (!((b >= A_value && b <= Z_value) || 
                    (b >= a_value && b <= z_value) || 
                    (b >= zero_value && b <= nine_value) || 
                    (b == space_value && isSpaceAllowed) || 
                    (b == underscore_value)))
                {
                    return new ValidationResult(msg);
                }
            }

            return ValidationResult.Success;
        }
    }

    public class NameStartWithAlphabeticAttribute : CmostValidationAttribute
    {
        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            var stringValue = value as string;

            if (string.IsNullOrEmpty(stringValue))
            {
                return ValidationResult.Success;
            }

            // IgnoreCase lets [a-z] match upper case too, so "Abc" and "abc" pass while "1abc" or
            // "_abc" fail.
            if (!System.Text.RegularExpressions.Regex.Match(stringValue, "^[a-z]", 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
            {
                return new ValidationResult("The Name must begin with an alphabetic character");
            }

            return ValidationResult.Success;
        }
    }
    
}
