/*
 * Reads simulation results files through one results-API project held in static state, with file
 * access serialized by a single lock. Each read sets the unit system, opens the file, registers
 * block origins when asked, pulls time-series or property-versus-distance curves, and then closes
 * the file and clears block origins in a finally block so the next caller starts from a clean
 * project. Metadata reads scan a fixed list of origin types for origin and property names.
 * Time-series reads queue curves and copy offsets and values into TsRecordEntity objects. Distance
 * reads go through the getPvdRecord overloads. Private extensions map local enums to API enums and
 * move component or tracer names into and out of the "($C)" and "[$T]" placeholders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SYVOLIA.CmostPlus.Basics;
using SYVOLIA.CmostPlus.Exceptions;
using ResultsApiCS;
using cmostx.connections.shared;

namespace cmostx.connections.legacy
{
	/// <summary>
	/// CmostSr3Reader reader class to load specific SR3 data using ResultsAPI.
	/// </summary>
	public static class CmostSr3Reader
	{
		/// <summary>
		/// The single project shared by every call. Its unit system and registered block origins
		/// are mutable, so each method that changes them or opens files holds sr3Lock.
		/// </summary>
		private static readonly Project resultsProject = new Project();
		/// <summary>
		/// Serializes every use of resultsProject and both caches, so one caller's unit system or
		/// block origins cannot leak into another caller's read.
		/// </summary>
		private static readonly object sr3Lock = new object();
		/// <summary>
		/// Keyed by a composite string built in ReadTsRecord; entries accumulate across calls for
		/// the life of the process.
		/// </summary>
		private static readonly Dictionary<string, TsRecordEntity> cachedTsRecords = new Dictionary<string, TsRecordEntity>();
		/// <summary>
		/// Lookups rely on LinearPathInfo's Equals and GetHashCode. The PVD readers clear it at the
		/// start and end of each call, so a cached path never outlives the file it was created
		/// from.
		/// </summary>
		private static readonly Dictionary<LinearPathInfo, LinearPath> cachedLinearPaths = new Dictionary<LinearPathInfo, LinearPath>();

		/// <summary>
		/// Runs once before first use of the class, so the project exists before any method calls
		/// into it.
		/// </summary>
		static CmostSr3Reader()
		{
			resultsProject.Create(string.Empty, string.Empty);
		}

		#region PUBLIC METHODS
		public static uint GetResultsApiVersion() { return resultsProject.GetAPIVersion(); }

		public static uint GetResultsProjectFileVersion(string resultsProjFileFullPath) { return resultsProject.GetApplicationVersion(resultsProjFileFullPath); }

		/// <summary>
		/// Any failure from the API is rethrown as SYVOLIACmostEngineException carrying this
		/// method's name and the file path, with the original as the inner exception.
		/// </summary>
		private static DataFile openFile(string fileName)
		{
			try
			{
				return resultsProject.OpenFile(fileName);
			}
			catch (Exception ex)
			{
				string method = nameof(CmostSr3Reader) + "." + nameof(openFile);
				string issue = "Encountered an exception in the call";
				string info = fileName;
				throw new SYVOLIACmostEngineException(method, issue, info, ex);
			}
		}

		private static void closeFile(DataFile dataFile)
		{
			// The null guard lets finally blocks call this even when opening failed or an optional
			// companion file was never opened.
			if (dataFile == null) { return; }
			resultsProject.CloseFile(dataFile);
		}

		/// <summary>
		/// Melange maps to the API's Oilfield system, and any unlisted value falls back to Field.
		/// The setting persists on the shared project, so readers call this inside the lock before
		/// opening a file.
		/// </summary>
		public static void SetUnitSystem(WorkingUnits workingUnits)
		{
			Project.UnitSystem unitSystem = workingUnits switch
			{
				WorkingUnits.Melange => Project.UnitSystem.Oilfield,
				WorkingUnits.SI => Project.UnitSystem.Si,
				WorkingUnits.Field => Project.UnitSystem.Field,
				_ => Project.UnitSystem.Field,
			};
			resultsProject.SetUnitSystem(unitSystem);
		}

		public static string TranslateSr3PathForSource(string sr3Path, DataSource source)
		{
			// Only Geomechanics redirects to the companion file. For example, "run.sr3" becomes
			// "run.gmch.sr3", because ChangeExtension replaces only the last extension.
			return source != DataSource.Geomechanics ? sr3Path : Path.ChangeExtension(sr3Path, ".gmch.sr3");
		}

		/// <summary>
		/// Checks each UBA by trying to register it; a failed registration becomes a message
		/// instead of an exception. An empty list returns at once without locking or opening the
		/// file, and a fully valid list returns an empty list.
		/// </summary>
		public static List<string> RegisterBlockUbasForValidation(string sr3FullPath, List<string> ubas)
		{
			List<string> validationMessages = new List<string>();
			if (ubas.Count <= 0) { return validationMessages; }
			lock (sr3Lock)
			{
				DataFile sr3DataFile = null;
				try
				{
					// A failure to open the file propagates as the wrapped exception rather than
					// as a validation message.
					sr3DataFile = openFile(sr3FullPath);
					foreach (string uba in ubas)
					{
						try
						{
							resultsProject.RegisterBlockOrigin(uba);
						}
						catch
						{
							validationMessages.Add($"Invalid or inactive UBA {uba} for {sr3FullPath}.");
						}
					}
					return validationMessages;
				}
				finally
				{
					closeFile(sr3DataFile);
					// Origins are cleared even when some failed, so the ones already registered do
					// not stay on the shared project.
					resultsProject.ClearBlockOrigins();
				}
			}
		}

		/// <summary>
		/// Fixed list of seven origin types. Its order sets the order of the Origins2018 entries
		/// that the metadata read produces.
		/// </summary>
		public static List<OriginTypes> GetSr3OriginTypes()
		{
			return new List<OriginTypes>(){
				OriginTypes.FoundationProperty,
				OriginTypes.WellCompletionProperty,
				OriginTypes.WellOperationProperty,
				OriginTypes.GridTimeProperty,
				OriginTypes.PerforationProperty,
				OriginTypes.RegionProperty,
				OriginTypes.WellIactiveAndControls
			};
		}

		/// <summary>
		/// ReadSimulationMetadata reads static data into simulation metadata.
		/// </summary>
		public static SimulationMetadata ReadSimulationMetadata(string sr3Path)
		{
			lock (sr3Lock)
			{
				DataFile hostSr3DataFile = null;
				DataFile gmchSr3DataFile = null;
				try
				{
					List<uint> dims;
					hostSr3DataFile = openFile(sr3Path);
					// Only the first grid is used; its three dimensions are cast to int for
					// IJKDims.
					dims = hostSr3DataFile.Grids[0].Dimensions;
					SimulationMetadata simulationMetadata = new SimulationMetadata(sr3Path)
					{
						Simulator = getSimulator(hostSr3DataFile),
						StartDateTime = hostSr3DataFile.SimulationStartTime.CmostParseDoubleDate(),
						StopDateTime = hostSr3DataFile.SimulationEndTime.CmostParseDoubleDate(),
						WellLiquidVolumeOutUnitSpecifiedBySimulator = getWellLiquidVolumeUnitString(hostSr3DataFile),
					};
					// The host grid is always added first and tagged SR3, so GridDimensions[0]
					// describes the main file.
					simulationMetadata.GridDimensions.Add(new IJKDims(DataSource.SR3, (int)dims[0], (int)dims[1], (int)dims[2]));
					simulationMetadata.Origins2018.AddRange(getAllOrigins(hostSr3DataFile, DataSource.SR3));
					simulationMetadata.ComponentNames.AddRange(getComponentNames(hostSr3DataFile));

					// The Gmch companion is optional. When it exists, it adds a second grid
					// dimension entry and a second set of origins tagged DataSource.Geomechanics, but no
					// component names.
					string gmchSr3Path = Path.ChangeExtension(sr3Path, ".gmch.sr3");
					if (File.Exists(gmchSr3Path))
					{
						gmchSr3DataFile = openFile(gmchSr3Path);
						dims = gmchSr3DataFile.Grids[0].Dimensions;
						simulationMetadata.GridDimensions.Add(new IJKDims(DataSource.Geomechanics, (int)dims[0], (int)dims[1], (int)dims[2]));
						simulationMetadata.Origins2018.AddRange(getAllOrigins(gmchSr3DataFile, DataSource.Geomechanics));
					}
					return simulationMetadata;
				}
				finally
				{
					// The gmch handle stays null when no companion exists, which closeFile
					// ignores.
					closeFile(hostSr3DataFile);
					closeFile(gmchSr3DataFile);
				}
			}
		}

		/// <summary>
		/// Adds one Origin per listed type even when the file lacks that type; such entries keep
		/// empty name lists. A host file alone therefore yields seven origins, and host plus
		/// companion yields fourteen.
		/// </summary>
		private static List<Origin> getAllOrigins(DataFile dataFile, DataSource source)
		{
			List<Origin> origins = new List<Origin>();
			foreach (OriginTypes originType in GetSr3OriginTypes())
			{
				Origin origin = new Origin() { Source = source, Type = originType };
				results_origin_type resultsOriginType = originType.convertToResultsOriginType();
				if (dataFile.AvailableOriginTypes.Contains(resultsOriginType))
				{
					// This is the case when SR3 does not contain binary data for the origin type originally wanted as per CmostSr3Requests.
					// For example, CmostSr3Data_Melange.db HostData/3DSeg_vapor_extract.sr3 has no producer in OriginType.Well_Operation_Property.
					TimeSeries ts = dataFile.CreateTimeSeries(resultsOriginType);
					if (ts != null)
					{
						// Distinct removes repeated origin names reported by the series.
						origin.OriginNames.AddRange(ts.Origins.Distinct());
						origin.PropertyNames.AddRange(getPropertyNames(ts));
						ts.Destroy();
					}
				}
				origins.Add(origin);
			}
			return origins;
		}

		/// <summary>
		/// Expands placeholder names into concrete ones. For example, "Mole Fraction($C)" with
		/// components CH4 and CO2 yields "Mole Fraction(CH4)" and "Mole Fraction(CO2)". A
		/// placeholder with no matching list is kept as written. Components are checked before
		/// tracers, so a name holding both placeholders expands only by component.
		/// </summary>
		private static List<string> getPropertyNames(TimeSeries ts)
		{
			List<string> propertyNames = new List<string>();
			foreach (Variable variable in ts.Variables)
			{
				if (variable.Name.Contains("($C)") && variable.Components?.Count >= 1)
				{
					foreach (string component in variable.Components)
					{
						propertyNames.Add(variable.Name.injectComponentOrTracer(component, string.Empty));
					}
				}
				else if (variable.Name.Contains("[$T]") && variable.Tracers?.Count >= 1)
				{
					foreach (string tracer in variable.Tracers)
					{
						propertyNames.Add(variable.Name.injectComponentOrTracer(string.Empty, tracer));
					}
				}
				else
				{
					propertyNames.Add(variable.Name);
				}
			}
			return propertyNames;
		}

		/// <summary>
		/// Alternative (optimized) way to get component names using Origin Type: Foundation_Property.
		/// </summary>
		private static List<string> getComponentNames(DataFile dataFile)
		{
			// Collects components from every foundation variable. Distinct keeps first-seen order,
			// and a file without foundation data gives an empty list.
			List<string> componentNames = new List<string>();
			if (dataFile.AvailableOriginTypes.Contains(results_origin_type.Foundation_Property))
			{
				TimeSeries ts = dataFile.CreateTimeSeries(results_origin_type.Foundation_Property);
				if (ts != null)
				{
					foreach (Variable variable in ts.Variables)
					{
						if (variable.Components?.Count >= 1)
						{
							componentNames.AddRange(variable.Components);
						}
					}
				}
			}
			return componentNames.Distinct().ToList();
		}

		private static string getWellLiquidVolumeUnitString(DataFile dataFile)
		{
			TimeSeries wellOpSeries = dataFile.CreateTimeSeries(results_origin_type.Foundation_Property);
			// The variables are gathered into a list before the series is destroyed, and only that
			// list is used afterwards.
			List<Variable> variables = new List<Variable>(wellOpSeries.Variables);
			wellOpSeries.Destroy();

			// Priority is liquid, then oil, then water; the first variable found supplies the unit
			// string.
			Variable liqVar = variables.FirstOrDefault(x => x.Name == "Cumulative Liquid SC");
			if (liqVar != null) { return liqVar.UnitString; }

			liqVar = variables.FirstOrDefault(x => x.Name == "Cumulative Oil SC");
			if (liqVar != null) { return liqVar.UnitString; }

			liqVar = variables.FirstOrDefault(x => x.Name == "Cumulative Water SC");
			if (liqVar != null) { return liqVar.UnitString; }

			return "m3"; // should never reach here.
		}

		private static Simulator getSimulator(DataFile dataFile)
		{
			// Any simulator type not listed maps to Unknown.
			return dataFile.SimulatorType switch
			{
				results_simulatortype.STARS => Simulator.STARS,
				results_simulatortype.GEM => Simulator.GEM,
				results_simulatortype.EXCEL => Simulator.Excel,
				_ => Simulator.Unknown,
			};
		}

		/// <summary>
		/// ReadTsRecord reads TS data for SimSettings using API results. Result is cached.
		/// </summary>
		public static TsRecordEntity ReadTsRecord(string sr3Path, ReadSrSettings settings, ISrTimeSeries its)
		{
			// The file's last write time is part of the cache key, so a rewritten file produces a
			// new key and a fresh read. The unit system is also part of the key, so SI and Field
			// reads of the same curve are cached separately.
			DateTime sr3LastWrite = IoUtilities.GetFileLastWriteTimeUtc(sr3Path);
			string cacheKey = $"{sr3Path}_{sr3LastWrite}_{its.Source}_{its.OriginType}_{its.OriginName}_{its.PropertyName}_{settings.UnitSystem}";
			lock (sr3Lock)
			{
				// The cache check happens inside the lock, so the cache and the project state are
				// read together.
				if (cachedTsRecords.ContainsKey(cacheKey)) { return cachedTsRecords[cacheKey]; }
				DataFile dataFile = null;
				try
				{
					// Order matters: the unit system is set before opening, block origins are
					// registered after opening, and the finally block closes the file and clears
					// origins even on failure. A record is cached only after a successful read.
					SetUnitSystem(settings.UnitSystem);
					dataFile = openFile(sr3Path);
					settings.BlockUbaStrings.ForEach(x => { resultsProject.RegisterBlockOrigin(x); });
					TsRecordEntity tsr = readTsRecord(Path.GetFileName(sr3Path), dataFile, its);
					cachedTsRecords[cacheKey] = tsr;
					return tsr;
				}
				finally
				{
					closeFile(dataFile);
					resultsProject.ClearBlockOrigins();
				}
			}
		}

		/// <summary>
		/// ReadTsRecords reads TS data for FhfInfo using API results. Results are not cached.
		/// </summary>
		public static List<TsRecordEntity> ReadTsRecords(string sr3Path, ReadSrSettings settings, List<ISrTimeSeries> itsList)
		{
			// Opens the file and registers block origins once for the whole list. Results are not
			// cached. An empty list returns before locking, and any exception abandons the whole
			// list.
			var sr3Name = Path.GetFileName(sr3Path);
			var tsRecords = new List<TsRecordEntity>();
			if (itsList.Count <= 0) { return tsRecords; }
			lock (sr3Lock)
			{
				DataFile dataFile = null;
				try
				{
					SetUnitSystem(settings.UnitSystem);
					dataFile = openFile(sr3Path);
					settings.BlockUbaStrings.ForEach(x => { resultsProject.RegisterBlockOrigin(x); });
					foreach (var its in itsList)
					{
						var tsRecord = readTsRecord(sr3Name, dataFile, its);
						tsRecords.Add(tsRecord);
					}
					return tsRecords;
				}
				finally
				{
					closeFile(dataFile);
					resultsProject.ClearBlockOrigins();
				}
			}
		}

		/// <summary>
		/// ReadTsRecordsFromFhf reads non-SR3.
		/// We pass in FRFHF path and unit system from results-file's request (not user's preference).
		/// </summary>
		public static List<TsRecordEntity> ReadTsRecordsFromFhf(string fhfPath, WorkingUnits unitSystem, List<OriginTypes> originTypes)
		{
			// Reads every origin, variable and component or tracer of each requested type, tagging
			// every record as DataSource.SR3. No block origins are registered. An empty type list
			// still opens the file and returns an empty list.
			string fhfName = Path.GetFileName(fhfPath);
			var tsRecords = new List<TsRecordEntity>();
			lock (sr3Lock)
			{
				DataFile fhfDataFile = null;
				try
				{
					SetUnitSystem(unitSystem);
					fhfDataFile = openFile(fhfPath);
					foreach (var originType in originTypes)
					{
						var otRecords = readTsRecordsForOriginType(fhfName, fhfDataFile, DataSource.SR3, originType);
						tsRecords.AddRange(otRecords);
					}
					return tsRecords;
				}
				finally
				{
					closeFile(fhfDataFile);
				}
			}
		}

		/// <summary>
		/// Turns the requested property name back into the file's placeholder form. For example,
		/// "Mole Fraction(CH4)" becomes "Mole Fraction($C)" with component "CH4". Special origin
		/// types keep the name and pass an empty component and tracer.
		/// </summary>
		private static TsRecordEntity readTsRecord(string familyName, DataFile dataFile, ISrTimeSeries its)
		{
			// for special ones, property name will be exactly what the user requests
			string propNameWithDollarCT = its.PropertyName;
			string component = string.Empty;
			string tracer = string.Empty;
			if (!its.OriginType.isSpecial()) { propNameWithDollarCT = its.PropertyName.extractComponentOrTracer(out component, out tracer); }

			results_origin_type resultsOriginType = its.OriginType.convertToResultsOriginType();
			TimeSeries ts = dataFile.CreateTimeSeries(resultsOriginType);
			Variable variable = ts.Variables.Find(x => x.Name == propNameWithDollarCT);
			// QueueCurve returns the position of this curve within the array that FetchData
			// returns.
			int idx = ts.QueueCurve(its.OriginName, propNameWithDollarCT, component, tracer);
			TimeValues tv = ts.FetchData()[idx];
			TsRecordEntity tsr = new TsRecordEntity(familyName, its);
			// StartTime keeps the file's raw start value, and Times holds the offsets returned for
			// the curve.
			tsr.StartTime = dataFile.SimulationStartTime;
			tsr.PropertyStringUnit = variable.UnitString;
			tsr.PropertyUnitDims = variable.Dimensionalities.CmostConvertToSByteList();
			tsr.Times = tv.GetOffsets();
			tsr.Values = tv.GetValues();
			ts.Destroy();
			return tsr;
		}

		/// <summary>
		/// Produces one record per origin, variable and component or tracer pair. A variable with
		/// both lists gets one record per component and then one per tracer; a variable with
		/// neither gets a single plain record. For example, origins P1 and P2 with components CH4
		/// and CO2 give four records.
		/// </summary>
		private static List<TsRecordEntity> readTsRecordsForOriginType(string familyName, DataFile dataFile, DataSource source, OriginTypes originType)
		{
			var tsRecords = new List<TsRecordEntity>();
			results_origin_type resultsOriginType = originType.convertToResultsOriginType();
			TimeSeries ts = dataFile.CreateTimeSeries(resultsOriginType);
			foreach (string originName in ts.Origins)
			{
				foreach (Variable variable in ts.Variables)
				{
					List<(string componentName, string tracerName)> pairs = new List<(string, string)>();
					if (variable.Components?.Count >= 1) { variable.Components.ForEach(x => { pairs.Add((x, string.Empty)); }); }
					if (variable.Tracers?.Count >= 1) { variable.Tracers.ForEach(x => { pairs.Add((string.Empty, x)); }); }
					// Without this placeholder pair, a variable with no components or tracers
					// would produce no record.
					if (pairs.Count <= 0) { pairs.Add((string.Empty, string.Empty)); }
					foreach ((string component, string tracer) pair in pairs)
					{
						int idx = ts.QueueCurve(originName, variable.Name, pair.component, pair.tracer);
						TimeValues tv = ts.FetchData()[idx];
						// Special types keep the raw variable name; the others get the concrete
						// component or tracer put back into the name.
						string itsPropName = originType.isSpecial() ? variable.Name : variable.Name.injectComponentOrTracer(pair.component, pair.tracer);
						SrTimeSeries its = new SrTimeSeries(source, originType, originName, itsPropName);
						TsRecordEntity tsr = new TsRecordEntity(familyName, its);
						tsr.StartTime = dataFile.SimulationStartTime;
						tsr.PropertyStringUnit = variable.UnitString;
						tsr.PropertyUnitDims = variable.Dimensionalities.CmostConvertToSByteList();
						tsr.Times = tv.GetOffsets();
						tsr.Values = tv.GetValues();
						tsRecords.Add(tsr);
					}
				}
			}
			ts.Destroy();
			return tsRecords;
		}

		/// <summary>
		/// ReadPvdRecord reads PVD data for actual SimSettings using API results.
		/// </summary>
		public static PvdRecordEntity ReadPvdRecord(string sr3Path, ReadSrSettings settings, SrPropertyVsDistance pvd)
		{
			// This dispatcher takes no lock itself; each helper takes sr3Lock on its own. An
			// unknown path type throws NotImplementedException.
			switch (pvd.AlongPath)
			{
				case PropVsDistType.AlongWellTrajectory:
					return readPvd_WellTrajectory(sr3Path, settings, pvd);
				case PropVsDistType.AlongWellPath:
					return readPvd_WellPath(sr3Path, settings, pvd);
				case PropVsDistType.AlongLinearPath:
					return readPvd_LinearPath(sr3Path, settings, pvd);
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// ReadPvdRecords reads PVD data for FhfInfo using API results. Results are not cached.
		/// </summary>
		public static List<PvdRecordEntity> ReadPvdRecords(string sr3Path, ReadSrSettings settings, List<SrPropertyVsDistance> pvds)
		{
			// Opens the main file and every trajectory file once and holds them open while all
			// records are read. Results are not cached, and an empty list returns before locking.
			var sr3Name = Path.GetFileName(sr3Path);
			var pvdRecords = new List<PvdRecordEntity>();
			if (pvds.Count <= 0) { return pvdRecords; }
			lock (sr3Lock)
			{
				DataFile mainDataFile = null;
				var wellTrajDataFiles = new List<DataFile>();
				try
				{
					// Clearing here and again in finally limits cached linear paths to this call.
					// Records that share a LinearPathInfo reuse the path built for the first of
					// them, at that record's date.
					cachedLinearPaths.Clear();
					SetUnitSystem(settings.UnitSystem);
					mainDataFile = openFile(sr3Path);
					foreach (var path in settings.WellTrajFullPaths) { wellTrajDataFiles.Add(openFile(path)); }
					foreach (var pvd in pvds)
					{
						switch (pvd.AlongPath)
						{
							case PropVsDistType.AlongWellTrajectory:
							case PropVsDistType.AlongWellPath:
								pvdRecords.Add(getPvdRecord(sr3Name, mainDataFile, settings, pvd));
								break;
							case PropVsDistType.AlongLinearPath:
								var pathInfo = findLinearPath(settings, pvd);
								// A well name with no LinearPathInfo gives no record, as ReadPvdRecord gives null.
								if (pathInfo != null) { pvdRecords.Add(getPvdRecord(sr3Name, mainDataFile, settings, pvd, pathInfo)); }
								break;
						}
					}
					return pvdRecords;
				}
				finally
				{
					cachedLinearPaths.Clear();
					// Trajectory files are closed before the main file.
					wellTrajDataFiles.ForEach(closeFile);
					closeFile(mainDataFile);
				}
			}
		}

		/// <summary>
		/// ReadPvdRecordsFromWellLog reads Well data from individual well logs (WLG).
		/// We pass in FRWLG path and unit system from results-file's request (not user's preference).
		/// </summary>
		public static List<PvdRecordEntity> ReadPvdRecordsFromWellLog(string wlgPath, WorkingUnits unitSystem)
		{
			// Builds one record for each well, each time index that has data for that well, and
			// each spatial property. Every record is taken along the well path by measured depth
			// at block centres. For example, two wells with three dates and four properties give
			// 24 records.
			var sr3Name = Path.GetFileName(wlgPath);
			var pvdRecords = new List<PvdRecordEntity>();
			lock (sr3Lock)
			{
				DataFile wlgDataFile = null;
				try
				{
					SetUnitSystem(unitSystem);
					wlgDataFile = openFile(wlgPath);
					foreach (HandleTextPair well in wlgDataFile.Wells)
					{
						List<uint> dates = wlgDataFile.GetTimesForPath(well.Handle);
						foreach (uint timeIndex in dates)
						{
							// Time indexes from GetTimesForPath are one-based, so index 1 reads
							// TimeTable[0].
							DateTime recDate = wlgDataFile.TimeTable[(int)timeIndex - 1].Date.CmostParseDoubleDate();
							foreach (SpatialProperty spatialProperty in wlgDataFile.SpatialProperties)
							{
								ReadSrSettings settings = new ReadSrSettings(DataSource.SR3, unitSystem, false);
								SrPropertyVsDistance pvd = new SrPropertyVsDistance(DataSource.SR3, well.Text, spatialProperty.Name, recDate)
								{
									AlongPath = PropVsDistType.AlongWellPath,
									TVDorMD = DistancePath.Md,
									UseBlockCenter = true,
									UseAccumulationFlow = false,
									UseNormalizedFlow = false,
								};
								var pvdRecord = getPvdRecord(sr3Name, wlgDataFile, settings, pvd);
								pvdRecords.Add(pvdRecord);
							}
						}
					}
					return pvdRecords;
				}
				finally
				{
					closeFile(wlgDataFile);
				}
			}
		}

		/// <summary>
		/// readPvd_WellPath fetches PVD data along well (trajectory).
		/// </summary>
		private static PvdRecordEntity readPvd_WellPath(string sr3Path, ReadSrSettings settings, SrPropertyVsDistance pvd)
		{
			var sr3Name = Path.GetFileName(sr3Path);
			lock (sr3Lock)
			{
				string targetSr3Path = TranslateSr3PathForSource(sr3Path, pvd.Source);
				// A missing target file, such as an absent geomechanics companion, returns null
				// instead of throwing.
				if (!File.Exists(targetSr3Path)) { return null; }
				DataFile dataFile = null;
				try
				{
					SetUnitSystem(settings.UnitSystem);
					dataFile = openFile(targetSr3Path);
					return getPvdRecord(sr3Name, dataFile, settings, pvd);
				}
				finally { closeFile(dataFile); }
			}
		}

		/// <summary>
		/// readPvd_WellTrajectory fetches PVD data along well (trajectory).
		/// </summary>
		private static PvdRecordEntity readPvd_WellTrajectory(string sr3Path, ReadSrSettings settings, SrPropertyVsDistance pvd)
		{
			var sr3Name = Path.GetFileName(sr3Path);
			lock (sr3Lock)
			{
				string targetSr3Path = TranslateSr3PathForSource(sr3Path, pvd.Source);
				if (!File.Exists(targetSr3Path)) { return null; }
				DataFile dataFile = null;
				var dataFiles = new List<DataFile>();
				try
				{
					SetUnitSystem(settings.UnitSystem);
					dataFile = openFile(targetSr3Path);
					// The trajectory files stay open for the read and are closed before the main
					// file in finally.
					foreach (var wellTrajFullPath in settings.WellTrajFullPaths) { dataFiles.Add(openFile(wellTrajFullPath)); }
					return getPvdRecord(sr3Name, dataFile, settings, pvd);
				}
				finally
				{
					dataFiles.ForEach(closeFile);
					closeFile(dataFile);
				}
			}
		}

		/// <summary>
		/// readPvd_LinearPath fetches PVD data along linear path.
		/// </summary>
		private static PvdRecordEntity readPvd_LinearPath(string sr3Path, ReadSrSettings settings, SrPropertyVsDistance pvd)
		{
			string sr3Name = Path.GetFileName(sr3Path);
			// The path lookup runs before the lock. A well with no LinearPathInfo, or a missing
			// target file, returns null.
			LinearPathInfo lpi = findLinearPath(settings, pvd);
			if (lpi == null) { return null; }
			lock (sr3Lock)
			{
				cachedLinearPaths.Clear();
				DataFile dataFile = null;
				string targetSr3Path = TranslateSr3PathForSource(sr3Path, pvd.Source);
				if (!File.Exists(targetSr3Path)) { return null; }
				try
				{
					SetUnitSystem(settings.UnitSystem);
					dataFile = openFile(targetSr3Path);
					return getPvdRecord(sr3Name, dataFile, settings, pvd, lpi);
				}
				finally
				{
					cachedLinearPaths.Clear();
					closeFile(dataFile);
				}
			}
		}

		/// <summary>
		/// Returns the first entry whose OriginName equals the well name exactly, with
		/// case-sensitive comparison, or null when none matches.
		/// </summary>
		private static LinearPathInfo findLinearPath(ReadSrSettings settings, SrPropertyVsDistance pvd)
		{
			foreach (var linearPathInfo in settings.LinearPathInfos)
			{
				if (linearPathInfo.OriginName == pvd.WellName) { return linearPathInfo; }
			}
			return null;
		}

		/// <summary>
		/// Tries a spatial property first, matched without regard to case. Failing that, it tries a
		/// well operation variable after pulling any component out of the name. First throws when
		/// the well name is absent from the file. If neither kind of property is found, the final
		/// line throws with the PVD key.
		/// </summary>
		private static PvdRecordEntity getPvdRecord(string familyName, DataFile dataFile, ReadSrSettings settings, SrPropertyVsDistance pvd)
		{
			var wellLoc = dataFile.Wells.First(x => x.Text == pvd.WellName);
			var spatialProp = dataFile.SpatialProperties.FirstOrDefault(x => x.Name.CmostEqualsIgnoreCase(pvd.PropertyName));
			if (spatialProp != null)
			{
				// UseBlockCenter is negated because the API parameter takes the opposite sense.
				var vals = dataFile.GetPvDCurve(wellLoc.Handle, spatialProp, pvd.RecDateTime.CmostToDoubleDateTime(),
					pvd.AlongPath.convertToPathType(), pvd.TVDorMD.convertToDistanceType(), !pvd.UseBlockCenter, settings.UseZValueForFirstMD);
				return new PvdRecordEntity(familyName, pvd)
				{
					DistanceUnitString = UnitConversions.GetUnitString(UnitConversions.DistanceDims, settings.UnitSystem),
					PropertyUnitString = spatialProp.Unit,
					PropertyDims = spatialProp.Dimensionality.CmostConvertToSByteList(),
					Distances = vals.Select(x => x.Distance).ToArray(),
					Values = vals.Select(x => x.Value).ToArray(),
				};
			}
			else
			{
				// for completion/operation properties, property name may include component/tracer.
				string propNameWithDollarCT = pvd.PropertyName.extractComponentOrTracer(out string component, out string tracer);
				TimeSeries wellOpData = dataFile.CreateTimeSeries(results_origin_type.Well_Operation_Property);
				var variable = wellOpData.Variables.FirstOrDefault(x => x.Name == propNameWithDollarCT);
				wellOpData.Destroy();
				if (variable != null)
				{
					// The flow-property curve takes no path type, so AlongPath does not affect
					// this branch; the component extracted above selects the curve.
					var vals = dataFile.GetPvDFlowPropertyCurve(wellLoc.Handle, variable, component, pvd.RecDateTime.CmostToDoubleDateTime(),
						pvd.TVDorMD.convertToDistanceType(), pvd.UseAccumulationFlow, pvd.UseNormalizedFlow, !pvd.UseBlockCenter, settings.UseZValueForFirstMD);
					return new PvdRecordEntity(familyName, pvd)
					{
						DistanceUnitString = UnitConversions.GetUnitString(UnitConversions.DistanceDims, settings.UnitSystem),
						PropertyUnitString = variable.UnitString,
						PropertyDims = variable.Dimensionalities.CmostConvertToSByteList(),
						Distances = vals.Select(x => x.Distance).ToArray(),
						Values = vals.Select(x => x.Value).ToArray(),
					};
				}
			}
			throw new SYVOLIASr3FhfDataException("Failed to read data for: " + pvd.GetPvdKey());
		}

		/// <summary>
		/// Reuses a linear path already built in this call for the same LinearPathInfo; otherwise
		/// it creates one at the record's date and caches it. Only spatial properties are looked up
		/// here; there is no flow-variable fallback.
		/// </summary>
		private static PvdRecordEntity getPvdRecord(string familyName, DataFile dataFile, ReadSrSettings settings, SrPropertyVsDistance pvd, LinearPathInfo pathInfo)
		{
			LinearPath linPath;
			if (cachedLinearPaths.ContainsKey(pathInfo))
			{
				linPath = cachedLinearPaths[pathInfo];
			}
			else
			{
				linPath = dataFile.CreateLinearPath(pathInfo.UbaFrom, pathInfo.UbaTo, pvd.RecDateTime.CmostToDoubleDateTime());
				cachedLinearPaths[pathInfo] = linPath;
			}
			var spatialProp = dataFile.SpatialProperties.Find(x => x.Name.CmostEqualsIgnoreCase(pvd.PropertyName));
			var vals = dataFile.GetPvDCurve(linPath, spatialProp, pvd.RecDateTime.CmostToDoubleDateTime(),
				pvd.AlongPath.convertToPathType(), pvd.TVDorMD.convertToDistanceType(), !pvd.UseBlockCenter, settings.UseZValueForFirstMD);
			return new PvdRecordEntity(familyName, pvd)
			{
				DistanceUnitString = UnitConversions.GetUnitString(UnitConversions.DistanceDims, settings.UnitSystem),
				PropertyUnitString = spatialProp.Unit,
				PropertyDims = spatialProp.Dimensionality.CmostConvertToSByteList(),
				Distances = vals.Select(x => x.Distance).ToArray(),
				Values = vals.Select(x => x.Value).ToArray(),
			};
		}
		#endregion

		#region TO/FROM EXTENSIONS
		private static results_origin_type convertToResultsOriginType(this OriginTypes originType)
		{
			// WELL and FIELD both map to foundation properties. Any unlisted value throws
			// NotImplementedException.
			return originType switch
			{
				OriginTypes.FoundationProperty => results_origin_type.Foundation_Property,
				OriginTypes.WellCompletionProperty => results_origin_type.Well_Completion_Property,
				OriginTypes.WellOperationProperty => results_origin_type.Well_Operation_Property,
				OriginTypes.GridTimeProperty => results_origin_type.Grid_Time_Property,
				OriginTypes.PerforationProperty => results_origin_type.Perforation_Property,
				OriginTypes.RegionProperty => results_origin_type.Region_Property,
				OriginTypes.SparseGridTimeProperty => results_origin_type.GridMap_Time_Property,
				OriginTypes.SurfaceNetworkProperty => results_origin_type.Surface_Network_Property,
				OriginTypes.WellIactiveAndControls => results_origin_type.Well_Iactive_And_Controls,
				OriginTypes.WellBoreProperties => results_origin_type.Wellbore_Properties,
				// Well and field series (FIELD is an origin name) are foundation properties.
				OriginTypes.WELL or OriginTypes.FIELD => results_origin_type.Foundation_Property,
				_ => throw new NotImplementedException()
			};
		}

		/// <summary>
		/// Only WellIactiveAndControls counts as special.
		/// </summary>
		private static bool isSpecial(this OriginTypes originType)
		{
			// Special means property name is what you see. It isn't upgraded from "($C)" to "(CH4)"
			// This matches with Project.CreateTimeSeries.
			return originType == OriginTypes.WellIactiveAndControls;
		}

		private static DataFile.PathType convertToPathType(this PropVsDistType pvdType)
		{
			return pvdType switch
			{
				PropVsDistType.AlongLinearPath => DataFile.PathType.Linear,
				PropVsDistType.AlongWellPath => DataFile.PathType.Well,
				PropVsDistType.AlongWellTrajectory => DataFile.PathType.Trajectory,
				_ => throw new NotImplementedException()
			};
		}

		private static DataFile.DistanceType convertToDistanceType(this DistancePath distPath)
		{
			return distPath switch
			{
				DistancePath.Md => DataFile.DistanceType.MeasuredDepth,
				DistancePath.Tvd => DataFile.DistanceType.TrueVerticalDepth,
				_ => throw new NotImplementedException()
			};
		}

		/// <summary>
		/// Each int is cast to sbyte. In an unchecked context, values outside -128 to 127 wrap; for
		/// example, 200 becomes -56.
		/// </summary>
		public static List<sbyte> CmostConvertToSByteList(this IEnumerable<int> intList)
		{
			var sbyteList = new List<sbyte>();
			foreach (var intValue in intList) { sbyteList.Add((sbyte)intValue); }
			return sbyteList;
		}

		private static string injectComponentOrTracer(this string propNameWithDollarCT, string component, string tracer)
		{
			// When both a component and a tracer are given, the tracer wins. For example,
			// "Conc[$T]" with tracer T1 becomes "Conc[T1]", and "Mole Fraction($C)" with CH4
			// becomes "Mole Fraction(CH4)".
			if (string.IsNullOrEmpty(component) && string.IsNullOrEmpty(tracer)) { return propNameWithDollarCT; }
			return !string.IsNullOrEmpty(tracer) ?
				propNameWithDollarCT.Replace("[$T]", "[" + tracer + "]") :
				propNameWithDollarCT.Replace("($C)", "(" + component + ")");
		}

		/// <summary>
		/// Inverse of injectComponentOrTracer. Parentheses are tried before brackets, using the
		/// first opening and first closing character found. At least one character must lie between
		/// them: "()" has an index gap of 1 and is skipped, and a closing character placed before
		/// the opening one gives a negative gap. For example, "Conc[T1]" yields tracer "T1" and
		/// returns "Conc[$T]".
		/// </summary>
		private static string extractComponentOrTracer(this string propNameWithComponentOrTracer, out string component, out string tracer)
		{
			component = string.Empty;
			tracer = string.Empty;

			// These properties (FOflag/FGflag/FWflag) have another parenthesis later and it isn't for component, it's the word "open" or "close".
			bool hasStatus = propNameWithComponentOrTracer.ToLowerInvariant().Contains("status");
			bool hasOpen = propNameWithComponentOrTracer.ToLowerInvariant().Contains("open");
			bool hasClose = propNameWithComponentOrTracer.ToLowerInvariant().Contains("close");
			bool isStatus = hasStatus && hasOpen && hasClose;
			if (isStatus) { return propNameWithComponentOrTracer; }

			int openIndex = propNameWithComponentOrTracer.IndexOf('(');
			int closeIndex = propNameWithComponentOrTracer.IndexOf(')');
			if (openIndex >= 0 && closeIndex - openIndex >= 2)
			{
				component = propNameWithComponentOrTracer.Substring(openIndex + 1, closeIndex - openIndex - 1);
				return propNameWithComponentOrTracer.Replace(component, "$C");
			}
			openIndex = propNameWithComponentOrTracer.IndexOf('[');
			closeIndex = propNameWithComponentOrTracer.IndexOf(']');
			if (openIndex >= 0 && closeIndex - openIndex >= 2)
			{
				tracer = propNameWithComponentOrTracer.Substring(openIndex + 1, closeIndex - openIndex - 1);
				return propNameWithComponentOrTracer.Replace(tracer, "$T");
			}
			return propNameWithComponentOrTracer;
		}
		#endregion
	}
}
