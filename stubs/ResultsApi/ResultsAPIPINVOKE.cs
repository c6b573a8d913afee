// Stands in for ResultsAPIPINVOKE, the SWIG P/Invoke layer of ResultsAPI.cs, and the native results
// library behind it: a managed replacement that reads the plain-text results file written by
// ResultsFileWriter.cs (format described there) instead of a binary SR3 file. Handles are keys of a
// handle table. Failures set the error object and the SWIG pending exception, as the native
// library's exception hooks would; calls the project never makes raise the pending exception too.
namespace ResultsApiCS {

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Unlike a SWIG-generated PINVOKE class, this one declares no extern entry points and registers no
/// exception or string callbacks with native code, so every function here runs as managed code.
/// </summary>
internal static class ResultsAPIPINVOKE {

  public class SWIGPendingException {
    [ThreadStatic]
    private static Exception pendingException;

    public static bool Pending { get { return pendingException != null; } }

    /// <summary>
    /// Set here overwrites any exception still pending and keeps no count; SWIG's generated Set
    /// throws an ApplicationException when an earlier pending exception was never retrieved, and
    /// its Set and Retrieve also keep a count of pending exceptions that Pending checks.
    /// </summary>
    public static void Set(Exception e) { pendingException = e; }

    public static Exception Retrieve() {
      Exception e = pendingException;
      pendingException = null;
      return e;
    }
  }

  private sealed class ErrorState { public uint Code; public string Message = ""; }
  private sealed class ContextState { public readonly List<string> BlockOrigins = new List<string>(); }
  private sealed class ProjectState {
    public ContextState Context; public int Units = -1; public string PathName;
    public readonly List<string> FileNames = new List<string>();
    public readonly List<FileState> Files = new List<FileState>();
    public readonly Dictionary<int, int[][]> Paths = new Dictionary<int, int[][]>();
  }
  private sealed class FileState { public ProjectState Project; public ResultsText Data; }
  private sealed class SeriesState {
    public FileState File; public int Type;
    public readonly List<(ResultsText.Var Var, double[] Values)> Queue = new List<(ResultsText.Var, double[])>();
  }

  private static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
  private static long lastHandle;
  private static int lastPath;

  private static IntPtr Add(object o) {
    lock (objects) { IntPtr h = new IntPtr(++lastHandle); objects[h] = o; return h; }
  }

  private static T Find<T>(HandleRef r) where T : class {
    lock (objects) { return objects.TryGetValue(r.Handle, out object o) ? o as T : null; }
  }

  private static T Get<T>(HandleRef r) where T : class {
    return Find<T>(r) ?? throw new ResultsException("Invalid or destroyed " + typeof(T).Name.Replace("State", "") + " handle", 4);
  }

  private static void Remove(HandleRef r) { lock (objects) { objects.Remove(r.Handle); } }

  private static T Call<T>(HandleRef error, Func<T> body) {
    try { return body(); }
    catch (Exception e) {
      ErrorState state = Find<ErrorState>(error);
      if (state != null) { state.Code = (uint)((e as ResultsException)?.Code ?? 3); state.Message = e.Message; }
      SWIGPendingException.Set(e);
      return default(T);
    }
  }

  private static void Call(HandleRef error, Action body) { Call(error, () => { body(); return 0; }); }

  private static ResultsException NotProvided(string call) {
    return new ResultsException(call + " is not provided by the managed results replacement (stubs/ResultsApi): the project does not use it", 5);
  }

  private static void CheckUnits(ProjectState p, ResultsText d) {
    if (p.Units >= 0 && p.Units != d.Units)
      throw ResultsText.Fail(d.Path + " holds " + ResultsText.UnitNames[d.Units] + " values; the managed results replacement does not convert them to " + ResultsText.UnitNames[p.Units]);
  }

  private static List<string> Origins(SeriesState ts) {
    if (ts.Type == (int)results_origin_type.Grid_Time_Property) return ts.File.Project.Context.BlockOrigins.ToList();
    return ts.File.Data.AllSeries.Where(s => s.Type == ts.Type).Select(s => s.Origin).Distinct().ToList();
  }

