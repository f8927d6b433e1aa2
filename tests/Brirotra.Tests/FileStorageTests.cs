/*
 * Tests FileStorage against a temporary directory. It writes, reads and lists files through rooted
 * storage paths, and checks the Changed event raised for a new file. It also checks how paths that
 * climb above the root are handled.
 */
using System.Linq;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.Storage.Drive;

namespace Brirotra.Tests;

public class FileStorageTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temporary root.
    /// Dispose deletes the root with its contents.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void WriteReadAndList()
    {
        using var storage = new FileStorage(_root, enableEvents: false);
        var data = new byte[] { 1, 2, 3 };
        storage.Write("/sessions/a.bin", data, 0, data.Length);
        storage.CreateDirectory("/sessions/sub");

        Assert.Equal(data, storage.Read("/sessions/a.bin"));
        var items = storage.List("/sessions");
        Assert.Equal(new[] { "a.bin", "sub" }, items.Select(i => i.Name).OrderBy(n => n));
        Assert.True(File.Exists(Path.Combine(_root, "sessions", "a.bin")));
    }

    [Fact]
    public void OpenWriteOfANewFileRaisesCreatedAfterTheStreamCloses()
    {
        // The short throttle keeps the wait brief. The single event is expected to carry both
        // Created and Modified as one flag set.
        using var storage = new FileStorage(_root) { EventThrottle = TimeSpan.FromMilliseconds(10) };
        var raised = new TaskCompletionSource<StorageMonitorEventArgs>();
        // TrySetResult keeps only the first event, so a later event cannot throw inside the
        // handler.
        storage.Changed += (_, e) => raised.TrySetResult(e);
        using (var stream = storage.OpenWrite("/new.bin", false))
        {
            stream.WriteByte(1);
        }

        Assert.True(raised.Task.Wait(5000));
        Assert.Equal(StorageMonitorChangeType.Created | StorageMonitorChangeType.Modified, raised.Task.Result.Events);
    }

    [Fact]
    public void PathLeavingTheRootIsRefused()
    {
        Assert.Throws<ArgumentException>(() => StoragePath.ThrowIfPathInvalid("/sessions/../../etc/passwd"));
        using var storage = new FileStorage(_root, enableEvents: false);
        Assert.Throws<ArgumentException>(() => storage.Read("../outside.bin"));
        // List does not throw for a path outside the root; it is expected to return null.
        Assert.Null(storage.List(".."));
    }
}
