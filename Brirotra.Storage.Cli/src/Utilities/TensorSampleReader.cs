/*
 * Reads either a contiguous run or a chosen list of samples from a non-generic TensorStream and
 * returns them as a list of objects, with optional dequantization. Each public method first
 * branches on IsTimeCoded. It then switches on the stream's ImValueType to cast the stream to its
 * concrete generic form and calls a generic loop that awaits GetAsync once per index, in order,
 * appending to a shared list. Dequantization runs only after every read has finished and uses the
 * stream's Shifted, Offset and Scale. Plain samples are arrays passed straight to
 * QuantizationHelper.Dequantize. Time-coded samples are unpacked by reflection, dequantized and
 * rewrapped.
 */
namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Provides helper methods for reading samples from TensorStreams with optional quantization handling
/// </summary>
public static class TensorSampleReader
{
    /// <summary>
    /// Read samples from a TensorStream with optional dequantization.
    /// Handles TimeCoded streams automatically and dispatches to the appropriate typed reader based on the stream's type.
    /// </summary>
    /// <param name="stream">The tensor stream to read samples from</param>
    /// <param name="start">Starting sample index</param>
    /// <param name="count">Number of samples to read</param>
    /// <param name="dequantize">Whether to dequantize samples if they are quantized</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A list of samples (boxed as objects)</returns>
    public static async Task<List<object>> ReadSamplesAsync(
        TensorStream stream,
        int start,
        int count,
        bool dequantize,
        CancellationToken cancellationToken)
    {
        // The chosen typed reader appends into this list. If dequantization runs, the list is
        // replaced as a whole by a new one.
        var samples = new List<object>();
        // Dequantization needs both this value and the caller's flag. A quantized stream read with
        // dequantize false therefore returns its raw stored integers.
        var isQuantized = stream.Type.IsQuantized();

        // Check if stream is TimeCoded and handle accordingly
        if (stream.IsTimeCoded)
        {
            // Time-coded samples are TimeCoded wrappers around arrays rather than bare arrays, so
            // they take a separate path with its own casts and dequantization. Nothing below runs
            // for them.
            return await ReadTimeCodedSamplesAsync(stream, start, count, dequantize, cancellationToken);
        }

        // Read samples based on type
        switch (stream.Type)
        {
            // Each arm casts through object to the generic stream type for its element type. If
            // the runtime object is not exactly that generic type, the cast throws
            // InvalidCastException before any sample is read.
            case ImValueType.Float32:
                await ReadTypedSamplesAsync<float[]>((TensorStream<float[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Float64:
                await ReadTypedSamplesAsync<double[]>((TensorStream<double[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Int8:
                await ReadTypedSamplesAsync<sbyte[]>((TensorStream<sbyte[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Int16:
                await ReadTypedSamplesAsync<short[]>((TensorStream<short[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Int32:
                await ReadTypedSamplesAsync<int[]>((TensorStream<int[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Int64:
                await ReadTypedSamplesAsync<long[]>((TensorStream<long[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Uint8:
                await ReadTypedSamplesAsync<byte[]>((TensorStream<byte[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Uint16:
                await ReadTypedSamplesAsync<ushort[]>((TensorStream<ushort[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Uint32:
                await ReadTypedSamplesAsync<uint[]>((TensorStream<uint[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Uint64:
                await ReadTypedSamplesAsync<ulong[]>((TensorStream<ulong[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            // Quantized types are read with the element type of the integer of equal width (signed
            // for Q, unsigned for D); their stored values stay raw until dequantized below.
            case ImValueType.Quantized8:
                await ReadTypedSamplesAsync<sbyte[]>((TensorStream<sbyte[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Quantized16:
                await ReadTypedSamplesAsync<short[]>((TensorStream<short[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Quantized32:
                await ReadTypedSamplesAsync<int[]>((TensorStream<int[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU8:
                await ReadTypedSamplesAsync<byte[]>((TensorStream<byte[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU16:
                await ReadTypedSamplesAsync<ushort[]>((TensorStream<ushort[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU32:
                await ReadTypedSamplesAsync<uint[]>((TensorStream<uint[]>)(object)stream, start, count, samples, cancellationToken);
                break;
            default:
                // Reached for any ImValueType value without an arm above. It throws before any
                // read, so the caller never gets a partial list.
                throw new NotSupportedException($"Type {stream.Type} not supported for sample reading");
        }

        // Apply dequantization if requested and stream is quantized
        if (dequantize && isQuantized)
        {
            // Builds a new list of the same length and order, with each raw array replaced by its
            // dequantized form. For example, three raw sbyte[] samples become the three arrays
            // returned by QuantizationHelper.Dequantize.
            samples = DequantizeSamples(
                samples,
                stream.Type,
                stream.Shifted,
                stream.Offset,
                stream.Scale);
        }

        // If any read throws or is cancelled, the exception propagates from this method and no
        // partial result is returned.
        return samples;
    }

    /// <summary>
    /// Read samples from a TensorStream at specific indices with optional dequantization.
    /// </summary>
    /// <param name="stream">The tensor stream to read samples from</param>
    /// <param name="indices">List of sample indices to read</param>
    /// <param name="dequantize">Whether to dequantize samples if they are quantized</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A list of samples (boxed as objects)</returns>
    public static async Task<List<object>> ReadSamplesAtIndicesAsync(
        TensorStream stream,
        List<int> indices,
        bool dequantize,
        CancellationToken cancellationToken)
    {
        // Same pipeline as ReadSamplesAsync, except that sample positions come from the caller's
        // list instead of a contiguous range.
        var samples = new List<object>();
        var isQuantized = stream.Type.IsQuantized();

        // Check if stream is TimeCoded and handle accordingly
        if (stream.IsTimeCoded)
        {
            // The time-coded path also keeps the order of indices and any duplicates in it.
            return await ReadTimeCodedSamplesAtIndicesAsync(stream, indices, dequantize, cancellationToken);
        }

        // Read samples based on type
        switch (stream.Type)
        {
            case ImValueType.Float32:
                // The type-to-element mapping is the same as in ReadSamplesAsync. Quantized types
                // reuse the integer element type of the same width.
                await ReadTypedSamplesAtIndicesAsync<float[]>((TensorStream<float[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Float64:
                await ReadTypedSamplesAtIndicesAsync<double[]>((TensorStream<double[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Int8:
                await ReadTypedSamplesAtIndicesAsync<sbyte[]>((TensorStream<sbyte[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Int16:
                await ReadTypedSamplesAtIndicesAsync<short[]>((TensorStream<short[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Int32:
                await ReadTypedSamplesAtIndicesAsync<int[]>((TensorStream<int[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Int64:
                await ReadTypedSamplesAtIndicesAsync<long[]>((TensorStream<long[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Uint8:
                await ReadTypedSamplesAtIndicesAsync<byte[]>((TensorStream<byte[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Uint16:
                await ReadTypedSamplesAtIndicesAsync<ushort[]>((TensorStream<ushort[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Uint32:
                await ReadTypedSamplesAtIndicesAsync<uint[]>((TensorStream<uint[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Uint64:
                await ReadTypedSamplesAtIndicesAsync<ulong[]>((TensorStream<ulong[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Quantized8:
                await ReadTypedSamplesAtIndicesAsync<sbyte[]>((TensorStream<sbyte[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Quantized16:
                await ReadTypedSamplesAtIndicesAsync<short[]>((TensorStream<short[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Quantized32:
                await ReadTypedSamplesAtIndicesAsync<int[]>((TensorStream<int[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU8:
                await ReadTypedSamplesAtIndicesAsync<byte[]>((TensorStream<byte[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU16:
                await ReadTypedSamplesAtIndicesAsync<ushort[]>((TensorStream<ushort[]>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU32:
                await ReadTypedSamplesAtIndicesAsync<uint[]>((TensorStream<uint[]>)(object)stream, indices, samples, cancellationToken);
                break;
            default:
                throw new NotSupportedException($"Type {stream.Type} not supported for sample reading");
        }

        // Apply dequantization if requested and stream is quantized
        if (dequantize && isQuantized)
        {
            // Dequantization runs over the whole collected list. An empty indices list produces an
            // empty result either way.
            samples = DequantizeSamples(
                samples,
                stream.Type,
                stream.Shifted,
                stream.Offset,
                stream.Scale);
        }

        return samples;
    }

    /// <summary>
    /// Read typed samples sequentially
    /// </summary>
    private static async Task ReadTypedSamplesAsync<T>(
        TensorStream<T> stream,
        int start,
        int count,
        List<object> samples,
        CancellationToken cancellationToken)
    {
        // Reads indices start through start + count - 1 one at a time, awaiting each read before
        // the next. For example, start 10 and count 3 read 10, 11 and 12. A count of zero or less
        // reads nothing and leaves the list unchanged. Range checking of each index is left to
        // GetAsync.
        for (int j = start; j < start + count; j++)
        {
            var sample = await stream.GetAsync(j, cancellationToken);
            // The null-forgiving operator only silences the compiler. A null result would still be
            // added as it is.
            samples.Add(sample!);
        }
    }

    /// <summary>
    /// Read typed samples at specific indices
    /// </summary>
    private static async Task ReadTypedSamplesAtIndicesAsync<T>(
        TensorStream<T> stream,
        List<int> indices,
        List<object> samples,
        CancellationToken cancellationToken)
    {
        // Visits indices in list order, so the output follows the caller's order, not sorted
        // order. An index listed twice is read and added twice; for example, [5, 2, 5] yields
        // three samples.
        foreach (var idx in indices)
        {
            var sample = await stream.GetAsync(idx, cancellationToken);
            samples.Add(sample!);
        }
    }

    /// <summary>
    /// Dequantize a list of samples
    /// </summary>
    private static List<object> DequantizeSamples(
        List<object> samples,
        ImValueType type,
        int? shifted,
        long? offset,
        double? scale)
    {
        // Builds a fresh list rather than editing the input. Output position i holds the
        // dequantized form of input sample i.
        var dequantized = new List<object>();

        foreach (var sampleObj in samples)
        {
            // The cast requires each sample to be an array, which is what the typed readers above
            // store. The stream's type and its Shifted, Offset and Scale values are passed
            // unchanged with each array.
            var dequantizedArray = QuantizationHelper.Dequantize(
                (Array)sampleObj,
                type,
                shifted,
                offset,
                scale);
            dequantized.Add(dequantizedArray);
        }

        return dequantized;
    }

    /// <summary>
    /// Read samples from a TimeCoded TensorStream
    /// </summary>
    private static async Task<List<object>> ReadTimeCodedSamplesAsync(
        TensorStream stream,
        int start,
        int count,
        bool dequantize,
        CancellationToken cancellationToken)
    {
        // Mirrors ReadSamplesAsync. Each switch arm passes the element type itself (float, not
        // float[]) because the typed reader's parameter is TensorStream<TimeCoded<T[]>>.
        var samples = new List<object>();
        var isQuantized = stream.Type.IsQuantized();

        // Cast the base stream to the appropriate TimeCoded type wrapper
        switch (stream.Type)
        {
            case ImValueType.Float32:
                // As on the plain path, this cast throws InvalidCastException unless the stream
                // object is exactly a TensorStream of TimeCoded over that array type.
                await ReadTimeCodedTypedSamplesAsync<float>((TensorStream<TimeCoded<float[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Float64:
                await ReadTimeCodedTypedSamplesAsync<double>((TensorStream<TimeCoded<double[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Int8:
                await ReadTimeCodedTypedSamplesAsync<sbyte>((TensorStream<TimeCoded<sbyte[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Int16:
                await ReadTimeCodedTypedSamplesAsync<short>((TensorStream<TimeCoded<short[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Int32:
                await ReadTimeCodedTypedSamplesAsync<int>((TensorStream<TimeCoded<int[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Int64:
                await ReadTimeCodedTypedSamplesAsync<long>((TensorStream<TimeCoded<long[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Uint8:
                await ReadTimeCodedTypedSamplesAsync<byte>((TensorStream<TimeCoded<byte[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Uint16:
                await ReadTimeCodedTypedSamplesAsync<ushort>((TensorStream<TimeCoded<ushort[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Uint32:
                await ReadTimeCodedTypedSamplesAsync<uint>((TensorStream<TimeCoded<uint[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Uint64:
                await ReadTimeCodedTypedSamplesAsync<ulong>((TensorStream<TimeCoded<ulong[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Quantized8:
                await ReadTimeCodedTypedSamplesAsync<sbyte>((TensorStream<TimeCoded<sbyte[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Quantized16:
                await ReadTimeCodedTypedSamplesAsync<short>((TensorStream<TimeCoded<short[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.Quantized32:
                await ReadTimeCodedTypedSamplesAsync<int>((TensorStream<TimeCoded<int[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU8:
                await ReadTimeCodedTypedSamplesAsync<byte>((TensorStream<TimeCoded<byte[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU16:
                await ReadTimeCodedTypedSamplesAsync<ushort>((TensorStream<TimeCoded<ushort[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU32:
                await ReadTimeCodedTypedSamplesAsync<uint>((TensorStream<TimeCoded<uint[]>>)(object)stream, start, count, samples, cancellationToken);
                break;
            default:
                // Unknown types throw before any read, with a message that names the time-coded
                // path.
                throw new NotSupportedException($"Type {stream.Type} not supported for TimeCoded sample reading");
        }

        // Apply dequantization if requested and stream is quantized
        if (dequantize && isQuantized)
        {
            // Uses the reflection-based variant because each sample is a TimeCoded wrapper. Its
            // array must be pulled out, dequantized and wrapped again with the same timing.
            samples = DequantizeTimeCodedSamples(
                samples,
                stream.Type,
                stream.Shifted,
                stream.Offset,
                stream.Scale);
        }

        return samples;
    }

    /// <summary>
    /// Read samples from a TimeCoded TensorStream at specific indices
    /// </summary>
    private static async Task<List<object>> ReadTimeCodedSamplesAtIndicesAsync(
        TensorStream stream,
        List<int> indices,
        bool dequantize,
        CancellationToken cancellationToken)
    {
        // Same flow as ReadTimeCodedSamplesAsync, but with an explicit index list. The order and
        // any duplicates in indices carry through to the result.
        var samples = new List<object>();
        var isQuantized = stream.Type.IsQuantized();

        // Cast the base stream to the appropriate TimeCoded type wrapper
        switch (stream.Type)
        {
            case ImValueType.Float32:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<float>((TensorStream<TimeCoded<float[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Float64:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<double>((TensorStream<TimeCoded<double[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Int8:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<sbyte>((TensorStream<TimeCoded<sbyte[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Int16:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<short>((TensorStream<TimeCoded<short[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Int32:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<int>((TensorStream<TimeCoded<int[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Int64:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<long>((TensorStream<TimeCoded<long[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Uint8:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<byte>((TensorStream<TimeCoded<byte[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Uint16:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<ushort>((TensorStream<TimeCoded<ushort[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Uint32:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<uint>((TensorStream<TimeCoded<uint[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Uint64:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<ulong>((TensorStream<TimeCoded<ulong[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Quantized8:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<sbyte>((TensorStream<TimeCoded<sbyte[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Quantized16:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<short>((TensorStream<TimeCoded<short[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.Quantized32:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<int>((TensorStream<TimeCoded<int[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU8:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<byte>((TensorStream<TimeCoded<byte[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU16:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<ushort>((TensorStream<TimeCoded<ushort[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            case ImValueType.QuantizedU32:
                await ReadTimeCodedTypedSamplesAtIndicesAsync<uint>((TensorStream<TimeCoded<uint[]>>)(object)stream, indices, samples, cancellationToken);
                break;
            default:
                throw new NotSupportedException($"Type {stream.Type} not supported for TimeCoded sample reading");
        }

        // Apply dequantization if requested and stream is quantized
        if (dequantize && isQuantized)
        {
            samples = DequantizeTimeCodedSamples(
                samples,
                stream.Type,
                stream.Shifted,
                stream.Offset,
                stream.Scale);
        }

        return samples;
    }

    /// <summary>
    /// Read typed TimeCoded samples sequentially
    /// </summary>
    private static async Task ReadTimeCodedTypedSamplesAsync<T>(
        TensorStream<TimeCoded<T[]>> stream,
        int start,
        int count,
        List<object> samples,
        CancellationToken cancellationToken) where T : struct
    {
        // Uses the same range as the plain reader, so a count of zero or less reads nothing. The
        // struct constraint limits T to value element types.
        for (int j = start; j < start + count; j++)
        {
            var sample = await stream.GetAsync(j, cancellationToken);
            // Each wrapper is stored as returned, keeping its timing together with the raw array
            // for later dequantization.
            samples.Add(sample);
        }
    }

    /// <summary>
    /// Read typed TimeCoded samples at specific indices
    /// </summary>
    private static async Task ReadTimeCodedTypedSamplesAtIndicesAsync<T>(
        TensorStream<TimeCoded<T[]>> stream,
        List<int> indices,
        List<object> samples,
        CancellationToken cancellationToken) where T : struct
    {
        // Reads in the caller's order, with one awaited call at a time.
        foreach (var idx in indices)
        {
            var sample = await stream.GetAsync(idx, cancellationToken);
            samples.Add(sample);
        }
    }

    /// <summary>
    /// Dequantize TimeCoded samples
    /// </summary>
    private static List<object> DequantizeTimeCodedSamples(
        List<object> samples,
        ImValueType type,
        int? shifted,
        long? offset,
        double? scale)
    {
        // The output keeps the input's length and order. Samples that cannot be unpacked are
        // passed through unchanged, so the result may mix dequantized and raw samples.
        var dequantized = new List<object>();

        foreach (var sampleObj in samples)
        {
            // Use reflection to extract Begin, Duration, and Value
            var sampleType = sampleObj.GetType();
            // The three properties are looked up by name on each sample's runtime type. A sample
            // type that lacks any of them skips dequantization instead of failing.
            var beginProp = sampleType.GetProperty("Begin");
            var durationProp = sampleType.GetProperty("Duration");
            var valueProp = sampleType.GetProperty("Value");

            if (beginProp != null && durationProp != null && valueProp != null)
            {
                // These unboxing casts require Begin and Duration to be stored as exactly double.
                // Another numeric type such as float throws InvalidCastException, and a null value
                // throws NullReferenceException.
                var begin = (double)beginProp.GetValue(sampleObj)!;
                var duration = (double)durationProp.GetValue(sampleObj)!;
                // This Value array, holding the raw stored integers, is what
                // QuantizationHelper.Dequantize receives.
                var array = (Array)valueProp.GetValue(sampleObj)!;

                // Dequantize the array
                var dequantizedArray = QuantizationHelper.Dequantize(array, type, shifted, offset, scale);

                // Create a new TimeCoded<double[]> with the correct type
                var timeCodedType = typeof(TimeCoded<>).MakeGenericType(dequantizedArray.GetType());
                // The wrapper's generic argument comes from the dequantized array's runtime type,
                // so it follows whatever array type the helper returns. Activator needs a public
                // constructor that accepts (begin, duration, array) in that order, or it throws
                // MissingMethodException.
                var dequantizedSample = Activator.CreateInstance(timeCodedType, begin, duration, dequantizedArray);
                dequantized.Add(dequantizedSample!);
            }
            else
            {
                // If we can't extract the TimeCoded properties, just keep the original sample
                dequantized.Add(sampleObj);
            }
        }

        return dequantized;
    }
}
