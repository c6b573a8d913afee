/*
 * Managed wrapper over the native results library exposed through the ResultsAPI bindings: Project
 * owns a library context and one open project, DataFile queries a file opened in that project, and
 * LinearPath holds a path that can only be released through its project's handle. Most queries
 * pass a managed delegate to a native call; the delegate appends each delivered item to a local
 * list, and the list is returned as soon as the call comes back. Most native calls also take an
 * Error instance, which converts implicitly to the native error pointer. The Project constructor
 * must run first, creating the context and an empty project; Open or Create later swap in another
 * project, and Close releases the project before the context.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace ResultsApiCS
{
    /// <summary>
    /// A path created natively by DataFile.CreateLinearPath, kept together with the project whose
    /// handle is needed to release it.
    /// </summary>
    public class LinearPath
    {
        /// <summary>
        /// Yields an unbound path with an undefined handle and no project, so Destroy on it does
        /// nothing.
        /// </summary>
        public LinearPath()
        {
            _path_handle = ResultsAPI.UNDEFINED_HANDLE;
            _project = null;
            this.Name = "";
        }

        /// <summary>
        /// The handle must come from the given project, since Destroy releases it through that
        /// project's handle.
        /// </summary>
        public LinearPath(Project project, int path_handle, string name)
        {
            _path_handle = path_handle;
            _project = project;
            this.Name = name;
        }

        /// <summary>
        /// Releases the native path if Destroy was not called; this runs on the finalizer thread,
        /// after which the project it refers to may already be closed, and the path with it.
        /// </summary>
        ~LinearPath()
        {
            Destroy();
        }

        /// <summary>
        /// Can be called explicitly before the finalizer; after the first release the handle is
        /// undefined, so later calls, including the finalizer's, do nothing.
        /// </summary>
        public void Destroy()
        {
            if (_path_handle != ResultsAPI.UNDEFINED_HANDLE && _project.Handle != null)
            {
                // Needs the owning project's handle; a LinearPath built with the default
                // constructor keeps an undefined handle, and one whose project is closed was
                // released with that project, so neither reaches this line.
                ResultsAPI.results_destruct_linear_path(_project.Handle, _path_handle);
                _path_handle = ResultsAPI.UNDEFINED_HANDLE;
            }
        }

        public String Name { get; set; }
        /// <summary>
        /// Reinterprets the stored int handle as unsigned so it can be passed where
        /// DataFile.GetPvDCurve expects a well handle.
        /// </summary>
        public UInt32 Handle { get { return (UInt32)_path_handle; } }

        private int _path_handle;
        private Project _project;
    }

    /// <summary>
    /// One sample of a property-versus-distance curve, as delivered by the native callback in the
    /// GetPvDCurve methods.
    /// </summary>
    public class PvDItem
    {
        public PvDItem(Single d, Single v)
        { Distance = d; Value = v; }
        public Single Distance { get; set; }
        public Single Value { get; set; }
    }

    /// <summary>
    /// Unit and Dimensionality are only filled by DataFile.SpatialProperties; built through this
    /// constructor alone, they stay null.
    /// </summary>
    public class SpatialProperty
    {
        public SpatialProperty(String name, UInt32 handle)
        { Name = name; Handle = handle; }

        public String Name { get; set; }
        public String Unit { get; set; }
        public UInt32 Handle { get; set; }
        public List<int> Dimensionality { get; set; }
    }

    /// <summary>
    /// A grid handle paired with the time step it was reported for; Dimensions is filled by
    /// DataFile.Grids.
    /// </summary>
    public class Grid
    {
        public Grid(UInt32 gridHandle, UInt32 timeStepHandle)
        { GridHandle = gridHandle; TimeStepHandle = timeStepHandle; }

        public UInt32 GridHandle { get; set; }
        public UInt32 TimeStepHandle { get; set; }
        public List<UInt32> Dimensions{ get; set; }
    }

    /// <summary>
    /// Reads a file opened within a project; every query passes both the owning project's handle or
    /// context and this file's handle.
    /// </summary>
    public class DataFile
    {
        public enum PathType { Well, Trajectory, Linear };
        public enum DistanceType { MeasuredDepth, TrueVerticalDepth };

        /// <summary>
        /// Leaves project and handle null; instances used for queries come from Project.OpenFile,
        /// since each query reads the owning project.
        /// </summary>
        public DataFile()
        {
            _project = null;
            _handle = null;
            _error = new Error();
        }
        /// <summary>
        /// Each file gets its own native error object, released by the Error finalizer.
        /// </summary>
        public DataFile(Project project, SWIGTYPE_p_filehandle handle)
        {
            _project = project;
            _handle = handle;
            _error = new Error();
        }

        public results_simulatortype SimulatorType {
            get {return ResultsAPI.results_get_simulator_type(_handle, _error);}
        }
        /// <summary>
        /// Unlike the other queries, this one passes the project's context rather than its project
        /// handle; the client data argument is null and the handler ignores it.
        /// </summary>
        public List<results_origin_type> AvailableOriginTypes {
            get
            {
                List<results_origin_type> originTypes = new List<results_origin_type>();

                AvailableOriginTypesHandler handler = delegate(String client_data, results_origin_type originType)
                {
                    originTypes.Add(originType);
                };

                ResultsAPI.results_get_all_available_origin_types(_project.Context, _handle, handler, null, _error);

                return originTypes;
            }
        }

        public TimeSeries CreateTimeSeries(results_origin_type type)
        {
            return new TimeSeries(ResultsAPI.results_create_timeseries(_project.Handle, _handle, type, _error));
        }

        /// <summary>
        /// Each read makes its own native call fetching both times and keeps only the start, so
        /// reading start and end together costs two calls.
        /// </summary>
        public Double SimulationStartTime {
            get {
                double start, end;
                ResultsAPI.results_get_simulation_start_and_end_times(_project.Handle, _handle, out start, out end, _error);
                return start;
            }
        }

        public Double SimulationEndTime {
            get {
                double start, end;
                ResultsAPI.results_get_simulation_start_and_end_times(_project.Handle, _handle, out start, out end, _error);
                return end;
            }
        }
        /// <summary>
        /// The index the native call delivers with each well name becomes that well's Handle.
        /// </summary>
        public List<HandleTextPair> Wells
        {
            get
            {
                List<HandleTextPair> wells = new List<HandleTextPair>();
                ResultsAPI.results_get_wells(_project.Handle, _handle,
                  new StringValueHandler(delegate(String client_data, String value, uint index) { wells.Add(new HandleTextPair(index, value)); }),
                  null, _error);
                return wells;
            }
        }

        public SWIGTYPE_p_filehandle Handle { get { return _handle; } }

        /// <summary>
        /// Each grid's dimension list copies the first size entries of the native array; a size of
        /// zero gives an empty list.
        /// </summary>
        public List<Grid> Grids
        {
            get
            {
                List<Grid> grids = new List<Grid>();

                GridHandler handler = delegate(String client_data, uint gridHandle, uint timeStepHandle, uint size, uint[] dimensions)
                {
                    Grid grid = new Grid(gridHandle, timeStepHandle);
                    grid.Dimensions = new List<uint>();

                    for (int index=0; index<size; ++index)
                        grid.Dimensions.Add(dimensions[index]);
                    
                    grids.Add(grid);
                };

                ResultsAPI.results_get_grids(_project.Handle, _handle, handler, null, _error);

                return grids;
            }
        }

        /// <summary>
        /// Each dimensionality entry arrives as an sbyte and is widened to int, keeping its sign;
        /// only the first num_dim entries are read.
        /// </summary>
        public List<SpatialProperty> SpatialProperties
        {
            get
            {
                List<SpatialProperty> spatprops = new List<SpatialProperty>();

                SpatPropHandler handler = delegate(String client_data, String name, UInt32 handle, String unit, UInt32 num_dim, sbyte[] dim_data)
                {
                    SpatialProperty prop = new SpatialProperty(name, handle);
                    prop.Unit = unit;
                    List<int> dimList = new List<int>();
                    for (int index=0; index<num_dim; ++index)
                        dimList.Add(dim_data[index]);
                    prop.Dimensionality = dimList;
                    spatprops.Add(prop);
                };
                ResultsAPI.results_get_available_spatial_properties(_project.Handle, _handle, handler, null, _error);

                return spatprops;
            }
        }

        /// <summary>
        /// Each callback adds one entry in delivery order; the list is empty if the file reports no
        /// time steps.
        /// </summary>
        public List<TimeStepInfo> TimeTable
        {
            get
            {
                List<TimeStepInfo> table = new List<TimeStepInfo>();

                TimetableEntryHandler handler = delegate(String client_data, UInt32 timestep, Double offset, Double date)
                {
                    TimeStepInfo step = new TimeStepInfo();
                    step.Index = timestep;
                    step.Date = date;
                    step.Offset = offset;
                    table.Add(step);
                };
                ResultsAPI.results_get_time_table_entries(_project.Handle, _handle, handler, null, _error);

                return table;
            }
        }

        /// <summary>
        /// Only the step indices are kept; the text delivered with each step is discarded. The well
        /// handle is cast to int for the native signature.
        /// </summary>
        public List<UInt32> GetTimesForPath(UInt32 well_handle)
        {
            List<UInt32> indices = new List<UInt32>();
            StringValueHandler handler = delegate(String client_data, String timestep_text, UInt32 timestep_index)
            {
                indices.Add(timestep_index);
            };

            ResultsAPI.results_get_timesteps_for_path(_project.Handle, _handle, (int)well_handle, handler, null, _error);

            return indices;
        }

        /// <summary>
        /// Collects the refined dimensions the native call reports for the given cell on that grid
        /// and time step; an empty list results if the handler is never called.
        /// </summary>
        public List<UInt32> IsCellRefined(UInt32 gridHandle, UInt32 timeStepHandle, String uba)
        {
            List<UInt32> dimensions = new List<UInt32>();

            ListHandler handler = delegate(String client_data, uint size, uint[] list)
            {
                for (int i = 0; i < size; ++i)
                    dimensions.Add(list[i]);
            };

            ResultsAPI.results_get_refined_dimensions(_project.Handle, _handle, gridHandle, timeStepHandle, uba, handler, null, _error);

            return dimensions;
        }

        /// <summary>
        /// The path's name joins both ends, so from "A" to "B" gives "A to B"; the path keeps a
        /// reference to this file's project so Destroy can release it later.
        /// </summary>
        public LinearPath CreateLinearPath(String from, String to, double date)
        {
            int path_handle = ResultsAPI.results_create_linear_path(_project.Handle, _handle, from, to, date, _error);
            String name = from + " to " + to;
            return new LinearPath(_project, path_handle, name);
        }
        /// <summary>
        /// Any value outside the three named members, such as an arbitrary int cast to the enum,
        /// throws ArgumentException.
        /// </summary>
        path_type ConvertPathType(DataFile.PathType path_type)
        {
            ResultsApiCS.path_type results_path_type;
            switch (path_type)
            {
                case DataFile.PathType.Linear:
                    results_path_type = ResultsApiCS.path_type.PT_LINEAR;
                    break;
                case DataFile.PathType.Well:
                    results_path_type = ResultsApiCS.path_type.PT_WELL;
                    break;
                case DataFile.PathType.Trajectory:
                    results_path_type = ResultsApiCS.path_type.PT_TRAJECTORY;
                    break;
                default:
                    throw new ArgumentException("path_type");
            }
            return results_path_type;
        }
        /// <summary>
        /// Values other than the two named members throw ArgumentException, before any native call
        /// is made.
        /// </summary>
        distance_type ConvertDistanceType(DataFile.DistanceType dist_type)
        {
            distance_type results_distance_type;
            switch (dist_type)
            {
                case DataFile.DistanceType.MeasuredDepth:
                    results_distance_type = distance_type.DT_MEASURED;
                    break;
                case DataFile.DistanceType.TrueVerticalDepth:
                    results_distance_type = distance_type.DT_TRUE_VERTICAL;
                    break;
                default:
                    throw new ArgumentException("dist_type");
            }
            return results_distance_type;
        }
        /// <summary>
        /// Spatial-property form: the property handle comes from prop, while the parameter handle
        /// stays undefined, no component is named, and accumulate and normalize are off.
        /// </summary>
        public List<PvDItem> GetPvDCurve(UInt32 well_handle, SpatialProperty prop, Double date,
            DataFile.PathType path_type, DataFile.DistanceType dist_type,
            Boolean useStepLine, Boolean useZValues)
        {
            List<PvDItem> values = new List<PvDItem>();

            // Conversion runs before the callback is set up, so an invalid enum throws without
            // touching the native library.
            ResultsApiCS.path_type results_path_type = ConvertPathType(path_type);
            distance_type results_distance_type = ConvertDistanceType(dist_type);

            UInt32 param_handle = (UInt32)ResultsAPI.UNDEFINED_HANDLE;
            String component_name = null;
            Boolean accumulate = false;
            Boolean normalize = false;

            PropertyVsDistanceDataHandler handler = delegate(String client_data, Single distance, Single value)
            {
                values.Add(new PvDItem(distance, value));
            };
            ResultsAPI.results_get_property_vs_distance(_project.Handle, _handle, well_handle, prop.Handle,
                param_handle, component_name, date, results_path_type, results_distance_type, accumulate,
                normalize, useStepLine, useZValues, handler, null, _error);

            return values;
        }
        /// <summary>
        /// Passes the path's handle as the well handle and always asks for a linear path; the
        /// path_type argument is not used.
        /// </summary>
        public List<PvDItem> GetPvDCurve(LinearPath path, SpatialProperty prop, Double date,
            DataFile.PathType path_type, DataFile.DistanceType dist_type, 
            Boolean useStepLine, Boolean useZValues)
        {
            return this.GetPvDCurve(path.Handle, prop, date, PathType.Linear, dist_type, useStepLine, useZValues);
        }
        
        /// <summary>
        /// Flow-property form: the reverse of GetPvDCurve, with the property handle undefined and
        /// the parameter's index passed instead; the path type is always a well.
        /// </summary>
        public List<PvDItem> GetPvDFlowPropertyCurve(UInt32 well_handle, Variable parameter, String component, Double date,
            DataFile.DistanceType dist_type, bool accumulate, bool normalize,
            Boolean useStepLine, Boolean useZValues)
        {
            List<PvDItem> values = new List<PvDItem>();

            path_type results_path_type = path_type.PT_WELL;
            distance_type results_distance_type = ConvertDistanceType(dist_type);

            UInt32 prop_handle = (UInt32)ResultsAPI.UNDEFINED_HANDLE;

            PropertyVsDistanceDataHandler handler = delegate(String client_data, Single distance, Single value)
            {
                values.Add(new PvDItem(distance, value));
            };
            ResultsAPI.results_get_property_vs_distance(_project.Handle, _handle, well_handle, prop_handle,
                parameter.Index, component, date, results_path_type, results_distance_type, accumulate,
                normalize, useStepLine, useZValues, handler, null, _error);

            return values;
        }

        /// <summary>
        /// Builds TimeStepInfo entries the same way as TimeTable, but only for steps where the
        /// given property is available on that path type.
        /// </summary>
        public List<TimeStepInfo> GetTimesForSpatialProperty(UInt32 prop_handle, DataFile.PathType path_type)
        {
            List<TimeStepInfo> times = new List<TimeStepInfo>();

            ResultsApiCS.path_type results_path_type = ConvertPathType(path_type);

            TimetableEntryHandler handler = delegate(String client_data, UInt32 timestep, Double offset, Double date)
            {
                TimeStepInfo step = new TimeStepInfo();
                step.Index = timestep;
                step.Date = date;
                step.Offset = offset;
                times.Add(step);
            };

            ResultsAPI.results_get_spatial_property_timesteps(_project.Handle, _handle, (int)prop_handle, results_path_type, handler, null, _error);

            return times;
        }

        /// <summary>
        /// Same as GetTimesForSpatialProperty, except the handle names a flow parameter and is cast
        /// to int.
        /// </summary>
        public List<TimeStepInfo> GetTimesForFlowProperty(UInt32 param_handle, DataFile.PathType path_type)
        {
            List<TimeStepInfo> times = new List<TimeStepInfo>();

            ResultsApiCS.path_type results_path_type = ConvertPathType(path_type);

            TimetableEntryHandler handler = delegate(String client_data, UInt32 timestep, Double offset, Double date)
            {
                TimeStepInfo step = new TimeStepInfo();
                step.Index = timestep;
                step.Date = date;
                step.Offset = offset;
                times.Add(step);
            };

            ResultsAPI.results_get_flow_property_timesteps(_project.Handle, _handle, (int)param_handle, results_path_type, handler, null, _error);

            return times;
        }

        /// <summary>
        /// Starts empty, so if the handler is never called the result is an empty string; if it is
        /// called more than once, the last text wins. Only the project handle is needed, not this
        /// file's handle.
        /// </summary>
        public String GetUnitStringForDimensionality(int dim)
        {
            String unit_string = "";

            StringValueHandler handler = delegate(String client_data, String text, UInt32 index)
            {
                unit_string = text;
            };

            ResultsAPI.results_get_unit_string(_project.Handle, dim, handler, null, _error);

            return unit_string;
        }

        private SWIGTYPE_p_filehandle _handle;
        private Project _project;
        Error _error;
    }

    /// <summary>
    /// Pairs a native index or handle with the text delivered alongside it.
    /// </summary>
    public class HandleTextPair
    {
        public HandleTextPair(UInt32 h, String t)
        { Handle = h; Text = t; }

        public UInt32 Handle { get; set; }
        public String Text { get; set; }
    }

    /// <summary>
    /// Index is the native time step number; Offset and Date are stored exactly as the native call
    /// reports them.
    /// </summary>
    public class TimeStepInfo
    {
        public TimeStepInfo()
        { }

        public UInt32 Index { get; set; }
        public Double Offset { get; set; }
        public Double Date { get; set; }
    }

    /// <summary>
    /// Owns one native error object for its whole lifetime; the finalizer releases it, so it must
    /// stay referenced while a call uses it.
    /// </summary>
    public class Error
    {
        public Error()
        {
            _error = ResultsAPI.results_error_create();
        }
        ~Error()
        {
            ResultsAPI.results_error_destruct(_error);
        }
        /// <summary>
        /// Lets an Error be passed directly wherever the bindings expect the native error pointer,
        /// which is how every _error field reaches ResultsAPI.
        /// </summary>
        public static implicit operator SWIGTYPE_p_resultserror(Error error) { return error._error; }

        SWIGTYPE_p_resultserror _error;
    }

    /// <summary>
    /// Code carries a numeric reason; CheckForOpenProject throws this with code 1.
    /// </summary>
    public class ResultsException : ApplicationException
    {
        public ResultsException(String message, int code) : base(message)
        {
            Code = code;
        }
        public int Code { get; set; }

        /// <summary>
        /// Compares only the first min(message, text) characters, case-sensitively: with Message
        /// "Project not open", both "Project" and "Project not open yet" match over 7 and 16
        /// characters, and an empty text always matches.
        /// </summary>
        public Boolean StartsWith(String text)
        {
            return String.Compare(this.Message, 0, text, 0, Math.Min(this.Message.Length, text.Length))==0;
        }
    }

    /// <summary>
    /// Holds one native library context plus at most one open project; _isOpen tracks whether the
    /// project handle may be used and released.
    /// </summary>
    public class Project
    {
        /// <summary>
        /// Turns the executing assembly's code-base URI into a local path, unescaping sequences
        /// such as %20 into spaces, then drops the file name; the directory is what
        /// results_initialize receives.
        /// </summary>
        public static String AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                String filePath = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(filePath);
            }
        }

        public enum UnitSystem { Si, Field, Lab, Oilfield };

        /// <summary>
        /// A field initializer, so it already exists when the constructor calls results_initialize.
        /// </summary>
        Error _error = new Error();

        /// <summary>
        /// The project is usable straight after construction, because an empty unnamed project is
        /// created right after the context.
        /// </summary>
        public Project()
        {
            _context = ResultsAPI.results_initialize(AssemblyDirectory, _error);
            this.Create("", "");
        }
        /// <summary>
        /// Runs Close only if a project is still open, which releases both project and context.
        /// </summary>
        ~Project()
        {
            if (_isOpen)
                this.Close();
        }

        public SWIGTYPE_p_results Context { get { return _context; } }
        public SWIGTYPE_p_project Handle { get { return _project; } }

        public UInt32 GetAPIVersion()
        {
            return ResultsAPI.results_get_API_version();
        }
        
        public UInt32 GetApplicationVersion(String fullPathAndFilename)
        {
            return ResultsAPI.results_get_application_version(_project, fullPathAndFilename, _error);
        }

        /// <summary>
        /// The new project is created before the old one is destructed; if creation returns null,
        /// the old one is still released and the project counts as closed.
        /// </summary>
        public void Create(String name, String working_directory)
        {
            SWIGTYPE_p_project replaced = _isOpen ? _project : null;
            _project = ResultsAPI.results_create_project(_context, name, working_directory,  _error);
            if (replaced != null) ResultsAPI.results_destruct_project(_context, replaced);
            _isOpen = _project != null;
        }

        public void Open(String name, String working_directory, Boolean openProjectFiles)
        {
            // The project created in the constructor is destructed once the new one is opened.
            SWIGTYPE_p_project replaced = _isOpen ? _project : null;
            _project = ResultsAPI.results_open_project(_context, name, working_directory, openProjectFiles, _error);
            if (replaced != null) ResultsAPI.results_destruct_project(_context, replaced);
            _isOpen = _project != null;
        }

        /// <summary>
        /// Releases the project first and then the context it belongs to; nulling both handles
        /// makes LinearPath.Destroy and a second Close skip their native calls.
        /// </summary>
        public void Close()
        {
            if (_isOpen)
            {
                ResultsAPI.results_destruct_project(_context, _project);
                _project = null;

                ResultsAPI.results_destruct(_context);
                _context = null;

                _isOpen = false;
            }
        }

        /// <summary>
        /// Neither save checks that a project is open; the native result is returned as is.
        /// </summary>
        public Boolean Save()
        {
            return ResultsAPI.results_save_project(_project, _error);
        }

        public Boolean SaveAs(String pathAndFile)
        {
            return ResultsAPI.results_save_as_project(_project, pathAndFile, _error);
        }

        /// <summary>
        /// Throws ResultsException when no project is open; otherwise the native handle is wrapped
        /// without being checked for null.
        /// </summary>
        public DataFile OpenFile(String fullPathToFilename)
        {
            CheckForOpenProject();

            return new DataFile(this, ResultsAPI.results_open_file(_project, fullPathToFilename, _error));
        }

        /// <summary>
        /// A file with a null handle is skipped; the DataFile keeps its handle after closing, so it
        /// must not be queried again.
        /// </summary>
        public void CloseFile(DataFile file)
        {
            CheckForOpenProject();

            if (file.Handle != null)
                ResultsAPI.results_close_file(_project, file.Handle);
        }

        /// <summary>
        /// Oilfield maps to the native US_MODSI value; any undefined enum value falls back to SI
        /// instead of throwing.
        /// </summary>
        public void SetUnitSystem(Project.UnitSystem system)
        {
            CheckForOpenProject();

            results_unit_system unit_system = results_unit_system.US_SI;
            switch (system)
            {
                case Project.UnitSystem.Si:
                    unit_system = results_unit_system.US_SI;
                    break;
                case Project.UnitSystem.Field:
                    unit_system = results_unit_system.US_FIELD;
                    break;
                case Project.UnitSystem.Lab:
                    unit_system = results_unit_system.US_LAB;
                    break;
                case Project.UnitSystem.Oilfield:
                    unit_system = results_unit_system.US_MODSI;
                    break;
                default:
                    unit_system = results_unit_system.US_SI;
                    break;
            }

            ResultsAPI.results_set_unit_system(_project, unit_system, _error);
        }

        /// <summary>
        /// As with DataFile.Wells, each file's native index becomes its Handle.
        /// </summary>
        public List<HandleTextPair> GetProjectFiles()
        {
            List<HandleTextPair> files = new List<HandleTextPair>();
            ResultsAPI.results_get_project_files(_project,
              new StringValueHandler(delegate(String client_data, String value, uint index) { files.Add(new HandleTextPair(index, value)); }),
              null, _error);
            return files;
        }

        public Boolean ReplaceFile(int fileHandle, String newPathAndFile, Boolean openFile)
        {
            return ResultsAPI.results_replace_file(_project, fileHandle, newPathAndFile, openFile, _error);
        }

        private void CheckForOpenProject()
        {
            if (!_isOpen)
                throw new ResultsException("Project not open", 1);
        }

        /// <summary>
        /// Registers against the current project handle, while ClearBlockOrigins clears through the
        /// context.
        /// </summary>
        public Boolean RegisterBlockOrigin(String uba)
        {
            return ResultsAPI.results_register_block_origin(_project, uba, _error);
        }

        public void ClearBlockOrigins()
        {
            ResultsAPI.results_remove_all_block_origins(_context, _error);
        }

        private SWIGTYPE_p_results _context;
        private SWIGTYPE_p_project _project;
        /// <summary>
        /// True only between a successful Create or Open that returned a non-null project and the
        /// next Close.
        /// </summary>
        Boolean _isOpen;
    }

}
