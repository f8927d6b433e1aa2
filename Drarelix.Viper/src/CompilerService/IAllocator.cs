/*
 * Allocator contract: Allocate takes a size and an alignment and returns an int position, Free
 * takes such a position, and the properties report block size, peak, total and current usage.
 */
namespace Drarelix.Viper.CompilerService
{
    public interface IAllocator
    {
        int BlockSize { get; }
        int PeakUsage { get; }
        int Total { get; }
        int Current { get; }
        int Allocate(int size, int align);
        int Free(int ptr);
    }
}