  public static IntPtr results_error_create() { return Add(new ErrorState()); }
  public static bool results_error_has_error(HandleRef error) { return Find<ErrorState>(error)?.Code > 0; }
  public static uint results_error_get_code(HandleRef error) { return Find<ErrorState>(error)?.Code ?? 0; }
  public static string results_error_get_message(HandleRef error) { return Find<ErrorState>(error)?.Message ?? ""; }
  public static void results_error_destruct(HandleRef error) { Remove(error); }

  public static IntPtr results_initialize(string executingAssemblyPath, HandleRef out_error) {
    return Call(out_error, () => Add(new ContextState()));
  }

  public static void results_destruct(HandleRef results) { Remove(results); }

  /// <summary>
  /// The API version is fixed at 1 here, whereas the SWIG wrapper returns whatever the native
  /// library reports.
  /// </summary>
  public static uint results_get_API_version() { return 1; }

  public static uint results_get_application_version(HandleRef project, string full_path_name, HandleRef out_error) {
    return Call(out_error, () => { Get<ProjectState>(project); return (uint)ResultsText.ReadVersion(full_path_name); });
  }

  public static IntPtr results_create_project(HandleRef results, string name, string working_directory, HandleRef out_error) {
    return Call(out_error, () => Add(new ProjectState { Context = Get<ContextState>(results) }));
  }

  public static IntPtr results_open_project(HandleRef results, string name, string working_directory, bool openProjectFiles, HandleRef out_error) {
    // A results project file is plain text: the path of one of its data files a line ('#' starts a comment).
    return Call(out_error, () => {
      ProjectState p = new ProjectState { Context = Get<ContextState>(results), PathName = name };
      p.FileNames.AddRange(System.IO.File.ReadAllLines(name).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")));
      if (openProjectFiles) p.Files.AddRange(p.FileNames.Select(f => new FileState { Project = p, Data = ResultsText.Read(f) }));
      return Add(p);
    });
  }

  public static bool results_save_project(HandleRef project, HandleRef out_error) {
    return Call(out_error, () => { ProjectState p = Get<ProjectState>(project); System.IO.File.WriteAllLines(p.PathName, p.FileNames); return true; });
  }

  public static bool results_save_as_project(HandleRef project, string pathAndFile, HandleRef out_error) {
    return Call(out_error, () => { Get<ProjectState>(project).PathName = pathAndFile; return results_save_project(project, out_error); });
  }

  public static void results_destruct_project(HandleRef results, HandleRef project) { Remove(project); }

  public static IntPtr results_open_file(HandleRef project, string full_path_name, HandleRef out_error) {
    return Call(out_error, () => {
      ProjectState p = Get<ProjectState>(project);
      FileState f = new FileState { Project = p, Data = ResultsText.Read(full_path_name) };
      p.Files.Add(f);
      return Add(f);
    });
  }

  public static void results_close_file(HandleRef project, HandleRef handle) {
    FileState f = Find<FileState>(handle);
    if (f != null) f.Project.Files.Remove(f);
    Remove(handle);
  }

  public static void results_get_project_files(HandleRef project, StringValueHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => { List<string> names = Get<ProjectState>(project).FileNames; for (int i = 0; i < names.Count; i++) handler(null, names[i], (uint)i); });
  }

  public static bool results_replace_file(HandleRef project, int fileHandle, string newPathAndFile, bool openFile, HandleRef out_error) {
    return Call(out_error, () => {
      ProjectState p = Get<ProjectState>(project);
      if (fileHandle < 0 || fileHandle >= p.FileNames.Count) throw new ResultsException("No project file with handle " + fileHandle, 4);
      p.FileNames[fileHandle] = newPathAndFile;
      if (openFile) p.Files.Add(new FileState { Project = p, Data = ResultsText.Read(newPathAndFile) });
      return true;
    });
  }

  public static int results_get_simulator_type(HandleRef file, HandleRef out_error) {
    return Call(out_error, () => Get<FileState>(file).Data.Simulator);
  }

  public static void results_get_simulation_start_and_end_times(HandleRef project, HandleRef file, out double start, out double end, HandleRef out_error) {
    double s = 0, e = 0;
    Call(out_error, () => { ResultsText d = Get<FileState>(file).Data; s = d.Date(0); e = d.Date(d.Times.Count); });
    start = s;
    end = e;
  }

  public static void results_set_unit_system(HandleRef project, int unit_system, HandleRef out_error) {
    Call(out_error, () => { Get<ProjectState>(project).Units = unit_system; });
  }

