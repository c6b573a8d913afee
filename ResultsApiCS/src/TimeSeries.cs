using System;
using System.Collections.Generic;

/// <summary>
/// A timeseries contains the queued curves and Performs the database fetch/data copy operations
/// </summary>

namespace ResultsApiCS
{
    /// <summary>
    /// Wraps a native timeseries handle; every public member other than Destroy checks that the
    /// handle has not been freed before calling into the native library.
    /// </summary>
    public class TimeSeries
    {
        private SWIGTYPE_p_timeseries _ts;
        private bool _isDestroyed = false;
        private Error _error = new Error();

        public TimeSeries(SWIGTYPE_p_timeseries ts)
        {
            this._ts = ts;
        }

        /// <summary>
        /// Finalizer frees the native handle if Destroy was never called, so the native memory is
        /// released even when the object is simply dropped.
        /// </summary>
        ~TimeSeries()
        {
            this.Destroy();
        }

		/// <summary>
		/// Frees memory associated with the timeseries; only call this once you are completely done with the series
		/// </summary>
        public void Destroy()
        {
            // Guarding on the flag makes Destroy idempotent, so an explicit call followed by the
            // finalizer does not free the same native handle twice.
            if (!this._isDestroyed)
            {
                ResultsAPI.results_destruct_timeseries(this._ts);
                this._isDestroyed = true;
            }
        }

		/// <summary>
		/// Queue a single variable curve. Three, four or five queue calls for the same parameter correspond to a surface, region or mesh request
		/// </summary>
		/// <param name="parameter">Name of the queried variable</param>
		/// <param name="origin">Name of the result vector the variable is associated with</param>
		/// <param name="component">[Optional] Name of the parameter's component the variable is associated with. Set this to the empty string if no component in required in the query (default: "")</param>
		/// <param name="tracer">[Optional] Name of the parameter's tracer the variable is associated with. Set this to the empty string if no tracer in required in the query (default: "")</param>
        public int QueueCurve(string origin, string parameter, string component = "", string tracer = "")
        {
            // Throws ResultsException with code 2 rather than passing a freed handle to the native
            // library.
            CheckIfNotDestroyed();
            return ResultsAPI.results_timeseries_queue_curve(this._ts, origin, parameter, component, tracer, this._error);
        }

		/// <summary>
		/// Get all origins (vectors) supported by the timeseries. May be many
		/// </summary>
        public List<string> Origins
        {
            get
            {
                CheckIfNotDestroyed();
                List<string> origins = new List<string>();
                // The callback runs once per origin during the native call, so the list is
                // complete only after results_timeseries_get_origins returns.
                StringValueHandler handler = (string client_data, string text, uint handle) =>
                {
                    origins.Add(text);
                };
                ResultsAPI.results_timeseries_get_origins(this._ts, handler, null, this._error);
                return origins;
            }
        }

		/// <summary>
		/// Returns the parameters available for an opened project (a project may have had parameters deleted, so these may not be the parameters in the source file)
		/// </summary>
		public List<Variable> Variables
        {
            get
            {
                CheckIfNotDestroyed();
                List<Variable> vars = new List<Variable>();
                // Invoked once per variable; the nested component and tracer queries run inside
                // this callback, so each variable triggers two more native calls while the outer
                // enumeration is still in progress.
                TimevalueVariableHandler handler = (string client_data, string variable_name, uint index, string unit_string, uint num_dim, sbyte[] dim) =>
                {
                    Variable v = new Variable(variable_name);
                    v.UnitString = unit_string;
                    List<int> dimList = new List<int>();
                    // num_dim bounds the loop because the marshalled dim array is sized from that
                    // same argument.
                    for (int i = 0; i < num_dim; ++i)
                    {
                        dimList.Add(dim[i]);
                    }
                    v.Dimensionalities = dimList;
                    v.Index = index;
                    List<string> components = new List<string>();
                    StringValueHandler componentHandler = (data, component_name, component_index) =>
                    {
                        components.Add(component_name);
                    };
                    // The variable's index, not its name, selects which components are listed.
                    ResultsAPI.results_timeseries_get_components_for_parameter(this._ts, componentHandler, index, null, this._error);
                    v.Components = components;
                    List<string> tracers = new List<string>();
                    StringValueHandler tracerHandler = (data, tracer_name, tracer_index) =>
                    {
                        tracers.Add(tracer_name);
                    };
                    ResultsAPI.results_timeseries_get_tracers_for_parameter(this._ts, tracerHandler, index, null, this._error);
                    v.Tracers = tracers;
                    vars.Add(v);
                };
                ResultsAPI.results_timeseries_get_variables(this._ts, handler, null, this._error);
                return vars;
            }
        }

		/// <summary>
		/// Gets the name and unit of the parameter behind a queued curve
		/// </summary>
		/// <param name="handle">The handle of the queued curve</param>
		/// <returns>null if the timeseries reports no parameter for the handle</returns>
		public Variable GetVariable( int handle )
		{
            CheckIfNotDestroyed();
            // Stays null if the native call never invokes the callback, which is how an unknown
            // handle shows up to the caller.
            Variable v = null;
            ParameterHandler handler = (string client_data, string name, string unit) =>
            {
                v = new Variable(name);
                v.UnitString = unit;
            };
            ResultsAPI.results_timeseries_get_parameter_data(this._ts, handle, handler, null, this._error);
            return v;
        }

        /// <summary>
        /// Queries the timeseries for the index of a keyword in the source file
        /// </summary>
        /// <param name="keyword">keyword text to look up</param>
        /// <returns>-1 if the keyword is not found</returns>
        public uint GetKeywordIndex(string keyword)
        {
            CheckIfNotDestroyed();
            return ResultsAPI.results_timeseries_get_keyword_index(this._ts, keyword, this._error);
        }

		/// <summary>
		/// Performs the database I/O operations associated with filling the main memory (RAM) with binary data in the timevalues
		/// </summary>
        public Dictionary<int, TimeValues> FetchData()
        {
            CheckIfNotDestroyed();
            Dictionary<int, TimeValues> results = new Dictionary<int, TimeValues>();
            // Called once per queued curve that has data; handle is the value QueueCurve returned,
            // so it serves as the dictionary key.
            TimeValuesHandler handler = (string client_data, int handle, uint size, double[] dates, double[] offsets, float[] values) =>
            {
                // Curves with no samples are left out of the dictionary entirely, so callers must
                // not expect an entry for every queued handle.
                if ( size != 0 )
                {
                    TimeValues tv = new TimeValues(handle);
                    tv.SetData(size, dates, offsets, values);
                    // Dictionary.Add throws if the native side reports the same handle twice.
                    results.Add(handle, tv);
                }
            };
            ResultsAPI.results_timeseries_fetch_data(this._ts, handler, null, this._error);
            return results;
        }

        private void CheckIfNotDestroyed()
        {
            if (this._isDestroyed)
            {
                throw new ResultsException("Timeseries has already been destroyed", 2);
            }
        }
    }
}
