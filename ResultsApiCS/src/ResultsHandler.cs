/*
 * Declares the enumerations and the callback delegate signatures that native results-library
 * functions use to pass data back into managed code. Every delegate uses the StdCall convention
 * and takes a client_data string first. Each array parameter carries a SizeParamIndex that names
 * the count argument, so the marshaller knows how many elements to copy. Enum members have
 * explicit integer values, which fixes the numbers that cross the native boundary.
 */
using System;
using System.Runtime.InteropServices;

namespace ResultsApiCS
{
    #region Enumerated Values

    /// <summary>The type of a result vector (the geometry it represents. A well (producer), a sector(completion)? etc</summary>
    public enum results_origin_type
    {
        /// <summary>
        /// Zero is the default value of an uninitialised results_origin_type, so an unset origin
        /// reads as OT_UNKNOWN.
        /// </summary>
        OT_UNKNOWN = 0,
        Foundation_Property = 1,
        Well_Completion_Property = 2,
        Well_Operation_Property = 3,
        Grid_Time_Property = 4,
        Perforation_Property = 5,
        Region_Property = 6,
        GridMap_Time_Property = 7,
        Surface_Network_Property = 8,
        Well_Iactive_And_Controls = 9,
        Wellbore_Properties = 10
    } 

    /// <summary>Representation of the different numbering systems used to measure depth in a well</summary>
    public enum distance_type
    { 
        /// <summary>Measured distance (MD)</summary>
        DT_MEASURED = 0,
        /// <summary>True vertical depth (TVD)</summary>
        DT_TRUE_VERTICAL    = 0x1
    }

    /// <summary>Classification type for a path (trajectory) through blocks</summary>
    public enum path_type
    {
        /// <summary>Well path</summary> 
        PT_WELL = 0x1,
        /// <summary>Trajectory path</summary> 
        PT_TRAJECTORY = 0x2,
        /// <summary>Linear path</summary> 
        PT_LINEAR = 0x3
    }

    /// <summary>The type of simulator used to generate data</summary>
    public enum results_simulatortype
    { 
        /// <summary>
        /// As with the other enums here, zero doubles as the default, so an unset simulator type
        /// reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0, 
        IMEX = 1, 
        GEM = 2, 
        STARS = 3,
        EXCEL = 4
    }

    /// <summary>The current unit setting to use when converting an individual unit (e.g. temperature in Celsius to Kelvin)</summary> 
    public enum results_unit_system
    { 
        /// <summary>
        /// US_SI is zero and therefore the default for an unset unit system.
        /// </summary>
        US_SI = 0, 
        US_FIELD = 1, 
        US_LAB = 2, 
        US_MODSI = 3
    }

    #endregion

    #region Delegate callback mappings

    /// <summary>
    /// The size argument (index 2) sets the length of dates, offsets and value alike. For example,
    /// size 3 yields three dates, three offsets and three floats. FetchData skips any call with
    /// size zero.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void TimeValuesHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, [MarshalAs(UnmanagedType.I4)]int handle, [MarshalAs(UnmanagedType.U4)] uint size, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] dates, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] offsets, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] float[] value);

    /// <summary>
    /// Carries only strings, so nothing is sized. GetVariable builds a single Variable from the
    /// name and unit.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ParameterHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPStr)] string unit);

    /// <summary>
    /// dim is sized by num_dim (index 4) and holds signed bytes. The Variables property widens each
    /// one to int.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void TimevalueVariableHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, [MarshalAs(UnmanagedType.LPStr)] string origin_name,
                                                    [MarshalAs(UnmanagedType.U4)] uint index, [MarshalAs(UnmanagedType.LPStr)] string unit_string, [MarshalAs(UnmanagedType.U4)] uint num_dim,
                                                    [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] sbyte[] dim);

    /// <summary>
    /// dimensions is sized by num_dim at index 3, so a three-dimensional grid delivers three uint
    /// entries.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void GridHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, [MarshalAs(UnmanagedType.U4)] uint gridHandle, [MarshalAs(UnmanagedType.U4)] uint timeStepHandle, [MarshalAs(UnmanagedType.U4)] uint num_dim, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] uint[] dimensions);

    /// <summary>
    /// The origin crosses as the enum's underlying int value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void AvailableOriginTypesHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, results_origin_type origin );

    /// <summary>
    /// list length comes from size at index 1.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ListHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, [MarshalAs(UnmanagedType.U4)] uint size, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] uint[] list);

    /// <summary>
    /// index follows the string. The Origins property ignores it and keeps values in callback
    /// order.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void StringValueHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, [MarshalAs(UnmanagedType.LPStr)] string value, [MarshalAs(UnmanagedType.U4)] uint index);

    /// <summary>
    /// Each call delivers one distance/property pair as single-precision floats.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void PropertyVsDistanceDataHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, [MarshalAs(UnmanagedType.R4)] float distance, [MarshalAs(UnmanagedType.R4)] float property);

    /// <summary>
    /// Shares the layout of TimevalueVariableHandler, with dim sized by num_dim at index 4.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void SpatPropHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, [MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.U4)] uint handle, [MarshalAs(UnmanagedType.LPStr)] string unit_string, [MarshalAs(UnmanagedType.U4)] uint num_dim, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] sbyte[] dim);

    /// <summary>
    /// offset and date are marshalled as 8-byte doubles, while the timestep is an unsigned 32-bit
    /// value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void TimetableEntryHandler([MarshalAs(UnmanagedType.LPStr)] string client_data, [MarshalAs(UnmanagedType.U4)] uint timestep, [MarshalAs(UnmanagedType.R8)] double offset, [MarshalAs(UnmanagedType.R8)] double date);

    #endregion
}
