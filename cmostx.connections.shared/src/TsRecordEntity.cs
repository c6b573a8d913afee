using SYVOLIA.CmostPlus.MathPlus;
using System.Collections.Generic;

namespace cmostx.connections.shared
{

    /// <summary>
    /// Fundamental information of a ISrTimeSeries used by TimeSeriesData.
    /// </summary>
    /// <remarks> This class is only used in the connections project. </remarks>
    public class TsRecordEntity
    {
        #region Public Fields

        /// <summary>
        /// The family name.
        /// </summary>
        public string FamilyName { get; private set; }

        /// <summary>
        /// The key name of the data block.
        /// </summary>
        public string ItsKey { get; private set; }
        #endregion

        #region Public Properties

        /// <summary>
        /// Original file source of the vector data.
        /// </summary>
        public DataSource Source { get; private set; }

        /// <summary>
        /// The origin type of the time series.
        /// </summary>
        public OriginTypes OriginType { get; private set; }

        /// <summary>
        /// Name of the origin.
        /// </summary>
        public string OriginName { get; private set; }

        /// <summary>
        /// Time series property name, null if not a ISrDoubleProperty.
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// Property string unit, null if not a ISrDoubleProperty.
        /// </summary>
        public string PropertyStringUnit { set; get; }

        /// <summary>
        /// Start simulation time, null if not a ISrTsGroup.
        /// </summary>
        public double StartTime { get; set; }

        /// <summary>
        /// Array with 5 dimensionalities for mass, length, time, moles, temperature.
        /// Could be NULL.
        /// </summary>
        public List<sbyte> PropertyUnitDims { set; get; }

        /// <summary>
        /// Time data in days. 
        /// </summary>
        public double[] Times { get; set; }

        /// <summary>
        /// Value data.
        /// </summary>
        public float[] Values { get; set; }

        #endregion

        #region Constructors & Destructor
        /// <summary>
        /// Copies only the identity from its, which must be non-null. The caller must set Times,
        /// Values, StartTime, PropertyStringUnit and PropertyUnitDims before TimeSeriesData.Create.
        /// Null arrays fail validation, and a null PropertyUnitDims makes List.AddRange throw.
        /// </summary>
        public TsRecordEntity(string familyName, ISrTimeSeries its)
        {
            this.FamilyName = familyName;
            // Together with the family name this key forms the SeriesName, for example
            // "Family_Key".
            this.ItsKey = its.GetItsKey();

            this.Source = its.Source;
            this.OriginType = its.OriginType;
            this.OriginName = its.OriginName;
            this.PropertyName = its.PropertyName;
        }
        #endregion
    }
}
