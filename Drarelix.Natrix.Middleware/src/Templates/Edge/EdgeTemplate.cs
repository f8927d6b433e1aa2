/*
 * Describes a comparison test for a generated C model and turns it into runner command-line
 * options, and assembles the Edge project: the compiled C header and source, plus optionally a
 * test runner, Python bindings and a Makefile. GetFiles compiles the model, fills a
 * MacroDictionary from the C options, the compiled object and the project name, then yields each
 * resource with its placeholders already replaced. When a CModelCompareTest is given, its
 * GetImcCommandLine output becomes the runner options and its file names become the test-data
 * macros. Save enumerates GetFiles and writes every resource into one directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Drarelix.Natrix.Backends;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Backends.Python;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.ResourceManager;

namespace Drarelix.Natrix.Middleware.Templates.Edge
{
    /// <summary>
    /// Holds the input and expected-output files of a comparison test with their format flags, and
    /// the tolerances the runner checks against; a null tolerance leaves its flag off the command
    /// line.
    /// </summary>
    public class CModelCompareTest
    {
        public string InputFile {get;}
        public string InputFileAbsolutePath {get;}
        public TestFileFormat InputFileFormat {get;}
        public bool InputFileCsvHasHeader {get;}
        public bool InputFileCsvHasTimestamps {get;}
        public bool InputFileCsvHasDuration {get;}
        public string ExpectedFile {get;}
        public string ExpectedFileAbsolutePath {get;}
        /// <summary>
        /// The expected-file format, header and timestamp flags have setters, so they can change
        /// after construction; GetImcCommandLine reads whatever they hold at call time.
        /// </summary>
        public TestFileFormat ExpectedFileFormat {get; set;}
        public bool ExpectedFileCsvHasHeader {get; set;}
        public bool ExpectedFileCsvHasTimestamps {get; set;}
        public bool ExpectedFileCsvHasDuration {get;}
        public double? MaxAbsError {get;}
        public double? MaxArgmaxError {get;}
        public double? MaxMeanError {get;}
        public double? MaxRelativeError {get;}
        public double? MaxTimestampError {get;}

        /// <summary>
        /// With the defaults, the absolute, argmax and timestamp tolerances are set while the mean
        /// and relative errors stay null, so only the first three produce flags. The absolute paths
        /// default to null and are read only when a format is BrirotraDataFile.
        /// </summary>
        public CModelCompareTest(
            string inputFile,
            string expectedFile,
            string? inputFileAbsolutePath = null,
            TestFileFormat inputFileFormat = TestFileFormat.Auto,
            bool inputFileCsvHasHeader = true,
            bool inputFileCsvHasTimestamps = true,
            bool inputFileCsvHasDuration = false,
            string? expectedFileAbsolutePath = null,
            TestFileFormat expectedFileFormat = TestFileFormat.Auto,
            bool expectedFileCsvHasHeader = true,
            bool expectedFileCsvHasTimestamps = true,
            bool expectedFileCsvHasDuration = false,
            double? absError = 1e-5,
            double? argmaxError = 0.0,
            double? meanError = null,
            double? relativeError = null,
            double? timestampError = 1e-4
            )
        {
            MaxAbsError = absError;
            MaxArgmaxError = argmaxError;
            MaxMeanError = meanError;
            MaxRelativeError = relativeError;
            MaxTimestampError = timestampError;

            InputFile = inputFile;
            InputFileAbsolutePath = inputFileAbsolutePath;
            InputFileFormat = inputFileFormat;
            InputFileCsvHasHeader = inputFileCsvHasHeader;
            InputFileCsvHasTimestamps = inputFileCsvHasTimestamps;
            InputFileCsvHasDuration = inputFileCsvHasDuration;

            ExpectedFile = expectedFile;
            ExpectedFileAbsolutePath = expectedFileAbsolutePath;
            ExpectedFileFormat = expectedFileFormat;
            ExpectedFileCsvHasHeader = expectedFileCsvHasHeader;
            ExpectedFileCsvHasTimestamps = expectedFileCsvHasTimestamps;
            ExpectedFileCsvHasDuration = expectedFileCsvHasDuration;
        }

        /// <summary>
        /// Appends, in a fixed order, the tolerance flags, then the input-file options, then the
        /// expected-file options; each piece starts with a space, so the result is empty or begins
        /// with one. With every constructor default (Auto formats, header and timestamps on, no
        /// duration) it returns " --test-abserr 1E-05 --test-argmax 0 --test-timestamp 0.0001".
        /// </summary>
        public string GetImcCommandLine()
        {
            // Local copies let a BrirotraDataFile header override the timestamp and duration flags
            // for this call without changing the properties.
            var inputFileCsvHasTimestamps = InputFileCsvHasTimestamps;
            var inputFileCsvHasDuration = InputFileCsvHasDuration;
            var expectedFileCsvHasTimestamps = ExpectedFileCsvHasTimestamps;
            var expectedFileCsvHasDuration = ExpectedFileCsvHasDuration;
            // For Brirotra data files the timestamp and duration flags come from the header and
            // override the constructor values.
            if (InputFileFormat == TestFileFormat.BrirotraDataFile)
            {
                (inputFileCsvHasTimestamps, inputFileCsvHasDuration) = GetHasTimestampsAndHasDuration(InputFileAbsolutePath);
            }
            // Reading a header needs the matching absolute path to name a readable file;
            // File.OpenRead throws on a null or missing path.
            if (ExpectedFileFormat == TestFileFormat.BrirotraDataFile)
            {
                (expectedFileCsvHasTimestamps, expectedFileCsvHasDuration) = GetHasTimestampsAndHasDuration(ExpectedFileAbsolutePath);
            }

            var commandLine = "";
            if(MaxRelativeError != null)
            {
                // Invariant culture keeps the decimal separator a dot whatever the machine's
                // locale.
                commandLine += " --test-relerr " + MaxRelativeError.Value.ToString(CultureInfo.InvariantCulture);
            }
            if(MaxAbsError != null)
            {
                commandLine += " --test-abserr " + MaxAbsError.Value.ToString(CultureInfo.InvariantCulture);
            }
            if(MaxArgmaxError != null)
            {
                commandLine += " --test-argmax " + MaxArgmaxError.Value.ToString(CultureInfo.InvariantCulture);
            }
            if(MaxMeanError != null)
            {
                commandLine += " --test-meanerr " + MaxMeanError.Value.ToString(CultureInfo.InvariantCulture);
            }
            if(MaxTimestampError != null)
            {
                commandLine += " --test-timestamp " + MaxTimestampError.Value.ToString(CultureInfo.InvariantCulture);
            }

            switch (InputFileFormat)
            {
                // A BrirotraDataFile is handed to the runner as CSV, with the timestamp and
                // duration flags taken from its header.
                case TestFileFormat.BrirotraDataFile:
                    commandLine += " --input-format csv";
                    if(!inputFileCsvHasTimestamps)
                    {
                        commandLine += " --input-no-timestamp";
                    }
                    if(inputFileCsvHasDuration)
                    {
                        commandLine += " --input-has-duration";
                    }
                    break;
                case TestFileFormat.WaveFile:
                    commandLine += " --input-format wav";
                    break;
                case TestFileFormat.CsvFile:
                    commandLine += " --input-format csv";
                    break;
                // Auto emits no format option, but the header, timestamp and duration flags are
                // still added in the block below.
                case TestFileFormat.Auto:
                    // do nothing
                    break;
                // Only the four handled formats are accepted; a new TestFileFormat member needs a
                // case here and in the expected-file switch, or this throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // CSV and Auto keep the given header flag; Brirotra files always have a header, which
            // is read earlier.
            if(InputFileFormat == TestFileFormat.CsvFile || InputFileFormat == TestFileFormat.Auto)
            {
                if(!InputFileCsvHasHeader)
                {
                    commandLine += " --input-no-header";
                }
                if(!inputFileCsvHasTimestamps)
                {
                    commandLine += " --input-no-timestamp";
                }
                if(inputFileCsvHasDuration)
                {
                    commandLine += " --input-has-duration";
                }
            }

            switch (ExpectedFileFormat)
            {
                case TestFileFormat.BrirotraDataFile:
                    commandLine += " --expected-format csv";
                    if(!expectedFileCsvHasTimestamps)
                    {
                        commandLine += " --expected-no-timestamp";
                    }
                    if(expectedFileCsvHasDuration)
                    {
                        commandLine += " --expected-has-duration";
                    }
                    break;
                case TestFileFormat.WaveFile:
                    commandLine += " --expected-format wav";
                    break;
                case TestFileFormat.CsvFile:
                    commandLine += " --expected-format csv";
                    break;
                case TestFileFormat.Auto:
                    // do nothing
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Mirrors the input block: only CSV and Auto forward the constructor's flags, so a
            // WaveFile expected file gets nothing beyond its format option.
            if(ExpectedFileFormat == TestFileFormat.CsvFile || ExpectedFileFormat == TestFileFormat.Auto)
            {
                if(!ExpectedFileCsvHasHeader)
                {
                    commandLine += " --expected-no-header";
                }
                if(!expectedFileCsvHasTimestamps)
                {
                    commandLine += " --expected-no-timestamp";
                }
                if(expectedFileCsvHasDuration)
                {
                    commandLine += " --expected-has-duration";
                }
            }

            return commandLine;
        }

        /// <summary>
        /// Header is expected, inspects first two header cells for duration & timestamps
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>Both headers are expected, if header doesn't fit hasDuration and hasTimestamps are false</returns>
        /// <exception cref="FormatException">Header is missing in csv data file</exception>
        private (bool hasTimestamps, bool hasDuration) GetHasTimestampsAndHasDuration(string filePath)
        {
            using var fileStream = File.OpenRead(filePath);
            using var reader = new Brirotra.Io.Csv.CsvReader(fileStream, true, ',', true);
            // All rows are enumerated into a list before Header is inspected.
            var samplesData = reader.ToList();
            var header = reader.Header;

            if (header is null)
            { 
                throw new FormatException($"Header is missing in Brirotra data file: {filePath}"); 
            }

            // The first cell matches when, after removing every '#', lowercasing and trimming, it
            // equals "time (seconds)"; "# Time (Seconds)" gives true. An empty header yields null,
            // which compares false.
            var hasTimestamps = header.FirstOrDefault()?.Replace("#","").ToLowerInvariant().Trim() == "Time (seconds)".ToLowerInvariant().Trim();
            // The second cell is compared the same way but without stripping '#', so "#Duration
            // (seconds)" gives false; a header with fewer than two cells also gives false.
            var hasDuration = header.ElementAtOrDefault(1)?.ToLowerInvariant().Trim() == "Duration (seconds)".ToLowerInvariant().Trim();

            return (hasTimestamps, hasDuration);
        }
    }
    /// <summary>
    /// C model generation (CMODELS) - example main, header file (model info, sequential and merge functions) and source file (implementation of sequential and merge functions)
    /// </summary>
    public class EdgeTemplate
    {
        /// <summary>
        /// Supplies access to compiled object to allow obtaining model.Decls (independent nodes) from outside
        /// </summary>
        public ObjectFile Result {get;private set;}

        /// <summary>
        /// Each resource is written to directoryPath and its Path joined by '/', as UTF-8 without a
        /// byte-order mark, replacing an existing file; the directory must already exist.
        /// Enumerating GetFiles here is what compiles the model and sets Result.
        /// </summary>
        public void Save(string directoryPath, IObjectFileFactory factory, string projectName,
            COptions? cOptions = null,
            CModelCompareTest? test = null,
            bool pythonBindings = false,
            string? extraRunnerOptions = null,
            IQParamDict? qparams = null)
        {

            var resources = GetFiles(factory, projectName, cOptions, test, pythonBindings, extraRunnerOptions, qparams);
            foreach (var res in resources)
            {
                File.WriteAllText(directoryPath + "/" + res.Path, res.Content, new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts, so compilation and the assignment
        /// of Result happen only then. Output order is runner.c (with a test), the header, the
        /// source, the Python binding if requested, and last the Makefile, emitted only when a test
        /// or Python bindings add targets to it.
        /// </summary>
        public IEnumerable<TextResource> GetFiles(IObjectFileFactory factory, string projectName,
            COptions? cOptions = null,
            CModelCompareTest? test = null,
            bool pythonBindings = false,
            string? extraRunnerOptions = null,
            IQParamDict? qparams = null)
        {
            if(cOptions is null)
            {
                cOptions = new COptions();
            }

            var fragments = factory.Resources.Fragments;

            // C
            var cObj = factory.Compile(Object.Functions.Language.C, Optimizations.O1, qparams, null);
            // Result is set before any resource is yielded, so it is available once the caller has
            // taken the first item.
            Result = cObj;

            var macro = new MacroDictionary();
            extraRunnerOptions = extraRunnerOptions ?? String.Empty;

            macro.SetCMacros(cOptions);
            macro.SetDefaultMacros(cObj);
            macro.SetProjectNameMacros(projectName);
            // With a test, this value is overwritten below by the test's command line, so
            // extraRunnerOptions takes effect only when no test is given.
            macro.SetMacro("EXTRA_RUNNER_OPT", extraRunnerOptions ?? "");

            // Makefile fragment keys are concatenated in list order: the base section first, then
            // compare_test and python_bindings as they are added.
            List<string> make = new List<string>(){"/Templates/Edge/Makefile:base"};

            if(test is not null)
            {
                macro.SetMacro("TEST_DATA_FILE", test.InputFile);
                macro.SetMacro("TEST_EXPECTED_FILE", test.ExpectedFile);

                extraRunnerOptions = test.GetImcCommandLine();
                macro.SetMacro("EXTRA_RUNNER_OPT", extraRunnerOptions ?? "");

                make.Add("/Templates/Edge/Makefile:compare_test");

                // runner.c is produced only for the comparison test, and after the test macros are
                // set so they are substituted into it.
                yield return macro.GetCodeResource(fragments, "runner.c", "/Common/Runner/runner.c:code");
            }

            // The compiled object writes the header and source into a buffer, which then goes
            // through the same macro replacement as the fragments.
            yield return macro.CreateResource(projectName + ".h", 
                x => cObj.WriteHFile(x, projectName, cOptions));
            yield return macro.CreateResource(projectName + ".c", 
                x => cObj.WriteCFile(x, projectName, cOptions));

            if(pythonBindings)
            {
                make.Add("/Templates/Edge/Makefile:python_bindings");

                // The binding template follows the model's call shape: one function acting as both
                // input and output uses the function template; otherwise the queue template is
                // used when the input function has a time_in parameter, and the no-time queue
                // template when it does not.
                if(cObj.InputFunction == cObj.OutputFunction)
                {
                    yield return macro.GetCodeResource(fragments, projectName + ".py", "/Common/PyBindings/python_function.py:function");
                }
                else if(cObj.InputFunction.HasParameter("time_in"))
                {
                    yield return macro.GetCodeResource(fragments, projectName + ".py", "/Common/PyBindings/python_queue.py:queue");
                }
                else
                {
                    yield return macro.GetCodeResource(fragments, projectName + ".py", "/Common/PyBindings/python_queue_notime.py:queue_notime");
                }
            }

            // Without a test or bindings there are no extra targets, so no Makefile is produced.
            if(test is not null || pythonBindings)
            {
                yield return macro.GetCodeResource(fragments, "Makefile", make.ToArray());
            }
        }
    }
}
