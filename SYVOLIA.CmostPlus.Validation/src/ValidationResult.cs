/*
 * Holds one validation message with a severity, text, optional page name and an optionally
 * attached object. Constructors chain so that Message is set first and severity defaults to Error
 * until a typed constructor overrides it.
 */
using System;

namespace SYVOLIA.CmostPlus.Validation {

    public class ValidationResult {
        private readonly ValidationType validationType;

        /// <summary>
        /// Held weakly, so a result does not keep its attached object alive.
        /// </summary>
        private WeakReference objectTag;

        /// <summary>
        /// Success is a null reference, so callers detect success by comparing a result against
        /// null.
        /// </summary>
        public static readonly ValidationResult Success = null;

        public ValidationResult(string msg) {
            validationType = ValidationType.Error;
            Message = msg;
        }

        /// <summary>
        /// Formatted through string.Format, e.g. ("Value {0} too large", 5) gives "Value 5 too
        /// large".
        /// </summary>
        public ValidationResult(string format, params object[] args)
            : this(string.Format(format, args)) {
        }

        public ValidationResult(ValidationType theType, string message)
            : this(message) {
            validationType = theType;
        }

        public ValidationResult(ValidationType theType, string message, object attachTo) : this(theType, message) {
            Object = attachTo;
        }

        public ValidationType Type {
            get { return validationType; }
        }

        public string Message { get; set; }

        public object Object {
            get {
                // Returns null both when nothing was attached and when the target has been
                // collected.
                if (objectTag == null || !objectTag.IsAlive)
                    return null;
                else
                    return objectTag.Target;
            }
            set {
                objectTag = new WeakReference(value);
            }
        }

        public string PageName { get; set; }

        public override string ToString() {
            return $"{validationType} : {Message}";
        }

        /// <summary>
        /// Object is compared by reference and Message by string equality; PageName is ignored.
        /// </summary>
        public bool EqualsTo(ValidationResult other) {
            if (other == null)
                return false;
            else
                return Object == other.Object
                    && Message == other.Message
                    && validationType == other.validationType;
        }
    }
}
