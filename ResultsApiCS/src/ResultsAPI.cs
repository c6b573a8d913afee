/*
 * Exposes a native results library to C# as static methods. Each method unwraps its handle
 * arguments into native pointers with getCPtr, casts enum arguments to int and calls the matching
 * ResultsAPIPINVOKE function. Returned native pointers are wrapped in typed handle classes, and a
 * zero pointer becomes null. Exactly the methods that take an out_error argument then check
 * ResultsAPIPINVOKE.SWIGPendingException and rethrow any exception queued during the native call.
 * Methods that take a handler delegate and an opaque client_data pointer return nothing and pass
 * both down to the native call instead of returning a value.
 */
namespace ResultsApiCS {
using System;

/// <summary>
/// Has no instance state, and every member is static. The two static fields at the end are filled
/// from the native library when the type is initialized. If that native read throws, for example
/// because the library cannot be loaded, the first use of any member here fails with a
/// TypeInitializationException.
/// </summary>
public class ResultsAPI {
  /// <summary>
  /// Returns null when the native side gives back a zero pointer, so check the result before
  /// passing it on. The object is meant to be passed as out_error to the calls below. Afterwards it
  /// is read with results_error_has_error, results_error_get_code and results_error_get_message,
  /// and released with results_error_destruct.
  /// </summary>
  public static SWIGTYPE_p_resultserror results_error_create() {
    IntPtr cPtr = ResultsAPIPINVOKE.results_error_create();
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_resultserror(cPtr, false);
  }

  /// <summary>
  /// This accessor, results_error_get_code and results_error_get_message take no out_error and do
  /// not check for a pending exception, so they only report what the native call returns.
  /// </summary>
  public static bool results_error_has_error(SWIGTYPE_p_resultserror error) {
    return ResultsAPIPINVOKE.results_error_has_error(SWIGTYPE_p_resultserror.getCPtr(error));
  }

  public static uint results_error_get_code(SWIGTYPE_p_resultserror error) {
    return ResultsAPIPINVOKE.results_error_get_code(SWIGTYPE_p_resultserror.getCPtr(error));
  }

  public static string results_error_get_message(SWIGTYPE_p_resultserror error) {
    return ResultsAPIPINVOKE.results_error_get_message(SWIGTYPE_p_resultserror.getCPtr(error));
  }

  /// <summary>
  /// Nothing in the C# wrapper is cleared here, so the object still holds the same pointer after
  /// this call and must not be passed to any other method again.
  /// </summary>
  public static void results_error_destruct(SWIGTYPE_p_resultserror error) {
    ResultsAPIPINVOKE.results_error_destruct(SWIGTYPE_p_resultserror.getCPtr(error));
  }

