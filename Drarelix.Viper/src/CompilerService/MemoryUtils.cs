/*
 * Computes how many bytes of padding round an address up to the next multiple of align; for
 * example, Align(10, 4) returns 2, and an already aligned address returns 0.
 */
namespace Drarelix.Viper.CompilerService
{
    internal static class MemoryUtils
    {
        public static int Align(int address, int align)
        {
            if (address % align == 0) return 0;
            return align - (address % align);
        }
    }
}
