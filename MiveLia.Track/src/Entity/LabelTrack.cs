/*
 * Immutable record that groups a name and a label file path with a list of image annotations.
 */
using System.Collections.Immutable;
using Brirotra;

namespace MiveLia.Track.Entity;

public record LabelTrack(
    string Name,
    FileSystemPath LabelFilePath,
    IImmutableList<ImageAnnotation> Annotations);
