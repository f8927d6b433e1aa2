/*
 * Immutable records: an image session with its file paths and path-keyed label tracks, and a named
 * annotation box.
 */
using Brirotra;
using System.Collections.Immutable;

namespace MiveLia.Track.Entity
{
	public record ImageSession(System.Guid Id,
		string Name,
		FileSystemPath SessionFilePath,
		FileSystemPath ImagePath,
		IImmutableDictionary<FileSystemPath, LabelTrack> Labels);

	public record ImageAnnotation(string Name,
		AnnotationBoundingBox BoundingBox);
}
