/*
 * Turns a folder of CSV, audio, label and video files into a layout with one folder per session.
 * It first guesses wildcard patterns with [SESSION] and [TRACK] placeholders from the files
 * present, and lists the CSV columns shared by every matching file. It then either copies the
 * files or rewrites them. GetSourceFiles runs each relative path through Match against the data,
 * label and video patterns, which also yields the session folder and track file name for the
 * destination. ConvertFiles rewrites each data CSV as a .data file with a seconds time column, can
 * build a label.label per session by merging runs of equal labels, and copies label and video
 * files as they are. Only the data step creates session directories, so label and video output
 * depends on it running first.
 */
using System.IO;
using System.Globalization;
using Brirotra.Io;
using Brirotra.Io.Csv;
using MiveLia.Modules.DataConversion.Api;
using MiveLia.Modules.DataConversion.ViewModels.Dialogs;

namespace MiveLia.Modules.DataConversion.Services;

/// <summary>
/// Holds no state apart from the constant label header; DirectoryNeedsConversion is the only
/// instance method, and all other work is done in static methods.
/// </summary>
internal class DataConversionService : IDataConversionService
{
    /// <summary>
    /// Five columns written as the first row of every generated label file; WriteLabelRow emits its
    /// values in this order: start, length, label, confidence and an empty comment.
    /// </summary>
    private static readonly string[] LabelFileHeader = [
        "Time (seconds)", 
        "Length (seconds)", 
        "Label (string)", 
        "Confidence (string)", 
        "Comment (string)" 
    ];
    
    /// <summary>
    /// Returns true unless some file anywhere below directoryPath has the extension .imsession. The
    /// == comparison is case-sensitive, so a .IMSESSION file does not count, and an empty directory
    /// reports true.
    /// </summary>
    public bool DirectoryNeedsConversion(string directoryPath)
    {
        var files = Directory.GetFiles(directoryPath, "*", new EnumerationOptions { RecurseSubdirectories = true });
        
        // If the directory contains .imsession files, it is already in Development Studio format
        if (files.Any(x => Path.GetExtension(x) == ".imsession"))
            return false;
        
        return true;
    }

    /// <summary>
    /// Sorts every visible file by relative path and extension, keeps one extension per kind with
    /// FilterSameExtension, and passes each group to FindCommonPattern. A kind with no files gets
    /// an empty pattern, which Match later treats as matching nothing.
    /// </summary>
    public static void GuessDirectoryPatterns(string sourceFolder, out string dataFilePattern, out string labelFilePattern, out string videoFilePattern)
    {
        var dir = new DirectoryInfo(sourceFolder);
        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException("Directory " + sourceFolder + " not found.");
        }
        