  public static void results_get_unit_string(HandleRef project, int dimensionality, StringValueHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => throw NotProvided("results_get_unit_string"));
  }

  public static void results_get_all_available_origin_types(HandleRef context, HandleRef file, AvailableOriginTypesHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      foreach (int type in Get<FileState>(file).Data.Vars.Select(v => v.Type).Distinct()) handler(null, (results_origin_type)type);
    });
  }

  public static void results_remove_all_block_origins(HandleRef context, HandleRef out_error) {
    Call(out_error, () => Get<ContextState>(context).BlockOrigins.Clear());
  }

  public static bool results_register_block_origin(HandleRef project, string uba, HandleRef out_error) {
    return Call(out_error, () => {
      ProjectState p = Get<ProjectState>(project);
      if (p.Files.Count == 0 || p.Files.Last().Data.Block(uba) == null) throw ResultsText.Fail("Invalid or inactive UBA " + uba);
      if (!p.Context.BlockOrigins.Contains(uba)) p.Context.BlockOrigins.Add(uba);
      return true;
    });
  }

  public static IntPtr results_create_timeseries(HandleRef project, HandleRef file, int origin_type, HandleRef out_error) {
    return Call(out_error, () => Add(new SeriesState { File = Get<FileState>(file), Type = origin_type }));
  }

  public static void results_timeseries_get_origins(HandleRef timeseries, StringValueHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      List<string> origins = Origins(Get<SeriesState>(timeseries));
      for (int i = 0; i < origins.Count; i++) handler(null, origins[i], (uint)i);
    });
  }

  public static void results_timeseries_get_variables(HandleRef timeseries, TimevalueVariableHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      SeriesState ts = Get<SeriesState>(timeseries);
      foreach (ResultsText.Var v in ts.File.Data.Vars.Where(x => x.Type == ts.Type).ToList())
        handler(null, v.Name, (uint)v.Index, v.Unit, (uint)v.Dims.Length, v.Dims);
    });
  }

  public static int results_timeseries_queue_curve(HandleRef timeseries, string origin, string parameter, string component, string tracer, HandleRef out_error) {
    return Call(out_error, () => {
      SeriesState ts = Get<SeriesState>(timeseries);
      ResultsText d = ts.File.Data;
      string type = ((results_origin_type)ts.Type).ToString();
      ResultsText.Var v = d.Vars.FirstOrDefault(x => x.Type == ts.Type && x.Name == parameter)
        ?? throw ResultsText.Fail("'" + parameter + "' is not a " + type + " variable in " + d.Path);
      if (!Origins(ts).Contains(origin)) throw ResultsText.Fail("Origin '" + origin + "' is not in " + d.Path + " for " + type);
      double[] values;
      if (ts.Type == (int)results_origin_type.Grid_Time_Property) {
        int cell = d.Cell(d.Block(origin));
        values = Enumerable.Range(1, d.Times.Count).Select(s => d.GridValues.TryGetValue((parameter, s), out double[] a) ? a[cell] : double.NaN).ToArray();
      } else {
        values = d.AllSeries.FirstOrDefault(s => s.Type == ts.Type && s.Origin == origin && s.Name == parameter
                   && s.Component == (component ?? "") && s.Tracer == (tracer ?? ""))?.Values
          ?? throw ResultsText.Fail("No values of '" + parameter + "' " + component + tracer + " for '" + origin + "' in " + d.Path);
      }
      ts.Queue.Add((v, values));
      return ts.Queue.Count - 1;
    });
  }

  public static void results_timeseries_fetch_data(HandleRef timeseries, TimeValuesHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      SeriesState ts = Get<SeriesState>(timeseries);
      ResultsText d = ts.File.Data;
      CheckUnits(ts.File.Project, d);
      for (int c = 0; c < ts.Queue.Count; c++) {
        int[] steps = Enumerable.Range(1, Math.Min(d.Times.Count, ts.Queue[c].Values.Length)).Where(s => !double.IsNaN(ts.Queue[c].Values[s - 1])).ToArray();
        handler(null, c, (uint)steps.Length, steps.Select(d.Date).ToArray(), steps.Select(s => d.Times[s - 1]).ToArray(),
          steps.Select(s => (float)ts.Queue[c].Values[s - 1]).ToArray());
      }
    });
  }

  public static void results_destruct_timeseries(HandleRef timeseries) { Remove(timeseries); }

  public static void results_timeseries_get_parameter_data(HandleRef timeseries, int curve, ParameterHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      SeriesState ts = Get<SeriesState>(timeseries);
      if (curve >= 0 && curve < ts.Queue.Count) handler(null, ts.Queue[curve].Var.Name, ts.Queue[curve].Var.Unit);
    });
  }

  public static void results_timeseries_get_components_for_parameter(HandleRef timeseries, StringValueHandler handler, uint parameter, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      string[] names = Get<SeriesState>(timeseries).File.Data.Vars[(int)parameter].Components;
      for (int i = 0; i < names.Length; i++) handler(null, names[i], (uint)i);
    });
  }

  public static void results_timeseries_get_tracers_for_parameter(HandleRef timeseries, StringValueHandler handler, uint parameter, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      string[] names = Get<SeriesState>(timeseries).File.Data.Vars[(int)parameter].Tracers;
      for (int i = 0; i < names.Length; i++) handler(null, names[i], (uint)i);
    });
  }

  public static uint results_timeseries_get_keyword_index(HandleRef timeseries, string keyword, HandleRef out_error) {
    return Call<uint>(out_error, () => throw NotProvided("results_timeseries_get_keyword_index"));
  }

  public static void results_get_time_table_entries(HandleRef project, HandleRef file, TimetableEntryHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      ResultsText d = Get<FileState>(file).Data;
      for (int s = 1; s <= d.Times.Count; s++) handler(null, (uint)s, d.Times[s - 1], d.Date(s));
    });
  }

  public static void results_get_grids(HandleRef project, HandleRef file, GridHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => handler(null, 1, 1, 3, Get<FileState>(file).Data.Grid.Select(n => (uint)n).ToArray()));
  }

  public static void results_get_refined_dimensions(HandleRef project, HandleRef file, uint gridHandle, uint timeStepHandle, string uba, ListHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => throw NotProvided("results_get_refined_dimensions"));
  }

  public static void results_get_available_spatial_properties(HandleRef project, HandleRef file, SpatPropHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      List<ResultsText.Var> props = Get<FileState>(file).Data.SProps;
      for (int i = 0; i < props.Count; i++) handler(null, props[i].Name, (uint)i + 1, props[i].Unit, (uint)props[i].Dims.Length, props[i].Dims);
    });
  }

  public static void results_get_spatial_property_timesteps(HandleRef project, HandleRef file, int prop, int pathType, TimetableEntryHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => throw NotProvided("results_get_spatial_property_timesteps"));
  }

  public static void results_get_flow_property_timesteps(HandleRef project, HandleRef file, int param, int pathType, TimetableEntryHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => throw NotProvided("results_get_flow_property_timesteps"));
  }

  public static void results_get_wells(HandleRef project, HandleRef file, StringValueHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      ResultsText d = Get<FileState>(file).Data;
      for (int i = 0; i < d.Wells.Count; i++) handler(null, d.Wells[i].Name, (uint)i + 1);
    });
  }

  public static int results_create_linear_path(HandleRef project, HandleRef file, string uba_from, string uba_to, double date, HandleRef out_error) {
    return Call(out_error, () => {
      ProjectState p = Get<ProjectState>(project);
      ResultsText d = Get<FileState>(file).Data;
      int[] a = d.Block(uba_from) ?? throw ResultsText.Fail("Invalid UBA " + uba_from);
      int[] b = d.Block(uba_to) ?? throw ResultsText.Fail("Invalid UBA " + uba_to);
      // The blocks that the straight line between the two block centres passes, in order.
      int n = 4 * Enumerable.Range(0, 3).Max(x => Math.Abs(b[x] - a[x])) + 1;
      var blocks = new List<int[]>();
      for (int s = 0; s < n; s++) {
        double t = n == 1 ? 0 : (double)s / (n - 1);
        int[] c = Enumerable.Range(0, 3).Select(x => (int)Math.Round(a[x] + t * (b[x] - a[x]), MidpointRounding.AwayFromZero)).ToArray();
        if (blocks.Count == 0 || !blocks[blocks.Count - 1].SequenceEqual(c)) blocks.Add(c);
      }
      int id = System.Threading.Interlocked.Increment(ref lastPath);
      p.Paths[id] = blocks.ToArray();
      return id;
    });
  }

  public static void results_destruct_linear_path(HandleRef project, int path) { Find<ProjectState>(project)?.Paths.Remove(path); }

  public static void results_get_timesteps_for_path(HandleRef project, HandleRef file, int path, StringValueHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      ResultsText d = Get<FileState>(file).Data;
      string well = d.Wells[path - 1].Name;
      foreach (int s in d.GridValues.Keys.Select(k => k.Item2).Concat(d.Layers.Keys.Where(k => k.Item1 == well).Select(k => k.Item4)).Distinct().OrderBy(s => s))
        handler(null, d.Date(s).ToString(System.Globalization.CultureInfo.InvariantCulture), (uint)s);
    });
  }

  public static void results_get_property_vs_distance(HandleRef project, HandleRef file, uint well_handle, uint prop_handle, uint param_handle, string component_name, double date, int ptype, int dtype, bool accumulate, bool normalize, bool useStepLine, bool useZValues, PropertyVsDistanceDataHandler handler, HandleRef client_data, HandleRef out_error) {
    Call(out_error, () => {
      ProjectState p = Get<ProjectState>(project);
      ResultsText d = Get<FileState>(file).Data;
      CheckUnits(p, d);
      bool linear = ptype == (int)path_type.PT_LINEAR;
      if (linear ? !p.Paths.ContainsKey((int)well_handle) : well_handle < 1 || well_handle > d.Wells.Count) throw ResultsText.Fail("Invalid path handle " + well_handle);
      int[][] blocks = linear ? p.Paths[(int)well_handle] : d.Wells[(int)well_handle - 1].Blocks;
      int step = d.StepAt(date);
      double[] values;
      if (prop_handle != uint.MaxValue) {
        string prop = d.SProps[(int)prop_handle - 1].Name;
        double[] grid = d.GridValues.TryGetValue((prop, step), out double[] g) ? g : throw ResultsText.Fail("No values of '" + prop + "' at step " + step + " in " + d.Path);
        values = blocks.Select(b => grid[d.Cell(b)]).ToArray();
      } else {
        string name = d.Vars[(int)param_handle].Name;
        var key = (linear ? "" : d.Wells[(int)well_handle - 1].Name, name, component_name ?? "", step);
        values = d.Layers.TryGetValue(key, out double[] l) && l.Length == blocks.Length ? (double[])l.Clone()
          : throw ResultsText.Fail("No values of '" + name + "' " + component_name + " along the path at step " + step + " in " + d.Path);
      }
      if (accumulate) for (int i = 1; i < values.Length; i++) values[i] += values[i - 1];
      double total = accumulate ? values.LastOrDefault() : values.Sum();
      if (normalize && total != 0) values = values.Select(v => v / total).ToArray();
      // Distances at block centres: true vertical depth, or measured depth along the path, entering
      // the first block at its top (its depth when useZValues, else 0).
      double[] dist = new double[blocks.Length];
      for (int i = 0; i < blocks.Length; i++) {
        double[] c = d.Centre(blocks[i]);
        if (dtype == (int)distance_type.DT_TRUE_VERTICAL) dist[i] = c[2];
        else if (i == 0) dist[i] = d.Dz / 2 + (useZValues ? c[2] - d.Dz / 2 : 0);
        else { double[] b = d.Centre(blocks[i - 1]); dist[i] = dist[i - 1] + Math.Sqrt(Enumerable.Range(0, 3).Sum(x => (c[x] - b[x]) * (c[x] - b[x]))); }
      }
      for (int i = 0; i < blocks.Length; i++) {
        if (!useStepLine) { handler(null, (float)dist[i], (float)values[i]); continue; }
        // A step line holds each value from the block's upper to its lower boundary.
        double up = i > 0 ? (dist[i - 1] + dist[i]) / 2 : dist[i] - (blocks.Length > 1 ? (dist[1] - dist[0]) / 2 : d.Dz / 2);
        double down = i < blocks.Length - 1 ? (dist[i] + dist[i + 1]) / 2 : dist[i] + (dist[i] - up);
        handler(null, (float)up, (float)values[i]);
        handler(null, (float)down, (float)values[i]);
      }
    });
  }

  public static int NULL_get() { return 0; }

  public static int UNDEFINED_HANDLE_get() { return -1; }
}

}
