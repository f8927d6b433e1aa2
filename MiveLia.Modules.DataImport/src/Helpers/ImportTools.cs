/*
 * Maps a data file path to a track entity when its extension is a known format, and pairs up paths
 * that are equal once their extensions are dropped.
 */
using System.Collections.Generic;
using System.IO;
using Brirotra.Io;
using MiveLia.Track.Entity;

namespace MiveLia.Modules.DataImport.Helpers
{
	public static class ImportTools
	{
		public static ILocalTrackEntity ScanFileBasic(string sessionDirectory, string dataFilePath)
		{
			var extension = Path.GetExtension(dataFilePath).ToLowerInvariant();
			var fileName = Path.GetFileName(dataFilePath);
			// Matching ignores case, so ".JPG" is read like ".jpg".
			var payloadStreamFormat = extension switch
			{
				".data" => "datacsv",
				".csv" => "datacsv",
				".wav" => "audiowav",
				".label" => "labelcsv",
				".mp4" => "videomp4",
				".jpeg" => "imagejpg",
				".jpg" => "imagejpg",
				".png" => "imagepng",
				".labelxml" => "labelxml",
				_ => null
			};
			// An unsupported extension yields null rather than an entity.
			if (payloadStreamFormat is null) return null;

			// For "run\A.CSV" the extension lowers to ".csv", so Name is "A" and the format is
			// "datacsv".
			return new TrackEntity(null)
			{
				Name = Path.GetFileNameWithoutExtension(fileName),
				FileName = PathEx.GetRelativePath(sessionDirectory, dataFilePath),
				PayloadStreamFormat = payloadStreamFormat,
			};
		}

		private static IEnumerable<(string divergentPath, string alreadyPresentPath)> GetAllFileNamesCollisions(IEnumerable<string> fullPaths)
		{
			// Keyed by the path minus its extension; the value is the first path seen with that
			// stem, and the comparer is case-sensitive.
			var collisions = new Dictionary<string, string>();

			foreach (var fullPath in fullPaths)
			{
				var extension = Path.GetExtension(fullPath);
				// Paths without an extension are skipped and never counted as collisions.
				if (!string.IsNullOrWhiteSpace(extension))
				{
					var nameWithoutExtension = fullPath.Remove(fullPath.Length - extension.Length);
					var duplicatePath = nameWithoutExtension;
					// After "a\x.csv", "a\x.wav" yields ("a\x.wav", "a\x.csv"); a third "a\x.png"
					// also pairs with "a\x.csv".
					if (collisions.TryGetValue(duplicatePath, out var alreadyPresentPath))
						yield return (fullPath, alreadyPresentPath);
					else
						collisions.Add(duplicatePath, fullPath);
				}
			}
		}
	}
}
