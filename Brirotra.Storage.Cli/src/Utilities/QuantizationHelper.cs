/*
 * Converts the stored integers of quantized tensor types back to doubles, and checks that
 * command-line quantization options suit a type. Q formats divide by a power-of-two range shifted
 * right by `shifted`, and D formats subtract an offset and multiply by a scale. Dequantize picks
 * the formula from the type's format and applies it element by element. ValidateQuantizationParams
 * checks the same parameter pairs at the option level.
 */
using Brirotra.Storage;

namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Helper methods for quantization operations
/// </summary>
public static class QuantizationHelper
{
    /// <summary>
    /// Dequantize Q format value (fixed-point with shift)
    /// </summary>
    public static double DequantizeQ(long intValue, ImValueType type, int shifted)
    {
        // Q8 starts from 128, Q16 from 32768 and Q32 from 2^31, a long literal, so the shift is
        // done in 64 bits; each is shifted right by `shifted`, e.g. Q8 with shifted 1 gives 64.
        long maxValue = type switch
        {
            ImValueType.Q8 => 128 >> shifted,
            ImValueType.Q16 => 32768 >> shifted,
            ImValueType.Q32 => 2147483648L >> shifted,
            _ => throw new ArgumentException($"Type {type} is not a Q format type")
        };
        
        // Example: Q8 with shifted 1 and intValue 32 gives 32 / 64 = 0.5; with shifted 0, -128
        // maps to -1.0.
        return (double)intValue / maxValue;
    }
    
    /// <summary>
    /// Dequantize D format value (scale and offset)
    /// </summary>
    public static double DequantizeD(long intValue, long offset, double scale)
    {
        // Example: intValue 110, offset 100 and scale 0.5 give (110 - 100) * 0.5 = 5.0.
        return (intValue - offset) * scale;
    }
    
    /// <summary>
    /// Dequantize an array of values based on quantization type and parameters
    /// </summary>
    public static double[] Dequantize(
        Array values,
        ImValueType type,
        int? shifted,
        long? offset,
        double? scale)
    {
        // Non-quantized types are rejected before the result array is allocated.
        if (!type.IsQuantized())
            throw new ArgumentException($"Type {type} is not a quantized type");
        
        var dequantized = new double[values.Length];
        
        if (type.IsQFormat())
        {
            if (!shifted.HasValue)
                throw new ArgumentException($"Shifted value required for Q format type {type}");
            
            for (int i = 0; i < values.Length; i++)
            {
                // Elements are read by flat index and widened with Convert.ToInt64, so any integer
                // element type is accepted; the required parameter is checked before the loop, so
                // a missing one fails before any conversion.
                var intValue = Convert.ToInt64(values.GetValue(i));
                dequantized[i] = DequantizeQ(intValue, type, shifted.Value);
            }
        }
        else if (type.IsDFormat())
        {
            if (!offset.HasValue || !scale.HasValue)
                throw new ArgumentException($"Offset and Scale required for D format type {type}");
            
            for (int i = 0; i < values.Length; i++)
            {
                var intValue = Convert.ToInt64(values.GetValue(i));
                dequantized[i] = DequantizeD(intValue, offset.Value, scale.Value);
            }
        }
        
        return dequantized;
    }
    
    /// <summary>
    /// Validate quantization parameters match the type
    /// </summary>
    public static void ValidateQuantizationParams(
        ImValueType type,
        int? shifted,
        double? scale,
        long? offset)
    {
        // A missing required option is reported before an option that does not belong to the
        // format, and the messages name the CLI options.
        if (type.IsQFormat())
        {
            if (!shifted.HasValue)
                throw new ArgumentException($"--shifted is required for Q format type {type}");
            if (scale.HasValue || offset.HasValue)
                throw new ArgumentException($"--scale and --offset are not valid for Q format type {type}. Use --shifted instead.");
        }
        else if (type.IsDFormat())
        {
            if (!scale.HasValue || !offset.HasValue)
                throw new ArgumentException($"--scale and --offset are required for D format type {type}");
            if (shifted.HasValue)
                throw new ArgumentException($"--shifted is not valid for D format type {type}. Use --scale and --offset instead.");
        }
        else if (shifted.HasValue || scale.HasValue || offset.HasValue)
        {
            // Types that are neither Q nor D format accept no quantization options.
            throw new ArgumentException($"Quantization parameters (--shifted, --scale, --offset) are not valid for non-quantized type {type}");
        }
    }
}
