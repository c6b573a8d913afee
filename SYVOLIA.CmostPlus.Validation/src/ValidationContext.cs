using System;
using System.ComponentModel;

namespace SYVOLIA.CmostPlus.Validation
{
    /// <summary> 
    /// Describes the context in which a validation check is performed: the object
    /// instance being validated and the member currently being checked.
    /// </summary>
    public class ValidationContext
    {
        string displayName;
        private string memberName;

        public ValidationContext(object instance)
        {
            if (instance == null)
                throw new ArgumentException("instance");

            ObjectInstance = instance;
        }

        public string MemberName
        {
            get { return memberName; }

            set
            {
                // Changing the member clears the cached display name, so the next read looks it up
                // again.
                if (memberName != value)
                {
                    memberName = value;
                    displayName = null;
                }
            }
        }

        /// <summary>
        /// Gets the object instance
        /// </summary>
        public object ObjectInstance { get; private set; }

        /// <summary>
        /// Gets the Type of the instance.
        /// </summary>
        public Type ObjectType => ObjectInstance.GetType();

        /// <summary>
        /// Gets the display name for the member being validated. If a valid display name is not currently 
        /// available, the member name is returned. If both the display name and the member name are null 
        /// or empty, null or empty is returned.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(displayName))
                {
                    // The first DisplayNameAttribute on the property wins. The lookup is by name
                    // on the runtime type; an unset name or one that is no property finds none.
                    var attributes = ObjectType.GetProperty(MemberName ?? string.Empty)?.GetCustomAttributes(typeof(DisplayNameAttribute), true) ?? Array.Empty<object>();
                    if (attributes.Length > 0)
                    {
                        var attribute = attributes[0] as DisplayNameAttribute;
                        if (attribute != null)
                        {
                            displayName = attribute.DisplayName;
                        }
                    }
                }

                // falls back to member name if display name not set
                if (string.IsNullOrEmpty(displayName))
                {
                    // The member name is cached as the display name until MemberName changes.
                    displayName = MemberName;
                }

                return displayName;
            }

            set
            {
                // Assigning an explicit name overrides the attribute lookup until MemberName
                // changes.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("value");

                displayName = value;
            }
        }
    }
}
