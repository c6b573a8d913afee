using System;
using System.Globalization;

namespace SYVOLIA.CmostPlus.Validation
{
    /// <summary>
    /// Base class for all validation attributes (Required, Email, etc). This class is also used for 
    /// the class, and property validation. When applied to a property, it defines what should be
    /// valid for the property. 
    /// For example, if the EmailAddressAttribute is on the Email property, then
    /// IsValid will ensure that the value of Email is a valid email address.
    /// When applied to the class, it defines what should be valid for the class. For example,
    /// if a class attribute defines FromEmail and ToEmail are required, then IsValid will ensure
    /// that FromEmail and ToEmail are not empty.
    /// </summary>
    public abstract class CmostValidationAttribute : Attribute
    {
        /// <summary>
        /// Public for checking the validity of a property 
        /// to a given set of rules.
        /// </summary>
        /// <param name="value">the value to check</param>
        /// <param name="context">the context the value is located in</param>
        public abstract ValidationResult IsValid(object value, ValidationContext context);

        /// <summary>
        /// Creates a new CmostValidationAttribute class with the ErrorMessage
        /// property set to "{0} is not valid"
        /// </summary>
        protected CmostValidationAttribute()
        {
            // Placeholder {0} receives the display name and {1} the rejected value, matching the
            // arguments passed by FormatErrorMessage.
            ErrorMessageString = "{0} is not valid";
        }

        /// <summary>
        /// Creates a new CmostValidationAttribute with the ErrorMessage property
        /// set to the given value.
        /// </summary>
        /// <param name="errorMessage">The error message</param>
        protected CmostValidationAttribute(string errorMessage)
        {
            ErrorMessageString = errorMessage;
        } 

        /// <summary>
        /// Gets or sets the error message that will be used as a ValidationResult if
        /// the value being checked is not valid.
        /// </summary>
        private string errorMessage;
        /// <summary>
        /// This is kept apart from ErrorMessageString. ValidatableObject writes the text of the
        /// latest failure here so the IDataErrorInfo indexer can report it. It stays null until
        /// that happens.
        /// </summary>
        public string ErrorMessage { 
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
            }
        }

        /// <summary>
        /// Gets or sets the error message string that will be used when
        /// FormatErrorMessage is called
        /// </summary>
        public virtual string ErrorMessageString { get; set; }

        /// <summary>
        /// Applies formatting to an error message, based on the data field where the error occurred.
        /// </summary>
        /// <param name="name">The name to include in the formatted message.</param>
        /// <param name="value">The value that was not valid</param>
        /// <returns>An instance of the formatted error message.</returns>
        public virtual string FormatErrorMessage(string name, object value)
        {
            // The current culture is used, so numbers and dates in the message follow the user's
            // locale. Arguments with no matching placeholder are ignored, but a placeholder above
            // {1} throws FormatException.
            return string.Format(CultureInfo.CurrentCulture, ErrorMessageString,
                name, value);
        }

        /// <summary>
        /// Attempts to validate the given value and returns an appropriate value. This exists
        /// because IsValid returns ValidationResult.Success instead of true when everything
        /// is ok and in tests it becomes hard to not hard code this to check for anything 
        /// but true or false.
        /// </summary>
        /// <param name="value">The value to validate</param>
        /// <param name="validationContext">The current context</param>
        /// <param name="validationResult">The validation result</param>
        public bool TryValidate(object value, ValidationContext validationContext, out ValidationResult validationResult)
        {
            if (validationContext == null)
            {
                throw new ArgumentNullException("validationContext");
            }

            // Only the shared ValidationResult.Success instance counts as a pass, because the
            // comparisons below are by reference.
            validationResult = IsValid(value, validationContext);
            // A failing result that names no object gets the instance under validation, so results
            // collected from nested objects still show where they came from.
            if (validationResult != ValidationResult.Success && validationResult.Object == null)
            {
                validationResult.Object = validationContext.ObjectInstance;
            }

            return validationResult == ValidationResult.Success;
        }
    } 
}
