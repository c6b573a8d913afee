using System.Collections.Generic;

namespace ResultsApiCS
{
    /// <summary>
    /// A time series variable (parameter): its name, unit, dimensionality, the handle the native
    /// library knows it by, and the components and tracers it is reported for.
    /// </summary>
    public class Variable
    {
        public Variable(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string UnitString { get; set; }
        public List<int> Dimensionalities { get; set; }
        public uint Index { get; set; }
        public List<string> Components { get; set; }
        public List<string> Tracers { get; set; }
    }
}
