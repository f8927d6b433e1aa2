/*
 * Holds the named data sets of sessions together with a symbol map. It reads and writes them as a
 * Database XML element, checks them for consistency and packs them into a zip archive. Parse
 * clears and rebuilds the symbol map and the sets from XML, and resolves each session's tracks
 * from its session file on disk. Update writes back the attributes that Parse reads, so a save and
 * a load round-trip through the same names. GetTags folds cross-session and per-set checks into a
 * flag value, and Validate turns those flags into error and warning strings. ExportZip writes a
 * readme table of symbol counts per set and can copy every assigned session's data and label
 * files.
 */
using System.Collections.ObjectModel;
using Brirotra.Io;
using Brirotra.Logger;
using Brirotra.Xml;
using Drarelix.Natrix.Utils;
using Brirotra.Natrix.Interoperability;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Brirotra.Natrix.Project;

using Shape = Drarelix.Natrix.Object.Shape;

/// <summary>
/// A keyed collection of data sets indexed by set name, plus the settings that apply to all of
/// them. Because items are keyed by Name, adding two sets with the same name throws
/// ArgumentException, as KeyedCollection does for duplicate keys.
/// </summary>
public class LabeledDatabase
    : KeyedCollection<string, LabeledDataSet>
{
    public const string FILE_EXTENSION = ".imdb";

    /// <summary>
    /// Set names used by CreateDefaultSets and matched exactly, with case, by the anomaly defaults
    /// in ParseSymbolContract.
    /// </summary>
    public const string TrainSetName = "train";

    public const string ValidationSetName = "validation";

    public const string TestSetName = ("test");

    /// <summary>
    /// Makes LabeledDataSet.Name the lookup key, so this["train"] finds the set whose Name is
    /// "train".
    /// </summary>
    protected override string GetKeyForItem(LabeledDataSet item)
    {
        return item.Name;
    }

    public RedistributeOn TargetSizeType { get; set; }

    public SymbolDictionary SymbolMap { get; set; }

    public RedistributionScope RedistributionScope { get; set; }

    public LabeledDatabase()
    {
        SymbolMap = new SymbolDictionary();
    }

    /// <summary>
    /// Adds the standard three-way split with target sizes 0.6, 0.2 and 0.2, which sum to 1. Every
    /// set requires all symbols. It does not clear first, so calling it on a database that already
    /// holds any of these names throws on the duplicate key.
    /// </summary>
    public void CreateDefaultSets()
    {
        TargetSizeType = RedistributeOn.AnnotatedLength;
        RedistributionScope = RedistributionScope.Everything;
        Add(new LabeledDataSet(TrainSetName, 0.6, SymbolContract.Complete));
        Add(new LabeledDataSet(ValidationSetName, 0.2, SymbolContract.Complete));
        Add(new LabeledDataSet(TestSetName, 0.2, SymbolContract.Complete));
    }

    public int SymbolCount()
    {
        return SymbolMap.Count;
    }

    /// <summary>
    /// Totals the session counts of all sets. If that sum throws ArgumentNullException, the error
    /// is logged and 0 is returned, so callers always get a number.
    /// </summary>
    public int SessionCount()
    {
        try
        {
            return this.Sum(x => x.Count);
        }
        catch (ArgumentNullException)
        {
            AppLog.WriteError(nameof(LabeledDatabase), "Database contains no sessions.");
            return 0;
        }
    }

    /// <summary>
    /// Builds a flag value of problems by first checking every session across all sets, then the
    /// symbol map and each set's contract, and finally the session tags. Any flag outside the
    /// Warnings mask, or any session tag outside AnyWarning, also sets CriticalError. Validate
    /// relies on these flags for its messages.
    /// </summary>
    public LabeledDatabaseTags GetTags()
    {
        var errors = LabeledDatabaseTags.None;

        var sessions = this.SelectMany(x => x).ToList();

        // True when every session has a label track that is a label-data track; a null label track
        // makes it false. On an empty database, All yields true.
        var singleSideLabels = sessions.All(x => x.LabelTrack?.IsLabelDataTrack == true);

        var sessionNames = new Dictionary<string, Session>();

        var dataFiles = new Dictionary<string, Session>();

        var labelFiles = new Dictionary<string, Session>();

        Shape? dataShape = null;
        Shape? labelShape = null;

        // When every session's label track uses the "labelxml" format, the data-shape comparison
        // below is skipped entirely.
        var isLabelXml = sessions.All(x => x.LabelTrack?.PayloadStreamFormat == "labelxml");

        foreach (var session in sessions)
        {
            // Each qualifying session is compared with the shape recorded from the previous
            // qualifying session, which is stored further down. For example, sessions with flat
            // shapes [3], [3] and [4] flag only at the third. The first qualifying session has
            // nothing to compare with because dataShape is still null.
            if (!isLabelXml && !string.IsNullOrWhiteSpace(session.DataFilePath) && session.DataTrack != null && !string.IsNullOrWhiteSpace(session.LabelFilePath) && dataShape != null)
            {
                if (session.Shape?.Flat != dataShape.Flat)
                {
                    errors |= LabeledDatabaseTags.DimensionalityError;
                }
            }

            // The same previous-session comparison for label shapes, done only when all sessions
            // use label-data tracks.
            if (singleSideLabels && !string.IsNullOrWhiteSpace(session.DataFilePath) && session.DataTrack != null && !string.IsNullOrWhiteSpace(session.LabelFilePath) && labelShape != null)
            {
                if (session.LabelShape?.Flat != labelShape.Flat)
                {
                    errors |= LabeledDatabaseTags.LabelDataShapeError;
                }
            }

            // Records the shapes only after the comparisons above, so a session is never compared
            // with itself. A session lacking a data path, data track or label path neither checks
            // nor updates the stored shape.
            if (!string.IsNullOrWhiteSpace(session.DataFilePath) && session.DataTrack != null && !string.IsNullOrWhiteSpace(session.LabelFilePath))
            {
                dataShape = session.Shape;

                if (singleSideLabels && session.LabelTrack is { IsLabelDataTrack: true })
                {
                    labelShape = session.LabelShape;
                }
            }

            //session name is not unique
            if (sessionNames.ContainsKey(session.Name))
            {
                errors |= LabeledDatabaseTags.SessionNameNotUnique;

                // The first session seen under a name stays the reference. Every later duplicate
                // is compared with that first one, not with the duplicate before it.
                var previousSession = sessionNames[session.Name];

                if (session.IsOverlapping(previousSession))
                    errors |= LabeledDatabaseTags.SessionOverlappingSameName;

                if (session.DataFilePath != previousSession.DataFilePath)
                    errors |= LabeledDatabaseTags.SessionSameNameDifferentDataFiles;
            }
            else
            {
                sessionNames.Add(session.Name, session);
            }

            //datafile is not unique
            if (session.DataFilePath != null)
            {
                if (dataFiles.ContainsKey(session.DataFilePath))
                {
                    errors |= LabeledDatabaseTags.SessionDataFileNotUnique;
                }
                else
                {
                    dataFiles.Add(session.DataFilePath, session);
                }
            }

            //labelfile is not unique
            if (session.LabelFilePath != null)
            {
                if (labelFiles.ContainsKey(session.LabelFilePath))
                {
                    errors |= LabeledDatabaseTags.SessionLabelFileNotUnique;
                }
                else
                {
                    labelFiles.Add(session.LabelFilePath, session);
                }
            }
        }

        // Symbols actually used in session histograms, compared below with the symbols named in
        // the map. If the two sets are equal, neither flag is set; if they only overlap, neither
        // flag is set either.
        var databaseSymbols = sessions.SelectMany(x => x.Histogram.Select(y => y.Symbol)).ToHashSet();

        var classMapSymbols = SymbolMap.Select(x => x.Symbol).ToHashSet();

        if (databaseSymbols.IsProperSubsetOf(classMapSymbols))
        {
            errors |= LabeledDatabaseTags.SymbolMapExtraSymbols;
        }

        if (classMapSymbols.IsProperSubsetOf(databaseSymbols))
        {
            errors |= LabeledDatabaseTags.ClassMapMissingClasses;
        }

        //class map ids are not consecutive
        for (var i = 0; i < classMapSymbols.Count; i++)
        {
            // Requires ids 1 through N, where N is the number of distinct map symbols. For
            // example, ids {1, 2, 4} for three symbols fail at i = 2, because no entry has id 3.
            // The flag may be set repeatedly, once per missing id, which has no extra effect.
            if (SymbolMap.All(x => x.Id != i + 1))
            {
                errors |= LabeledDatabaseTags.ClassMapIdNotConsecutive;
            }
        }

        foreach (var set in this)
        {
            // Symbols in this set's session histograms, checked against what the set's contract
            // allows.
            var setSymbols = set.SelectMany(x => x.Histogram.Select(y => y.Symbol)).ToHashSet();

            switch (set.SymbolContract)
            {
                case SymbolContract.Complete:
                    // Complete needs exactly the map's symbols. One missing symbol, or one symbol
                    // absent from the map, sets the flag.
                    if (!setSymbols.SetEquals(classMapSymbols))
                    {
                        errors |= LabeledDatabaseTags.SetMustBeComplete;
                    }
                    break;
                case SymbolContract.OneOrNone:
                    // OneOrNone is checked as exactly one distinct symbol, so a set with no labels
                    // also flags.
                    if (setSymbols.Count != 1)
                    {
                        errors |= LabeledDatabaseTags.SetMustContainExactlyOneSymbol;
                    }
                    break;
                case SymbolContract.None:
                    // A None set must have sessions but no labelled symbols.
                    if (setSymbols.Count > 0)
                    {
                        errors |= LabeledDatabaseTags.SetMayNotContainAnyLabels;
                    }

                    if (!set.Any())
                    {
                        errors |= LabeledDatabaseTags.SetMayNotBeEmpty;
                    }

                    break;
                case SymbolContract.Empty:
                    if (set.Any())
                    {
                        errors |= LabeledDatabaseTags.SetMustBeEmpty;
                    }

                    break;
                case SymbolContract.Unassigned:
                    //can contain anything
                    break;
                default:
                    // A contract value not handled above aborts GetTags with an exception instead
                    // of being ignored.
                    throw new ArgumentOutOfRangeException();
            }
        }

        if (Count <= 0)
        {
            errors |= LabeledDatabaseTags.NoDataSets;
        }
        else
        {
            // True when every session has a non-null label track that is not a label-data track.
            // With no sessions at all this is true, so an empty database with an empty symbol map
            // reports NoClasses rather than NoSessions.
            var hasUnLabeledData = sessions.All(x => x.LabelTrack?.IsLabelDataTrack == false);

            if (hasUnLabeledData && SymbolCount() <= 0)
            {
                errors |= LabeledDatabaseTags.NoClasses;
            }
            else if (SessionCount() <= 0)
            {
                errors |= LabeledDatabaseTags.NoSessions;
            }
        }

        // ORs all sessions' tags together. The first test below catches any tag at all, and the
        // second catches tags outside the AnyWarning mask.
        var sessionErrors = sessions.Aggregate(SessionTags.None, (agg, session) => agg | session.Tags);

        if (sessionErrors != 0)
        {
            errors |= LabeledDatabaseTags.SessionTags;
        }

        if ((sessionErrors & ~SessionTags.AnyWarning) != 0)
        {
            errors |= LabeledDatabaseTags.CriticalError;
        }

        // Any database flag outside the Warnings mask makes the whole result critical, including
        // flags set just above.
        if ((errors & ~LabeledDatabaseTags.Warnings) != 0)
        {
            errors |= LabeledDatabaseTags.CriticalError;
        }

        return errors;
    }

    /// <summary>
    /// Rewrites each session's data and label paths to sit under basePath. With setSubFolders and
    /// basePath "root", set "train", session "s1" and data path "x/a.csv", the result is
    /// "root/train/s1/a.data". Without subfolders it is "root/s1/a.data". Only file names are kept
    /// from the old paths.
    /// </summary>
    public void UpdateBasePath(string basePath, bool setSubFolders)
    {
        foreach (var set in this)
        {
            foreach (var session in set)
            {
                var parentPath = setSubFolders ? $"{basePath}/{set.Name}/{session.Name}/" : basePath + "/" + session.Name + "/";
                var extension = Path.GetExtension(session.DataFilePath);

                // CSV data files are renamed to .data, matching the entry names ExportSessions
                // writes.
                if (extension == ".csv")
                {
                    extension = ".data";
                }

                session.DataFilePath = parentPath + Path.ChangeExtension(Path.GetFileName(session.DataFilePath), extension);
                session.LabelFilePath = parentPath + Path.GetFileName(session.LabelFilePath);
            }
        }
    }

    /// <summary>
    /// File.OpenWrite does not truncate an existing file, so the length is reset first. Without it,
    /// a shorter document would leave old bytes at the end.
    /// </summary>
    public void Save(string filePath)
    {
        using var stream = File.OpenWrite(filePath);

        stream.SetLength(0);

        Write(stream);
    }

    /// <summary>
    /// Opens the file for reading and builds a new database from it. The stream is disposed when
    /// the method returns.
    /// </summary>
    public static LabeledDatabase Load(string filePath)
    {
        using var stream = File.OpenRead(filePath);

        return Read(stream);
    }

    /// <summary>
    /// Creates a fresh database, so the result holds only what the stream supplies plus constructor
    /// defaults.
    /// </summary>
    public static LabeledDatabase Read(Stream stream)
    {
        var database = new LabeledDatabase();

        database.LoadFrom(stream);

        return database;
    }

    /// <summary>
    /// Loads from a path or URL that XmlDocument accepts. It expects a /MiveLia/Database element.
    /// If that element is absent the cast yields null and Parse returns without changing anything.
    /// </summary>
    public void LoadFrom(string url)
    {
        var document = new XmlDocument();
        document.Load(url);

        var root = document.DocumentElement;

        if (root == null)
        {
            throw new IOException("Root element is missing.");
        }

        Parse((XmlElement)root.SelectSingleNode("/MiveLia/Database")!);
    }

    /// <summary>
    /// Same as the URL overload but reads the XML from an open stream, at its current position.
    /// </summary>
    public void LoadFrom(Stream stream)
    {
        var document = new XmlDocument();
        document.Load(stream);

        var root = document.DocumentElement;

        if (root == null)
        {
            throw new IOException("Root element is missing.");
        }

        Parse((XmlElement)root.SelectSingleNode("/MiveLia/Database")!);
    }

    /// <summary>
    /// Serialises the database into a new project document under a Database element. If the stream
    /// is not at its start, it is rewound and emptied first, so no earlier content survives before
    /// the new document.
    /// </summary>
    public void Write(Stream stream)
    {
        if (stream.Position != 0)
        {
            stream.Seek(0, SeekOrigin.Begin);
            stream.SetLength(0);
        }

        var document = ImProject.CreateXmlDocument();

        var databaseElement = CreateElement(document.DocumentElement!, "Database");

        Update(databaseElement);

        document.Save(stream);
    }

    /// <summary>
    /// Replaces the symbol map and all sets with the contents of a Database element. A null element
    /// leaves everything untouched. projectFilePath is the folder that session file paths are
    /// resolved against. Without it, no tracks are found and every session gets the missing-track
    /// tags.
    /// </summary>
    public void Parse(XmlElement element, string? projectFilePath = null)
    {
        if (element == null)
        {
            return;
        }

        var classMap = element.SelectNodes("SymbolMap/Symbol")!;

        // The map is cleared before reading, so symbols from an earlier load do not linger. A
        // missing weight defaults to 1 and a missing name becomes "".
        SymbolMap.Clear();

        foreach (XmlElement symbol in classMap)
        {
            SymbolMap.Add(new WeightedSymbol(symbol.GetStringAttribute("name") ?? "", symbol.GetInt32Attribute("id"), symbol.GetDoubleAttribute("weight", null, () => 1)));
        }

        // Missing or unknown balance and scope values keep the current property values instead of
        // resetting them.
        TargetSizeType = ParseBalanceOn(element.GetStringAttribute("balance"), TargetSizeType);

        RedistributionScope = element.GetEnumAttribute("redistributionScope", null, () => RedistributionScope);

        // Existing sets are removed only after the map and settings have been read.
        Clear();

        var mountPointList = element.SelectNodes("DataSet");

        if (mountPointList != null)
        {
            foreach (XmlElement mountPointNode in mountPointList)
            {
                var name = mountPointNode.GetStringAttribute("id")!;

                var targetSize = mountPointNode.GetDoubleAttribute("targetSize");

                var contract = ParseSymbolContract(mountPointNode);

                // A set whose id is "unassigned" in any letter case is always given the Unassigned
                // contract, whatever its labels attribute says.
                if (name.ToLower() == "unassigned")
                {
                    contract = SymbolContract.Unassigned;
                }

                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new IOException("XML error. DataSet must have id attribute.");
                }

                var dataSet = new LabeledDataSet(name, targetSize, contract);

                // Both Session and Segment elements are read as sessions. Update writes only
                // Session elements back.
                foreach (XmlElement sessionNode in mountPointNode.SelectNodes("Session|Segment"))
                {
                    var dataFile = sessionNode.GetStringValue("DataFile")!;
                    var labelFile = sessionNode.GetStringValue("LabelFile")!;
                    var sessionName = sessionNode.GetStringAttribute("name");
                    // A session without a sessionId attribute gets a fresh Guid, so every load of
                    // such a file yields different ids until it is saved again.
                    var sessionId = sessionNode.GetGuidAttribute("sessionId", null, Guid.NewGuid);
                    var sessionFile = sessionNode.GetStringValue("SessionFile")!;
                    var labelTrackName = sessionNode.GetStringAttribute("labelTrack")!;
                    var dataTrackName = sessionNode.GetStringAttribute("dataTrack")!;
                    var ownerLocked = sessionNode.GetBoolAttribute("ownerLocked");

                    if (string.IsNullOrWhiteSpace(sessionName))
                    {
                        throw new IOException("XML error. Attribute 'name' is missing for <Session> element.");
                    }

                    // Track lists and the original session id come from the session file if it
                    // exists. Otherwise the lists are empty and the id falls back to the saved
                    // attribute.
                    var (availableLabelTracks, availableDataTracks, originalSessionId) = GetAvailableTracksAndOriginalSessionId(projectFilePath, sessionFile);

                    // A track name that matches no available track leaves the track null. The
                    // lines below then tag the session with DataTrackMissing or LabelTrackMissing.
                    var dataTrack = availableDataTracks.FirstOrDefault(x => x.Name == dataTrackName);
                    var labelTrack = availableLabelTracks.FirstOrDefault(x => x.Name == labelTrackName);

                    // Missing modified attributes decode to DateTime.MinValue. Update writes the
                    // attribute only when the value differs from MinValue, so absence survives a
                    // round-trip.
                    long minDateBin = DateTime.MinValue.ToBinary();
                    var dataFileLastModified = DateTime.FromBinary(sessionNode.GetInt64Attribute("modified", "DataFile", () => minDateBin));
                    var labelFileLastModified = DateTime.FromBinary(sessionNode.GetInt64Attribute("modified", "LabelFile", () => minDateBin));

                    var session = new Session(sessionName, sessionFile, dataTrack, availableDataTracks, dataFile, dataFileLastModified, labelTrack, availableLabelTracks, labelFile, labelFileLastModified, sessionId, originalSessionId ?? sessionNode.GetGuidAttribute("originalSessionId", null, () => Guid.Empty), ownerLocked, new Dictionary<Guid, CustomColumnValue>());

                    // Saved tags are restored first, then the missing-track flags are added on
                    // top.
                    session.Tags = sessionNode.GetEnumAttribute<SessionTags>("tags");

                    if (session.DataTrack == null)
                        session.Tags |= SessionTags.DataTrackMissing;

                    if (session.LabelTrack == null)
                        session.Tags |= SessionTags.LabelTrackMissing;

                    session.DataRange = new ValueRange(sessionNode.GetDoubleAttribute("start", "DataFile"), sessionNode.GetDoubleAttribute("length", "DataFile"));

                    // When there is no shape attribute, a nonzero legacy ndim value becomes a
                    // one-dimensional shape. For example, ndim="3" gives a shape of [3]; ndim 0 or
                    // absent leaves the shape null.
                    var shape = sessionNode.GetShapeAttribute("shape", "DataFile", () => null);

                    if (shape == null)
                    {
                        var legacyDimensionCount = sessionNode.GetInt32Attribute("ndim", "DataFile");

                        if (legacyDimensionCount != 0)
                        {
                            shape = new Shape(new[] { legacyDimensionCount });
                        }
                    }

                    session.Shape = shape;

                    // Sample rates are stored as int in XML and cast to uint here.
                    session.SampleRate = (uint)sessionNode.GetInt32Attribute("samplerate", "DataFile");

                    session.LabelSampleRate = (uint)sessionNode.GetInt32Attribute("labelsamplerate", "LabelFile");

                    session.LabelShape = sessionNode.GetShapeAttribute("labelshape", "LabelFile", () => null);

                    // Each Label element becomes one histogram bin. Its text is the symbol, count
                    // is the number of labels, and length is the total seconds turned into a
                    // TimeSpan.
                    var labelsList = sessionNode.SelectNodes("Labels/Label");

                    if (labelsList != null)
                    {
                        foreach (XmlElement labelNode in labelsList)
                        {
                            var count = labelNode.GetInt32Attribute("count");
                            var length = TimeSpan.FromSeconds(labelNode.GetDoubleAttribute("length"));

                            var symbol = labelNode.InnerText;

                            session.Histogram.Add(new SymbolBin(symbol, count, length));
                        }
                    }

                    if (sessionNode.SelectNodes("CustomColumnValues/CustomColumnValue") is { } columnValueListNode)
                    {
                        foreach (XmlElement customColumnValueNode in columnValueListNode)
                        {
                            // Custom column values without a usable columnId are dropped. The rest
                            // are all stored as strings, whatever type they had when written.
                            var columnId = customColumnValueNode.GetGuidAttribute("columnId", null, () => Guid.Empty);
                            if (columnId == Guid.Empty)
                                continue;

                            var value = customColumnValueNode.InnerText;

                            session.CustomColumnValueByColumnId.Add(columnId, new()
                            {
                                Value = value,
                                ValueType = CustomColumnValueType.String,
                            });
                        }
                    }

                    dataSet.Add(session);
                }

                Add(dataSet);
            }
        }
    }

    /// <summary>
    /// Opens the session file at projectFilePath/sessionRelativeFilePath and reads its single
    /// timeline to obtain the usable tracks and the original session id. Single() throws if the
    /// file holds no timeline or more than one.
    /// </summary>
    private (List<ITrackEntity> availableLabelTracks, List<ITrackEntity> availableDataTracks, Guid? originalSessionId) GetAvailableTracksAndOriginalSessionId(string? projectFilePath, string sessionRelativeFilePath)
    {
        var availableLabelTracks = new List<ITrackEntity>();
        var availableDataTracks = new List<ITrackEntity>();

        // The path is normalised after joining. A null project path joins as "" + "/" + relative,
        // but that result is only used once the null check below has passed.
        var fullPath = PathEx.Normalize((projectFilePath ?? string.Empty) + "/" + sessionRelativeFilePath);

        // A null originalSessionId here makes Parse use the saved originalSessionId attribute,
        // or Guid.Empty without one.
        if (projectFilePath == null || !File.Exists(fullPath))
            return (availableLabelTracks, availableDataTracks, null);

        var sessionFileContext = new SessionFileContext(fullPath);

        var timelineEntity = sessionFileContext.GetTimelines().Single();

        (availableLabelTracks, availableDataTracks) = GetAvailableTracks(timelineEntity);

        return (availableLabelTracks, availableDataTracks, timelineEntity.OriginalSessionId);
    }

    /// <summary>
    /// Sorts a timeline's tracks by payload format. Media and CSV data formats go to the label list
    /// when they are label-data tracks and to the data list otherwise. The two label formats always
    /// go to the label list, and any other format is skipped.
    /// </summary>
    private (List<ITrackEntity> availableLabelTracks, List<ITrackEntity> availableDataTracks) GetAvailableTracks(ITimelineEntity timeline)
    {
        var availableLabelTracks = new List<ITrackEntity>();
        var availableDataTracks = new List<ITrackEntity>();

        foreach (var track in timeline.Tracks)
        {
            switch (track.PayloadStreamFormat)
            {
                case "audiowav":
                case "datacsv":
                case "imagejpg":
                case "imagepng":

                    // The continue here and the break below both move on to the next track.
                    // continue only skips the add to the data list.
                    if (track.IsLabelDataTrack)
                    {
                        availableLabelTracks.Add(track);
                        continue;
                    }

                    availableDataTracks.Add(track);

                    break;

                case "labelcsv":

                    availableLabelTracks.Add(track);

                    break;

                case "labelxml":

                    availableLabelTracks.Add(track);

                    break;

                default:
                    continue;
            }
        }

        return (availableLabelTracks, availableDataTracks);
    }

    /// <summary>
    /// Reads a set's labels attribute. The literal "One" maps to OneOrNone before enum parsing.
    /// When the attribute is missing, the default depends on the document's first ModelType
    /// element.
    /// </summary>
    private SymbolContract ParseSymbolContract(XmlElement element)
    {
        if (element.GetStringAttribute("labels") == "One")
        {
            return SymbolContract.OneOrNone;
        }

        return element.GetEnumAttribute("labels", null, () =>
        {
            // The ModelType text is lowercased before comparison, so "Anomaly" and "ANOMALY" both
            // count. A document with no ModelType gives null and falls through to Complete.
            var modelType = element.OwnerDocument?.SelectNodes("//ModelType")?.OfType<XmlElement>().FirstOrDefault()?.InnerText.ToLower();

            var setName = element.GetStringAttribute("id");

            // Anomaly projects default train and validation to None and test to OneOrNone. Any
            // other set name in an anomaly project falls through to Complete.
            if (modelType == "anomaly")
            {
                if (setName == TrainSetName)
                {
                    return SymbolContract.None;
                }
                else if (setName == ValidationSetName)
                {
                    return SymbolContract.None;
                }
                else if (setName == TestSetName)
                {
                    return SymbolContract.OneOrNone;
                }
            }

            return SymbolContract.Complete;
        });
    }

    /// <summary>
    /// Maps the balance token, trimmed and lowercased, to a RedistributeOn value. For example, "
    /// LabelCount " gives LabelCount, and "DataLength" is read as AnnotatedLength. Missing, empty
    /// or unknown tokens return defaultValue.
    /// </summary>
    private RedistributeOn ParseBalanceOn(string? token, RedistributeOn defaultValue)
    {
        switch (token?.ToLower().Trim())
        {
            case "":
            case null:
                return defaultValue;
            case "labelcount":
                return RedistributeOn.LabelCount;
            case "datalength":
            case "annotatedlength":
                return RedistributeOn.AnnotatedLength;
            default:
                return defaultValue;
        }
    }

    /// <summary>
    /// Rewrites element from scratch with the database settings, the symbol map and each set's
    /// sessions in the layout Parse reads. With includeUnassignedSet false, sets with the
    /// Unassigned contract are left out.
    /// </summary>
    public void Update(XmlElement element, bool includeUnassignedSet = true)
    {
        // RemoveAll drops both child nodes and attributes, so nothing from a previous write
        // remains.
        element.RemoveAll();

        // Enum names are written as-is, for example "AnnotatedLength". ParseBalanceOn lowercases
        // them on the way back in.
        AddAttribute(element, "balance", TargetSizeType.ToString());
        AddAttribute(element, "redistributionScope", RedistributionScope.ToString());

        // With an empty map no SymbolMap element is written. Parse then finds no Symbol nodes and
        // ends up with an empty map.
        if (SymbolMap.Any())
        {
            var classMapNode = CreateElement(element, "SymbolMap");

            foreach (var item in SymbolMap)
            {
                var node = CreateElement(classMapNode, "Symbol");

                AddAttribute(node, "name", item.Symbol);
                AddAttribute(node, "id", item.Id.ToString(CultureInfo.InvariantCulture));
                AddAttribute(node, "weight", item.Weight.ToString(CultureInfo.InvariantCulture));
            }
        }

        var sets = includeUnassignedSet
            ? this
            : this.Where(x => x.SymbolContract != SymbolContract.Unassigned);

        foreach (var set in sets)
        {
            var mountPointNode = CreateElement(element, "DataSet");

            AddAttribute(mountPointNode, "id", set.Name);
            AddAttribute(mountPointNode, "targetSize", set.TargetSize.ToString(CultureInfo.InvariantCulture));
            // The contract is written by enum name, which ParseSymbolContract reads back through
            // GetEnumAttribute.
            AddAttribute(mountPointNode, "labels", set.SymbolContract.ToString());

            foreach (var session in set)
            {
                var sessionNode = CreateElement(mountPointNode, "Session");

                AddAttribute(sessionNode, "name", session.Name);
                AddAttribute(sessionNode, "sessionId", session.SessionId.ToString());
                AddAttribute(sessionNode, "originalSessionId", session.OriginalSessionId.ToString());
                AddAttribute(sessionNode, "ownerLocked", session.OwnerLocked.ToString());

                // Track names are written only when present. Parse then finds no matching track
                // and sets the missing-track tags again.
                if (!string.IsNullOrWhiteSpace(session.LabelTrack?.Name))
                    AddAttribute(sessionNode, "labelTrack", session.LabelTrack.Name);

                if (!string.IsNullOrWhiteSpace(session.DataTrack?.Name))
                    AddAttribute(sessionNode, "dataTrack", session.DataTrack.Name);

                AddAttribute(sessionNode, "tags", session.Tags.ToString());

                var dataFileNode = CreateElement(sessionNode, "DataFile");

                dataFileNode.InnerText = session.DataFilePath;

                if (session.Shape != null)
                {
                    AddAttribute(dataFileNode, "shape", session.Shape.ToString()!);
                }

                AddAttribute(dataFileNode, "samplerate", session.SampleRate.ToString(CultureInfo.InvariantCulture));

                // A MinValue timestamp is omitted, and Parse's MinValue default restores it.
                if (session.DataFileLastModified != DateTime.MinValue)
                {
                    AddAttribute(dataFileNode, "modified", session.DataFileLastModified.ToBinary().ToString());
                }

                // Start and length are written only for a positive length, so a zero-length range
                // produces no range attributes.
                if (session.DataRange.Length > 0.0)
                {
                    AddAttribute(dataFileNode, "start", session.DataRange.Begin.ToString(CultureInfo.InvariantCulture));
                    AddAttribute(dataFileNode, "length", session.DataRange.Length.ToString(CultureInfo.InvariantCulture));
                }

                if (!string.IsNullOrWhiteSpace(session.SessionFilePath))
                {
                    CreateElement(sessionNode, "SessionFile").InnerText = session.SessionFilePath;
                }

                var labelFileNode = CreateElement(sessionNode, "LabelFile");

                labelFileNode.InnerText = session.LabelFilePath;

                // Label shape and label sample rate are written only for label-data tracks, which
                // are the only sessions that GetTags compares label shapes for.
                if (session.LabelTrack?.IsLabelDataTrack == true)
                {
                    if (session.LabelShape != null)
                    {
                        AddAttribute(labelFileNode, "labelshape", session.LabelShape.ToString()!);
                    }

                    AddAttribute(labelFileNode, "labelsamplerate", session.LabelSampleRate.ToString(CultureInfo.InvariantCulture));
                }

                if (session.LabelFileLastModified != DateTime.MinValue)
                {
                    AddAttribute(labelFileNode, "modified", session.LabelFileLastModified.ToBinary().ToString());
                }

                var labelsNode = CreateElement(sessionNode, "Labels");

                foreach (var label in session.Histogram)
                {
                    var labelNode = CreateElement(labelsNode, "Label");

                    labelNode.InnerText = label.Symbol;
                    AddAttribute(labelNode, "count", label.Count.ToString(CultureInfo.InvariantCulture));
                    AddAttribute(labelNode, "length", label.Length.TotalSeconds.ToString(CultureInfo.InvariantCulture));
                }

                var customColumnValuesNode = CreateElement(sessionNode, "CustomColumnValues");
                foreach (var (columnId, customColumnValue) in session.CustomColumnValueByColumnId)
                {
                    // Values whose string form is null are skipped entirely, so they vanish on the
                    // next load.
                    var valueAsString = customColumnValue.Value?.ToString();
                    if (valueAsString == null)
                        continue;

                    var customColumnValueNode = CreateElement(customColumnValuesNode, "CustomColumnValue");
                    customColumnValueNode.InnerText = valueAsString;
                    AddAttribute(customColumnValueNode, "columnId", columnId.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Turns the GetTags flags into error and warning strings for display. The frequency messages
    /// quote the clustered mode of all sessions' sample rates.
    /// </summary>
    public ValidationResult Validate()
    {
        var result = new ValidationResult();

        var sessions = this.Where(x => x.Count > 0).SelectMany(x => x).ToList();

        if (sessions.Any())
        {
            // If no session has either labels or a data range, a single rescan error is returned
            // and no other check runs.
            if (sessions.All(x => x.Histogram.Count == 0 && x.DataRange == ValueRange.Zero))
            {
                result.Errors.Add("Unable to find any data or labels. Try to 'Rescan' or re-import your data.");
                return result;
            }
        }

        var tags = GetTags();

        var errors = result.Errors;
        var warnings = result.Warnings;

        // Sample rates within 5% of each other are grouped when the most frequent rate is found.
        const double modusApproximationThreshold = 0.05; // 5% of most frequent values
        var modusFrequency = Utilities.GetClusteredModeFrequency(this.SelectMany(x => x).Select(x=>x.SampleRate), modusApproximationThreshold);

        if (tags.HasFlag(LabeledDatabaseTags.SessionNameNotUnique))
            errors.Add("The session names are not unique.");

        if (tags.HasFlag(LabeledDatabaseTags.SessionDataFileNotUnique))
            errors.Add("Same data file is present more than once.");

        if (tags.HasFlag(LabeledDatabaseTags.SessionLabelFileNotUnique))
            errors.Add("Same label file is present more than once.");

        if (tags.HasFlag(LabeledDatabaseTags.SessionSameNameDifferentDataFiles))
            errors.Add("Two (or more) sessions have the same name, but different datafiles.");

        if (tags.HasFlag(LabeledDatabaseTags.SessionOverlappingSameName))
            errors.Add("Two (or more) sessions with the same name is overlapping.");

        if (tags.HasFlag(LabeledDatabaseTags.ClassMapMissingClasses))
            errors.Add("The class map are missing some classes.");

        if (tags.HasFlag(LabeledDatabaseTags.ClassMapIdNotConsecutive))
            errors.Add("There are gaps (not consecutive) in the class map IDs. Reassign class IDs in Class tab.");

        if (tags.HasFlag(LabeledDatabaseTags.AllClassesAreNotPresentInAllSets))
            errors.Add("All classes are not present in all sets. Add data to these classes, or try different data set target sizes.");

        if (tags.HasFlag(LabeledDatabaseTags.DimensionalityError))
            errors.Add("The shape differs between sessions for the selected data track.");

        if (tags.HasFlag(LabeledDatabaseTags.LabelDataShapeError))
            errors.Add("The output shape differs between sessions for the selected label track.");

        // Only one of the three no-training warnings is reported, checked in this order.
        if (tags.HasFlag(LabeledDatabaseTags.NoDataSets))
        {
            warnings.Add("Database does not contain any datasets, will not be able to start training.");
        }
        else if (tags.HasFlag(LabeledDatabaseTags.NoSessions))
        {
            warnings.Add("Database does not contain any sessions, will not be able to start training.");
        }
        else if (tags.HasFlag(LabeledDatabaseTags.NoClasses))
        {
            warnings.Add("Database does not contain any classes, will not be able to start training.");
        }

        if (tags.HasFlag(LabeledDatabaseTags.SetMayNotContainAnyLabels))
            errors.Add("Set may not contain any labels.");

        if (tags.HasFlag(LabeledDatabaseTags.SetMayNotBeEmpty))
            errors.Add("Set may not be empty. Use Redistribute Sets Tool in Data tab to resolve this.");

        if (tags.HasFlag(LabeledDatabaseTags.SetMustContainExactlyOneSymbol))
            warnings.Add("Set must contain exactly one class plus unlabeled data.");

        if (tags.HasFlag(LabeledDatabaseTags.SetMustBeComplete))
            warnings.Add("Set does not contain labels from all classes. Use Redistribute Sets Tool in Data tab to resolve this.");

        if (tags.HasFlag(LabeledDatabaseTags.SetMustBeEmpty))
            errors.Add("Set must be empty.");

        // Counts, for each single session tag, how many sessions carry it, so that each message
        // states how many sessions are affected.
        if (tags.HasFlag(LabeledDatabaseTags.SessionTags))
        {
            var counts = new Dictionary<SessionTags, int>();

            foreach (var session in this.SelectMany(x => x))
            {
                foreach (SessionTags flag in Enum.GetValues(typeof(SessionTags)))
                {
                    // For a tag whose bit is set on the session, flag & Tags equals the flag
                    // itself, so it serves as the key. AnyWarning is skipped because it is a mask
                    // rather than a tag of its own.
                    var isSet = flag & session.Tags;

                    if (isSet == 0 || flag == SessionTags.AnyWarning)
                        continue;

                    if (!counts.ContainsKey(isSet))
                    {
                        counts[isSet] = 1;
                    }
                    else
                    {
                        counts[isSet]++;
                    }
                }
            }

            foreach (var count in counts)
            {
                // For example, 1 gives "In one session." and 3 gives "In 3 sessions.".
                var sessionCountText = count.Value == 1
                    ? "In one session."
                    : $"In {count.Value} sessions.";

                switch (count.Key)
                {
                    case SessionTags.None:
                        break;
                    case SessionTags.LabelsIoError:
                        errors.Add("Failed to open or parse label file. " + sessionCountText);
                        break;
                    case SessionTags.LabelsOverlapping:
                        errors.Add("Label file contains overlapping label(s). " + sessionCountText);
                        break;
                    case SessionTags.LabelsInvalidSymbol:
                        errors.Add("There is a label with empty text or only white space. " + sessionCountText);
                        break;
                    case SessionTags.LabelsMissing:
                        warnings.Add("Label file contains no labels (after clipping). " + sessionCountText);
                        break;
                    case SessionTags.LabelsUnsorted:
                        warnings.Add("Label file is not sorted in time order. " + sessionCountText);
                        break;
                    case SessionTags.LabelsInvalidLength:
                        errors.Add("Label file contains label(s) of zero or negative length. " + sessionCountText);
                        break;
                    case SessionTags.LabelsPartialOutsideData:
                        errors.Add("There is one or more labels partial outside data. " + sessionCountText);
                        break;
                    case SessionTags.DataIoError:
                        errors.Add("Failed to open or parse data file. " + sessionCountText);
                        break;
                    case SessionTags.DataInconsistentShape:
                        errors.Add("Some row(s) have the wrong number of columns. " + sessionCountText);
                        break;
                    case SessionTags.LabelDataInconsistentShape:
                        errors.Add("Some row(s) have the wrong number of columns in label. " + sessionCountText);
                        break;
                    case SessionTags.DataEmpty:
                        errors.Add("Data file is empty. " + sessionCountText);
                        break;
                    case SessionTags.DataUnsorted:
                        errors.Add("Timestamps are not sorted in data file. " + sessionCountText);
                        break;
                    case SessionTags.DataTimestampsNotUnique:
                        errors.Add("Timestamps are not unique. " + sessionCountText);
                        break;
                    case SessionTags.DataTimestampsNotUniqueAsFloat32:
                        errors.Add("Timestamps are too large. Please make sure that timestamps start at 0. " + sessionCountText);
                        break;
                    case SessionTags.FrequencyNotConsistentWarning:
                        warnings.Add($"The frequency differs between sessions by a value between 5%-20% from most frequent value ({modusFrequency} Hz). This might indicate a problem with your data. {sessionCountText}");
                        break;
                    case SessionTags.FrequencyNotConsistentError:
                        errors.Add($"The frequency differs between sessions by more than 20% from most frequent value ({modusFrequency} Hz). This indicates a problem with your data. Remove or fix problematic sessions. {sessionCountText}");
                        break;
                    case SessionTags.DataTrackMissing:
                        warnings.Add("Data track is missing. " + sessionCountText);
                        break;
                    case SessionTags.LabelTrackMissing:
                        warnings.Add("Label track is missing. " + sessionCountText);
                        break;
                    default:
                        // A counted tag that is not listed above throws here, so every tag that
                        // can reach this switch needs its own case.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Writes a zip into the caller's stream, which stays open afterwards. The readme is always
    /// written, and session files only when includeFeatureAndLabelData is set. The archive is
    /// finalised when it is disposed at the end of the method.
    /// </summary>
    public void ExportZip(Stream stream, string basePath, Storage.IStorage storage, bool includeFeatureAndLabelData, ITaskHandle? task = null)
    {
        using var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);

        CreateReadmeEntry(archive);

        if (includeFeatureAndLabelData)
        {
            ExportSessions(archive, basePath, storage, task);
        }

        // After a cancellation the method returns without touching task progress.
        if (task?.CancellationToken.IsCancellationRequested == true)
            return;

        if (task != null)
        {
            task.Progress = 0;
            task.Description = "Database index file";
        }
    }

    /// <summary>
    /// Writes Readme.txt with an export time and a table of symbol counts. There is one column per
    /// set, in set order, and one row per map symbol with a nonzero id.
    /// </summary>
    private void CreateReadmeEntry(ZipArchive archive)
    {
        using var writer = new StreamWriter(archive.CreateEntry("Readme.txt", CompressionLevel.Fastest).Open());

        writer.WriteLine("Information about this package.");
        writer.WriteLine("===============================");
        writer.WriteLine($"Exported {DateTime.UtcNow:yyyy-MM-dd HH:mm UTC}");
        writer.WriteLine();
        writer.WriteLine("The file database.imdb contains the database meta information used by the Brirotra Cloud.");

        writer.WriteLine();
        writer.Write("Symbol              ");

        // There is one counter per set, by set index, for each symbol with a nonzero id. Histogram
        // symbols without such a counter are not counted.
        var symbolCounts = SymbolMap.Where(x => x.Id != 0).ToDictionary(x => x.Symbol, x => new int[Count]);

        // Each header cell is a space plus the set name padded to 15 characters. Counts for set i
        // accumulate at index i.
        for (var i = 0; i < Count; i++)
        {
            writer.Write($" {this[i].Name,-15}");

            foreach (var session in this[i])
            {
                foreach (var symbolBin in session.Histogram)
                {
                    if (symbolCounts.TryGetValue(symbolBin.Symbol, out var counts))
                        counts[i] += symbolBin.Count;
                }
            }
        }

        writer.Write("\n");

        foreach (var symbol in symbolCounts)
        {
            // Each row is the symbol padded to 20 characters, then each count padded to 15 and
            // joined by spaces. For example, counts 3 and 5 give "3" and "5" each followed by 14
            // spaces.
            writer.WriteLine($"{symbol.Key,-20} {string.Join(" ", symbol.Value.Select(x => x.ToString().PadRight(15)))}");
        }
    }

    /// <summary>
    /// Copies each session's data file, and then its label file, from storage into the archive.
    /// Sets with the Unassigned contract are skipped. Cancellation is checked before each session,
    /// so a session that has started is always finished.
    /// </summary>
    private void ExportSessions(ZipArchive archive, string basePath, Storage.IStorage storage, ITaskHandle? task)
    {
        const string path = "sessions/";

        var sessions = this.Where(x => x.SymbolContract != SymbolContract.Unassigned).SelectMany(x => x).ToArray();

        for (var i = 0; i < sessions.Length; i++)
        {
            var session = sessions[i];

            if (task?.CancellationToken.IsCancellationRequested == true)
                return;

            if (task != null)
            {
                task.Description = "Compressing " + session.Name;
                // Progress is the share of sessions already done. For example, the third of four
                // sessions reports 2/4 = 0.5.
                task.Progress = i / (double)sessions.Length;
            }

            // CSV data is stored under a .data name, matching UpdateBasePath.
            var newExtension = Path.GetExtension(Path.GetFileName(session.DataFilePath));

            if (newExtension == ".csv")
            {
                newExtension = ".data";
            }

            var entryName = $"{path}/{session.Name}/{Path.ChangeExtension(Path.GetFileName(session.DataFilePath), newExtension)}";

            var entry = archive.CreateEntry(entryName, CompressionLevel.Fastest);

            // Storage paths are basePath joined to the session's relative path, then normalised.
            using (var source = storage.OpenRead(PathEx.Normalize(basePath + "/" + session.DataFilePath)))
            using (var destination = entry.Open())
            {
                source.CopyTo(destination);
            }

            // When every exported session has a "labelxml" label track, labels are converted to
            // YOLO-style text. Otherwise each label file is copied byte for byte.
            var isYolo = sessions.All(x => x.LabelTrack?.PayloadStreamFormat == "labelxml");

            if (isYolo)
            {
                ExportYoloLabel(archive, storage, basePath, session, path);
            }
            else
            {
                ExportDefaultLabel(archive, storage, basePath, session, path);
            }
        }
    }

    /// <summary>
    /// Reads the whole label XML file as text, converts it, and writes the result under the data
    /// file's base name with a .txt extension.
    /// </summary>
    private void ExportYoloLabel(ZipArchive archive, Storage.IStorage storage, string basePath, Session session, string targetBasePath)
    {
        var entryName = $"{targetBasePath}/{session.Name}/{Path.GetFileNameWithoutExtension(session.DataFilePath)}.txt";

        var entry = archive.CreateEntry(entryName, CompressionLevel.Fastest);

        using var item = storage.OpenRead(PathEx.Normalize(basePath + "/" + session.LabelFilePath));
        using var sr = new StreamReader(item);

        var xml = sr.ReadToEnd();

        var yolo = ConvertXmlToYolo(xml, session);

        using var os = entry.Open();
        using var w = new StreamWriter(os);

        w.Write(yolo);
    }

    /// <summary>
    /// Copies the label file unchanged under its own file name.
    /// </summary>
    private void ExportDefaultLabel(ZipArchive archive, Storage.IStorage storage, string basePath, Session session, string targetBasePath)
    {
        var entryName = $"{targetBasePath}/{session.Name}/{Path.GetFileName(session.LabelFilePath)}";

        var entry = archive.CreateEntry(entryName, CompressionLevel.Fastest);

        using var item = storage.OpenRead(PathEx.Normalize(basePath + "/" + session.LabelFilePath));
        using var os = entry.Open();

        item.CopyTo(os);
    }

    /// <summary>
    /// Makes one line per Object element: a zero-based class index, then the Bndbox X, Y, Width and
    /// Height with six decimals in invariant culture. Box values are copied as-is, not rescaled.
    /// </summary>
    public string ConvertXmlToYolo(string xmlContent, Session session)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xmlContent);

        var objects = doc.SelectNodes("//Object");

        var yoloLines = new List<string>();

        foreach (XmlNode obj in objects!)
        {
            var name = obj.SelectSingleNode("Name")!.InnerText;
            // Map ids start at 1, so id 1 becomes class index 0.
            var classIndex = SymbolMap[name].Id - 1;

            var bndbox = obj.SelectSingleNode("Bndbox")!;

            var x = double.Parse(bndbox.SelectSingleNode("X")!.InnerText, CultureInfo.InvariantCulture);
            var y = double.Parse(bndbox.SelectSingleNode("Y")!.InnerText, CultureInfo.InvariantCulture);
            var width = double.Parse(bndbox.SelectSingleNode("Width")!.InnerText, CultureInfo.InvariantCulture);
            var height = double.Parse(bndbox.SelectSingleNode("Height")!.InnerText, CultureInfo.InvariantCulture);

            // For example, an object whose map id is 2 with X 0.5, Y 0.25, Width 0.1 and Height
            // 0.2 gives "1 0.500000 0.250000 0.100000 0.200000".
            var yoloLabel = FormattableString.Invariant($"{classIndex} {x:F6} {y:F6} {width:F6} {height:F6}");

            yoloLines.Add(yoloLabel);
        }

        // Lines are joined with "\n" and there is no trailing newline. A document with no objects
        // yields an empty string.
        return string.Join("\n", yoloLines);
    }

    /// <summary>
    /// Creates a child element in the parent's own document and appends it, so the result is
    /// already attached when it is returned.
    /// </summary>
    private XmlElement CreateElement(XmlElement parent, string name)
    {
        var element = parent.OwnerDocument!.CreateElement(name);
        parent.AppendChild(element);
        return element;
    }

    /// <summary>
    /// Adds an attribute made in the node's own document.
    /// </summary>
    private void AddAttribute(XmlElement node, string key, string value)
    {
        var attribute = node.OwnerDocument!.CreateAttribute(key);
        attribute.Value = value;
        node.Attributes!.Append(attribute);
    }
}
