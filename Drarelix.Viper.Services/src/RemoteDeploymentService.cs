/*
 * Packages generated C code and a Makefile into a zip, and can then deploy it by running a
 * user-supplied shell command. DeployAndRunRemoteServerAsync first writes server.zip to the temp
 * folder through SaveRemoteServerAsync. It then fills the {User}, {Host} and {Location}
 * placeholders after rejecting values that contain shell metacharacters, flattens the command onto
 * one line, and treats a non-zero exit code as failure.
 */
using Brirotra;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Infrastructure.Api.Process;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;

namespace Drarelix.Viper.Services;


public class RemoteDeploymentService : IRemoteDeploymentService
{
    /// <summary>
    /// These characters would let a substituted value chain, pipe, redirect, expand or quote inside
    /// the shell command, and line breaks are included too.
    /// </summary>
    private static readonly char[] ShellMetaCharacters = { ';', '&', '|', '`', '$', '<', '>', '"', '\'', '\r', '\n' };

    private IFileSystem fileSystem;
    private IProcessFactory processFactory;

    public RemoteDeploymentService(IFileSystem fileSystem, IProcessFactory processFactory)
    {
        this.fileSystem = fileSystem;
        this.processFactory = processFactory;
    }

    public async Task SaveRemoteServerAsync(IEnumerable<CodeFile> codeFiles, FileSystemPath zipFilePath, CancellationToken cancellationToken)
    {
        // Only the first C file is packaged and other code files are ignored; having no C file
        // throws.
        string code = codeFiles.OfType<CodeFile.CFile>().FirstOrDefault()?.Code ?? throw new Exception("Missing Code File");
        
        // The archive is declared after the stream, so it is disposed first and writes its central
        // directory before the stream closes, and leaveOpen true stops the archive from closing
        // the stream itself.
        await using Stream zipFileStream =fileSystem.AccessFile(zipFilePath).OpenForWrite(true);
        using ZipArchive archive = new(zipFileStream, ZipArchiveMode.Create, true);

        // Server file
        ZipArchiveEntry serverZipFileEntry = archive.CreateEntry("server.c");
        await using (StreamWriter writer = new(serverZipFileEntry.Open()))
            await writer.WriteAsync(code);

        //Makefile
        ZipArchiveEntry makeZipFileEntry = archive.CreateEntry("Makefile");
        await using (StreamWriter writer = new(makeZipFileEntry.Open()))
        {
            // The all and run targets share one recipe that compiles server.c with gcc and then
            // starts the binary; the extra \n after each recipe line adds a blank line.
            await writer.WriteLineAsync("all run:");
            await writer.WriteLineAsync("\tgcc server.c -o server -lm -Wall -O3\n");
            await writer.WriteLineAsync("\t./server\n");
        }

        // Cancellation is checked only once the zip has been fully written.
        cancellationToken.ThrowIfCancellationRequested();
    }

    public async Task DeployAndRunRemoteServerAsync(IEnumerable<CodeFile> codeFiles, string host, string location, string user, string commandLine, CancellationToken cancellationToken)
    {
        // The file name in the system temp folder is fixed, and tempDir is also passed to the
        // shell process below.
        FileSystemPath tempDir = new(Path.GetTempPath());
        FileSystemPath zipFilePath = tempDir.CombineWith("server.zip");
        await SaveRemoteServerAsync(codeFiles, zipFilePath, cancellationToken);

        // Each placeholder value is checked before it is substituted, and the user name is also
        // trimmed. Newlines become spaces and runs of whitespace collapse, so "scp server.zip\n
        // {User}@{Host}:{Location}" with u, h and /srv becomes "scp server.zip u@h:/srv".
        commandLine = commandLine.Replace("{User}", EnsureShellSafe(user, nameof(user)).Trim())
            .Replace("{Host}", EnsureShellSafe(host, nameof(host)))
            .Replace("{Location}", EnsureShellSafe(location, nameof(location)))
            .Replace("\n", " ");
        
        //Remove multiple spaces to not f*ck up the command
        commandLine = Regex.Replace(commandLine, @"\s+", " ");
        
        IProcess deployProcess = processFactory.CreateBuiltInShellCommandProcess(tempDir, commandLine, false);
        deployProcess.Start();
        ProcessExecutionResult result = await deployProcess.WaitForExitAsync(cancellationToken);

        // Success depends only on the exit code; the process output is not examined.
        if (result.ExitCode != 0)
        {
            throw new Exception("Deployment Failed");
        }
    }

    private static string EnsureShellSafe(string value, string name)
    {
        // Null passes through unchanged, and any other value is returned as is when it contains
        // none of ShellMetaCharacters.
        if (value is not null && value.IndexOfAny(ShellMetaCharacters) >= 0)
            throw new ArgumentException($"{name} contains characters that are not allowed in a shell command", name);
        return value;
    }
}