        // Relative paths use '/' so that FindCommonPattern can split on it; directories, hidden
        // files and system files are dropped.
        var files = dir.GetFileSystemInfos("*", SearchOption.AllDirectories).Where(x => x is not DirectoryInfo && !x.Attributes.HasFlag(FileAttributes.Hidden) && !x.Attributes.HasFlag(FileAttributes.System)).Select(x => PathEx.GetRelativePath(sourceFolder, x.FullName).Replace("\\", "/")).ToArray();
        var dataFiles = files.Where(x => {
            var extension = Path.GetExtension(x).ToLower();
            // Because && binds tighter than ||, this reads: a .csv or .npy file whose path lacks
            // the lowercase word label, or any .data or .wav file. So sub/acc.csv counts as data
            // while labels/acc.csv does not.
            return !(x.Contains("label") || extension != ".csv" && extension != ".npy") || extension == ".data" || extension == ".wav";
        });
        dataFiles = FilterSameExtension(dataFiles.ToArray(), [".data", ".wav", ".csv", ".npy"]);
        dataFilePattern = dataFiles.Any() ? FindCommonPattern(dataFiles.ToArray()) : "";
        var labelFiles = files.Where(x => {
            var extension = Path.GetExtension(x).ToLower();
            // Mirror of the data rule: a .csv or .npy file whose path contains label, or any
            // .label file.
            return x.Contains("label") && (extension == ".csv" || extension == ".npy") || extension == ".label";
        });
        labelFiles = FilterSameExtension(labelFiles.ToArray(), [".label", ".csv", ".npy"]);
        labelFilePattern = labelFiles.Any() ? FindCommonPattern(labelFiles.ToArray()) : "";
        // The suffix test is case-sensitive, so .MP4 files are not picked up.
        var videoFiles = files.Where(x => x.EndsWith(".mp4"));
        videoFilePattern = videoFiles.Any() ? FindCommonPattern(videoFiles.ToArray()) : "";
    }
    
    /// <summary>
    /// Returns the column names present in every file that Match accepts for dataFilePattern, in
    /// the order of the first matching file as enumerated from disk. Intersect yields distinct
    /// items, so repeated names collapse. Throws when no file matches or no column is shared, and
    /// Match throws when the pattern has no [SESSION].
    /// </summary>
    public static List<string> ObtainCsvColumns(string sourceFolder, string dataFilePattern)
    {
        var dir = new DirectoryInfo(sourceFolder);
        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException("Directory " + sourceFolder + " not found.");
        }
        
        var files = dir.GetFileSystemInfos("*", SearchOption.AllDirectories).Where(x => x is not DirectoryInfo && !x.Attributes.HasFlag(FileAttributes.Hidden) && !x.Attributes.HasFlag(FileAttributes.System)).Select(x => x.FullName).ToArray();

        var dataFiles = new List<string>();
        foreach (var file in files)
        {
            // Paths are matched relative to sourceFolder, as in GetSourceFiles, so a pattern never
            // includes the root folder.
            var relativePath = PathEx.GetRelativePath(sourceFolder, file);
            var extension = Path.GetExtension(relativePath).ToLower();
            if (Match(relativePath, dataFilePattern, out _, out _))
            {
                dataFiles.Add(file);
            }
        }
        
        if (dataFiles.Count == 0)
        {
            throw new Exception("No files match the data file pattern " + dataFilePattern + ". Please check your data folder and the pattern.");
        }
        
        // Only Item1, the header, is used; the first data row that ReadCsvHeader also returns is
        // ignored here. Example: headers [t, ax, ay] and [ay, t] give [t, ay].
        var header = ReadCsvHeader(dataFiles[0]).Item1.ToList();
        for (int i = 1; i < dataFiles.Count; i++)
        {
            header = header.Intersect(ReadCsvHeader(dataFiles[i]).Item1).ToList(); // Intersect IN ORDER for match regardless of order in dataFiles
        }

        if (header.Count == 0)
        {
            throw new Exception("There are no column names common for all files matching the data file pattern " + dataFilePattern + ". Please check your data folder and the pattern.");
        }

        return header;
    }
	
    /// <summary>
    /// Copies matched files into destinationFolder/session/track without changing their content,
    /// overwrites existing files, and returns the number of data files. A .csv data file is renamed
    /// to .data and other data extensions are kept in lowercase; label and video files always get
    /// .label and .mp4.
    /// </summary>
    public static int CopyFiles(string sourceFolder, string destinationFolder, string dataFilePattern, string labelFilePattern, string videoFilePattern)
    {
        var (dataFiles, labelFiles, videoFiles) = GetSourceFiles(sourceFolder, dataFilePattern, labelFilePattern, videoFilePattern);

        foreach (var dataFile in dataFiles)
        {
            var (relativePath, session, track) = dataFile;
            var sourcePath = Path.Combine(sourceFolder, relativePath);
            var extension = Path.GetExtension(sourcePath).ToLower();
            var destinationExtension = extension == ".csv" ? ".data" : extension;
            var destinationPath = Path.Combine(destinationFolder, session, track + destinationExtension);
            var destinationDirectory = Path.GetDirectoryName(destinationPath);
            if (!Directory.Exists(destinationDirectory))
            {
                // Only this loop creates session directories. The label and video loops below can
                // therefore copy only into a session folder that a data file, or an earlier run,
                // has already created.
                Directory.CreateDirectory(destinationDirectory!);
            }
            File.Copy(sourcePath, destinationPath, true);
        }
        
        foreach (var labelFile in labelFiles)
        {
            var (relativePath, session, track) = labelFile;
            var sourcePath = Path.Combine(sourceFolder, relativePath);
            var destinationPath = Path.Combine(destinationFolder, session, track + ".label");
            File.Copy(sourcePath, destinationPath, true);
        }
        
        foreach (var videoFile in videoFiles)
        {
            var (relativePath, session, track) = videoFile;
            var sourcePath = Path.Combine(sourceFolder, relativePath);
            var destinationPath = Path.Combine(destinationFolder, session, track + ".mp4");
            File.Copy(sourcePath, destinationPath, true);
        }
        
        return dataFiles.Count;
    }

    /// <summary>
    /// Order matters: data files are converted first, which creates the session directories and
    /// reports whether timestamps were shifted; labels are generated next if requested; then label
    /// and video files are copied unchanged. Copied label files are not shifted, so a shift with
    /// any label file present throws, after the .data files are already written. A copied label
    /// file whose track is label overwrites the generated label.label, because copies run later
    /// with overwrite on.
    /// </summary>
    public static int ConvertFiles(string sourceFolder, string destinationFolder, string dataFilePattern, string labelFilePattern, string videoFilePattern, string? timestampColumn, TimeUnit timestampUnit, string? durationColumn, TimeUnit durationUnit, double? frequency, string? labelColumn, string[] dataColumns)
    {
        var (dataFiles, labelFiles, videoFiles) = GetSourceFiles(sourceFolder, dataFilePattern, labelFilePattern, videoFilePattern);

        ConvertDataFiles(sourceFolder, destinationFolder, dataFiles, timestampColumn, timestampUnit, durationColumn, durationUnit, frequency, dataColumns, out bool wasTimestampModified);
        if(wasTimestampModified && labelFiles.Count > 0)
        {
            throw new Exception("The timestamps in the data and label files are too large to give sufficient precision with 32-bit floats. Please update the files to use timestamps starting at 0 or a small number.");
        }

        if (labelColumn != null)
        {
            // Reads every source data file again and writes into the directories that
            // ConvertDataFiles created.
            GenerateLabelFiles(sourceFolder, destinationFolder, dataFiles, timestampColumn, timestampUnit, durationColumn, durationUnit, frequency, labelColumn);
        }
        
        foreach (var labelFile in labelFiles)
        {
            var (relativePath, session, track) = labelFile;
            var sourcePath = Path.Combine(sourceFolder, relativePath);
            var destinationPath = Path.Combine(destinationFolder, session, track + ".label");
            File.Copy(sourcePath, destinationPath, true);
        }
        
        foreach (var videoFile in videoFiles)
        {
            var (relativePath, session, track) = videoFile;
            var sourcePath = Path.Combine(sourceFolder, relativePath);
            var destinationPath = Path.Combine(destinationFolder, session, track + ".mp4");
            File.Copy(sourcePath, destinationPath, true);
        }
        
        return dataFiles.Count;
    }

    /// <summary>
    /// Keeps a single extension when the files use several: the first entry of
    /// prioritizedExtensions that occurs. Example: a.wav, b.csv and c.csv with [.data, .wav, .csv,
    /// .npy] leave only a.wav. With zero or one distinct extension the input is returned unchanged.
    /// If no present extension is in the list, keepExtension is null and the result is empty.
    /// </summary>
    private static string[] FilterSameExtension(string[] files, string[] prioritizedExtensions)
    {
        var extensions = new HashSet<string>();
        foreach (var file in files)
        {
            var extension = Path.GetExtension(file).ToLower();
            extensions.Add(extension);
        }
        if (extensions.Count < 2)
        {
            return files;
        }
        var keepExtension = prioritizedExtensions.FirstOrDefault(x => extensions.Contains(x));
        return files.Where(x => Path.GetExtension(x).ToLower() == keepExtension).ToArray();
    }

    /// <summary>
    /// Builds a pattern from relative paths by splitting them at '/' and '.', marking positions
    /// whose tokens differ and turning one or two of them into [SESSION] and [TRACK]. Example:
    /// s1/acc.csv, s1/gyro.csv, s2/acc.csv, s2/gyro.csv, s3/acc.csv and s3/gyro.csv give the token
    /// sets {s1,s2,s3}, {acc,gyro} and {csv}, and the pattern [SESSION]/[TRACK].csv.
    /// </summary>
    private static string FindCommonPattern(string[] files)
    {
        // Find the most common delimiter pattern
        char[] delimiters = ['/', '.'];

        // Groups paths by their exact sequence of delimiters, e.g. "/." for s1/acc.csv, so every
        // member of a group splits into the same number of tokens. Paths without any '/' or '.'
        // are skipped.
        var localDelimiters = new Dictionary<string, List<string[]>>();
        foreach (var file in files)
        {
            var locals = "";
            foreach (var c in file)
            {
                if (delimiters.Contains(c))
                {
                    locals += c;
                }
            }
            if (locals.Length > 0)
            {
                if (!localDelimiters.TryGetValue(locals, out var list))
                {
                    list = [];
                    localDelimiters[locals] = list;
                }
                list.Add(file.Split(delimiters));
            }
        }

        List<string[]>? filesTokens = null;
        string? filesDelimiters = null;
        foreach (var kvp in localDelimiters)
        {
            // Picks the largest group; on equal size the group met first stays, since the
            // comparison is strict. Only that group shapes the pattern, so paths with other
            // layouts have no effect on it.
            if (filesTokens == null || kvp.Value.Count > filesTokens.Count)
            {
                filesDelimiters = kvp.Key;
                filesTokens = kvp.Value;
            }
        }
        
        // Reached when no path contained a delimiter, which includes an empty input.
        if (filesTokens == null || filesDelimiters == null)
        {
            return "";
        }

        // Make patterns of the fragments with most common file
        var patterns = new HashSet<string>[filesTokens[0].Length];
        // patterns[i] collects the distinct tokens at position i across the chosen group. The
        // array is sized from the first path, which fits every member because they all share one
        // delimiter sequence.
        foreach (var tokens in filesTokens)
        {
            for (int i = 0; i < tokens.Length; i++)
            {
                patterns[i] ??= new HashSet<string>();
                patterns[i].Add(tokens[i]);
            }
        }
        var patternsTokens = new string[patterns.Length];
        
        // Find where to put * and where to put [SESSION]
        int splitCount = -1; // Most likely a / before the file
        int maxFoldersCount = 0;
        int maxFolders = -1; // Most likely a separate folder per session with 1 file per session 
        // splitCount ends as the last varying position. maxFolders ends as the varying position
        // with the most distinct tokens, with ties going to the later one because of >=. Positions
        // that do not vary keep their single literal token.
        for (int i = 0; i < patterns.Length; i++)
        {
            int count = patterns[i].Count;
            if (count > 1)
            {
                patternsTokens[i] = "*";
                splitCount = i;

                if (count >= maxFoldersCount)
                {
                    maxFoldersCount = count;
                    maxFolders = i;
                }
            }
            else
            {
                patternsTokens[i] = patterns[i].First();
            }
        }

        if (maxFolders >= 0)
        {
            patternsTokens[maxFolders] = "[SESSION]";
            // [TRACK] is set only when the last varying position has fewer distinct values than
            // the session position: 2 track values against 3 sessions in the example above. If the
            // last varying position is the session itself, any other varying positions stay plain
            // *.
            if (splitCount >= 0 && patterns[splitCount].Count < maxFoldersCount)
            {
                patternsTokens[splitCount] = "[TRACK]";
            }
        }
        else
        {
            // Nothing varies, as with a single file: the last token not in this list becomes
            // [SESSION], so recording.csv gives [SESSION].csv. The list check is case-sensitive.
            // If every token is listed, no [SESSION] is placed and Match will throw for that
            // pattern.
            string[] ignoreDirs = ["data", "label", "audio", "sound", "video", "csv", "wav", "npy"];
            for (int i = patternsTokens.Length - 1; i >= 0; i--)
            {
                if(!ignoreDirs.Contains(patternsTokens[i]))
                {
                    patternsTokens[i] = "[SESSION]";
                    break;
                }
            }
        }

        // Construct the common pattern
        var patternsDirs = "";
        // Puts the group's delimiters back between the tokens; filesDelimiters is one character
        // shorter than the token list.
        for (int i = 0; i < patternsTokens.Length; i++)
        {
            if (i > 0)
            {
                patternsDirs += filesDelimiters[i - 1];
            }

            patternsDirs += patternsTokens[i];
        }

        return patternsDirs;
    }

    /// <summary>
    /// Tests a relative path against a pattern and extracts the text under [SESSION] and [TRACK].
    /// An empty pattern or path returns false before any check, so an unused pattern matches
    /// nothing. A non-empty pattern without [SESSION], or with adjacent wildcards, throws. session
    /// starts empty and track null, so without [TRACK] the caller supplies the track name.
    /// </summary>
    private static bool Match(string test, string pattern, out string? session, out string? track)
    {
        session = string.Empty;
        track = null;
        if (string.IsNullOrEmpty(pattern) || string.IsNullOrEmpty(test))
        {
            return false;
        }

        // Both positions are indexes of a '*' after the placeholders collapse. [TRACK] is searched
        // in the partly replaced text, so it already has its final index. When [TRACK] comes
        // first, the 7-character [TRACK] still precedes the session index, and shrinking it to one
        // character moves that index back by 6.
        var sessionPosition = pattern.IndexOf("[SESSION]", StringComparison.Ordinal);
        if (sessionPosition < 0)
        {
            throw new Exception("Missing [SESSION] in pattern " + pattern + ". Please replace one of your * with [SESSION] for associating your data files with recording sessions.");
        }
        pattern = pattern.Replace("[SESSION]", "*");
        var trackPosition = pattern.IndexOf("[TRACK]", StringComparison.Ordinal);
        pattern = pattern.Replace("[TRACK]", "*");
        if (trackPosition >= 0 && trackPosition < sessionPosition)
        {
            // Compensate for shorter length
            sessionPosition -= 6;
        }
        // Two wildcards in a row could not be told apart, because each wildcard ends at the first
        // following literal character.
        if (pattern.Contains("**"))
        {
            throw new Exception("Illegal pattern " + pattern + ". Please ensure at least one regular character before and after each *, [SESSION] and [TRACK].");
        }
        
        // Now, we have a file pattern with * wildcards, e.g., "Data/data/*/*.csv" and ending with .csv by the UI. Check if the file path matches.
        int p = 0; // Pointer in pattern
        int f = 0; // Pointer in file path
        int w = -1; // Wildcard position
        
        while (f < test.Length && p < pattern.Length)
        {
            if (pattern[p] == '*')
            {
                w = p;
                p++;
            }
            else
            {
                if (pattern[p] == test[f]) 
                {
                    // A matched literal closes the wildcard, so no characters are captured until
                    // the next '*'.
                    w = -1;
                    p++;
                } 
                else if (w < 0 || test[f] == '/' || test[f] == '.')
                {
                    return false;
                }
                if(w == sessionPosition)
                {
                    session += test[f];
                }
                else if(w == trackPosition && trackPosition >= 0)
                {
                    // track starts null, and string concatenation treats null as empty, so the
                    // first appended character begins the text.
                    track += test[f];
                }
                f++;
            }
        }
        
        if (w >= 0) // A trailing wildcard consumes the rest of the current path segment
        {
            // Stops at '/' or '.', so a trailing wildcard stays inside its segment; if characters
            // remain, the final check fails.
            while (f < test.Length && test[f] != '/' && test[f] != '.')
            {
                if(w == sessionPosition)
                {
                    session += test[f];
                }
                else if(w == trackPosition)
                {
                    track += test[f];
                }
                f++;
            }
        }

        // The whole path and the whole pattern must be consumed. With pattern a*, the path a fails
        // because the loop exits with p still on the '*'.
        return f == test.Length && p == pattern.Length;
    }

    /// <summary>
    /// Matches every visible file below sourceFolder against all three patterns separately and
    /// returns (relative path, session, track) entries. track defaults to data, label or video when
    /// a pattern has no [TRACK]. A wrong label or video extension throws at the first such file.
    /// Files accepted by both the data and the label pattern are counted, and one exception after
    /// the scan reports them.
    /// </summary>
    private static (List<(string relativePath, string session, string track)> dataFiles, List<(string relativePath, string session, string track)> labelFiles, List<(string relativePath, string session, string track)> videoFiles) GetSourceFiles(string sourceFolder, string dataFilePattern, string labelFilePattern, string videoFilePattern)
    {
        var dir = new DirectoryInfo(sourceFolder);
        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException("Directory " + sourceFolder + " not found.");
        }
        
        var files = dir.GetFileSystemInfos("*", SearchOption.AllDirectories).Where(x => x is not DirectoryInfo && !x.Attributes.HasFlag(FileAttributes.Hidden) && !x.Attributes.HasFlag(FileAttributes.System)).Select(x => x.FullName).ToArray();

        var dataFiles = new List<(string relativePath, string session, string track)>();
        var labelFiles = new List<(string relativePath, string session, string track)>();
        var videoFiles = new List<(string relativePath, string session, string track)>();
        string? duplicateMatchingFile = null;
        int duplicateMatchingFileCount = 0;

        foreach (var file in files)
        {
            var relativePath = PathEx.GetRelativePath(sourceFolder, file);
            var extension = Path.GetExtension(relativePath).ToLower();
            var matchesData = false;
            if (Match(relativePath, dataFilePattern, out var session, out var track))
            {
                matchesData = true;
                // The ! only silences nullability: session is never null, because Match starts it
                // as an empty string.
                dataFiles.Add((relativePath, session, track ?? "data")!);
            }
            if (Match(relativePath, labelFilePattern, out session, out track))
            {
                if(matchesData)
                {
                    duplicateMatchingFileCount++;
                    duplicateMatchingFile ??= relativePath;
                }
                // Checked after a match, so the pattern decides which files are labels and this
                // line only checks them, using the lowercased extension.
                if (extension != ".label" && extension != ".csv")
                {
                    throw new Exception("Invalid file extension " + extension + " for label files; must be .csv or .label.");
                }
                labelFiles.Add((relativePath, session, track ?? "label")!);
            }
            if (Match(relativePath, videoFilePattern, out session, out track))
            {
                if (extension != ".mp4")
                {
                    throw new Exception("Invalid file extension " + extension + " for video files; must be .mp4.");
                }
                videoFiles.Add((relativePath, session, track ?? "video")!);
            }
        }

        if (duplicateMatchingFileCount > 0)
        {
            // Example: three overlapping files give "a.csv and 2 more files match both the data
            // and the label file pattern".
            var severalFiles = duplicateMatchingFileCount switch
            {
                1 => "matches",
                2 => "and one more file match",
                _ => $"and {duplicateMatchingFileCount - 1} more files match"
            };
            throw new Exception(duplicateMatchingFile + " " + severalFiles + " both the data and the label file pattern. Please constrain the patterns further."); 
        }

        return (dataFiles, labelFiles, videoFiles);
    }

    /// <summary>
    /// Rewrites each data CSV as destinationFolder/session/track.data with a Time (seconds) column,
    /// an optional Duration (seconds) column, and the chosen columns in the order of dataColumns.
    /// wasTimestampModified turns true if any file was shifted. Each source file is opened twice:
    /// once through ReadCsvHeader for the header and first row, and once to stream all rows.
    /// </summary>
    private static void ConvertDataFiles(string sourceFolder, string destinationFolder, List<(string relativePath, string session, string track)> dataFiles, string? timestampColumn, TimeUnit timestampUnit, string? durationColumn, TimeUnit durationUnit, double? frequency, string[] dataColumns, out bool wasTimestampModified)
    {
        wasTimestampModified = false;
        
        foreach (var dataFile in dataFiles)
        {
            var (relativePath, session, track) = dataFile;
            var sourcePath = Path.Combine(sourceFolder, relativePath);
            var destinationPath = Path.Combine(destinationFolder, session, track + ".data");
            var destinationDirectory = Path.GetDirectoryName(destinationPath);

            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory!);
            }

            var (columns, firstDataRow) = ReadCsvHeader(sourcePath);
            // A name that is not in the header also gives -1, so an unknown timestamp column falls
            // back to frequency and an unknown duration column is simply left out.
            var timestampColumnIndex = timestampColumn != null ? Array.IndexOf(columns, timestampColumn) : -1;
            var firstTimestamp = timestampColumnIndex >= 0 && firstDataRow != null ?
                double.Parse(firstDataRow[timestampColumnIndex], CultureInfo.InvariantCulture) : 0;
            double timestampOffset = 0;
            // At 2^23 = 8388608 the spacing of 32-bit floats reaches 1, so larger millisecond
            // values lose their fractions. Seconds are scaled to milliseconds before the test, and
            // other units are compared as they are. Example: a first timestamp of 10000 s gives
            // 10000000 > 8388608, so 10000 is subtracted from every row and the first row becomes
            // 0. Only the first data row decides this.
            if (firstTimestamp * (timestampUnit == TimeUnit.Seconds ? 1000 : 1) > Math.Pow(2, 23))
            {
                // The timestamps would be too large to give sufficient precision with 32-bit floats
                // Instead of causing an unexpected error, we will subtract the first timestamp from all timestamps
                timestampOffset = firstTimestamp;
                wasTimestampModified = true;
            }
            var durationColumnIndex = durationColumn != null ? Array.IndexOf(columns, durationColumn) : -1;
            var dataColumnIndices = new int[dataColumns.Length];
            for (int i = 0; i < dataColumns.Length; i++)
            {
                var index = Array.IndexOf(columns, dataColumns[i]);
                if (index < 0)
                {
                    throw new Exception($"Column {dataColumns[i]} not found in file {sourcePath}.");
                }
                dataColumnIndices[i] = index;
            }
            
            using var csv = new CsvReader(File.OpenRead(sourcePath), CsvReader.AutoBool.False);

            using var dest = File.OpenWrite(destinationPath);
            // File.OpenWrite does not truncate an existing file, so without this a shorter new
            // output would leave old bytes at its end.
            dest.SetLength(0);
            using var destCsv = new CsvWriter(dest);
            var destColumns = new List<string>();
            destColumns.Add("Time (seconds)");
            if(durationColumnIndex >= 0)
            {
                destColumns.Add("Duration (seconds)");
            }
            destColumns.AddRange(dataColumns);
            destCsv.WriteLine(destColumns.ToArray());
            var generatedTimestamp = 0.0;
            foreach (var values in csv)
            {
                var destValues = new List<string>();
                if (timestampColumnIndex >= 0)
                {
                    // The offset is subtracted in the source unit, before the millisecond
                    // conversion, so both values use the same scale.
                    var value = double.Parse(values[timestampColumnIndex], CultureInfo.InvariantCulture) - timestampOffset;
                    if (timestampUnit == TimeUnit.Milliseconds)
                    {
                        value /= 1000;
                    }
                    // g10 keeps up to 10 significant digits in invariant culture; 12.3456789012 is
                    // written as 12.3456789.
                    destValues.Add(value.ToString("g10", CultureInfo.InvariantCulture));
                }
                else if (frequency != null)
                {
                    // With no timestamp column, row n is stamped n/frequency, starting at 0 and
                    // built by repeated addition.
                    destValues.Add(generatedTimestamp.ToString("g10", CultureInfo.InvariantCulture));
                    generatedTimestamp += 1 / frequency.Value;
                }
                else
                {
                    // Raised on the first row only, so a file with no data rows still gets a .data
                    // file that holds just the header.
                    throw new Exception("No timestamp column or frequency specified.");
                }

                if (durationColumnIndex >= 0)
                {
                    // Durations are converted to seconds but not offset.
                    var value = double.Parse(values[durationColumnIndex], CultureInfo.InvariantCulture);
                    if (durationUnit == TimeUnit.Milliseconds)
                    {
                        value /= 1000;
                    }
                    destValues.Add(value.ToString("g10", CultureInfo.InvariantCulture));
                }
                foreach (var index in dataColumnIndices)
                {
                    // Values are checked with invariant culture and written back as the original
                    // text, not reformatted. One non-numeric cell aborts the whole conversion and
                    // leaves this .data file partly written.
                    var value = values[index];
                    // Verify numeric (or emptiness)
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    {
                        throw new Exception($"Non-numeric value '{value}' in column '{columns[index]}' in file {sourcePath}. Please deselect '{columns[index]}' from the data columns list.");
                    }
                    destValues.Add(value);
                }
                destCsv.WriteLine(destValues.ToArray());
            }
        }
    }

    /// <summary>
    /// Turns a per-row label column into segments in destinationFolder/session/label.label.
    /// Consecutive rows with the same non-empty label merge into one row of start and length, and
    /// an empty label means no segment. Every data file of a session writes to this same path, so
    /// with several tracks the last one processed wins. The session directory must already exist,
    /// which ConvertFiles ensures by converting data first.
    /// </summary>
    private static void GenerateLabelFiles(string sourceFolder, string destinationFolder, List<(string relativePath, string session, string track)> dataFiles, string? timestampColumn, TimeUnit timestampUnit, string? durationColumn, TimeUnit durationUnit, double? frequency, string labelColumn)
    {
        foreach (var dataFile in dataFiles)
        {
            var (relativePath, session, _) = dataFile;
            var sourcePath = Path.Combine(sourceFolder, relativePath);
            var destinationPath = Path.Combine(destinationFolder, session, "label.label");

            var (columns, firstDataRow) = ReadCsvHeader(sourcePath);
            var timestampColumnIndex = timestampColumn != null ? Array.IndexOf(columns, timestampColumn) : -1;
            var firstTimestamp = timestampColumnIndex >= 0 && firstDataRow != null ?
                double.Parse(firstDataRow[timestampColumnIndex], CultureInfo.InvariantCulture) : 0;
            double timestampOffset = 0;
            // Uses the same shift rule as ConvertDataFiles, so the label times line up with the
            // rewritten data times.
            if (firstTimestamp * (timestampUnit == TimeUnit.Seconds ? 1000 : 1) > Math.Pow(2, 23))
            {
                // The timestamps would be too large to give sufficient precision with 32-bit floats
                // Instead of causing an unexpected error, we will subtract the first timestamp from all timestamps
                timestampOffset = firstTimestamp;
            }
            var durationColumnIndex = durationColumn != null ? Array.IndexOf(columns, durationColumn) : -1;
            var labelColumnIndex = Array.IndexOf(columns, labelColumn);
            if (labelColumnIndex < 0)
            {
                throw new Exception($"Column {labelColumn} not found in file {sourcePath}.");
            }
            
            using var csv = new CsvReader(File.OpenRead(sourcePath), CsvReader.AutoBool.False);
            using var dest = File.OpenWrite(destinationPath);
            dest.SetLength(0);
            using var destCsv = new CsvWriter(dest);
            destCsv.WriteLine(LabelFileHeader);

            var currentLabel = "";
            double currentStart = 0;
            double currentEnd = 0;
            double currentTimestamp = 0;
            double currentDuration = 0;
            foreach (var values in csv)
            {
                if (timestampColumnIndex >= 0)
                {
                    currentTimestamp = double.Parse(values[timestampColumnIndex], CultureInfo.InvariantCulture) - timestampOffset;
                    if (timestampUnit == TimeUnit.Milliseconds)
                    {
                        currentTimestamp /= 1000;
                    }
                }
                else if (frequency != null)
                {
                    // Incremented before use, so the first row sits at 1/frequency; with neither a
                    // timestamp column nor a frequency, the time stays 0.
                    currentTimestamp += 1 / frequency.Value;
                }

                // With a duration column, each row covers [t, t + duration]. When the previous
                // row's span ends before this row starts, the open segment closes at that end.
                // Example: rows (0, 1, A), (1, 1, A) and (5, 1, A) write A from 0 with length 2,
                // then A from 5 with length 1 at the end.
                if (currentDuration > 0 && currentEnd + currentDuration < currentTimestamp && currentLabel != "")
                {
                    // Gap since last detection
                    WriteLabelRow(destCsv, currentStart, currentEnd + currentDuration, currentLabel, "1.0");
                    currentLabel = "";
                }

                var label = values[labelColumnIndex];
                // A change closes the open segment at this row's time and opens a new one;
                // changing to an empty label only closes it.
                if (label != currentLabel)
                {
                    if (currentLabel != "")
                    {
                        WriteLabelRow(destCsv, currentStart, currentTimestamp, currentLabel, "1.0");
                    }
                    currentLabel = label;
                    currentStart = currentTimestamp;
                }

                if (durationColumnIndex >= 0)
                {
                    currentDuration = double.Parse(values[durationColumnIndex], CultureInfo.InvariantCulture);
                    if (durationUnit == TimeUnit.Milliseconds)
                    {
                        currentDuration /= 1000;
                    }
                }
                // currentEnd holds the start of the last row; that row's duration is added only
                // when a segment is closed by a gap or at the end.
                currentEnd = currentTimestamp;
            }
            
            if (currentLabel != "")
            {
                // Without a duration column the last segment ends at the last row's time, so a
                // label seen only in the final row gets length 0.
                WriteLabelRow(destCsv, currentStart, currentTimestamp + currentDuration, currentLabel, "1.0");
            }
        }
    }

    /// <summary>
    /// Returns the header and the first data row, or null for that row when the file has only a
    /// header; callers then use timestamp 0 and no offset.
    /// </summary>
    private static (string[] columns, string[]? firstDataRow) ReadCsvHeader(string path)
    {
        using var f = File.OpenRead(path);
        using var csv = new CsvReader(f, CsvReader.AutoBool.False);
        return (csv.Header, csv.FirstOrDefault());
    }
    
    /// <summary>
    /// Converts the end time into a length so the row fits LabelFileHeader; numbers use g10 with
    /// invariant culture.
    /// </summary>
    private static void WriteLabelRow(CsvWriter csv, double startTime, double endTime, string label, string confidence)
    {
        var outputValues = new List<string>();
        outputValues.Add(startTime.ToString("g10", CultureInfo.InvariantCulture));
        outputValues.Add((endTime - startTime).ToString("g10", CultureInfo.InvariantCulture));
        outputValues.Add(label);
        outputValues.Add(confidence);
        outputValues.Add("");
        csv.WriteLine(outputValues.ToArray());
    }

}
