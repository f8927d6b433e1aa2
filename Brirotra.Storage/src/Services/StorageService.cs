using Brirotra.Storage.Services.Core;
using Brirotra.Storage.Services.DTOs;
using NAudio.Wave;
using NumSharp;

namespace Brirotra.Storage.Services;

/// <summary>
/// Imports sessions into a storage: one directory per session, one tensor per track. WAV files
/// become int16 (16-bit PCM) or float32 tensors of [channels] at the sample rate; tables become
/// float32 tensors of their columns (time-coded by their time column when the track is); label
/// lists become time-coded float32 tensors over the label vocabulary (confidence at the label's index);
/// .npy arrays of [samples, elements] become float32 tensors. Blob tracks (video, images, label XML)
/// are stored as blobs of the file's bytes.
/// </summary>
public sealed class StorageService : IAsyncDisposable
{
    private readonly IStorage _storage;

    public StorageService(IStorage storage)
    {
        _storage = storage;
    }

    public async Task ImportSessionsAsync(IReadOnlyList<SessionImportDto> sessions, ImportOptions options, IProgress<double> progress = null,
        CancellationToken cancellationToken = default)
    {
        for (int i = 0; i < sessions.Count; i++)
        {
            var session = sessions[i];
            var sessionPath = options.BasePath.Combine(session.Path.Name);
            // An existing session is deleted whole before it is imported again, not merged.
            if (await _storage.TryGetAsync(sessionPath, cancellationToken) != null)
            {
                if (!options.OverwriteExisting)
                {
                    throw new IOException($"Session already exists: '{sessionPath}' (use overwrite to replace it)");
                }
                await _storage.DeleteAsync(sessionPath, cancellationToken);
            }
            await _storage.CreateDirectoryAsync(sessionPath, cancellationToken);
            if (options.IncludeSourceMetadata)
            {
                await SetMetadataAsync(sessionPath, session.Metadata, cancellationToken);
            }
            foreach (var track in session.Tracks)
            {
                var trackPath = sessionPath.Combine(track.Name);
                await ImportTrackAsync(trackPath, track, cancellationToken);
                if (options.IncludeSourceMetadata)
                {
                    await SetMetadataAsync(trackPath, track.Metadata, cancellationToken);
                }
            }
            // Progress is per session; for example 4 sessions report 0.25, 0.5, 0.75 and 1.0.
            progress?.Report((i + 1) / (double)sessions.Count);
        }
    }

    private async Task SetMetadataAsync(StoragePath path, IReadOnlyDictionary<string, object> metadata, CancellationToken cancellationToken)
    {
        // Null values are skipped.
        foreach (var pair in metadata.Where(p => p.Value != null))
        {
            await _storage.SetMetadataAsync(path, pair.Key, pair.Value, cancellationToken);
        }
    }

    private Task ImportTrackAsync(StoragePath path, TrackImportDto track, CancellationToken cancellationToken)
    {
        string file = track.SourceFilePath.ToString();
        // Blob tracks are copied byte for byte whatever their extension.
        if (track.EntryType == EntryType.Blob)
        {
            return ImportBlobAsync(path, file, track, cancellationToken);
        }
        // The extension is matched case-insensitively; any other type throws
        // NotSupportedException.
        return Path.GetExtension(file).ToLowerInvariant() switch
        {
            ".wav" => ImportWavAsync(path, file, track, cancellationToken),
            ".data" or ".csv" => ImportTableAsync(path, file, track, cancellationToken),
            ".label" => ImportLabelsAsync(path, file, track, cancellationToken),
            ".npy" => ImportNpyAsync(path, file, track, cancellationToken),
            var other => throw new NotSupportedException($"Track '{track.Name}': files of type '{other}' cannot be imported")
        };
    }

    private async Task ImportWavAsync(StoragePath path, string file, TrackImportDto track, CancellationToken cancellationToken)
    {
        using var reader = new WaveFileReader(file);
        var format = reader.WaveFormat;
        var shape = new StorageShape(new StorageDimension(format.Channels, "channels"));
        // A frequency given on the track overrides the file's sample rate.
        double frequency = track.Frequency ?? format.SampleRate;
        // Generic is replaced by the format's default content type; an explicit content type is
        // kept.
        var contentType = track.ContentType == ContentType.Generic ? ContentType.Audio : track.ContentType;
        // Only 16-bit PCM keeps integer samples; every other encoding is read as float frames.
        if (format.Encoding == WaveFormatEncoding.Pcm && format.BitsPerSample == 16)
        {
            var bytes = new byte[reader.Length];
            int read = reader.Read(bytes, 0, bytes.Length);
            // Two bytes per sample, with channels interleaved.
            var values = new short[read / 2];
            Buffer.BlockCopy(bytes, 0, values, 0, read);
            await using var tensor = await _storage.CreateTensorAsync<short[]>(path, shape, ImValueType.Int16, frequency, contentType: contentType, cancellationToken: cancellationToken);
            // Frames regroups the interleaved samples into one array per frame.
            await tensor.AppendManyAsync(Frames(values, format.Channels).ToAsync(), cancellationToken);
        }
        else
        {
            var frames = new List<float[]>();
            float[] frame;
            while ((frame = reader.ReadNextSampleFrame()) != null)
            {
                frames.Add(frame);
            }
            await using var tensor = await _storage.CreateTensorAsync<float[]>(path, shape, ImValueType.Float32, frequency, contentType: contentType, cancellationToken: cancellationToken);
            await tensor.AppendManyAsync(frames.ToAsync(), cancellationToken);
        }
    }

    private static IEnumerable<short[]> Frames(short[] values, int channels)
    {
        // A trailing partial frame is dropped; for example 2 channels and 7 values give 3 frames.
        for (int i = 0; i + channels <= values.Length; i += channels)
        {
            yield return values[i..(i + channels)];
        }
    }

