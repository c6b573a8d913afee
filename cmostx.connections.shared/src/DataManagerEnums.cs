namespace cmostx.connections.shared
{
	using System.Collections.Generic;
	using System.ComponentModel;

	#region CalculationFrequencies
	/// <summary>
	/// Members use implicit values starting at 0, so reordering or inserting members changes the
	/// numbers behind any stored values.
	/// </summary>
	[TypeConverter(typeof(CalculationFrequenciesConverter))]
	public enum CalculationFrequencies
	{
		/// <summary>
		/// Use the time stop of common data points in time series definitions.
		/// </summary>
		EveryCommonDataPoint,
		/// <summary>
		/// Every minute.
		/// </summary>
		EveryMinute,
		/// <summary>
		/// Every hour.
		/// </summary>
		EveryHour,
		/// <summary>
		/// Every day.
		/// </summary>
		EveryDay,
		/// <summary>
		/// Every month.
		/// </summary>
		EveryMonth,
		/// <summary>
		/// Every season.
		/// </summary>
		EveryQuarter,
		/// <summary>
		/// Every year.
		/// </summary>
		EveryYear
	}
	#endregion

	#region CmostEventLevel
	public enum CmostEventLevel
	{
		Error,
		Warning,
		Information
	}
	#endregion

	#region CmostJobPriority
	public enum CmostJobPriority
	{
		Low,
		Normal,
		High
	}
	#endregion

	#region CmostJobStatus
	public enum CmostJobStatus
	{
		Pending,		
		Finished
	}
	#endregion

	#region CmostSolutionCategory
	public enum CmostSolutionCategory
	{
		General,
		BaseCase,
		Optimal,
		UserRating,
		Field,
		Undefined,
		Rating1,
		Rating2,
		Rating3,
		Rating4,
		Rating5
	}
	#endregion

	#region ContinuousParSampling
	[TypeConverter(typeof(ContinuousParSamplingConverter))]
	public enum ContinuousParSampling
	{
		PredefinedLevels,
		ContinuousUniform,
		ContinuousPriorDistribution
	}
	#endregion

	#region CurveSmoothingMethod
	[TypeConverter(typeof(CurveSmoothingMethodConverter))]
	public enum CurveSmoothingMethod
	{
		/// <summary>
		/// These Description texts only take effect if CurveSmoothingMethodConverter reads them.
		/// The enum itself does not use them.
		/// </summary>
		[Description("None")]
		None,
		[Description("Weighted Moving Average")]
		WeightedMovingAverage,
		[Description("Aitken Interpolation")]
		AitkenInterpolation,
		[Description("Akima Interpolation")]
		AkimaInterpolation,
		[Description("Cubic Spline")]
		CubicSpline
	}
	#endregion

	#region DataCreator
	public enum DataCreator
	{
		Field,
		Proxy,
		Simulator,
		WinsmorPV
	}
	#endregion

	#region DataSource
	/// <summary>
	/// Which simulation grid a value belongs to.
	/// </summary>
	public enum DataSource
	{
		Reservoir,
		Geomechanics,
		SR3
	}
	#endregion

	#region DerivedCaseResultStatus
	public enum DerivedCaseResultStatus
	{
		Unknown,
		Killed,
		Failed,
		NormalTermination,
		AbnormalTermination,
		Warnings
	}
	#endregion

	#region DiscreteParSampling
	[TypeConverter(typeof(DiscreteParSamplingConverter))]
	public enum DiscreteParSampling
	{
		EqualProbable,
		HonorPriorDistribution
	}
	#endregion

	#region DistancePath
	[TypeConverter(typeof(DistancePathConverter))]
	public enum DistancePath
	{
		[Description("MD")]
		Md,
		[Description("TVD")]
		Tvd
	}
	#endregion

	#region FieldDataTypes
	public enum FieldDataTypes
	{
		Fhf,
		WellLog,
		Unknown
	}
	#endregion

	#region FiniteDifferenceOptions
	/// <summary>
	/// The declaration order here differs from the converter's map order. Only the underlying
	/// numbers, 0 to 2, depend on this order.
	/// </summary>
	[TypeConverter(typeof(FiniteDifferenceOptionsConverter))]
	public enum FiniteDifferenceOptions
	{
		/// <summary>
		/// Represents backward difference method.
		/// </summary>
		BackwardDifference,
		/// <summary>
		/// Represents forward difference method.
		/// </summary>
		ForwardDifference,
		/// <summary>
		/// Represents central difference method.
		/// </summary>
		CentralDifference
	}
	#endregion

	#region GetParDataTransferVarsAllDelegate
	public delegate Dictionary<string, string> GetParDataTransferVarsAllDelegate();
	#endregion

	#region GetParDataTransferVarsPartialDelegate
	public delegate Dictionary<string, string> GetParDataTransferVarsPartialDelegate(Parameter parInEdit);
	#endregion

	#region IDiscreteCandidate
	public interface IDiscreteCandidate
	{
		double PriorProbability
		{
			get;
		}
		string TextValue
		{
			get;
		}
	}
	#endregion

	#region IRepeatableBaseData
	public interface IRepeatableBaseData
	{
		bool CanRepeat();
		IRepeatableBaseData RepeatForAnotherOriginName(string anotherOriginName);
	}
	#endregion

	#region ISrTimeSeries
	public interface ISrTimeSeries
	{
		DataSource Source { get; }
		OriginTypes OriginType { get; }
		string OriginName { get; set; }
		string PropertyName { get; set; }
	}
	#endregion

	#region JobStatusBrief
	public enum JobStatusBrief
	{
		Unknown,
		Waiting,
		Running,
		Failed,
		Killed,
		Complete
	}
	#endregion

	#region NpvDefinitionPropertyFilter
	[TypeConverter(typeof(PropertyFilterConverter))]
	public enum NpvDefinitionPropertyFilter
	{
		DailyRate,
		MonthlyRate,
		QuarterlyRate,
		YearlyRate,
		InstantaneousRate,
		AllProperties
	}
	#endregion

	#region NumericalIntegrationOptions
	/// <summary>
	/// Implicit values run from 0 for BackwardRectangle to 2 for TrapezoidalRule. The converter map
	/// must cover all three.
	/// </summary>
	[TypeConverter(typeof(NumericalIntegrationOptionsConverter))]
	public enum NumericalIntegrationOptions
	{
		/// <summary>
		/// Represents the rectangle integration method.
		/// </summary>
		BackwardRectangle,
		ForwardRectangle,
		/// <summary>
		/// Represents the trapezoidal integration method.
		/// </summary>
		TrapezoidalRule,
		[Browsable(false)]
		Trapezoidal = TrapezoidalRule
	}
	#endregion

	#region OriginTypes
	/// <summary>
	/// Represent an origin in DBC that is uncertain.
	/// </summary>
	public enum OriginTypes
	{
		WELLS,
		GROUPS,
		/// <summary>
		/// SPECIALS marks origins that CanRepeat refuses to copy to another origin.
		/// </summary>
		SPECIALS,
		SECTORS,
		LAYERS,
		LEASES,
		FLEXWELL,
		ISEGWELL,
		MULTITYPE,
		BLOCK,
		NETWORKS,
		WELL,
		FIELD,
		FoundationProperty,
		WellCompletionProperty,
		WellOperationProperty,
		GridTimeProperty,
		PerforationProperty,
		RegionProperty,
		SparseGridTimeProperty,
		SurfaceNetworkProperty,
		WellIactiveAndControls,
		WellBoreProperties,
		FACILITIES,
		FORMULAS
	}
	#endregion

	#region OutputFrequencies
	/// <summary>
	/// Shares CalculationFrequenciesConverter with CalculationFrequencies. The members line up
	/// one-to-one by position, except that the first is named differently.
	/// </summary>
	[TypeConverter(typeof(CalculationFrequenciesConverter))]
	public enum OutputFrequencies
	{
		ALLDataPoints,
		EveryMinute,
		EveryHour,
		EveryDay,
		EveryMonth,
		EveryQuarter,
		EveryYear
	}
	#endregion

	#region ParNature
	[TypeConverter(typeof(ParNatureConverter))]
	public enum ParNature
	{
		BrownUncertain,
		GreenUncertain,
		Control
	}
	#endregion

	#region ParSource
	[TypeConverter(typeof(ParSourceConverter))]
	public enum ParSource
	{
		ContinuousDouble,
		DiscreteDouble,
		DiscreteInteger,
		DiscreteText,
		Formula,
		Textbox,
		DesignTable
	}
	#endregion

	#region PorosityType
	public enum PorosityType
	{
		[Description("Undefined")]
		Undefined,
		[Description("Matrix")]
		Matrix,
		[Description("Fracture")]
		Fracture,
		[Description("All")]
		All
	}
	#endregion

	#region PreSimFileTypes
	[TypeConverter(typeof(PreSimFileTypesConverter))]
	public enum PreSimFileTypes
	{
		ParameterFile,
		TemporaryDatasetFile,
		SyvoliaDatFile,
		GocadScriptFile,
		UserFile,
		Undefined
	}
	#endregion

	#region PropVsDistType
	[TypeConverter(typeof(PropVsDistTypeConverter))]
	public enum PropVsDistType
	{
		[Description("Along linear path")]
		AlongLinearPath = 1,
		[Description("Along well path")]
		AlongWellPath = 2,
		[Description("Along trajectory")]
		AlongWellTrajectory = 3
	}
	#endregion

	#region ShowEventOptions
	public enum ShowEventOptions
	{
		ShowError,
		ShowWarning,
		ShowInformation,
		ShowAll
	}
	#endregion

	#region Simulator
	public enum Simulator
	{
		IMEX,
		GEM,
		STARS,
		CoFlow,
		Unknown,
		Excel
	}
	#endregion

	#region TimeUnits
	/// <summary>
	/// Generalizes enum of time units for all possible time peripherals.  This will be casted to SPE Time Unit.
	/// </summary>
	public enum TimeUnits
	{
		/// <summary>
		/// Every second.
		/// </summary>
		Second,
		/// <summary>
		/// Every minute.
		/// </summary>
		Minute,
		/// <summary>
		/// Every hour.
		/// </summary>
		Hour,
		/// <summary>
		/// Every day.
		/// </summary>
		Day,
		/// <summary>
		/// Every month.
		/// </summary>
		Month,
		/// <summary>
		/// Every season.
		/// </summary>
		Quarter,
		/// <summary>
		/// Every year.
		/// </summary>
		Year
	}
	#endregion

	#region TransformationOptions
	/// <summary>
	/// Represents options to adjust time series with given mathematical function.
	/// </summary>
	[TypeConverter(typeof(TransformationOptionsConverter))]
	public enum TransformationOptions
	{
		/// <summary>
		/// Represent no transformation option.
		/// </summary>
		None,
		/// <summary>
		/// Represent numerical integration transformation option.
		/// </summary>
		NumericalIntegration,
		/// <summary>
		/// Represent numerical difference transformation option.
		/// </summary>
		NumericalDifferentiation,
		/// <summary>
		/// Represent moving average transformation option.
		/// </summary>
		MovingAverage
	}
	#endregion

	#region WellTrajFileType
	[TypeConverter(typeof(WellTrajFileTypeConverter))]
	public enum WellTrajFileType
	{
		/// <summary>
		/// Explicit numbers with a gap between 8 and 12. Keep existing values unchanged when adding
		/// members, and note that 0 is not a defined value.
		/// </summary>
		ProductionAnalyst = 1,
		Table = 2,
		Zmap = 3,
		Gocad = 4,
		Rms = 5,
		EarthVision = 6,
		Las = 7,
		EclWellConnection = 8,
		OilFieldManager = 12
	}
	#endregion

	#region WorkPlans
	[TypeConverter(typeof(WorkPlansConverter))]
	public enum WorkPlans
	{
		[Description("All Time")]
		AllTime,
		[Description("Evenings and Weekends")]
		EveningsWeekends,
		[Description("Weekends")]
		Weekends
	}
	#endregion

	#region WorkingUnits
	public enum WorkingUnits
	{
		SI,
		Field,
		Lab,
		Melange
	}
	#endregion

}
