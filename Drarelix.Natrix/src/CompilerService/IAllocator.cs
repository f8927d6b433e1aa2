/*
 * Allocator contract: Allocate and Free work on integer handles, alongside usage counters.
 */
namespace Drarelix.Natrix.CompilerService;

public interface IAllocator
{
    int BlockSize { get; }
    int PeakUsage { get; }
    int Total { get; }
    int Current { get; }

    int Allocate(int size);

    int Free(int ptr);
}
