/*
 * Declares two plain data holders with no behaviour of their own: UnitConversionInfo pairs a
 * dimensionality and a unit string with a gain and an offset, and UnitInfo names a dimension
 * together with an internal and an output unit string. Every property reads and writes a private
 * field, and each class has a single constructor that sets all four of its fields.
 */
namespace cmostx.connections.shared
{
    public class UnitConversionInfo
    {
        # region Constructor

        public UnitConversionInfo(sbyte dim, string unitString, double gain, double offset)
        {
            dimensionality = dim;
            this.unitString = unitString;
            this.gain = gain;
            this.offset = offset;
        }

        #endregion Constructor

        #region Fields & Getters & Setters

        /// <summary>
        /// This initializer value never survives construction, because the only constructor assigns
        /// this field; the same holds for the unitString, gain and offset initializers.
        /// </summary>
        private sbyte dimensionality = 1;

        public sbyte Dimensionality
        {
            get { return dimensionality; }
            set { dimensionality = value; }
        }

        private string unitString = string.Empty;

        public string UnitString
        {
            get { return unitString; }
            set { unitString = value; }
        }

        private double gain = 1.0;

        public double Gain
        {
            get { return gain; }
            set { gain = value; }
        }

        private double offset = 0.0;

        public double Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        #endregion Fields & Getters & Setters
    }

    public class UnitInfo
    {
        # region Constructor

        public UnitInfo(sbyte dim, string dimName, string internalUnit, string outputUnit)
        {
            this.dim = dim;
            this.dimName = dimName;
            this.internalUnit = internalUnit;
            this.outputUnit = outputUnit;
        }

        #endregion Constructor

        #region Fields & Getters & Setters

        /// <summary>
        /// As in UnitConversionInfo, the only constructor assigns all four fields, so these initial
        /// values, including "Time" and "day", are always replaced.
        /// </summary>
        private sbyte dim = 1;

        public sbyte Dim
        {
            get { return dim; }
            set { dim = value; }
        }

        private string dimName = "Time";

        public string DimName
        {
            get { return dimName; }
            set { dimName = value; }
        }

        private string internalUnit = "day";

        public string InternalUnit
        {
            get { return internalUnit; }
            set { internalUnit = value; }
        }

        private string outputUnit = "day";

        public string OutputUnit
        {
            get { return outputUnit; }
            set { outputUnit = value; }
        }

        #endregion Fields & Getters & Setters
    }
}
