/*
 * Reads, creates, saves and deletes image sessions, each stored as a folder holding an XML session
 * file, one image and label files. Loading parses the session file through TimelineXmlFormatter
 * into a session entity and reads every referenced label file along the way. It then maps the
 * entity's label tracks, annotations and bounding boxes into view models and colours each
 * annotation by its label name. Creating and saving write the same timeline layout back, with file
 * names relative to the session folder so parsing can resolve them.
 */
using Brirotra;
using MiveLia.Modules.ImageSession.Api;
using MiveLia.Modules.ImageSession.ViewModels;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;
using MiveLia.Track.Utility;
using MiveLia.Track.Xml;
using MiveLia.Wpf.UndoRedo;
using System.Collections.Immutable;
using System.IO;
using System.Windows.Media;
using System.Xml;

namespace MiveLia.Modules.ImageSession.Services;

public class FileService
{
    private readonly TimelineXmlFormatter _xmlFormatter;
    /// <summary>
    /// Counter passed to the file name template as argument {0}. It starts at zero for each new
    /// service and advances only after a session is fully written.
    /// </summary>
    private int _photoNumber;

    public FileService()
    {
        _xmlFormatter = new TimelineXmlFormatter();
        _photoNumber = default;
    }

    public void GetImageSessionViewModels(IEnumerable<FileSystemPath> filePaths, IUndoRedoContext undoRedoContext, IReadOnlyDictionary<string, Brush> labelColorByLabelName)
    {
        foreach (var file in filePaths)
        {
            GetImageSessionViewModel(file, undoRedoContext, labelColorByLabelName);
        }
    }

    /// <summary>
    /// Returns null when the file cannot be read or does not describe exactly one image, because
    /// ParseSessionFile reports every failure that way.
    /// </summary>
    public ImageSessionViewModel? GetImageSessionViewModel(FileSystemPath filePath, IUndoRedoContext undoRedoContext, IReadOnlyDictionary<string, Brush> labelColorByLabelName)
    {
        var session = ParseSessionFile(filePath);

        return ToViewModel(session, labelColorByLabelName, undoRedoContext);
    }

    private ImageSessionViewModel? ToViewModel(Track.Entity.ImageSession? model, IReadOnlyDictionary<string, Brush> labelColorByLabelName, IUndoRedoContext undoRedoContext)
    {
        return model is not null ? new ImageSessionViewModel(model.Id, model.SessionFilePath, model.ImagePath, model.Labels.ToDictionary(x => x.Key, x => ToViewModel(x.Value, labelColorByLabelName, undoRedoContext))) : null;
    }

    private ImageSessionLabelTrackViewModel ToViewModel(LabelTrack model, IReadOnlyDictionary<string, Brush> labelColorByLabelName, IUndoRedoContext undoRedoContext)
    {
        // Loaded label tracks start marked as modified, so the next save rewrites their files.
        return new ImageSessionLabelTrackViewModel(model.Name, model.Annotations.Select(x => ToViewModel(x, labelColorByLabelName, undoRedoContext)).ToList()) { IsModified = true };
    }

    private ImageSessionLabelTrackAnnotationViewModel ToViewModel(ImageAnnotation model, IReadOnlyDictionary<string, Brush> labelColorByLabelName, IUndoRedoContext undoRedoContext)
    {
        // An annotation whose name has no entry in the colour map gets a red brush.
        return new ImageSessionLabelTrackAnnotationViewModel(model.Name, ToViewModel(model.BoundingBox), undoRedoContext)
        {
            Color = labelColorByLabelName.TryGetValue(model.Name, out var labelColor) ? labelColor : new SolidColorBrush(Colors.Red),
        };
    }

    private AnnotationBoundingBoxViewModel ToViewModel(AnnotationBoundingBox model)
    {
        return new AnnotationBoundingBoxViewModel(model.Left, model.Right, model.Top, model.Bottom);
    }

