using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Drarelix.Natrix.Factory;
using CSamplerToTrackTemplateTools = Drarelix.Natrix.Middleware.Templates.CSamplerToTrack.TemplateTools;
using PythonSamplerToTrackTemplateTools = Drarelix.Natrix.Middleware.Templates.PythonSamplerToTrack.TemplateTools;
using Brirotra.Io;
#if WINDOWS
using Brirotra.Natrix.LayerUIControls.ViewModels;
#endif
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage.Drive;
using MiveLia.Track.Context;

namespace MiveLia.Modules.NatrixProject.Helpers
{
    /// <summary>
    /// Builds preprocessed data tracks for each source session: writes a file list and new session
    /// files under the output directory, generates C or Python sampler code in .factory and runs
    /// it.
    /// </summary>
    public static class PreprocessorTracksHelper
    {
        /// <summary>
        /// Returns without writing anything when existing generated files or targets are found and
        /// overwrite() returns false.
        /// </summary>
        public static void BuildPreprocessorTracks(
            PreprocessorProject project,
            IReadOnlyList<IBuildable> enabledLayers,
            bool usePythonSampler,
            DataFileFormat dataFileFormat,
            string trackName,
            string outputDirectory,
            Func<bool> overwrite,
            Action<string, string, bool> execute
        )
        {
            var layerListInput = project.LayerListInput;
            var sessionFiles = project.SourceSessionFiles;
            // Check enabled layers
            if (enabledLayers.Count == 0)
            {
                throw new Exception("At least one layer needs to be enabled.");
            }
            // Get file names
            var projectRoot = PathEx.Normalize(Path.GetDirectoryName(project.FilePath));
            var projectRelativeFactoryRoot = PathEx.Normalize(PathEx.Normalize(projectRoot + "/" + outputDirectory) + "/.factory");
            // Create .factory
            var samplerPythonFileName = projectRelativeFactoryRoot + "/sampler.py";
            var runnerPythonFileName = projectRelativeFactoryRoot + "/runner.py";
            var mainPythonFileName = projectRelativeFactoryRoot + "/main.py";
            var samplerCFileName = projectRelativeFactoryRoot + "/sampler.c";
            var samplerHFileName = projectRelativeFactoryRoot + "/sampler.h";
            var runnerCFileName = projectRelativeFactoryRoot + "/runner.c";
            var makefileFileName = projectRelativeFactoryRoot + "/Makefile";
            var missingOutputFilesFileName = projectRelativeFactoryRoot + "/filelist.txt";
            project.Storage.CreateDirectory(projectRelativeFactoryRoot);
            var outputDirectoryFullPath = ((FileStorageItem)project.Storage.GetInfo(PathEx.Normalize(projectRoot + "/" + outputDirectory)))?.FileSystemPath;
            // Check if iniput files exists
            var transientFileNames = new[]
            {
                samplerPythonFileName,
                runnerPythonFileName,
                samplerCFileName,
                samplerHFileName,
                runnerCFileName,
                makefileFileName,
                missingOutputFilesFileName,
                mainPythonFileName
            };
            // Calculate target track file name
            var filesCommon = CommonPath(
                sessionFiles.Select(x =>
                    ((FileStorageItem)project.Storage.GetInfo(PathEx.Normalize(projectRoot + "/" + x.DataFilePath)))?.FileSystemPath
                ).ToList(),
                false
            );
            var outputNpy = dataFileFormat == DataFileFormat.Npy;
            // Create filelist
            var missingOutputFiles = sessionFiles.Select(x =>
            {
                var sourceSession = ((FileStorageItem)project.Storage.GetInfo(PathEx.Normalize(projectRoot + "/" + x.SessionFilePath)))?.FileSystemPath;
                var sourceData = ((FileStorageItem)project.Storage.GetInfo(PathEx.Normalize(projectRoot + "/" + x.DataFilePath)))?.FileSystemPath;
                // Keeps each file's directory below the common source root, so targets mirror the
                // source layout under the output directory.
                var targetDir = PathEx.Normalize(outputDirectoryFullPath + "/" + Path.GetDirectoryName(sourceData[(filesCommon.Length)..]));
                // For example, source "a/rec1.csv" with track "fft" and Npy format gives
                // "a/rec1_fft.npy" in the target directory.
                var targetData = $"{targetDir}/{Path.GetFileNameWithoutExtension(sourceData)}_{trackName}{(outputNpy ? ".npy" : ".data")}";
                var targetSession = targetDir + "/" + Path.GetFileName(x.SessionFilePath);
                return (SourceData: sourceData, SourceSession: sourceSession, TargetDir: targetDir, TargetData: targetData, TargetSession: targetSession);
            }).ToList();
            // Any existing generated file or any existing target data or session file counts as a
            // conflict, and one overwrite() answer covers all of them.
            if (
                transientFileNames.Any(x => project.Storage.GetInfo(x) != null) ||
                missingOutputFiles.Any(x => project.Storage.GetInfo(x.TargetData) != null) ||
                missingOutputFiles.Any(x => project.Storage.GetInfo(x.TargetSession) != null)
            )
            {
                if (!overwrite())
                {
                    return;
                }
            }
            // Write file list
            using var missingOutputFilesStream = project.Storage.OpenWrite(missingOutputFilesFileName, true);
            // UTF-8 without a byte order mark and "\n" line endings keep the list readable by the
            // generated runner on any platform.
            using (var streamWriter = new StreamWriter(missingOutputFilesStream, new UTF8Encoding(false)))
            {
                streamWriter.NewLine = "\n";
                foreach (var x in missingOutputFiles)
                {
                    // Both paths are made relative to the .factory folder because the runner is
                    // started with that folder as its working directory.
                    streamWriter.WriteLine(
                        Path.GetRelativePath(PathEx.Normalize(outputDirectoryFullPath + "/.factory"), x.SourceData)
                        + "; "
                        + Path.GetRelativePath(PathEx.Normalize(outputDirectoryFullPath + "/.factory"), x.TargetData)
                    );
                }
            }
            // Write missing tracks
            try
            {
                foreach (var missingOutputFile in missingOutputFiles)
                {
                    var sessionFileContext = new SessionFileContext(missingOutputFile.SourceSession);
                    // Single() throws unless the session holds exactly one timeline; the catch
                    // below rethrows that as a file-list failure.
                    var timeline = sessionFileContext.GetTimelines().Single();
                    // Only the new track is kept in the target session; the source tracks are
                    // dropped.
                    timeline.Tracks.Clear();
                    timeline.Tracks.Add(new MiveLia.Track.Entity.TrackEntity(timeline) {
                        Name = trackName,
                        FileName = Path.GetFileName(missingOutputFile.TargetData),
                        PayloadStreamFormat = "datacsv",
                        TimeCoded = MiveLia.Track.Context.TimeCodedType.TimestampBegin,
                    });
                    Directory.CreateDirectory(missingOutputFile.TargetDir);
                    sessionFileContext.WriteLegacy = true;
                    sessionFileContext.FilePath = missingOutputFile.TargetSession;
                    sessionFileContext.UpdateTimeline(timeline);
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; the inner exception and its stack trace are lost.
                throw new Exception("Failed to create file list. " + ex.Message);
            }
            // Create factory
            var factory = new ObjectFileFactory(project.ResourceManager, true);
            // The input pipe has to exist before the layers build, since they are built into the
            // same factory in list order.
            var dataPipe = factory.CreatePipe(layerListInput.InputShape, layerListInput.InputType, "data");
            dataPipe.DataRateFactor = layerListInput.InputFrequency;
            // Create pipeline
            foreach (var unitLayer in enabledLayers)
            {
                unitLayer.Build(factory);
            }
#if WINDOWS
            // Only UnitLayerViewModel layers report errors; other IBuildable layers are not
            // checked here (nor in the net10.0 build, which has no layer view models).
            var errors = enabledLayers.OfType<UnitLayerViewModel>()
                .Where((x) => !string.IsNullOrWhiteSpace(x.Error))
                .Select((x) => x.Error + "\n")
                .ToList();
            if (errors.Any())
            {
                throw new System.Exception($"There are errors in one or more of the preprocessor layers:\n{string.Join('\n', errors)}");
            }
#endif
            // Generate code
            if (!usePythonSampler)
            {
                CSamplerToTrackTemplateTools.CreateFiles(
                    project.Storage,
                    factory,
                    samplerCFileName,
                    samplerHFileName,
                    runnerCFileName,
                    makefileFileName,
                    outputNpy: outputNpy
                );
                var makefileFileSystemPath = (project.Storage.GetInfo(makefileFileName) as FileStorageItem)?.FileSystemPath;
                // make only runs when the Makefile resolves to a real file system path.
                if (makefileFileSystemPath != null)
                {
                    execute(Path.GetDirectoryName(makefileFileSystemPath), "make", false);
                }
            }
            else
            {
                PythonSamplerToTrackTemplateTools.CreateFiles(
                    project.Storage,
                    factory,
                    samplerPythonFileName,
                    runnerPythonFileName
                );
                var runnerPythonFileSystemPath = (project.Storage.GetInfo(runnerPythonFileName) as FileStorageItem)?.FileSystemPath;
                var missingOutputFilesFileSystemPath = (project.Storage.GetInfo(missingOutputFilesFileName) as FileStorageItem)?.FileSystemPath;
                if (runnerPythonFileSystemPath != null && missingOutputFilesFileSystemPath != null)
                {
                    // The runner is given the file list written above, so both paths must resolve
                    // before it is started.
                    execute(Path.GetDirectoryName(runnerPythonFileSystemPath), Path.GetFileName(runnerPythonFileSystemPath) + " --batch " + Path.GetFileName(missingOutputFilesFileSystemPath) + " --output_has_duration", true);
                }
            }
        }

        /// <summary>
        /// Returns the directory prefix shared by all paths, split on either separator and joined with
        /// forward slashes. When there is more than one path, the shortest path's last part is
        /// dropped first, so a bare file name is never part of the result.
        /// </summary>
        private static string CommonPath(ICollection<string> paths, bool skipLast)
        {
            if (paths.Count == 1)
            {
                // With a single path, its last two parts are dropped; for example "C:\d\s\f.csv"
                // gives "C:/d".
                var parts = paths.First().Split('\\', '/');
                if (parts.Length >= 2)
                {
                    return string.Join('/', parts.Take(parts.Length - 2));
                }
                return paths.First();
            }
            // The shortest path bounds the possible prefix, and each later path trims it at the
            // first part that differs.
            var p1 = paths.OrderBy((x) => x.Length).First().Split('\\', '/').ToList();
            p1.RemoveAt(p1.Count - 1);
            foreach (var path in paths)
            {
                var path_parts = path.Split('\\', '/');
                for (int i = 0, n = System.Math.Min(p1.Count, path_parts.Length); i < n; i++)
                {
                    if (p1[i] != path_parts[i])
                    {
                        p1.RemoveRange(i, p1.Count - i);
                        break;
                    };
                }
            }
            if (skipLast)
            {
                // Throws if the prefix is already empty.
                p1.RemoveAt(p1.Count - 1);
            }
            return string.Join("/", p1);
        }
    }
}
