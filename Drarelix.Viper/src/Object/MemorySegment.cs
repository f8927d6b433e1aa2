/*
 * Segments a tensor's Segment property can name: stack, buffer, static or read-only.
 */
namespace Drarelix.Viper.Object
{
    public enum MemorySegment
    {
        Stack,
        Buffer,
        Static,
        ReadOnly
    }
}