  /// <summary>
  /// executingAssemblyPath is handed to the native side as a string. The returned context is what
  /// results_create_project, results_open_project, results_remove_all_block_origins and
  /// results_get_all_available_origin_types take as their results argument.
  /// </summary>
  public static SWIGTYPE_p_results results_initialize(string executingAssemblyPath, SWIGTYPE_p_resultserror out_error) {
    IntPtr cPtr = ResultsAPIPINVOKE.results_initialize(executingAssemblyPath, SWIGTYPE_p_resultserror.getCPtr(out_error));
    SWIGTYPE_p_results ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_results(cPtr, false);
    // The check comes after the wrapper is built. If an exception is pending, that wrapper is
    // discarded without results_destruct being called, and the caller gets the exception instead
    // of the context.
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The context is the one that results_destruct_project also takes, so any projects created from
  /// it should be destroyed first, while the context pointer is still live.
  /// </summary>
  public static void results_destruct(SWIGTYPE_p_results results) {
    ResultsAPIPINVOKE.results_destruct(SWIGTYPE_p_results.getCPtr(results));
  }

  /// <summary>
  /// Needs no context or error object, so it can be called before results_initialize.
  /// </summary>
  public static uint results_get_API_version() {
    uint ret = ResultsAPIPINVOKE.results_get_API_version();
    return ret;
  }

  /// <summary>
  /// Unlike the other project-level calls, this one takes an explicit file path alongside the
  /// project. Any pending native exception replaces the uint result.
  /// </summary>
  public static uint results_get_application_version(SWIGTYPE_p_project project, string full_path_name, SWIGTYPE_p_resultserror out_error) {
    uint ret = ResultsAPIPINVOKE.results_get_application_version(SWIGTYPE_p_project.getCPtr(project), full_path_name, SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A zero native pointer gives null. results_destruct_project needs both this project and the
  /// same results context, so the caller has to keep both.
  /// </summary>
  public static SWIGTYPE_p_project results_create_project(SWIGTYPE_p_results results, string name, string working_directory, SWIGTYPE_p_resultserror out_error) {
    IntPtr cPtr = ResultsAPIPINVOKE.results_create_project(SWIGTYPE_p_results.getCPtr(results), name, working_directory, SWIGTYPE_p_resultserror.getCPtr(out_error));
    SWIGTYPE_p_project ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_project(cPtr, false);
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// openFiles is forwarded unchanged as a bool. As with creation, the returned project is null on
  /// a zero pointer and is released through results_destruct_project.
  /// </summary>
  public static SWIGTYPE_p_project results_open_project(SWIGTYPE_p_results results, string full_path_name, string working_directory, bool openFiles, SWIGTYPE_p_resultserror out_error) {
    IntPtr cPtr = ResultsAPIPINVOKE.results_open_project(SWIGTYPE_p_results.getCPtr(results), full_path_name, working_directory, openFiles, SWIGTYPE_p_resultserror.getCPtr(out_error));
    SWIGTYPE_p_project ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_project(cPtr, false);
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The bool result is only seen when no exception is pending. Otherwise the rethrown exception
  /// takes its place.
  /// </summary>
  public static bool results_save_project(SWIGTYPE_p_project project, SWIGTYPE_p_resultserror out_error) {
    bool ret = ResultsAPIPINVOKE.results_save_project(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// pathAndFile is passed as a single string holding both directory and file name.
  /// </summary>
  public static bool results_save_as_project(SWIGTYPE_p_project project, string pathAndFile, SWIGTYPE_p_resultserror out_error) {
    bool ret = ResultsAPIPINVOKE.results_save_as_project(SWIGTYPE_p_project.getCPtr(project), pathAndFile, SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes the owning results context as well as the project. It has no out_error and no
  /// pending-exception check.
  /// </summary>
  public static void results_destruct_project(SWIGTYPE_p_results results, SWIGTYPE_p_project project) {
    ResultsAPIPINVOKE.results_destruct_project(SWIGTYPE_p_results.getCPtr(results), SWIGTYPE_p_project.getCPtr(project));
  }

  /// <summary>
  /// The returned handle is null on a zero pointer. It is closed with results_close_file, which
  /// again needs the same project.
  /// </summary>
  public static SWIGTYPE_p_filehandle results_open_file(SWIGTYPE_p_project project, string filename, SWIGTYPE_p_resultserror out_error) {
    IntPtr cPtr = ResultsAPIPINVOKE.results_open_file(SWIGTYPE_p_project.getCPtr(project), filename, SWIGTYPE_p_resultserror.getCPtr(out_error));
    SWIGTYPE_p_filehandle ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_filehandle(cPtr, false);
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Like the other release calls, this does not check for a pending exception.
  /// </summary>
  public static void results_close_file(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle handle) {
    ResultsAPIPINVOKE.results_close_file(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(handle));
  }

  /// <summary>
  /// The file list does not come back as a return value. It goes to the native side together with
  /// the handler and client_data, and client_data is passed as an opaque pointer that is never read
  /// here.
  /// </summary>
  public static void results_get_project_files(SWIGTYPE_p_project project, StringValueHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_project_files(SWIGTYPE_p_project.getCPtr(project), handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The file is named by an int fileHandle here, not by the SWIGTYPE_p_filehandle wrapper the
  /// other file methods use.
  /// </summary>
  public static bool results_replace_file(SWIGTYPE_p_project project, int fileHandle, string pathAndFile, bool openFile, SWIGTYPE_p_resultserror out_error) {
    bool ret = ResultsAPIPINVOKE.results_replace_file(SWIGTYPE_p_project.getCPtr(project), fileHandle, pathAndFile, openFile, SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The native int is cast straight to results_simulatortype. C# does not range-check enum casts,
  /// so a value outside the declared members becomes an unnamed enum value rather than an error.
  /// </summary>
  public static results_simulatortype results_get_simulator_type(SWIGTYPE_p_filehandle file, SWIGTYPE_p_resultserror out_error) {
    results_simulatortype ret = (results_simulatortype)ResultsAPIPINVOKE.results_get_simulator_type(SWIGTYPE_p_filehandle.getCPtr(file), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// start and end are forwarded as out parameters to the native call. If a pending exception is
  /// rethrown afterwards, the caller never sees those values.
  /// </summary>
  public static void results_get_simulation_start_and_end_times(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, out double start, out double end, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_simulation_start_and_end_times(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), out start, out end, SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The enum is passed to the native side as its int value, so its member values must match what
  /// the native library expects.
  /// </summary>
  public static void results_set_unit_system(SWIGTYPE_p_project project, results_unit_system unit_system, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_set_unit_system(SWIGTYPE_p_project.getCPtr(project), (int)unit_system, SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// dimensionality is a plain int, and the resulting text goes through a StringValueHandler like
  /// the other string lists.
  /// </summary>
  public static void results_get_unit_string(SWIGTYPE_p_project project, int dimensionality, StringValueHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_unit_string(SWIGTYPE_p_project.getCPtr(project), dimensionality, handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Takes the results context instead of a project, together with the file being queried.
  /// </summary>
  public static void results_get_all_available_origin_types(SWIGTYPE_p_results context, SWIGTYPE_p_filehandle file, AvailableOriginTypesHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_all_available_origin_types(SWIGTYPE_p_results.getCPtr(context), SWIGTYPE_p_filehandle.getCPtr(file), handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Works on the results context as a whole, while results_register_block_origin adds origins one
  /// at a time through a project.
  /// </summary>
  public static void results_remove_all_block_origins(SWIGTYPE_p_results context, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_remove_all_block_origins(SWIGTYPE_p_results.getCPtr(context), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// origin_type is cast to int for the native call. The timeseries is null on a zero pointer and
  /// is released with results_destruct_timeseries, which takes no project.
  /// </summary>
  public static SWIGTYPE_p_timeseries results_create_timeseries(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, results_origin_type origin_type, SWIGTYPE_p_resultserror out_error) {
    IntPtr cPtr = ResultsAPIPINVOKE.results_create_timeseries(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), (int)origin_type, SWIGTYPE_p_resultserror.getCPtr(out_error));
    SWIGTYPE_p_timeseries ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_timeseries(cPtr, false);
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static void results_timeseries_get_origins(SWIGTYPE_p_timeseries timeseries, StringValueHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_timeseries_get_origins(SWIGTYPE_p_timeseries.getCPtr(timeseries), handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  public static void results_timeseries_get_variables(SWIGTYPE_p_timeseries timeseries, TimevalueVariableHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_timeseries_get_variables(SWIGTYPE_p_timeseries.getCPtr(timeseries), handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Each of origin, parameter, component and tracer is forwarded as a string. Its int result has
  /// the same type as the curve argument of results_timeseries_get_parameter_data.
  /// </summary>
  public static int results_timeseries_queue_curve(SWIGTYPE_p_timeseries timeseries, string origin, string parameter, string component, string tracer, SWIGTYPE_p_resultserror out_error) {
    int ret = ResultsAPIPINVOKE.results_timeseries_queue_curve(SWIGTYPE_p_timeseries.getCPtr(timeseries), origin, parameter, component, tracer, SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Data goes to a TimeValuesHandler rather than being returned.
  /// </summary>
  public static void results_timeseries_fetch_data(SWIGTYPE_p_timeseries timeseries, TimeValuesHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_timeseries_fetch_data(SWIGTYPE_p_timeseries.getCPtr(timeseries), handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Has no out_error argument and no pending-exception check, unlike the other timeseries calls.
  /// </summary>
  public static void results_destruct_timeseries(SWIGTYPE_p_timeseries timeseries) {
    ResultsAPIPINVOKE.results_destruct_timeseries(SWIGTYPE_p_timeseries.getCPtr(timeseries));
  }

  /// <summary>
  /// curve selects which entry's parameter data reaches the ParameterHandler.
  /// </summary>
  public static void results_timeseries_get_parameter_data(SWIGTYPE_p_timeseries timeseries, int curve, ParameterHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_timeseries_get_parameter_data(SWIGTYPE_p_timeseries.getCPtr(timeseries), curve, handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The handler comes before the parameter here, the reverse of
  /// results_timeseries_get_parameter_data. parameter is a uint, the same type that
  /// results_timeseries_get_keyword_index returns.
  /// </summary>
  public static void results_timeseries_get_components_for_parameter(SWIGTYPE_p_timeseries timeseries, StringValueHandler handler, uint parameter, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_timeseries_get_components_for_parameter(SWIGTYPE_p_timeseries.getCPtr(timeseries), handler, parameter, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same argument order and types as the components call just above.
  /// </summary>
  public static void results_timeseries_get_tracers_for_parameter(SWIGTYPE_p_timeseries timeseries, StringValueHandler handler, uint parameter, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_timeseries_get_tracers_for_parameter(SWIGTYPE_p_timeseries.getCPtr(timeseries), handler, parameter, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The keyword is looked up on the native side, and a pending exception replaces the uint result.
  /// </summary>
  public static uint results_timeseries_get_keyword_index(SWIGTYPE_p_timeseries timeseries, string keyword, SWIGTYPE_p_resultserror out_error) {
    uint ret = ResultsAPIPINVOKE.results_timeseries_get_keyword_index(SWIGTYPE_p_timeseries.getCPtr(timeseries), keyword, SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// uba is forwarded as a string, and the bool result is lost if an exception is rethrown.
  /// </summary>
  public static bool results_register_block_origin(SWIGTYPE_p_project project, string uba, SWIGTYPE_p_resultserror out_error) {
    bool ret = ResultsAPIPINVOKE.results_register_block_origin(SWIGTYPE_p_project.getCPtr(project), uba, SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The entries go to a TimetableEntryHandler, the same delegate type used by the spatial and flow
  /// timestep calls below.
  /// </summary>
  public static void results_get_time_table_entries(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, TimetableEntryHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_time_table_entries(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  public static void results_get_grids(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, GridHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_grids(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// gridHandle and timeStepHandle are uint values forwarded unchanged, together with the uba
  /// string.
  /// </summary>
  public static void results_get_refined_dimensions(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, uint gridHandle, uint timeStepHandle, string uba, ListHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_refined_dimensions(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), gridHandle, timeStepHandle, uba, handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  public static void results_get_available_spatial_properties(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, SpatPropHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_available_spatial_properties(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// pathType is cast to int, and the timesteps reach a TimetableEntryHandler.
  /// </summary>
  public static void results_get_spatial_property_timesteps(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, int prop, path_type pathType, TimetableEntryHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_spatial_property_timesteps(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), prop, (int)pathType, handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same shape as the spatial-property call above, but it takes a flow parameter in place of a
  /// spatial property.
  /// </summary>
  public static void results_get_flow_property_timesteps(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, int param, path_type pathType, TimetableEntryHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_flow_property_timesteps(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), param, (int)pathType, handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  public static void results_get_wells(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, StringValueHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_wells(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The int it returns has the type of the path argument taken by results_destruct_linear_path and
  /// results_get_timesteps_for_path.
  /// </summary>
  public static int results_create_linear_path(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, string uba_from, string uba_to, double date, SWIGTYPE_p_resultserror out_error) {
    int ret = ResultsAPIPINVOKE.results_create_linear_path(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), uba_from, uba_to, date, SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Has no out_error argument and no pending-exception check.
  /// </summary>
  public static void results_destruct_linear_path(SWIGTYPE_p_project project, int path) {
    ResultsAPIPINVOKE.results_destruct_linear_path(SWIGTYPE_p_project.getCPtr(project), path);
  }

  public static void results_get_timesteps_for_path(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, int path, StringValueHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_timesteps_for_path(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), path, handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// accumulate, normalize, useStepLine and useZValues are four bools passed by position in this
  /// order. Swapping two of them still compiles, so argument order has to be kept exactly. ptype
  /// and dtype are cast to int.
  /// </summary>
  public static void results_get_property_vs_distance(SWIGTYPE_p_project project, SWIGTYPE_p_filehandle file, uint well_handle, uint prop_handle, uint param_handle, string component_name, double date, path_type ptype, distance_type dtype, bool accumulate, bool normalize, bool useStepLine, bool useZValues, PropertyVsDistanceDataHandler handler, SWIGTYPE_p_void client_data, SWIGTYPE_p_resultserror out_error) {
    ResultsAPIPINVOKE.results_get_property_vs_distance(SWIGTYPE_p_project.getCPtr(project), SWIGTYPE_p_filehandle.getCPtr(file), well_handle, prop_handle, param_handle, component_name, date, (int)ptype, (int)dtype, accumulate, normalize, useStepLine, useZValues, handler, SWIGTYPE_p_void.getCPtr(client_data), SWIGTYPE_p_resultserror.getCPtr(out_error));
    if (ResultsAPIPINVOKE.SWIGPendingException.Pending) throw ResultsAPIPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Both values are read once from the native getters during type initialization. Because they are
  /// readonly, later changes on the native side are never seen.
  /// </summary>
  public readonly static int NULL = ResultsAPIPINVOKE.NULL_get();
  public readonly static int UNDEFINED_HANDLE = ResultsAPIPINVOKE.UNDEFINED_HANDLE_get();
}

}
