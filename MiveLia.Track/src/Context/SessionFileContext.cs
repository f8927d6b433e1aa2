/*
 * Reads and writes a session file as XML, and finds the payload files of local tracks relative to
 * the directory that holds the session file. A payload path is the session directory joined with a
 * track's FileName. It is rejected unless its full path lies under that directory, and tracks that
 * are not local get null or false. UpdateTimeline clears the session file and writes one timeline
 * under a root element through the formatter, passing WriteLegacy along. GetTimelines loads the
 * file back through the same formatter.
 */
using System.IO;
using System.Xml;
using Brirotra.Io;
using MiveLia.Track.Entity;
using MiveLia.Track.Xml;

namespace MiveLia.Track.Context;

public class SessionFileContext
    : ISessionFileContext
{
    private readonly TimelineXmlFormatter _xmlFormatter;

    public const string FILE_EXTENSION = ".imsession";

    public string FilePath { get; set; }

    public bool WriteLegacy { get; set; }

    public SessionFileContext(string filePath)
    {
        // Stored with the platform's separators; payload paths are rebuilt from its directory part.
        FilePath = filePath.Replace('/', Path.DirectorySeparatorChar);

        _xmlFormatter = new TimelineXmlFormatter();
    }

    public Stream? OpenPayloadStream(ITrackEntity track, bool create = false, bool writable = false)
    {
        if (track is not ILocalTrackEntity local)
        {
            return null;
        }

        // The "/" join is normalized by GetFullPath, e.g. session /s/a.imsession with FileName
        // "data/x.bin" gives /s/data/x.bin.
        string payloadFilePath = Path.GetFullPath(Path.GetDirectoryName(FilePath) + "/" + local.FileName);

        // Names such as "../other.bin" resolve outside the session directory and get null here.
        if (!IsInsideSessionDirectory(payloadFilePath))
        {
            return null;
        }

        if (!File.Exists(payloadFilePath) && !create)
        {
            return null;
        }

        bool exists = File.Exists(payloadFilePath);

        if (!exists && !create)
        {
            return null;
        }

        // With create, an existing file is truncated and a missing one is created; without it,
        // only an existing file is opened. FileShare.ReadWrite lets other handles keep reading and
        // writing the file.
        return File.Open(payloadFilePath, create ? (exists ? FileMode.Truncate : FileMode.Create) : FileMode.Open, writable ? FileAccess.ReadWrite : FileAccess.Read, FileShare.ReadWrite);
    }

    /// <inheritdoc />
    public Uri? TryGetPayloadUri(ITrackEntity track)
    {
        if (track is not ILocalTrackEntity local)
        {
            return null;
        }

        string joined = Path.GetDirectoryName(FilePath) + "/" + local.FileName;
        if (!IsInsideSessionDirectory(joined))
        {
            return null;
        }

        var normalized = PathEx.Normalize(joined);
        return new Uri("file://" + normalized.Replace('\\', '/'));
    }

    /// <summary>
    /// Returns true if the payload file of this track is found next to the session file.
    /// </summary>
    public bool PayloadFileExists(ITrackEntity track)
    {
        if (track is not ILocalTrackEntity local)
        {
            return false;
        }

        string? directory = Path.GetDirectoryName(FilePath);
        if (directory == null)
        {
            return false;
        }

        string file = local.FileName!.Replace('/', Path.DirectorySeparatorChar);
        string combined = Path.Combine(directory, file);
        if (!IsInsideSessionDirectory(combined))
        {
            return false;
        }

        return Path.Exists(combined);
    }

    private bool IsInsideSessionDirectory(string path)
    {
        // The trailing "/" keeps a separator at the end of the prefix, so a sibling such as
        // /s-other does not match /s/.
        string baseDirectory = Path.GetFullPath(Path.GetDirectoryName(FilePath) + "/");
        string fullPath = Path.GetFullPath(path);
        // The comparison ignores case on Windows and is exact elsewhere.
        return fullPath.StartsWith(baseDirectory, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }

    /// <inheritdoc />
    public void UpdateTimeline(ITimelineEntity timeline)
    {
        // File.OpenWrite does not truncate an existing file.
        using var stream = File.OpenWrite(FilePath);

        stream.Seek(0, SeekOrigin.Begin);

        // Cutting the length to zero ensures that a shorter document leaves no old bytes after its
        // end.
        stream.SetLength(0);

        var doc = new XmlDocument();
        XmlNode docNode = doc.CreateXmlDeclaration(version: "1.0", encoding: "UTF-8", standalone: null);

        doc.AppendChild(docNode);

        var xmlElement = doc.CreateElement("MiveLia");
        doc.AppendChild(xmlElement);
        _xmlFormatter.WriteElement(xmlElement, timeline, WriteLegacy);

        doc.Save(stream);
    }

    /// <inheritdoc />
    public IEnumerable<ITimelineEntity> GetTimelines()
    {
        try
        {
            XmlDocument doc = new XmlDocument();

            doc.Load(FilePath);

            // A file without a root element throws here and falls into the catch.
            return _xmlFormatter.Parse(doc.DocumentElement!);
        }
        catch
        {
            // Any failure, such as a missing file or malformed XML, gives an empty sequence rather
            // than an exception.
            return Enumerable.Empty<ITimelineEntity>();
        }
    }
}