    /// <summary>
    /// Builds a session entity only when the file holds one timeline whose tracks are exactly one
    /// JPEG or PNG image plus any number of label tracks. In every other case the result is null.
    /// Any exception from loading the XML or opening a label file is caught and also yields null.
    /// </summary>
    private Track.Entity.ImageSession? ParseSessionFile(FileSystemPath filePath)
    {
        try
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(filePath.Path);

            // SingleOrDefault gives null when there is no timeline and throws when there are
            // several; the catch below turns that throw into null.
            var timeline = _xmlFormatter.Parse(xmlDocument.DocumentElement).SingleOrDefault();
            if (timeline is not null)
            {
                var folderPath = filePath.ParentPath;
                if (folderPath != null)
                {
                    FileSystemPath? imagePath = null;

                    var labelTrackByLabelTrackFilePath = ImmutableDictionary<FileSystemPath, LabelTrack>.Empty;

                    foreach (var track in timeline.Tracks)
                    {
                        // Track file names are resolved against the folder that holds the session
                        // file.
                        if (track.PayloadStreamFormat is "imagejpg" or "imagepng" && track is ILocalTrackEntity { FileName: var fileName })
                        {
                            if (imagePath == null)
                            {
                                imagePath = folderPath.Value.CombineWith(fileName);
                            }
                            else
                            {
                                // A second image track makes the image ambiguous, so parsing stops
                                // and the method returns null.
                                imagePath = null;
                                break;
                            }
                        }
                        else if (track.PayloadStreamFormat == "labelxml" && track is ILocalTrackEntity { FileName: var labelFileName })
                        {
                            var labelFilePath = folderPath.Value.CombineWith(labelFileName);
                            using var labelFileStream = File.OpenRead(labelFilePath.Path);
                            var annotations = XmlLabelFile.Read(labelFileStream).OfType<Track.Repositories.IBoundingBoxLabel>().Select(l => new ImageAnnotation(l.Text, new AnnotationBoundingBox(l.X, l.Y, l.Width, l.Height)));
                            // Label tracks are keyed by their resolved path. Two tracks naming the
                            // same file therefore merge their annotations into one LabelTrack,
                            // which keeps the name of the first track.
                            var labelTrack = labelTrackByLabelTrackFilePath.GetValueOrDefault(labelFilePath, new LabelTrack(track.Name, labelFilePath, ImmutableList<ImageAnnotation>.Empty));
                            labelTrackByLabelTrackFilePath = labelTrackByLabelTrackFilePath.SetItem(labelFilePath, labelTrack with
                            {
                                Annotations = labelTrack.Annotations.AddRange(annotations)
                            });
                        }
                        else
                        {
                            // Any other track format aborts the whole session.
                            imagePath = null;
                            break;
                        }
                    }

                    if (imagePath != null)
                    {
                        // The session file's name without its extension becomes the session name.
                        return new Track.Entity.ImageSession(timeline.Id, filePath.NameWithoutExtension, filePath, imagePath.Value, labelTrackByLabelTrackFilePath);
                    }

                }
            }
        }
        catch
        {
        }

