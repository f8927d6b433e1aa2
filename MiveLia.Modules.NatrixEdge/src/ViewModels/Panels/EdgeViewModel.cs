using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using Brirotra.Natrix.Project;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Middleware.Templates;
using Drarelix.Natrix.Middleware.Templates.Edge;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using ResourceManager = Drarelix.Natrix.Middleware.ResourceManager;

namespace MiveLia.Modules.NatrixEdge.ViewModels.Panels
{
    /// <summary>
    /// The edge code options of an .h5 model (C prefix, output folder, quantization and compare
    /// test) and the command that generates the C files from the model.
    /// </summary>
    internal class EdgeViewModel : BindableBase
    {
        private readonly ISystemDialogService _dialogService;
        private readonly IProject _project;
        private string _cPrefix;
        private string _outputDirectory;
        private bool _keepTrackOfTimestamps;
        private bool _pythonBindings;

        public string CPrefix
        {
            get => _cPrefix;
            set => SetProperty(ref _cPrefix, value, _project.SetModified);
        }

        public string OutputDirectory
        {
            get => _outputDirectory;
            set => SetProperty(ref _outputDirectory, value, _project.SetModified);
        }

        public bool KeepTrackOfTimestamps
        {
            get => _keepTrackOfTimestamps;
            set => SetProperty(ref _keepTrackOfTimestamps, value, _project.SetModified);
        }

        public bool PythonBindings
        {
            get => _pythonBindings;
            set => SetProperty(ref _pythonBindings, value, _project.SetModified);
        }

        /// <summary>
        /// The full path of the .h5 model the code is generated from.
        /// </summary>
        public string ModelFile { get; set; }

        public QuantizationConfig Quantization { get; } = new QuantizationConfig();

        public EdgeCompareTestViewModel CompareTest { get; }

        public ICommand BrowseOutputDirectoryCommand { get; }
        public ICommand QuantizationOptionsCommand { get; }
        public ICommand TestOptionsCommand { get; }
        public ICommand GenerateCommand { get; }

        public EdgeViewModel(ISystemDialogService dialogService, IProject project)
        {
            _dialogService = dialogService;
            _project = project;
            _cPrefix = "model";
            CompareTest = new EdgeCompareTestViewModel(dialogService, project);
            BrowseOutputDirectoryCommand = new DelegateCommand(BrowseOutputDirectory);
            QuantizationOptionsCommand = new DelegateCommand(ShowQuantizationOptions);
            TestOptionsCommand = new DelegateCommand(() => _dialogService.ShowDialog("/Modules/NatrixEdge/Dialogs/TestOptionsDialog",
                new DialogParameters { { "ViewModel", CompareTest } }, _ => { }));
            GenerateCommand = new DelegateCommand(Generate);
        }

        private void BrowseOutputDirectory()
        {
            var directory = _dialogService.ShowOpenDirectoryBrowserDialog(OutputDirectory);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                OutputDirectory = directory;
            }
        }

        private void ShowQuantizationOptions()
        {
            var parameters = new DialogParameters
            {
                { "Storage", _project.Storage },
                { "BaseDir", Path.GetDirectoryName(ModelFile) },
                { "Model", Quantization },
                { "StoragePath", Path.GetDirectoryName(_project.FilePath) },
            };
            _dialogService.ShowDialog("/Modules/NatrixEdge/Dialogs/QuantizationOptionsDialog", parameters, _ => { });
        }

        /// <summary>
        /// Writes the C files of the model (quantized when representative data is chosen) into the
        /// output folder, with the compare test when it is enabled, and shows the report.
        /// </summary>
        private void Generate()
        {
            if (string.IsNullOrWhiteSpace(OutputDirectory) || !Directory.Exists(OutputDirectory))
            {
                _dialogService.ShowErrorDialog("Select an existing output directory first.");
                return;
            }

            try
            {
                var files = RepresentativeFiles();
                var qparams = files.Count > 0 ? CollectBounds(files) : null;
                var template = new EdgeTemplate();
                template.Save(OutputDirectory, BuildFactory(qparams), CPrefix, new COptions { ExternalPrefix = CPrefix },
                    CompareTest.Enabled ? CompareTest.CreateCompareTest(Path.GetDirectoryName(ModelFile)) : null, PythonBindings, qparams: qparams);
                _dialogService.ShowDialog("/Modules/NatrixEdge/Dialogs/EdgeReportDialog", new DialogParameters
                {
                    { "Message", "C files written to " + OutputDirectory + "." },
                    { "Object", template.Result },
                }, _ => { });
            }
            catch (Exception e)
            {
                _dialogService.ShowErrorDialog("Failed to generate edge code. " + e.Message);
            }
        }

