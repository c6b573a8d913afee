using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace SYVOLIA.CmostPlus.Validation
{
    /// <summary>
    /// Base class used to enable properties to have validations applied from validation attributes. When a
    /// validation is applied, the IsValid property should be referenced to ensure the object is in a valid state.
    /// </summary>
    public class ValidatableObject : IDataErrorInfo, IValidationExceptionHandler
    {
        readonly Dictionary<string, Func<ValidatableObject, object>> propertyGetters;
        readonly Dictionary<string, IList<CmostValidationAttribute>> validators;
        readonly Dictionary<string, Func<ValidatableObject, object>> subObjects;
        readonly CmostValidationAttribute[] classValidators;
        private int validationExceptionCount;

        readonly ValidationContext context;

        public ValidatableObject()
        {
            // These maps are built by reflection for every instance, and only properties carrying
            // at least one validation attribute are included.
            validators = GetType().GetProperties()
                    .Where(p => GetValidations(p).Count != 0)
                    .ToDictionary(p => p.Name, GetValidations);

            // The same filter as above, so every key in validators has a matching getter.
            propertyGetters = GetType().GetProperties()
                    .Where(p => GetValidations(p).Count != 0)
                    .ToDictionary(p => p.Name, GetValueGetter);

            // A getter is null for a write-only property; that case is checked while validating.
            subObjects = GetType().GetProperties()
                    .Where(IsValidatableObject)
                    .ToDictionary(p => p.Name, GetValueGetter);

            // Class-level attributes are inherited from base classes as well.
            classValidators = (CmostValidationAttribute[])GetType()
                .GetCustomAttributes(typeof(CmostValidationAttribute), true);

            // A single context is shared by every check on this object, with MemberName changed
            // for each property in turn. Validations must therefore not run concurrently.
            context = new ValidationContext(this);
            LastValidationStatus = ValidationStatus.Valid;
        }

        /// <summary>
        /// Tells how many valid properties there are
        /// </summary>
        [Browsable(false)]
        public int ValidPropertiesCount
        {
            get
            {
                // The external exception count is subtracted from the count of fully valid
                // properties, so the result can drop below zero.
                return validators.Where(validator => validator.Value.All(
                    a => IsValid(validator.Key, a))).Count() - validationExceptionCount;
            }
        }

        /// <summary>
        /// Tells how many properties have validations enabled
        /// </summary>
        [Browsable(false)]
        public int TotalPropertiesWithValidationCount
        {
            get { return propertyGetters.Count(); }
        }

        /// <summary>
        /// Gets or sets the last known validation status.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public virtual ValidationStatus LastValidationStatus { get; set; }

        /// <summary>
        /// Will gather up all the validation errors on this object
        /// and take into account any nested ValidatableObject properties.
        /// Note: This method uses GetValidationResults and checks that everything returns ErrorCount == 0
        /// </summary>
        public bool IsValid()
        {
            return GetValidationResults().Errors.Count <= 0;
        }

        /// <summary>
        /// Attempts to validate all properties that have attached ValidationAttributes
        /// on them, in addition to look at any properties that are derived from 
        /// ValidatableObject. This allows for one call on a parent object to validate
        /// all child object as well.
        /// </summary>
        /// <returns>returns the collected validation results.</returns>
        public virtual ValidationResults GetValidationResults()
        {
            var results = new ValidationResults();

            foreach (var validator in validators)
            {
                var key = validator.Key;
                // MemberName must be set before validating so that DisplayName resolves this
                // property's name.
                context.MemberName = key;
                var value = propertyGetters[key](this);
                foreach (var attribute in validator.Value)
                {
                    ValidationResult result;
                    if (!attribute.TryValidate(value, context, out result))
                    {
                        results.Add(result);
                    }
                }
            }

            foreach (var subObject in subObjects)
            {
                var getter = subObject.Value;
                if (getter != null)
                {
                    var propertyValue = getter(this);
                    var child = propertyValue as ValidatableObject;
                    if (child != null)
                    {
                        // Errors from child objects are flattened into this object's results.
                        foreach (var result in child.GetValidationResults())
                        {
                            results.Add(result);
                        }
                        continue;
                    }

                    var listOfChildren = propertyValue as IEnumerable<ValidatableObject>;
                    if (listOfChildren != null)
                    {
                        foreach (var ch in listOfChildren)
                        {
                            foreach (var result in ch.GetValidationResults())
                            {
                                results.Add(result);
                            }
                        }
                    }
                }
            }

            // Class-level validators run last and receive this object as the value. MemberName
            // still holds the last property name at this point.
            foreach (var validator in classValidators)
            {
                ValidationResult result;
                if (!validator.TryValidate(this, context, out result))
                {
                    results.Add(result);
                }
            }

            // The status is recorded on every full pass and can be read later without validating
            // again.
            LastValidationStatus = results.Status;
            return results;
        }

        /// <summary>
        /// Indexer implementation for IDataErrorInfo behavior
        /// </summary>
        /// <param name="propertyName">name of property to retrieve errors for</param>
        /// <returns>a string of all validation errors</returns>
        [Browsable(false)]
        public string this[string propertyName]
        {
            get
            {
                // Names without validators return an empty string, which data binding treats as no
                // error.
                if (propertyGetters.ContainsKey(propertyName))
                {
                    var errorMessages = new List<string>();
                    foreach (var validator in validators[propertyName])
                    {
                        // This runs the validator again and stores its message in ErrorMessage,
                        // which is read on the next line.
                        if (!IsValid(propertyName, validator))
                        {
                            errorMessages.Add(validator.ErrorMessage);
                        }
                    }
                    return string.Join(Environment.NewLine, errorMessages);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// IDataErrorInfo Implementation
        /// 
        /// Gets a string of all the validation error messages for each  of this
        /// objects properties that are validated
        /// </summary>
        [Browsable(false)]
        public string Error
        {
            get
            {
                var errors = new List<string>();
                foreach (var validator in validators)
                {
                    // The indexer is evaluated twice per property, so every validator runs twice.
                    if (!string.IsNullOrEmpty(this[validator.Key]))
                    {
                        errors.Add(this[validator.Key]);
                    }
                }

                return string.Join(Environment.NewLine, errors.ToArray());
            }
        }

        public void ValidationExceptionsChanged(int count)
        {
            validationExceptionCount = count;
        }



        bool IsValid(string propertyName, CmostValidationAttribute validator)
        {
            context.MemberName = propertyName;
            var value = propertyGetters[propertyName](this);

            ValidationResult result;
            if (!validator.TryValidate(value, context, out result))
            {
                // The message is copied onto the attribute so the indexer can report it.
                validator.ErrorMessage = result.Message;
            }

            // Success is compared by reference, as in TryValidate.
            return result == ValidationResult.Success;
        }

        IList<CmostValidationAttribute> GetValidations(PropertyInfo property)
        {
            var attributes = property.GetCustomAttributes(typeof(CmostValidationAttribute), true).ToList();
            var returnValidators = new List<CmostValidationAttribute>();
            foreach (var validator in attributes)
            {
                // NoValidation markers are excluded so they do not count as validators.
                if (validator.GetType() != typeof(NoValidationAttribute))
                {
                    returnValidators.Add((CmostValidationAttribute)validator);
                }
            }
            return returnValidators;
        }

        Func<ValidatableObject, object> GetValueGetter(PropertyInfo property)
        {
            // A property without a getter gets null, and it is skipped while validating nested
            // objects.
            if (property.CanRead)
            {
                return
                    (o) => property.GetValue(o, null);
            }
            else
            {
                return null;
            }
        }

        bool IsValidatableObject(PropertyInfo property)
        {
            if (property.GetCustomAttributes(typeof(NoValidationAttribute), true).Any()) return false;

            if (typeof(ValidatableObject).IsAssignableFrom(property.PropertyType))
            {
                return true;
            }

            // This also matches through covariance, so a List of a derived type counts as nested
            // children.
            if (typeof(IEnumerable<ValidatableObject>).IsAssignableFrom(property.PropertyType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This returns the public non-indexed properties of the base class, such as
        /// ValidPropertiesCount, so derived classes can exclude them.
        /// </summary>
        protected static List<string> GetValidateObjectNamesToExclude()
        {
            var names = new List<string>();

            var type = typeof(ValidatableObject);
            var properties = type.GetProperties();

            foreach (var property in properties)
            {
                var indexParams = property.GetIndexParameters();
                if (indexParams.Length == 0)
                {
                    names.Add(property.Name);
                }
            }

            return names;
        }
    }
}