        return null;
    }

    /// <summary>
    /// Creates a folder named after the formatted template inside folderPath and writes the image,
    /// an empty label file and a session file there. For template "photo_{0}", photo number 3 and a
    /// JPEG, this gives folderPath/photo_3/photo_3.jpg, label.labelxml and photo_3.imsession. It
    /// returns the path of the .imsession file.
    /// </summary>
    public FileSystemPath CreateImageSession(FileSystemPath folderPath, string fileNameTemplate, byte[] imageData, ImageFileType type)
    {
        if (string.IsNullOrEmpty(folderPath.Path))
        {
            throw new ArgumentException("Target folder must be selected");
        }

        // Argument {1} is the current local time, so templates may embed a date format.
        var imageFileName = string.Format(fileNameTemplate, _photoNumber, DateTime.Now);

        // The name is used both as the folder name and the file stem, so path separators and other
        // invalid file name characters are rejected.
        if (string.IsNullOrEmpty(imageFileName) || imageFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new ArgumentException($"Invalid file name: {imageFileName}");
        }

        var imageFileTypeExtension = type switch
        {
            ImageFileType.Jpg => "jpg",
            ImageFileType.Png => "png",
            _ => throw new NotSupportedException(),
        };

        var sessionPath = folderPath.CombineWith(imageFileName);
        var sessionFilePath = sessionPath.CombineWith(imageFileName + ".imsession");

        Directory.CreateDirectory(sessionPath.Path);

        var imagePath = sessionPath.CombineWith(imageFileName + "." + imageFileTypeExtension);
        // CreateNew throws if the image already exists, so a repeated name fails rather than
        // overwriting. The folder itself may already exist.
        using var imageFileStream = File.Open(imagePath.Path, FileMode.CreateNew);
        imageFileStream.Write(imageData);

        var xmlDocument = new XmlDocument();
        var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDocument.AppendChild(xmlDeclaration);

        var timelineNode = xmlDocument.CreateElement("MiveLia");
        xmlDocument.AppendChild(timelineNode);

        var timeline = new TimelineEntity();
        var imageTrack = new TrackEntity(timeline)
        {
            Name = imageFileName,
            Id = Guid.NewGuid(),
            FileName = imagePath.Name,
            PayloadStreamFormat = type switch
            {
                ImageFileType.Jpg => "imagejpg",
                ImageFileType.Png => "imagepng",
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
            }
        };
        timeline.Tracks.Add(imageTrack);

        var labelFilePath = sessionPath.CombineWith("label.labelxml");
        // The label file is written before it is listed as a track, so the session file is saved
        // only after its label file exists.
        CreateEmptyLabelTrackFile(labelFilePath);
        timeline.Tracks.Add(new TrackEntity(timeline)
        {
            FileName = Path.GetFileName(labelFilePath.Path),
            Name = Path.GetFileNameWithoutExtension(labelFilePath.Path),
            PayloadStreamFormat = "labelxml"
        });

        _xmlFormatter.WriteElement(xmlDocument.DocumentElement, timeline, includeChildren: true);

        xmlDocument.Save(sessionFilePath.Path);

        // If anything above throws, this line is not reached and the number stays unchanged.
        _photoNumber++;

        return sessionFilePath;
    }

    /// <summary>
    /// Removes the image, every label file and the session file. It then deletes the session folder
    /// only if nothing else is left in it.
    /// </summary>
    public void Delete(ImageSessionViewModel sessionToDelete)
    {
        var imagePath = sessionToDelete.ImageFilePath;
        File.Delete(imagePath.Path);

        foreach (var labelTrackPath in sessionToDelete.LabelTrackByLabelTrackFilePath.Keys)
        {
            File.Delete(labelTrackPath.Path);
        }

        var sessionFilePath = sessionToDelete.SessionFilePath;
        File.Delete(sessionFilePath.Path);

        if (sessionFilePath.ParentPath is { } parentPath)
        {
            var parentFolderPath = parentPath.Path;

            if (!Directory.EnumerateFileSystemEntries(parentFolderPath).Any())
            {
                Directory.Delete(parentFolderPath);
            }
        }
    }

    /// <summary>
    /// Runs on a thread pool thread. It writes the session file first, then only the label tracks
    /// whose IsModified is set.
    /// </summary>
    public async Task SaveSessionAsync(ImageSessionViewModel session)
    {
        await Task.Run(() =>
        {
            SaveSessionFile(session);
            SaveLabelTrackFiles(session);
        });
    }

    private void SaveLabelTrackFiles(ImageSessionViewModel session)
    {
        foreach (var (filePath, labelTrack) in session.LabelTrackByLabelTrackFilePath.Where(x => x.Value.IsModified))
        {
            SaveLabelTrackFile(labelTrack, filePath);
        }
    }

    private void SaveLabelTrackFile(ImageSessionLabelTrackViewModel labelTrack, FileSystemPath filePath)
    {
        using var labelFileStream = File.Open(filePath.Path, FileMode.Create);
        // FileMode.Create truncates an existing label file, so the file ends up holding exactly
        // the current annotations.
        XmlLabelFile.Write(labelFileStream, labelTrack.Annotations.Select(x => ToEntity(x)));
    }

    private void CreateEmptyLabelTrackFile(FileSystemPath filePath)
    {
        using var labelFileStream = File.Open(filePath.Path, FileMode.Create);
        XmlLabelFile.Write(labelFileStream, Array.Empty<Track.Repositories.IBoundingBoxLabel>());
    }

    private void SaveSessionFile(ImageSessionViewModel session)
    {
        var xmlDocument = new XmlDocument();
        var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDocument.AppendChild(xmlDeclaration);

        var timelineNode = xmlDocument.CreateElement("MiveLia");
        xmlDocument.AppendChild(timelineNode);

        // Only the session Id is carried into the timeline; the tracks are rebuilt below from the
        // view model's paths.
        var timelineEntity = ToEntity(session);
        // File names are relative to the session folder, as ParseSessionFile resolves them.
        var folderPath = session.SessionFilePath.ParentPath!.Value;
        // The extension comparison is case-sensitive, and any extension other than ".png" is
        // recorded as a JPEG image.
        var imageTrack = new TrackEntity(timelineEntity)
        {
            Name = session.ImageFilePath.NameWithoutExtension,
            FileName = session.ImageFilePath.RelativeTo(folderPath).Path,
            PayloadStreamFormat = session.ImageFilePath.Extension == ".png" ? "imagepng" : "imagejpg",
        };
        timelineEntity.Tracks.Add(imageTrack);

        // Each label file path becomes a track named after the file without its extension.
        var labelTrackTrackEntities = session.LabelTrackByLabelTrackFilePath.Keys.Select(x => new TrackEntity(timelineEntity)
        {
            Name = x.NameWithoutExtension,
            FileName = x.RelativeTo(folderPath).Path,
            PayloadStreamFormat = "labelxml"
        });
        timelineEntity.Tracks.AddRange(labelTrackTrackEntities);

        _xmlFormatter.WriteElement(timelineNode, timelineEntity, includeChildren: true);

        xmlDocument.Save(session.SessionFilePath.Path);
    }

    private static ITimelineEntity ToEntity(ImageSessionViewModel session)
    {
        return new TimelineEntity
        {
            Id = session.Id,
        };
    }

    /// <summary>
    /// Converts a box given by Left, Top, Width and Height into a label placed at its centre. For
    /// example, Left 0.2 with Width 0.4 gives X 0.4.
    /// </summary>
    private static Track.Repositories.IBoundingBoxLabel ToEntity(ImageSessionLabelTrackAnnotationViewModel labelTrackAnnotation)
    {
        return new BoundingBoxLabelModel(labelTrackAnnotation.Name, 100, string.Empty, labelTrackAnnotation.BoundingBox.Left + labelTrackAnnotation.BoundingBox.Width / 2, labelTrackAnnotation.BoundingBox.Top + labelTrackAnnotation.BoundingBox.Height / 2, labelTrackAnnotation.BoundingBox.Width, labelTrackAnnotation.BoundingBox.Height);
    }
}
