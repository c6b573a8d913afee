using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection; 

namespace SYVOLIA.CmostPlus.Validation
{
    /// <summary>
    /// Extended version of the Range attribute, supporting the ability to pull the Min and Max
    /// values dynamically from other properties. This is done by using a simple path separated
    /// by '.'. 
    /// For example:
    /// [DynamicRange(DynamicMin = "Parent.Min", DynamicMax = "Parent.Max")] would take the value from the Min and Max property of the Parent instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DynamicRangeAttribute : RangeAttribute
    {
        /// <summary>
        /// Dynamic version of the Minimum property. Support nested property access by using
        /// a '.' to separate items.
        /// </summary>
        public string DynamicMin { get; set; }

        /// <summary>
        /// Dynamic version of the maximum property. Support nested property access by using
        /// a '.' to separate items. 
        /// </summary>
        public string DynamicMax { get; set; } 

        /// <summary>
        /// Will dynamically look up the Minimum and Maximum properties from the DynamicMin and DynamicMax 
        /// properties. This property is lazy in that it will cache the values once its looked up.
        /// </summary>
        public override ValidationResult IsValid(object value, ValidationContext context)
        {
            // As these values will only change when a new instance 
            // of ValidatableObject is created, this means we can cache
            // these results for later use. 
            var minPath = new Queue<string>(DynamicMin.Split(new[] { "." }, StringSplitOptions.None));
            // Both paths must be set. Each is split on '.', so "Parent.Max" becomes the queue
            // ["Parent", "Max"].
            var maxPath = new Queue<string>(DynamicMax.Split(new[] { "." }, StringSplitOptions.None));
            
            // The PropertyInfo chains are resolved from the declared types on the first call and
            // then cached on this attribute instance. Only the property values are read again on
            // later calls.
            if (minInfos == null)
            {
                minInfos = ResolvePropertyInfo(context.ObjectType, minPath);
                maxInfos = ResolvePropertyInfo(context.ObjectType, maxPath);
            } 

            // Values are read fresh on every call because they belong to the instance and can
            // change between validations.
            Minimum = GetPropertyValue(minInfos, context.ObjectInstance);
            Maximum = GetPropertyValue(maxInfos, context.ObjectInstance);
            // A bound that is not set yet, e.g. an unset nullable number, leaves no range to check.
            if (Minimum == null || Maximum == null)
                return ValidationResult.Success;
             
            // The operand type follows the runtime type of the minimum found, for example int when
            // Parent.Min is an int.
            OperandType = Minimum.GetType();
             
            return base.IsValid(value, context);
        }

        private IEnumerable<PropertyInfo> maxInfos;
        private IEnumerable<PropertyInfo> minInfos;

        /// <summary>
        /// Each getter is applied to the result of the previous one. An empty chain, or a null
        /// part on the way, returns null.
        /// </summary>
        private object GetPropertyValue(IEnumerable<PropertyInfo> pInfos, object instance)
        {
            object value = null;
            foreach (var pInfo in pInfos)
            {
                value = instance == null ? null : pInfo.GetValue(instance, null);
                instance = value;
            }

            return value;
        }

        /// <summary>
        /// The queue is consumed one segment per recursive call. An empty segment, as in "A..B",
        /// ends the chain at that point.
        /// </summary>
        private IEnumerable<PropertyInfo> ResolvePropertyInfo(Type objType, Queue<string> propertyPath)
        {
            var propertyInfos = new List<PropertyInfo>();
            var name = propertyPath.Dequeue();
            if (!string.IsNullOrEmpty(name))
            {
                var prop = objType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                // A name that does not match a public instance property fails when the chain is
                // resolved, not at attribute construction.
                if (prop == null)
                    throw new InvalidOperationException(
                        $"Could not find '{name}' on type '{objType}'");

                propertyInfos.Add(prop);

                if (propertyPath.Count > 0)
                    propertyInfos.AddRange(ResolvePropertyInfo(prop.PropertyType, propertyPath));
            }

            return propertyInfos;
        }
    }
}