    private async Task ImportTableAsync(StoragePath path, string file, TrackImportDto track, CancellationToken cancellationToken)
    {
        var (header, rows) = TrackFileReader.ReadTable(file);
        // A leading "time" column counts only when other columns follow, so a table with a single
        // column is always data.
        bool hasTime = header.Length > 1 && header[0].Contains("time", StringComparison.OrdinalIgnoreCase);
        int first = hasTime ? 1 : 0;
        var columns = header.Skip(first).ToArray();
        var shape = track.Shape ?? new StorageShape(new StorageDimension(columns.Length, "columns", columns));
        // A given shape must hold exactly one element per data column; for example [2, 3] fits six
        // columns.
        if (shape.TotalElements != columns.Length)
        {
            throw new ArgumentException($"Track '{track.Name}': shape {shape} does not fit the {columns.Length} data columns of '{file}'");
        }
        var contentType = track.ContentType == ContentType.Generic ? ContentType.Sensor : track.ContentType;
        // Lazy: rows are converted only while AppendManyAsync reads them.
        var samples = rows.Select(r => r.Skip(first).Select(v => (float)v).ToArray());
        // The tensor is time-coded only when the track asks for it and the table has a time
        // column; otherwise it is plain.
        if (track.IsTimeCoded && hasTime)
        {
            // Duration 0: each table row is an instant at its time value.
            var timed = rows.Zip(samples, (r, s) => new TimeCoded<float[]>(r[0], 0, s));
            await using var tensor = await _storage.CreateTensorAsync<TimeCoded<float[]>>(path, shape, ImValueType.Float32, track.Frequency, contentType: contentType, cancellationToken: cancellationToken);
            await tensor.AppendManyAsync(timed.ToAsync(), cancellationToken);
        }
        else
        {
            await using var tensor = await _storage.CreateTensorAsync<float[]>(path, shape, ImValueType.Float32, track.Frequency, contentType: contentType, cancellationToken: cancellationToken);
            await tensor.AppendManyAsync(samples.ToAsync(), cancellationToken);
        }
    }

    private async Task ImportNpyAsync(StoragePath path, string file, TrackImportDto track, CancellationToken cancellationToken)
    {
        var array = np.load_npy(file);
        if (array.ndim != 2)
        {
            throw new NotSupportedException($"Track '{track.Name}': NPY file must be 2D array (samples x elements). Got {array.ndim}D.");
        }
        int elements = (int)array.shape[1];
        // Converted to float32 and flattened row-major, so sample i is elements [i * e, (i + 1) *
        // e).
        var values = array.astype(np.float32).ToArray<float>();
        var samples = Enumerable.Range(0, (int)array.shape[0]).Select(i => values[(i * elements)..((i + 1) * elements)]);
        var shape = track.Shape ?? new StorageShape(new StorageDimension(elements, "columns"));
        var contentType = track.ContentType == ContentType.Generic ? ContentType.Sensor : track.ContentType;
        await using var tensor = await _storage.CreateTensorAsync<float[]>(path, shape, ImValueType.Float32, track.Frequency, contentType: contentType, cancellationToken: cancellationToken);
        await tensor.AppendManyAsync(samples.ToAsync(), cancellationToken);
    }

    private async Task ImportBlobAsync(StoragePath path, string file, TrackImportDto track, CancellationToken cancellationToken)
    {
        await using var blob = await _storage.OpenBlobAsync(path, EntryOpenMode.Write, contentType: track.ContentType, cancellationToken: cancellationToken);
        await using var source = File.OpenRead(file);
        await source.CopyToAsync(blob, cancellationToken);
    }

    private async Task ImportLabelsAsync(StoragePath path, string file, TrackImportDto track, CancellationToken cancellationToken)
    {
        var rows = TrackFileReader.ReadLabels(file);
        var shape = track.Shape;
        // Labels of a given rank-1 shape serve as the vocabulary; otherwise it is built from the
        // file.
        if (shape?.Rank != 1 || shape[0].Labels == null)
        {
            // The ordinal sort makes each label's index independent of the order in the file.
            var labels = rows.Select(r => r.Label).Distinct().OrderBy(l => l, StringComparer.Ordinal).ToArray();
            // Size is at least 1, so an empty label file still gives a valid shape, with no
            // labels.
            shape = new StorageShape(new StorageDimension(Math.Max(1, labels.Length), "label", labels.Length > 0 ? labels : null));
        }
        var vocabulary = shape[0].Labels?.ToList() ?? [];
        var samples = rows.Select(r =>
        {
            // Only the label's index holds its confidence; all other entries stay 0.
            var values = new float[shape[0].Size];
            values[vocabulary.IndexOf(r.Label)] = (float)r.Confidence;
            return new TimeCoded<float[]>(r.Begin, r.Length, values);
        });
        await using var tensor = await _storage.CreateTensorAsync<TimeCoded<float[]>>(path, shape, ImValueType.Float32, track.Frequency, contentType: ContentType.Label, cancellationToken: cancellationToken);
        await tensor.AppendManyAsync(samples.ToAsync(), cancellationToken);
    }

    /// <summary>The storage belongs to the caller; there is nothing of the service's own to release.</summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}

internal static class AsyncSequence
{
#pragma warning disable CS1998
    /// <summary>
    /// The iterator never awaits, so the warning is suppressed; items are yielded synchronously.
    /// </summary>
    public static async IAsyncEnumerable<T> ToAsync<T>(this IEnumerable<T> items)
#pragma warning restore CS1998
    {
        foreach (var item in items)
        {
            yield return item;
        }
    }
}
