using System;

namespace CForce2.Engine
{
    /// <summary>
    /// The unit a property's value is given in, shown beside it by the property editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UnitStringAttribute : Attribute
    {
        public UnitStringAttribute(string unit)
        {
            UnitString = unit;
        }

        public string UnitString { get; }
    }
}