        /// <summary>
        /// Builds the model's call graph as 076 does: its embedded preprocessor when it has one (not
        /// for integer-only quantization), else a plain "data" pipe, then the layers. With bounds,
        /// the layers are quantized (between Quantize and Dequantize unless integer only) and a
        /// trailing softmax is done in float after them.
        /// </summary>
        private ObjectFileFactory BuildFactory(IQParamDict qparams)
        {
            var factory = new ObjectFileFactory(new ResourceManager(true), KeepTrackOfTimestamps);
            var hybrid = qparams != null && !Quantization.IntegerOnly;
            using (var tf = TensorFlowFile.OpenH5File(ModelFile))
            {
                if (tf.ImModelConfig != null && (qparams == null || hybrid))
                {
                    var model = new NetworkModel(null);
                    model.ParseProjectXml((XmlElement)tf.ImModelConfig.SelectSingleNode("MiveLia/Model"));
                    factory.ModelId = model.Id;
                    model.CustomPreprocessor.Build(factory);
                    CallTagTool.SetTag(factory, FunctionCallAttributes.NoQuantization);
                }
                else
                {
                    factory.CreatePipe(tf.InputShape, tf.InputType, "data");
                }

                // The bounds of "data" go to the Quantize output; without it its id stays unused,
                // so the layer ids match those of the statistics build.
                if (hybrid)
                {
                    qparams.Move(((IArrayBuffer)factory.OutputScope.Variables["data"]).Id, factory.IdFactory.PeekId());
                    factory.OutputScope.CallFunctionUnit(addMeta: false, "Core.Base.Quantize");
                }
                else
                {
                    factory.IdFactory.NextId();
                }

                foreach (var layer in tf.ParseLayers(factory.Resources.UnitLibrary))
                {
                    var scope = factory.OutputScope;
                    var output = scope.CallFunction(layer.Unit.Function, layer.Unit.Parameters, layer.Unit.Contracts, layer.Arguments);
                    scope.Meta.AddLayer(layer.Unit, output, layer.Arguments);
                }
            }

            var softmax = qparams != null && factory.OutputScope.Body.Last() is FunctionCall call && call.GetArgument("activation")?.Value is StringConstant { StringValue: "softmax" };
            if (softmax)
            {
                ((FunctionCall)factory.OutputScope.Body.Last()).GetArgument("activation").Value = new StringConstant("linear");
            }

            if (hybrid)
            {
                factory.OutputScope.CallFunctionUnit(addMeta: false, "Core.Base.Dequantize");
            }

            if (softmax)
            {
                Drarelix.Natrix.Middleware.Layers.Activation.CSharpBinding.Activation(factory.OutputScope, "softmax", null, false);
                ((FunctionCall)factory.OutputScope.Body.Last()).CallAttributes |= FunctionCallAttributes.NoQuantization;
            }

            return factory;
        }

        /// <summary>
        /// The representative data files: those under the chosen folder that match the filter, or
        /// the data files of the chosen project's sessions; none when nothing is chosen. Paths are
        /// relative to the model's folder.
        /// </summary>
        private List<string> RepresentativeFiles()
        {
            var baseDirectory = Path.GetDirectoryName(ModelFile);
            if (Quantization.RepresentativeData == QuantizationRepresentativeDataSetType.ExternalProjectFile)
            {
                var projectFile = string.IsNullOrWhiteSpace(Quantization.ProjectFile) ? null : Path.GetFullPath(Path.Combine(baseDirectory, Quantization.ProjectFile));
                return projectFile == null ? new List<string>() : ImProject.Load(projectFile).Database.SelectMany(x => x)
                    .Select(x => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(projectFile), x.DataFilePath))).ToList();
            }

            return string.IsNullOrWhiteSpace(Quantization.RecursiveDirectory) ? new List<string>()
                : Directory.GetFiles(Path.GetFullPath(Path.Combine(baseDirectory, Quantization.RecursiveDirectory)), Quantization.RecursiveDirectoryFileFilter ?? "*.csv", SearchOption.AllDirectories).ToList();
        }

        /// <summary>
        /// As 076's --collect-stats and --quantize: a float build of the model that records the
        /// bounds of its buffers runs (with gcc) over each representative file, and the bounds are
        /// loaded at the width of the quantization type.
        /// </summary>
        private IQParamDict CollectBounds(List<string> files)
        {
            var directory = Directory.CreateTempSubdirectory("edge").FullName;
            var factory = BuildFactory(null);
            var fragments = factory.Resources.Fragments;
            var cOptions = new COptions { ExternalPrefix = "model" };
            cOptions.ExtraHeaderFileFragments.Add(fragments["/BaseUnits/QBounds/qbounds.h:qbounds_header"]);
            var cObj = factory.Compile(Language.C, Optimizations.O1);
            QBoundsInjector.Inject(cObj, factory.Resources.UnitLibrary);
            var macro = new MacroDictionary();
            macro.SetCMacros(cOptions);
            macro.SetDefaultMacros(cObj);
            macro.SetProjectNameMacros("model");
            macro.CreateResource("model", x => cObj.WriteCFile(x, "model", cOptions)).Save(directory + "/model.c");
            macro.CreateResource("model", x => cObj.WriteHFile(x, "model", cOptions)).Save(directory + "/model.h");
            macro.GetCodeResource(fragments, "runner.c", "/Common/Runner/runner.c:code").Save(directory + "/runner.c");
            Run(directory, "gcc", "-O2 runner.c model.c -lm -o runner", null);

            var qparams = new QParamDict();
            var bits = Quantization.Type is QuantizationType.Dynamic8Bit or QuantizationType.Shift8bit ? 8 : 16;
            for (var i = 0; i < files.Count; i++)
            {
                var rows = File.ReadLines(files[i]).Skip(Quantization.FilesHaveHeader ? 1 : 0);
                Run(directory, Path.Combine(directory, "runner"), $"--output-bounds {i}.b", rows.Select(x => Quantization.FilesHaveTimeColumn ? x[(x.IndexOf(',') + 1)..] : x));
                qparams.LoadQFile(Path.Combine(directory, $"{i}.b"), bits);
            }

            return qparams;
        }

        /// <summary>
        /// Runs a program in the folder, feeding it the input lines, and throws when it fails.
        /// </summary>
        private static void Run(string directory, string program, string arguments, IEnumerable<string> input)
        {
            using var process = Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = directory, RedirectStandardInput = true, RedirectStandardError = true, RedirectStandardOutput = true });
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var line in input ?? Enumerable.Empty<string>())
            {
                process.StandardInput.WriteLine(line);
            }

            process.StandardInput.Close();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            output.Wait();
            if (process.ExitCode != 0)
            {
                throw new Exception(program + " failed. " + error);
            }
        }
    }
}
