/*
 * Downloads an archive over HTTP and unpacks its files into a project directory. Progress,
 * description and title are reported through a background task handle, and the work stops between
 * entries when the task is cancelled.
 */
using Brirotra.Io;
using MiveLia.Modules.BackgroundTasks.Api;
using SharpCompress.Common;
using SharpCompress.Readers;
using System;
using System.IO;
using System.Net.Http;

namespace MiveLia.Modules.TemplateBrowser.Util
{
    internal static class NetworkHelper
    {
        public static void DownloadAndUnzip(string url, long size, string target, string defaultProjectFileName, ITaskHandle task)
        {
            using (var httpClient = new HttpClient())
            {
                // Blocks until the response stream is available; ProgressStream gets the expected
                // size, and its progress callback is forwarded to the task's Progress and
                // Description.
                var stream = new ProgressStream(httpClient.GetStreamAsync(url, task.CancellationToken).Result, size);
                stream.Progress = (message, progress) =>
                {
                    task.Progress = progress;
                    task.Description = message;
                };
                stream.CancellationToken = task.CancellationToken;
                using (var reader = ReaderFactory.Open(stream, new ReaderOptions { LeaveStreamOpen = false }))
                {
                    task.Title = "Unzipping project data.";
                    var fullTarget = Path.GetFullPath(target);
                    // The trailing separator makes the containment check match whole folders: with
                    // target C:\Work\Demo, a path in C:\Work\Demo2 fails because it does not start
                    // with C:\Work\Demo\.
                    var targetRoot = Path.EndsInDirectorySeparator(fullTarget) ? fullTarget : fullTarget + Path.DirectorySeparatorChar;
                    while (reader.MoveToNextEntry())
                    {
                        var entry = reader.Entry;
                        if (entry.IsDirectory)
                        {
                            // We don't care about folder entries. We rely on that folders are created when files are created.
                            continue;
                        }
                        // Cancellation returns at once, leaving files already written in place.
                        if (task.CancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        task.Description = entry.Key ?? "";
                        var dst = Path.Combine(target, entry.Key).Replace('/', '\\');
                        // The template's default project file is renamed after the target folder:
                        // target C:\Work\Robot and entry Demo.improj give
                        // C:\Work\Robot\Robot.improj.
                        if (Path.GetFileName(dst) == defaultProjectFileName)
                        {
                            var projectName = Path.GetFileName(target);
                            dst = dst.Replace(defaultProjectFileName, projectName + Path.GetExtension(dst));
                        }
                        // An entry whose resolved path, after renaming, falls outside the target
                        // root aborts the whole extraction with an IOException.
                        if (!Path.GetFullPath(dst).StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new IOException($"Package entry '{entry.Key}' points outside the project directory.");
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(dst));
                        // File.Create replaces an existing file of the same name.
                        using (var fs = File.Create(dst))
                        {
                            reader.WriteEntryTo(fs);
                        }
                    }
                }
            }
        }
    }
}
