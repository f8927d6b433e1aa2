/*
 * Writes two tensors to one HDF5 file and checks them after reopening. The file is created with
 * two streams: a plain `double` tensor with Deflate compression and a time-coded `short` tensor
 * under a nested group. Leaving the first `await using` block disposes the storage, and then the
 * file is opened again in Open mode. Reading back covers values, slice counts, dimension labels,
 * compression type, and begin and duration.
 */
using Brirotra.Storage;
using Brirotra.Storage.Hdf5;

namespace Storage.Tests;

/// <summary>Tensor data written through Hdf5Storage and read back after the file is reopened.</summary>
public class TensorRoundTripTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder; `Dispose` deletes that folder with the
    /// file in it.
    /// </summary>
    private readonly string _file = Path.Combine(Directory.CreateTempSubdirectory("storage-tests").FullName, "r.h5");

    [Fact]
    public async Task PlainAndTimeCodedSamples_ComeBackUnchanged()
    {
        // Two 2-element dimensions, the second labelled "a" and "b", so each sample is 4 values in
        // row-major order.
        var shape = new StorageShape(new StorageDimension(2, "rows"), new StorageDimension(2, "cols", ["a", "b"]));
        await using (var storage = await Hdf5Storage.OpenAsync(_file, EntryOpenMode.Create))
        {
            await using var plain = await storage.CreateTensorAsync<double[]>(new StoragePath("/p"), shape, ImValueType.Float64, 5,
                compression: new CompressionOptions(CompressionType.Deflate));
            // Two samples are appended, so index 1 below is the second one, [5, 6, 7, 8].
            await plain.AppendAsync([1.5, 2, 3, 4]);
            await plain.AppendAsync([5, 6, 7, 8]);
            // A time-coded sample carries its begin and duration next to the values.
            await using var timed = await storage.CreateTensorAsync<TimeCoded<short[]>>(new StoragePath("/g/t"), shape, ImValueType.Int16);
            await timed.AppendAsync(new TimeCoded<short[]>(0.25, 0.5, [1, -2, 3, -4]));
        }

        // The first storage is disposed by now, so this reads what was flushed to disk, not state
        // held in memory.
        await using (var storage = await Hdf5Storage.OpenAsync(_file, EntryOpenMode.Open))
        {
            // `OpenTensorAsync` is not generic, so the stream is cast to the element type it was
            // created with.
            var plain = (TensorStream<double[]>)await storage.OpenTensorAsync(new StoragePath("/p"));
            await using (plain)
            {
                Assert.Equal(new[] { 5.0, 6, 7, 8 }, await plain.GetAsync(1));
                // A slice from 0 of length 2 covers both appended samples.
                Assert.Equal(2, await plain.GetSliceAsync(0, 2).CountAsync());
                Assert.Equal(["a", "b"], plain.StorageShape[1].Labels);
                Assert.Equal(CompressionType.Deflate, plain.Compression.Type);
            }
            var timed = (TensorStream<TimeCoded<short[]>>)await storage.OpenTensorAsync(new StoragePath("/g/t"));
            await using (timed)
            {
                var sample = await timed.GetAsync(0);
                Assert.Equal((0.25, 0.5), (sample.Begin, sample.Duration));
                Assert.Equal(new short[] { 1, -2, 3, -4 }, sample.Value);
            }
        }
    }

    public void Dispose() => Directory.Delete(Path.GetDirectoryName(_file)!, recursive: true);
}
