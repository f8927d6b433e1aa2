/*
 * Builds a JSON config for the ml-coretools executable from the run options, launches that
 * executable against it, and supplies the report, version and dependency data for a run.
 * GenerateCodeMlCoretools has to run before StartMlCoretools, because the process is pointed at
 * the config file that the first call writes. Both calls, and CleanupFiles and GetReport, find the
 * temporary folder through GetTempOutputFolderName, so they all use the same path. CleanupFiles
 * copies the calibration data into the output folder and then deletes the temporary folder.
 */
using Brirotra.Io;
using Drarelix.Viper.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Drarelix.Viper.Services.MlCoretools
{
    public class MlCoretools
    {
        /// <summary>
        /// Normalized once at construction. It becomes the first quoted argument passed to the
        /// process, and its directory is where version.xml is looked up.
        /// </summary>
        private readonly string _executablePath;
        /// <summary>
        /// Written by GenerateCodeMlCoretools and passed as --config by StartMlCoretools, always
        /// inside the temporary output folder.
        /// </summary>
        private static readonly string ConfigFileName = "ml_coretools_config.json";

        public MlCoretools(string executablePath)
        {
            _executablePath = PathEx.Normalize(executablePath);
        }

        /// <summary>
        /// Builds the config in stages: a base object, a calibration block when quantizing, and
        /// Ethos-U options for the M55/U55 target. It then clears stale files and writes indented
        /// JSON. An unmapped target throws NotSupportedException while the object is being built,
        /// so nothing is written to disk.
        /// </summary>
        public void GenerateCodeMlCoretools(MlCoretoolsRunOptions runOptions)
        {
            // The prefix becomes the key_model value in the config, so it is checked before any
            // path work.
            if (string.IsNullOrEmpty(runOptions.OutputFileName))
            {
                throw new ArgumentException("Please enter an output file prefix.");
            }

            var outputDirectory = GetTempOutputFolderName(runOptions);
            var configFile = PathEx.Normalize(Path.Combine(outputDirectory, ConfigFileName));

            // A rooted data file name is used as given, and a relative one is placed under the
            // temporary folder. Normalizing here lets the cleanup loop compare these paths with
            // the enumerated file paths.
            var calibrationDataFile = PathEx.Normalize(Path.IsPathRooted(runOptions.CalibrationData.DataFileName)
                ? runOptions.CalibrationData.DataFileName
                : Path.Combine(outputDirectory, runOptions.CalibrationData.DataFileName));

            var validationDataFile = PathEx.Normalize(Path.IsPathRooted(runOptions.ValidationData.DataFileName)
                ? runOptions.ValidationData.DataFileName
                : Path.Combine(outputDirectory, runOptions.ValidationData.DataFileName));

            // col_idx is an inclusive first/last pair: StartColumn 2 with NumColumns 3 gives [2,
            // 4]. data_mode is "random" unless UseValidationData is set. Of the data sources, only
            // RecursiveDirectorySearchJpeg yields "jpeg" and Csv yields "csv"; everything else,
            // including unknown values, yields "npz". Quantize forces int8x8. Otherwise the Int8,
            // Q7 and Q15 input types give int8x8 and every other type gives float. Unknown model
            // types are written as classification.
            JObject config = new JObject(
                new JProperty("cdv_requirements",
                    new JObject(new JProperty("tflm", new JObject(
                            new JProperty("accuracy", new JObject(new JProperty("float", 98.0), new JProperty("int8x8", 98.0))),
                            new JProperty("mae", new JObject(new JProperty("float", 1.0), new JProperty("int8x8", 1.0))),
                            new JProperty("scratch_mem_kb", new JObject(new JProperty("float", 999.0), new JProperty("int8x8", 999.0))))))),
                new JProperty("data",
                    new JObject(new JProperty("validation_data",
                        new JObject(new JProperty("base_folder", outputDirectory),
                            new JProperty("data_file", validationDataFile),
                            new JProperty("data_mode", runOptions.UseValidationData ? "normal" : "random"),
                            new JProperty("col_idx", new[] { runOptions.ValidationData.StartColumn, runOptions.ValidationData.StartColumn + runOptions.ValidationData.NumColumns - 1 }),
                            new JProperty("dataset_structure", runOptions.ValidationDataSource switch
                            {
                                PelrebexValidationDataSource.Npz => "npz",
                                PelrebexValidationDataSource.Csv => "csv",
                                PelrebexValidationDataSource.RecursiveDirectorySearch => "npz",
                                PelrebexValidationDataSource.ProjectFile => "npz",
                                PelrebexValidationDataSource.RecursiveDirectorySearchJpeg => "jpeg",
                                _ => "npz",
                            }),
                            new JProperty("max_samples", runOptions.ValidationData.SampleCount)
                        )))),
                new JProperty("model",
                    new JObject(new JProperty("key_model", runOptions.OutputFileName),
                        new JProperty("load_model", runOptions.ModelFile),
                        new JProperty("model_task", runOptions.ModelType switch
                        {
                            ModelType.Regression => "regression",
                            ModelType.Classification => "classification",
                            _ => "classification",
                        }),
                        new JProperty("optimization_settings",
                            new JObject(new JProperty("quantization", runOptions.Quantize ? new JArray("int8x8") :
                                runOptions.InputType switch
                                {
                                    Object.ImValueType.Int8 => new JArray("int8x8"),
                                    Object.ImValueType.Q7 => new JArray("int8x8"),
                                    Object.ImValueType.Q15 => new JArray("int8x8"),
                                    _ => new JArray("float")
                                }),
                                new JProperty("sparsity", runOptions.Sparsity),
                                new JProperty("target",
                                    runOptions.Target switch
                                    {
                                        PelrebexPsocTarget.Psoc6 => "PSOC6",
                                        PelrebexPsocTarget.PsocEdgeM55U55 => "PSE84_M55_U55",
                                        PelrebexPsocTarget.PsocEdgeM33NNLite => "PSE84_M33_NNLITE2",
                                        _ => throw new NotSupportedException(),
                                    }))))),
                new JProperty("version", "2.0.0"));

            // Calibration data is written only when quantizing, as a sibling of validation_data.
            // Its data_mode is fixed to "normal", and unlike validation it has no max_samples.
            if (runOptions.Quantize)
            {
                var data = config["data"];
                data["calibration_data"] =
                    new JObject(new JProperty("base_folder", outputDirectory),
                        new JProperty("data_file", calibrationDataFile),
                        new JProperty("data_mode", "normal"),
                        new JProperty("col_idx", new[] { runOptions.CalibrationData.StartColumn, runOptions.CalibrationData.StartColumn + runOptions.CalibrationData.NumColumns - 1 }),
                        new JProperty("dataset_structure", runOptions.QuantizationDataSource switch
                        {
                            PelrebexQuantizationDataSource.Npz => "npz",
                            PelrebexQuantizationDataSource.Csv => "csv",
                            PelrebexQuantizationDataSource.RecursiveDirectorySearch => "npz",
                            PelrebexQuantizationDataSource.ProjectFile => "npz",
                            PelrebexQuantizationDataSource.RecursiveDirectorySearchJpeg => "jpeg",
                            _ => "npz",
                        }));
            }

            // The Vela options block exists only for the M55/U55 target. Unmapped enum values fall
            // back to Shared_Sram, Performance, PSE84_M55_U55_400MHz and HillClimb, and Linear is
            // written as "LinearAlloc".
            if (runOptions.Target == PelrebexPsocTarget.PsocEdgeM55U55)
            {
                var model = config["model"];
                var optimizationSettings = model["optimization_settings"];
                optimizationSettings["ethos_u_npu_vela_options"] =
                    new JObject(
                        new JProperty("arena_cache_size", runOptions.ArenaCacheSize),
                        new JProperty("max_block_dependency", runOptions.MaxBlockDependency),
                        new JProperty("memory_mode",
                            runOptions.EthosUMemoryMode switch
                            {
                                EthosUMemoryMode.SharedSram => "Shared_Sram",
                                EthosUMemoryMode.SramOnly => "Sram_Only",
                                _ => "Shared_Sram",
                            }),
                        new JProperty("optimization_strategy",
                            runOptions.EthosUOptimize switch
                            {
                                EthosUOptimize.Size => "Size",
                                EthosUOptimize.Performance => "Performance",
                                _ => "Performance",
                            }),
                        new JProperty("recursion_limit", runOptions.RecursionLimit),
                        new JProperty("system_config",
                            runOptions.EthosUSystemConfig switch
                            {
                                EthosUSystemConfig.Pse84M55U55400MHz => "PSE84_M55_U55_400MHz",
                                _ => "PSE84_M55_U55_400MHz",
                            }),
                        new JProperty("tensor_allocator",
                            runOptions.EthosUTensorAllocator switch
                            {
                                EthosUTensorAllocator.Greedy => "Greedy",
                                EthosUTensorAllocator.Linear => "LinearAlloc",
                                EthosUTensorAllocator.HillClimb => "HillClimb",
                                _ => "HillClimb",
                            })
                            );
            }
            // Creating the folder first keeps Directory.EnumerateFiles from throwing on the first
            // run.
            if (!Directory.Exists(outputDirectory)) Directory.CreateDirectory(outputDirectory);
            // Clears every file left from a previous run except the calibration data, the
            // validation data and the report, so those survive between runs. This happens before the new config is
            // written, so the config is never deleted.
            foreach (var file in Directory.EnumerateFiles(outputDirectory, "*", SearchOption.AllDirectories))
            {
                // The data files are kept only on an exact match of the full normalized path. The
                // report is matched by file name alone, so because the search recurses, a file
                // with that name is kept in any subfolder.
                if ((PathEx.Normalize(file) != calibrationDataFile) &&
                    (PathEx.Normalize(file) != validationDataFile) &&
                    (Path.GetFileName(file) != runOptions.ReportFileName)) File.Delete(file);
            }

            // File.CreateText replaces any existing config, and disposing the writer closes the
            // file before the process can read it.
            using (JsonWriter writer = new JsonTextWriter(File.CreateText(configFile)))
            {
                writer.Formatting = Formatting.Indented;
                config.WriteTo(writer);
            }
        }

        /// <summary>
        /// Runs the process in ModelRoot. Its argument string starts with the quoted executable
        /// path, followed by the config and output folder. All three event handlers are attached
        /// before reading begins, and the started process is returned to the caller.
        /// </summary>
        public Process StartMlCoretools(MlCoretoolsRunOptions runOptions, MlCoretoolsProcessOptions processOptions)
        {
            var executablePath = _executablePath;
            var workingDirectory = runOptions.ModelRoot;
            var outputDirectory = GetTempOutputFolderName(runOptions);
            // This resolves to the same config file that GenerateCodeMlCoretools wrote into the
            // temporary folder.
            var configFile = PathEx.Normalize(outputDirectory + "/" + ConfigFileName);
            var additionalArguments = $"\"{executablePath}\" --config \"{configFile}\" --output \"{outputDirectory}\"";
            // --mode deploy is added whenever no validation is to run: either the source is None
            // or validation options are disabled. GetReport uses the same condition.
            if ((runOptions.ValidationDataSource == PelrebexValidationDataSource.None) || (!runOptions.ValidationOptionsEnabled))
            {
                additionalArguments += $" --mode deploy";
            }
            if (runOptions.Interpreterless)
            {
                additionalArguments += " --tflm_interpreter_less";
            }
            var process = processOptions.StartProcess(workingDirectory, additionalArguments);
            // A null process aborts the call before any handler is attached.
            if (process == null)
            {
                throw new Exception("Failed to start code generation process.");
            }
            process.Exited += processOptions.OnProcessExited;
            process.OutputDataReceived += processOptions.OnOutputDataReceived;
            // Stderr lines that match a filter are passed to the normal output handler. All other
            // stderr lines go to the error handler.
            process.ErrorDataReceived += ProcessErrorDataReceivedWithFilters(
                [
                   // Filters for info output from ml-core-tools that should not be passed on as errors
                   @"^\d{4}-\d{2}-\d{2}\s\d{2}:\d{2}:\d{2}\.\d{6}:\sI\s" // Info level timestamp format
                ], processOptions.OnOutputDataReceived, processOptions.OnOutputErrorReceived);
            // Reading starts only after every handler is subscribed, so no early line is lost.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Filters error output data from processed and sends it to regular data received handler if match filter
        /// </summary>
        private DataReceivedEventHandler ProcessErrorDataReceivedWithFilters(List<string> filters, DataReceivedEventHandler onOutputDataReceived, DataReceivedEventHandler onErrorDataReceived)
        {
            // The patterns are compiled once, when the handler is built, and every stderr line
            // shares them.
            var regex = filters.Select(f => new Regex(f, RegexOptions.Compiled)).ToList();
            return (sender, e) =>
            {
                // Data is null once the stream closes. Null and empty lines are dropped and reach
                // neither handler.
                if (string.IsNullOrEmpty(e.Data)) return;
                if (regex.Any(r => r.IsMatch(e.Data)))
                {
                    onOutputDataReceived(sender, e);
                    return;
                }
                onErrorDataReceived(sender, e);
            };
        }

        /// <summary>
        /// Does nothing if the temporary folder is missing. Otherwise the calibration file is
        /// copied, overwriting any existing copy, before the recursive delete, because the delete
        /// removes it along with the validation data and report. A rooted calibration path outside
        /// the folder is copied as well.
        /// </summary>
        public static void CleanupFiles(MlCoretoolsRunOptions runOptions)
        {
            var outputDirectory = GetTempOutputFolderName(runOptions);
            if (!Directory.Exists(outputDirectory)) return;

            var calibrationDataFile = PathEx.Normalize(Path.IsPathRooted(runOptions.CalibrationData.DataFileName)
                                          ? runOptions.CalibrationData.DataFileName
                                          : Path.Combine(outputDirectory, runOptions.CalibrationData.DataFileName));
            // Only the file name is kept, so a rooted "/data/cal.npz" is copied as "cal.npz" into
            // the output folder.
            var dataFileName = Path.GetFileName(runOptions.CalibrationData.DataFileName);
            if (File.Exists(calibrationDataFile))
            {
                // The copy goes to the non-temporary output folder, so it survives the delete that
                // follows.
                File.Copy(calibrationDataFile, PathEx.Normalize(Path.Combine(GetOutputFolderName(runOptions), dataFileName)), true);
            }

            Directory.Delete(outputDirectory, true);
        }

        /// <summary>
        /// When validation options are disabled, the source is reported as None, matching the case
        /// where StartMlCoretools adds deploy mode. The output directory reported is the temporary
        /// folder.
        /// </summary>
        public static MlCoretoolsReport GetReport(MlCoretoolsRunOptions runOptions)
        {
            var validationDataSource = runOptions.ValidationOptionsEnabled
                ? runOptions.ValidationDataSource
                : PelrebexValidationDataSource.None;

            return new MlCoretoolsReport(
                modelFile: runOptions.ModelFile,
                modelRoot: runOptions.ModelRoot,
                outputDirectory: GetTempOutputFolderName(runOptions),
                outputFileName: runOptions.OutputFileName,
                quantize: runOptions.Quantize,
                inputType: runOptions.InputType,
                validateOptions: validationDataSource,
                coreCount: 3);
        }

        /// <summary>
        /// Reads version.xml from the executable's directory. The root element must be named
        /// "version", and its text is returned. GetDirectoryName returns null for a root path,
        /// which is reported as ArgumentException.
        /// </summary>
        public string GetVersion()
        {
            var versionFile = XDocument.Load(
                Path.Combine(
                    Path.GetDirectoryName(_executablePath) ?? throw new ArgumentException("Could not resolve ml-coretools directory!"), "version.xml"));

            // Weirdness - the version.xml don't contain a namespace.
#pragma warning disable CS8602, CS0618
            if (versionFile.Root == null || versionFile.Root.Name != "version")
            {
                throw new Exception("Ml-coretools version file in wrong format!");
            }
            return versionFile.Root.Value;
        }

        /// <summary>
        /// This calls GetVersion, so it reads the version file on every call and fails in the same
        /// ways. ethos-u-vela is listed only for the target that receives Vela options in the
        /// config.
        /// </summary>
        public Dictionary<string, string> GetDependencies(MlCoretoolsRunOptions runOptions)
        {
            var result = new Dictionary<string, string>();
            result["ml-coretools"] = GetVersion();
            result["tensorflow"] = "2.15.0";
            if (runOptions.Target == PelrebexPsocTarget.PsocEdgeM55U55)
            {
                result["ethos-u-vela"] = "3.11.0";
            }
            return result;
        }

        /// <summary>
        /// Targets without a case return an empty dictionary rather than throwing.
        /// </summary>
        public static Dictionary<string, string> GetPrerequisites(MlCoretoolsRunOptions runOptions)
        {
            var result = new Dictionary<string, string>();
            // NOTE: Currently PSOC6 (and TFLM) and PSOC Edge versioned separately.
            switch (runOptions.Target)
            {
                case PelrebexPsocTarget.Psoc6:
                    result["ml-middleware"] = "3.0.1";
                    result["ml-tflite-micro"] = "3.0.1";
                    break;

                case PelrebexPsocTarget.PsocEdgeM55U55:
                case PelrebexPsocTarget.PsocEdgeM33NNLite:
                    result["ml-middleware"] = "3.1.0";
                    result["ml-tflite-micro"] = "3.1.0";
                    break;

                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// A rooted OutputDirectory is used as given, and a relative one is resolved under
        /// ModelRoot. For example, ModelRoot "C:/proj" with "gen" gives "C:/proj/gen".
        /// </summary>
        private static string GetOutputFolderName(MlCoretoolsRunOptions runOptions)
        {
            return PathEx.Normalize(System.IO.Path.IsPathRooted(runOptions.OutputDirectory)
                                          ? runOptions.OutputDirectory
                                          : System.IO.Path.Combine(runOptions.ModelRoot, runOptions.OutputDirectory));
        }

        /// <summary>
        /// Appends TempOutputDirectory.Path to the output folder: "C:/proj/gen" with "tmp" gives
        /// "C:/proj/gen/tmp". If that path is rooted, Path.Combine returns it alone.
        /// </summary>
        private static string GetTempOutputFolderName(MlCoretoolsRunOptions runOptions)
        {
            return PathEx.Normalize(System.IO.Path.Combine(GetOutputFolderName(runOptions), runOptions.TempOutputDirectory.Path));
        }
    }
}
