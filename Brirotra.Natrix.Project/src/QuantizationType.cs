/*
 * Quantization modes, dynamic or shift, each at 16 or 8 bits.
 */
namespace Brirotra.Natrix.Project
{
    public enum QuantizationType
    {
        Dynamic16Bit,
        Dynamic8Bit,

        Shift16bit,
        Shift8bit,
    }
}
