/*
 * Runs the disk-backed infrastructure with no mocks. A shell command started through
 * ProcessFactory must report its exit code and pass each stdout line to OutputDataReceived.
 * DiskFileSystem must write into a directory that does not exist yet, replace the old content on a
 * second write, and filter listings by depth and by name patterns.
 */
using Brirotra;
using Drarelix.Viper.Infrastructure.FileSystem;
using Drarelix.Viper.Infrastructure.Process;

namespace ViperModel.Tests;

public class InfrastructureTests
{
    [Fact]
    public async Task ShellCommandGivesExitCodeAndOutput()
    {
        var fileSystem = new DiskFileSystem();
        // The second argument throws whenever it is called, so the built-in shell command has to
        // start without it.
        var factory = new ProcessFactory(fileSystem, () => throw new InvalidOperationException("no Cygwin here"));
        var lines = new List<string>();

        // The script prints one line and then exits with 3. Both values are checked below.
        using var process = factory.CreateBuiltInShellCommandProcess(new FileSystemPath(Path.GetTempPath()), "echo hello; exit 3", false);
        // The handler is attached before Start, so the first line of output cannot be missed.
        process.OutputDataReceived += lines.Add;
        process.Start();
        var result = await process.WaitForExitAsync();

        Assert.Equal(3, result.ExitCode);
        Assert.Equal(["hello"], lines);
    }

    [Fact]
    public void DiskFileSystemWritesReadsAndLists()
    {
        var fileSystem = new DiskFileSystem();
        // A fresh Guid-named directory keeps repeated or parallel runs from finding each other's
        // files.
        var directory = new FileSystemPath(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        var file = fileSystem.AccessFile(directory.CombineWith("sub/a.txt"));

        using (var writer = new StreamWriter(file.OpenForWrite(true)))
            writer.Write("long old text");
        // The second text is shorter than the first. Reading back exactly "new" shows that the old
        // bytes do not survive the rewrite.
        using (var writer = new StreamWriter(file.OpenForWrite(true)))
            writer.Write("new");

        using (var reader = new StreamReader(fileSystem.AccessFile(file.Path).OpenForRead()))
            Assert.Equal("new", reader.ReadToEnd());
        // The file lies in sub, so the listing without recursion is empty. The recursive call with
        // two patterns finds only that one file.
        Assert.Empty(fileSystem.EnumerateFilePaths(directory, false, "*.txt"));
        Assert.Equal([file.Path], fileSystem.EnumerateFilePaths(directory, true, "*.txt", "a.*"));

        file.Delete();
        Assert.False(file.Exists);
        // The inner directory goes first, then the outer one.
        fileSystem.DeleteDirectory(directory.CombineWith("sub"));
        fileSystem.DeleteDirectory(directory);
    }
}
