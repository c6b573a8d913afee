/*
 * Holds a store of ts and pvd vector data records, plus a list of source files, and saves it to
 * and loads it from an XML file through XmlSerializer. On save, SaveToFile stamps creator info and
 * PrepareForSerialization readies each record; unless the algorithm is None, it also packs both
 * lists into compressed strings, and the list properties then return null so only those strings
 * are written. On load, CreateFromFile deserializes and then CompleteDeserialization unpacks the
 * strings when needed, finishes each record and rebuilds the two key dictionaries that every
 * lookup goes through. The add and replace methods keep the lists and dictionaries in step, and
 * changes to weighted point lists raise property-changed notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Reflection;
using SYVOLIA.CmostPlus.Basics;
using System.ComponentModel;
using SYVOLIA.CmostPlus.Exceptions;
using System.Threading.Tasks;

namespace cmostx.connections.shared
{
    /// <summary>
    /// vector data store file (e.g. Bist.vdr)
    /// </summary>
    public class CmostVectorDataStore : CmostRootObject
    {
        /// <summary>
        /// Creator details, refreshed from the executing assembly on every save.
        /// </summary>
        private CreatorInfo myCreatorInfo = new CreatorInfo();
        /// <summary>
        /// Path of the file last loaded or saved; empty for a store that was never loaded or saved.
        /// </summary>
        private string myVdrFullPath = String.Empty;

        /// <summary>
        /// Source file entries, matched by path ignoring case (see getSourceFilePathObject).
        /// </summary>
        private readonly List<FieldDataSource> sourceFilePathList = new List<FieldDataSource>();

        /// <summary>
        /// Decides how the lists travel in XML: with None they are written directly, otherwise only
        /// the compressed strings carry the data.
        /// </summary>
        private CompressionAlgorithm compression;
        /// <summary>
        /// Compressed form of tsDataList, filled by PrepareForSerialization and read back by
        /// CompleteDeserialization; empty when compression is None.
        /// </summary>
        private string compressedTsData = String.Empty;
        private string compressedPvdData = String.Empty;
        /// <summary>
        /// Not readonly because CompleteDeserialization replaces it with the decompressed list.
        /// </summary>
        private List<TimeSeriesData> tsDataList = new List<TimeSeriesData>();
        private List<PvdData> pvdDataList = new List<PvdData>();

        /// <summary>
        /// Maps ComposeDataKey to its record for fast lookups; it must be updated or rebuilt
        /// whenever tsDataList changes, or lookups return stale or missing data.
        /// </summary>
        private readonly Dictionary<string, TimeSeriesData> myTsDataDictionary = new Dictionary<string, TimeSeriesData>();
        private readonly Dictionary<string, PvdData> myPvdDataDictionary = new Dictionary<string, PvdData>();

        /// <summary>
        /// Guards the ts list while records are prepared for saving and while weighted field ts
        /// data is looked up; the next locker does the same for pvd data.
        /// </summary>
        private readonly object myFhfDataLocker = new object();
        private readonly object myWellLogDataLocker = new object();
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public CmostVectorDataStore() : base()
        {
            
        }
        #endregion

        #region Public static methods
        /// <summary>
        /// Opens the file for reading while letting other processes keep it open for writing,
        /// deserializes it, records the path, then runs CompleteDeserialization so the dictionaries
        /// are filled before any lookup.
        /// </summary>
        public static CmostVectorDataStore CreateFromFile(string vdrFullPath)
        {
            CmostVectorDataStore vdrFile = null;
            using (FileStream fs = new FileStream(vdrFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                XmlSerializer reader = new XmlSerializer(typeof(CmostVectorDataStore));
                vdrFile = reader.Deserialize(fs) as CmostVectorDataStore;
                                
            }

            vdrFile.myVdrFullPath = vdrFullPath;

            if (vdrFile is not null)
            {
                vdrFile.CompleteDeserialization();
            }
            
            return vdrFile;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Order matters: creator info is stamped and PrepareForSerialization sets compression and
        /// the compressed strings before the serializer reads the properties. The path is recorded
        /// only after the writer has closed without error, so a failed save leaves VdrFullPath
        /// unchanged.
        /// </summary>
        public void SaveToFile(string vdrFullPath, CompressionAlgorithm algorithm)
        {
            // Keep track of the application that wrote this file
            var codeAssembly = Assembly.GetExecutingAssembly();
            MyCreatorInfo.UpdateWithAssembly(codeAssembly);

            PrepareForSerialization(algorithm);

            {
                // Indented output; XmlWriter.Create overwrites any existing file at the path.
                using (XmlWriter writer = XmlWriter.Create(vdrFullPath, new XmlWriterSettings() { Indent = true }))
                {
                    XmlSerializer myXmlSerializer = new XmlSerializer(typeof(CmostVectorDataStore));
                    myXmlSerializer.Serialize(writer, this);
                }
                
                myVdrFullPath = vdrFullPath;
            }
        }
        #endregion
        #region Public properties
        public CreatorInfo MyCreatorInfo
        {
            get => myCreatorInfo;
            set
            {
                myCreatorInfo = value;
            }
        }
        public string VdrFullPath => myVdrFullPath;

        public CompressionAlgorithm Compression
        {
            get => compression;
            set
            {
                compression = value;
            }
        }
        public List<FieldDataSource> SourceFilePathList => sourceFilePathList;
        /// <summary>
        /// Returns null whenever compression is not None, so XmlSerializer writes no list element
        /// and the data goes out in CompressedTsData instead; the pvd list property below follows
        /// the same rule.
        /// </summary>
        public List<TimeSeriesData> SerializationUseOnlyTsDataList
        {
            get
            {
                if (compression != CompressionAlgorithm.None)
                {
                    return null;
                }
                return tsDataList;
            }
        }
        public List<PvdData> SerializationUseOnlyPvdDataList
        {
            get
            {
                if (compression != CompressionAlgorithm.None)
                {
                    return null;
                }
                return pvdDataList;
            }
        }
        /// <summary>
        /// Carries the compressed ts list in the XML; CompleteDeserialization ignores it when
        /// compression is None.
        /// </summary>
        public string CompressedTsData
        {
            get=> compressedTsData; 
            set => compressedTsData = value;
        }
        public string CompressedPvdData
        {
            get=> compressedPvdData; 
            set => compressedPvdData = value;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Stamps the same experiment id on every ts and pvd record.
        /// </summary>
        public void SetExperimentIdForAllVectorData(int id)
        {
            tsDataList.ForEach(ts => ts.ExperimentID = id);
            pvdDataList.ForEach(pvd => pvd.ExperimentID = id);
        }

        /// <summary>
        /// The count is taken before clearing so a notification is raised only when something was
        /// removed; an already empty store, 0 + 0 + 0, raises none.
        /// </summary>
        public void ClearAllData()
        {
            int totalCount = sourceFilePathList.Count + tsDataList.Count + pvdDataList.Count;
                        
            sourceFilePathList.Clear();
            tsDataList.Clear();
            pvdDataList.Clear();

            // Dictionaries are cleared too, so lookups cannot return records that are no longer in
            // the lists.
            myTsDataDictionary.Clear();
            myPvdDataDictionary.Clear();

            if (totalCount >= 1)
            {
                notifyPropertyChanged("SourceFilePathList");
            }
        }

        /// <summary>
        /// Prepares every record in parallel, each list under its own lock, then sets the
        /// compression to use.
        /// </summary>
        public void PrepareForSerialization(CompressionAlgorithm algorithm)
        {
            lock (myFhfDataLocker)
            {
                Parallel.ForEach(tsDataList, ts => ts.PrepareForSerialization());
            }

            lock (myWellLogDataLocker)
            {
                Parallel.ForEach(pvdDataList, pvd => pvd.PrepareForSerialization());
            }

            // The list getters read this field during serialization, so it has to be set before
            // the serializer runs.
            compression = algorithm;
            // With None the compressed strings are emptied so no old packed data is written beside
            // the plain lists.
            if (compression == CompressionAlgorithm.None)
            {
                compressedTsData = String.Empty;
                compressedPvdData = String.Empty;
                return;
            }

            // Compression runs after preparation, so the packed data reflect the prepared records.
            compressedTsData = CompressUtilities.CompressObject(tsDataList, compression);
            compressedPvdData = CompressUtilities.CompressObject(pvdDataList, compression);
        }
        /// <summary>
        /// When the file was saved compressed, the list properties returned null and the lists came
        /// from the strings instead; here they are replaced by the decompressed content, each
        /// record is finished in parallel, and the dictionaries are rebuilt from the final lists.
        /// </summary>
        public void CompleteDeserialization()
        {
            if (compression != CompressionAlgorithm.None)
            {
                tsDataList = CompressUtilities.DecompressObject<List<TimeSeriesData>>(compressedTsData, compression);
                pvdDataList = CompressUtilities.DecompressObject<List<PvdData>>(compressedPvdData, compression);
            }

            Parallel.ForEach(tsDataList, ts => ts.DoCompleteDeserialization());
            Parallel.ForEach(pvdDataList, pvd => pvd.DoCompleteDeserialization());
            
            RefreshDictionaries();
        }

        /// <summary>
        /// Subscribes handlers on the point lists of weighted records already present, such as
        /// those loaded from file, so an edit to any point list raises a notification for the
        /// matching list property; records added through AddWeightedTsData or AddWeightedPvdData
        /// subscribe themselves.
        /// </summary>
        public void ListenToWeightChangedEvents()
        {
            foreach (var item in tsDataList)
            {
                if (item is WeightedTimeSeriesData wts)
                {
                    wts.WeightedTsPoints.ListChanged += (o, e) =>
                    {
                        notifyPropertyChanged("SerializationUseOnlyTsDataList");
                    };
                }
            }

            foreach (var item in pvdDataList)
            {
                if (item is WeightedPvdData wpvd)
                {
                    wpvd.WeightedPvdPoints.ListChanged += (o, e) =>
                    {
                        notifyPropertyChanged("SerializationUseOnlyPvdDataList");
                    };
                }
            }
        }

        /// <summary>
        /// Rebuilds both dictionaries from the lists; when two records share a key, the earlier one
        /// in the list is kept and the later one cannot be reached by key.
        /// </summary>
        public void RefreshDictionaries()
        {
            myTsDataDictionary.Clear();
            foreach (var item in tsDataList)
            {
                string key = item.ComposeDataKey();
                if (!myTsDataDictionary.ContainsKey(key))
                {
                    myTsDataDictionary.Add(key, item);
                }
            }

            myPvdDataDictionary.Clear();
            foreach (var item in pvdDataList)
            {
                string key = item.ComposeDataKey();
                if (!myPvdDataDictionary.ContainsKey(key))
                {
                    myPvdDataDictionary.Add(key, item);
                }
            }
        }

        /// <summary>
        /// Returns weighted pvd records whose property name is in the given list (case-sensitive)
        /// and whose source matches; the result is an empty list when nothing matches.
        /// </summary>
        public List<WeightedPvdData> GetAllWellLogDataObjects(List<string> standardPropertyNames, DataSource source)
        {
            lock (myWellLogDataLocker)
            {
                List<WeightedPvdData> results = new List<WeightedPvdData>();
                foreach (var item in pvdDataList)
                {
                    if (item is WeightedPvdData weightedItem && standardPropertyNames.CmostContainsCaseSensitive(item.PropertyName) && item.DataSource == source)
                    {
                        results.Add(weightedItem);
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// An existing entry, matched ignoring case, only gets the new time stamp and keeps its
        /// file type; otherwise a new entry is appended. The notification is raised in both cases.
        /// </summary>
        public void UpdateFieldDataSource(string relativePath, FieldDataTypes type, DateTime timeStampUtc)
        {
            FieldDataSource existing = getSourceFilePathObject(relativePath);
            if (existing != null)
            {
                existing.TimeStampUtc = timeStampUtc;
            }
            else
            {
                sourceFilePathList.Add(new FieldDataSource(relativePath, type, timeStampUtc));
            }
            notifyPropertyChanged("SourceFilePathList");
        }

        /// <summary>
        /// Accepts only simulator-created data. The key must be new, as Dictionary.Add throws
        /// ArgumentException on a duplicate key.
        /// </summary>
        public void AddSimulatedTsData(TimeSeriesData tsNew)
        {
            if (tsNew.Creator != DataCreator.Simulator)
            {
                throw new ArgumentException("Expecting time series data creator to be DataCreator.Simulator");
            }

            tsDataList.Add(tsNew);
            myTsDataDictionary.Add(tsNew.ComposeDataKey(), tsNew);
        }

        /// <summary>
        /// Field data whose key is already stored is merged point by point into the stored record
        /// instead of being added again, and both records must be in SI. A point at an existing
        /// time only updates Y; any other point is inserted before the first later point. Example:
        /// stored times 1, 3, 5 and new time 4 give following point 5 at index 2, so the list
        /// becomes 1, 3, 4, 5; new time 6 has no later point and goes at Count, the end.
        /// </summary>
        public void AddWeightedTsData(WeightedTimeSeriesData wtsNew)
        {
            if (wtsNew.Creator != DataCreator.Field)
            {
                throw new ArgumentException("Expecting weighted time series data creator to be DataCreator.Field");
            }

            string key = wtsNew.ComposeDataKey();
            if (myTsDataDictionary.ContainsKey(key))
            {
                var prev = myTsDataDictionary[key] as WeightedTimeSeriesData;
                if (prev.UnitSystem != WorkingUnits.SI || wtsNew.UnitSystem != WorkingUnits.SI)
                {
                    throw new ArgumentException("Expecting weighted time series data UnitSystem to be WorkingUnits.SI");
                }
                // The series name is taken from the incoming data even when merging.
                prev.SeriesName = wtsNew.SeriesName;
                foreach (var pointNew in wtsNew.WeightedTsPoints)
                {
                    var pointOld = prev.GetWeightedTsPoint(pointNew.Time);
                    if (pointOld != null)
                    {
                        pointOld.UpdateY(pointNew.Y);
                    }
                    else
                    {
                        // Insert in proper location to preserve chronological order. Here is how.
                        var followingPoint = prev.WeightedTsPoints.FirstOrDefault(x => x.Time > pointNew.Time);
                        int insertLocation = (followingPoint == null) ? prev.WeightedTsPoints.Count : prev.WeightedTsPoints.IndexOf(followingPoint);

                        prev.WeightedTsPoints.Insert(insertLocation, pointNew);

                    }
                }
            }
            else
            {
                // append the new ts data
                tsDataList.Add(wtsNew);
                myTsDataDictionary.Add(key, wtsNew);

                // New records get the same point-list handler that ListenToWeightChangedEvents
                // adds for loaded records.
                wtsNew.WeightedTsPoints.ListChanged += (o, e) =>
                {
                    notifyPropertyChanged("SerializationUseOnlyTsDataList");
                };
            }
        }

        /// <summary>
        /// Keeps one record per key: the old record is removed and the new one appended at the end,
        /// so list order changes on replace. No creator check is made here.
        /// </summary>
        public void ReplaceOrAddUserDefinedTimeSeriesData(TimeSeriesData newTs)
        {
            string key = newTs.ComposeDataKey();
            if (myTsDataDictionary.ContainsKey(key))
            {
                // Find it
                TimeSeriesData oldTs = myTsDataDictionary[key];

                tsDataList.Remove(oldTs);
                tsDataList.Add(newTs);

                myTsDataDictionary[key] = newTs;
            }
            else
            {
                tsDataList.Add(newTs);
                myTsDataDictionary.Add(key, newTs);
            }
        }

        /// <summary>
        /// Pvd counterpart of AddSimulatedTsData; a duplicate key makes Dictionary.Add throw.
        /// </summary>
        public void AddSimulatedPvdData(PvdData pvdNew)
        {
            if (pvdNew.Creator != DataCreator.Simulator)
            {
                throw new ArgumentException("Expecting pvd data creator to be DataCreator.Simulator");
            }

            pvdDataList.Add(pvdNew);
            myPvdDataDictionary.Add(pvdNew.ComposeDataKey(), pvdNew);
        }

        /// <summary>
        /// Merges like AddWeightedTsData but by ZValue, keeping points in ascending ZValue order;
        /// for example stored 10, 20 and new 15 insert at index 1. Unlike the ts merge, the series
        /// name is not copied.
        /// </summary>
        public void AddWeightedPvdData(WeightedPvdData wpvdNew)
        {
            if (wpvdNew.Creator != DataCreator.Field)
            {
                throw new ArgumentException("Expecting weighted pvd data creator to be DataCreator.Field");
            }

            string key = wpvdNew.ComposeDataKey();
            if (myPvdDataDictionary.ContainsKey(key))
            {
                var prev = myPvdDataDictionary[key] as WeightedPvdData;
                if (prev.UnitSystem != WorkingUnits.SI || wpvdNew.UnitSystem != WorkingUnits.SI)
                {
                    throw new ArgumentException("Expecting weighted pvd data UnitSystem to be WorkingUnits.SI");
                }

                foreach (var pointNew in wpvdNew.WeightedPvdPoints)
                {
                    var pointOld = prev.GetWeightedPvdPoint(pointNew.ZValue);
                    if (pointOld != null)
                    {
                        pointOld.UpdatePropertyValue(pointNew.PValue);
                    }
                    else
                    {
                        // Insert in proper location to preserve ascending ZValue order.
                        var followingPoint = prev.WeightedPvdPoints.FirstOrDefault(x => x.ZValue > pointNew.ZValue);
                        int insertLocation = (followingPoint == null) ? prev.WeightedPvdPoints.Count : prev.WeightedPvdPoints.IndexOf(followingPoint);

                        prev.WeightedPvdPoints.Insert(insertLocation, pointNew);
                    }
                }
            }
            else
            {
                // append the new pvd data
                pvdDataList.Add(wpvdNew);
                myPvdDataDictionary.Add(key, wpvdNew);
                wpvdNew.WeightedPvdPoints.ListChanged += (o, e) =>
                {
                    notifyPropertyChanged("SerializationUseOnlyPvdDataList");
                };
            }
        }
        /// <summary>
        /// Looks up the weighted field record in SI and sets the weight of the point at the given
        /// time; nothing changes when no point has that time.
        /// </summary>
        public void UpdateWeightForWeightedFieldTsData(ISrTimeSeries its, DateTime time, float weight)
        {
            var weightedPoint = GetWeightedFieldTsData(its, WorkingUnits.SI).GetWeightedTsPoint(time);
            if (weightedPoint != null)
            {
                weightedPoint.Weight = weight;
            }
        }
        /// <summary>
        /// Same as above for pvd data; zValueSI must be in SI, since the record is fetched in SI
        /// units.
        /// </summary>
        public void UpdateWeightForWeightedFieldPvdData(SrPropertyVsDistance ipvd, float zValueSI, float weight)
        {
            var weightedPoint = GetWeightedFieldPvdData(ipvd, WorkingUnits.SI).GetWeightedPvdPoint(zValueSI);
            if (weightedPoint != null)
            {
                weightedPoint.Weight = weight;
            }
        }
        #endregion

        #region Public static methods
        /// <summary>
        /// Builds the ts key from enum names and strings joined by underscores; for example source
        /// A, origin type W, origin name P1 and property Q give "A_W_P1_Q". Keys are compared
        /// case-sensitively, so "p1" and "P1" are different records.
        /// </summary>
        public static string ComposeTsDataKey(DataSource dataSource, OriginTypes originType, string originName, string propertyName)
        {
            return $"{dataSource}_{originType}_{originName}_{propertyName}"; // StringComparison.Ordinal when used with Dictionary, is case sensitive
        }
        /// <summary>
        /// Includes the log time, so logs of the same well and property taken at different times
        /// get separate keys.
        /// </summary>
        public static string ComposeFieldPvdDataKey(DataSource dataSource, string wellName, string propertyName, DateTime logTime)
        {
            return $"{dataSource}_{wellName}_{propertyName}_{logTime.CmostToIsoFormat(false)}"; // StringComparison.Ordinal when used with Dictionary, is case sensitive
        }
        #endregion
        #region Public accessor methods
        /// <summary>
        /// Returns the stored record when its unit system matches; otherwise it returns the result
        /// of ConvertToNewUnits. User-defined series are never converted, so a unit mismatch for
        /// them gives null, as does a missing key.
        /// </summary>
        public TimeSeriesData GetTsData(ISrTimeSeries its, WorkingUnits unitSystem)
        {
            string key = ComposeTsDataKey(its.Source, its.OriginType, its.OriginName, its.PropertyName);
            if (myTsDataDictionary.ContainsKey(key))
            {
                TimeSeriesData ts = myTsDataDictionary[key];
                if (ts.UnitSystem == unitSystem)
                {
                    return ts;
                }

                if (its.OriginName != UserDefinedTimeSeries.UserDefinedOriginName)
                {
                    return ts.ConvertToNewUnits(unitSystem);
                }
            }

            return null;
        }
        /// <summary>
        /// Maps the user-defined series to an equivalent ts identity and reuses the lookup above.
        /// </summary>
        public TimeSeriesData GetTsData(UserDefinedTimeSeries uts, WorkingUnits unitSystem)
        {
            var equivalentIts = uts.GetEquivalentItsForVdrQuery();
            return GetTsData(equivalentIts, unitSystem);
        }

        /// <summary>
        /// Returns null when the key is missing, or when the stored record is not weighted, because
        /// of the "as" cast.
        /// </summary>
        public WeightedTimeSeriesData GetWeightedFieldTsData(ISrTimeSeries its, WorkingUnits unitSystem)
        {
            lock (myFhfDataLocker)
            {
                return GetTsData(its, unitSystem) as WeightedTimeSeriesData;
            }
        }

        /// <summary>
        /// Builds a ts identity from the identification's fields and runs the same lookup.
        /// </summary>
        public WeightedTimeSeriesData GetWeightedFieldTsData(FieldDataIdentification fdi, WorkingUnits unitSystem)
        {
            lock (myFhfDataLocker)
            {
                var its = new SrTimeSeries(
                    fdi.Source, fdi.OriginType, fdi.OriginName, fdi.PropertyName);
                return GetTsData(its, unitSystem) as WeightedTimeSeriesData;
            }
        }

        /// <summary>
        /// Uses the key from ipvd.GetPvdKey, whereas the weighted field lookup below composes its
        /// key with ComposeFieldPvdDataKey.
        /// </summary>
        public PvdData GetSimulatedPvdData(SrPropertyVsDistance ipvd, WorkingUnits unitSystem)
        {
            return getPvdData(ipvd.GetPvdKey(), unitSystem);
        }

        public WeightedPvdData GetWeightedFieldPvdData(SrPropertyVsDistance ipvd, WorkingUnits unitSystem)
        {
            lock (myWellLogDataLocker)
            {
                string key = ComposeFieldPvdDataKey(ipvd.Source, ipvd.WellName, ipvd.PropertyName, ipvd.RecDateTime);
                return getPvdData(key, unitSystem) as WeightedPvdData;
            }
        }

        /// <summary>
        /// Distinct origin types over weighted ts records only.
        /// </summary>
        public List<OriginTypes> GetFieldDataOriginTypes()
        {
            return tsDataList.Where(x => x is WeightedTimeSeriesData).Select(x => x.OriginType).Distinct().ToList();
        }
        /// <summary>
        /// Names from weighted records of the given source and origin type, de-duplicated
        /// case-sensitively, sorted, and then an empty string is appended last, so the list is
        /// never empty; for example B, A, B gives A, B, "".
        /// </summary>
        public List<string> GetFieldDataOriginNames(DataSource source, OriginTypes originType)
        {
            var stringList = new List<string>();
            foreach (TimeSeriesData tsItem in tsDataList)
            {
                if (tsItem is WeightedTimeSeriesData && tsItem.DataSource == source && tsItem.OriginType == originType)
                {
                    stringList.Add(tsItem.OriginName);
                }
            }

            var result = stringList.CmostGetUniqueStringsCaseSensitive();
            result.Sort();
            result.Add(string.Empty);
            return result;
        }
        /// <summary>
        /// Same shape as GetFieldDataOriginNames, but for property names.
        /// </summary>
        public List<string> GetFieldDataPropertyNames(DataSource source, OriginTypes originType)
        {
            var stringList = new List<string>();
            foreach (TimeSeriesData tsItem in tsDataList)
            {
                if (tsItem is WeightedTimeSeriesData && tsItem.DataSource == source && tsItem.OriginType == originType)
                {
                    stringList.Add(tsItem.PropertyName);
                }
            }

            var result = stringList.CmostGetUniqueStringsCaseSensitive();
            result.Sort();
            result.Add(string.Empty);
            return result;
        }
        #endregion
        #region Private helper methods
        /// <summary>
        /// Like GetTsData but with no user-defined exception: a unit mismatch always goes through
        /// ConvertToNewUnits.
        /// </summary>
        private PvdData getPvdData(string key, WorkingUnits unitSystem)
        {
            if (myPvdDataDictionary.ContainsKey(key))
            {
                PvdData pvd = myPvdDataDictionary[key];
                if (pvd.UnitSystem == unitSystem)
                {
                    return pvd;
                }
                return pvd.ConvertToNewUnits(unitSystem);
            }

            return null;
        }

        /// <summary>
        /// Compares upper-cased paths, so "data\a.txt" matches "DATA\A.TXT"; the first match is
        /// returned, or null if none.
        /// </summary>
        private FieldDataSource getSourceFilePathObject(string relativePath)
        {
            string upperCase = relativePath.ToUpperInvariant();
            foreach (var item in sourceFilePathList)
            {
                string itemUpperCase = item.PathMayBeRelative.ToUpperInvariant();
                if (upperCase == itemUpperCase)
                {
                    return item;
                }
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// One source file entry; the attributes show its path, type and time stamp as read-only grid
    /// columns.
    /// </summary>
    public class FieldDataSource
    {
        [ReadOnly(true)]
        [DisplayName("File Path")]
        [NeedDataGridViewColumn(50)]
        public string PathMayBeRelative { get; set; } = string.Empty;
        [ReadOnly(true)]
        [DisplayName("File Type")]
        [NeedDataGridViewColumn(50)]
        public FieldDataTypes FileType { get; set; } = FieldDataTypes.Unknown;

        /// <summary>
        /// Holds Constants.VeryOldDateTimeUtc until a real time stamp is set.
        /// </summary>
        public DateTime TimeStampUtc { get; set; } = Constants.VeryOldDateTimeUtc;


        /// <summary>
        /// The stored UTC time is converted to local time only for display; this property has no
        /// setter.
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("Time Stamp")]  // local time
        [NeedDataGridViewColumn(50)]
        public string TimeStampUtcString => TimeStampUtc.ToLocalTime().CmostToIsoFormat(false);

        /// <summary>
        /// XmlSerializer needs a parameterless constructor, and a private one is enough for it.
        /// </summary>
        private FieldDataSource() { }  // needed for serializer

        public FieldDataSource(string relativePath, FieldDataTypes type, DateTime timeStampUtc)
        {
            PathMayBeRelative = relativePath;
            FileType = type;
            TimeStampUtc = timeStampUtc;
        }
    }
}
