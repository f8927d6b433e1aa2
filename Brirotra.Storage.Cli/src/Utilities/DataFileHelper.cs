using Brirotra.Storage.Hdf5;
using NumSharp;

namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Provides file loading, parsing, and saving utilities for CSV and NPY formats.
/// </summary>
public static class DataFileHelper
{
    /// <summary>
    /// Determines the file format based on file extension.
    /// </summary>
    public enum FileFormat
    {
        Csv,
        Npy
    }

    /// <summary>
    /// Detects file format from file path extension.
    /// </summary>
    public static FileFormat DetectFormat(string filePath)
    {
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        // Any extension other than .npy, including a missing one, is treated as CSV.
        return ext switch
        {
            ".npy" => FileFormat.Npy,
            ".csv" => FileFormat.Csv,
            _ => FileFormat.Csv // Default to CSV
        };
    }

    /// <summary>
    /// Saves 2D data array to NPY file.
    /// </summary>
    public static void SaveNpy<T>(string filePath, T[][] data) where T : struct
    {
        if (data.Length == 0)
            throw new ArgumentException("Data array is empty");

        var rows = data.Length;
        // Every row is assumed to be as long as row 0. A shorter row throws
        // IndexOutOfRangeException, and values beyond cols in a longer row are dropped.
        var cols = data[0].Length;
        
        // Convert jagged array to multi-dimensional array for NumSharp
        var multiDimData = new T[rows, cols];
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                multiDimData[i, j] = data[i][j];
            }
        }
        
        // Create NDArray from the multi-dimensional array
        var ndarray = np.array((Array)multiDimData);
        np.save(filePath, ndarray);
    }

    /// <summary>
    /// Inspects NPY file to extract shape and data type information.
    /// </summary>
    public static (int[] shape, ImValueType dataType) InspectNpy(string filePath)
    {
        // Load NPY file
        var ndarray = np.load_npy(filePath);
        // The NPY file is fully loaded into memory just to read its shape and dtype.
        var shape = ndarray.shape;

        if (shape.Length != 2)
            throw new NotSupportedException($"NPY file must be 2D array (samples x elements). Got {shape.Length}D.");

        // Only the per-sample width is returned, so a 100x32 array gives { 32 }.
        var elements = (int)shape[1];

        // Determine ImValueType from NumSharp dtype
        var dtype = ndarray.typecode.AsType();
        // The dtype is matched by its CLR type name, so bool and any other unlisted type throw.
        var imType = dtype.Name switch
        {
            "Single" => ImValueType.Float32,
            "Double" => ImValueType.Float64,
            "SByte" => ImValueType.Signed8,
            "Int16" => ImValueType.Signed16,
            "Int32" => ImValueType.Signed32,
            "Int64" => ImValueType.Signed64,
            "Byte" => ImValueType.Unsigned8,
            "UInt16" => ImValueType.Unsigned16,
            "UInt32" => ImValueType.Unsigned32,
            "UInt64" => ImValueType.Unsigned64,
            _ => throw new NotSupportedException($"NPY data type '{dtype.Name}' is not supported")
        };

        return (new[] { elements }, imType); // Returns (sample shape, dataType)
    }

    /// <summary>
    /// Loads NPY file into 2D array.
    /// </summary>
    public static T[][] LoadNpy<T>(string filePath) where T : struct
    {
        // Load NPY file
        var ndarray = np.load_npy(filePath);
        var shape = ndarray.shape;

        if (shape.Length != 2)
            throw new NotSupportedException($"NPY file must be 2D array (samples x elements). Got {shape.Length}D.");

        // The shape dimensions are cast to int without checking, so dimensions above int.MaxValue
        // overflow.
        var rows = (int)shape[0];
        var cols = (int)shape[1];

        // Convert NDArray to T[][] for compatibility
        var data = new T[rows][];
        for (int i = 0; i < rows; i++)
        {
            data[i] = new T[cols];
            for (int j = 0; j < cols; j++)
            {
                // Proper cast from C# indexer result (C# requires this workaround)
                data[i][j] = (T)(dynamic)ndarray[i, j];
            }
        }

        return data;
    }
}
