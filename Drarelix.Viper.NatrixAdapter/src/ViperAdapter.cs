/*
 * Turns a Keras preprocessing model (.h5) and a TensorFlow Lite model into generated code. It
 * builds an in-memory graph unit around the two models, wraps that unit in a throwaway project,
 * runs the code generation service and writes the resulting files to the output directory.
 * BuildAsync first loads the built-in unit libraries from DLLs next to the executing assembly,
 * because the graph and the node library depend on them. It then calls CreateCompound for the main
 * unit, adds units parsed from the custom folders, and only then assembles the project. Project
 * and unit paths are made-up temp locations and are never written here.
 */
using GalnoZo.Embryo.Entities;
using Brirotra;
using Drarelix.Viper.Infrastructure.FileSystem;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.NatrixAdapter.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Services;
using Drarelix.Viper.Services.Shell;
using Drarelix.Viper.Services.Serialization;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;

namespace Drarelix.Viper.NatrixAdapter;

public class ViperAdapter : IViperAdapter
{
    /// <summary>
    /// Keeps no fields, so each call creates its own file system, services, libraries and project;
    /// nothing carries over between builds.
    /// </summary>
    public async Task BuildAsync(string h5FilePath, 
        string tfLiteFilePath, int arenaSize, 
        bool enableCmsis, 
        IEnumerable<string> customUnitFolders,
        PreprocessorQuantization quantization, CodeGenerationTargetPlatform platform, 
        string inputShape, double inputFrequency, 
        string outputDirectory,
        bool enableTimestampsApi,
        string cPrefix,
        string outputFilenameWithoutExtension,
        List<string> labels,
        IEnumerable<string> notes,
        CancellationToken cancellationToken)
    {
        var fileSystem = new DiskFileSystem();
        var codegenService = new CodeGenerationService(fileSystem, null, ResolveCodePackagePath);
        var unitLibraryService = new UnitLibraryService(fileSystem, ResolveIntrinsicPath);
        // These names are used twice: to load the libraries below and to fill the project
        // definition's intrinsic list. Both uses come from this one array, so they stay in step.
        var intrinsics = new string[]
        {
            "Drarelix.Units.Base", "Drarelix.Units.Math", "Drarelix.Units.Io", "Drarelix.Units.Signal", "Drarelix.Units.TensorFlow", "Drarelix.Units.TensorFlowLite", "Drarelix.Units.Metaware", "Drarelix.Units.KerasModel"
        };
        // The libraries are enumerated into a list once so that the flattening, node library and
        // project steps below reuse the same loaded instances.
        var unitLibraries = await unitLibraryService.LoadUnitLibrariesAsync(intrinsics, []).ToListAsync(cancellationToken);
        // A null label list becomes empty, and the shape text is converted through Shape's
        // explicit cast.
        var mainUnit = CreateCompound((Shape)inputShape, inputFrequency, arenaSize, tfLiteFilePath, h5FilePath, labels ?? [], quantization);
        var mainUnitPath = CreateDummyFilePath(".imunit");
        // These three maps are kept consistent with each other: id to unit, id to path, and path
        // back to id.
        Dictionary<UnitId, Unit> projectUnits = new();
        Dictionary<UnitId, FileSystemPath> projectUnitPaths = new();
        Dictionary<FileSystemPath, UnitId> projectUnitIdsByPath = new();
        projectUnits.Add(mainUnit.Id, mainUnit); projectUnitPaths.Add(mainUnit.Id, mainUnitPath); projectUnitIdsByPath.Add(mainUnitPath, mainUnit.Id);
        foreach (var customUnitFolder in customUnitFolders)
        {
            foreach (var (path, unit) in (await ViperDirectoryParsingUtil.ParseDirectoryAsync(fileSystem, new FileSystemPath(customUnitFolder), false)).Units)
            {
                // A unit is skipped if its path is already mapped or its id is already taken. The
                // path test runs first, so TryAdd is reached only for new paths. If two folders
                // both hold a unit with id "X", the first folder seen keeps it.
                if (!projectUnitIdsByPath.ContainsKey(path) && projectUnits.TryAdd(unit.Id, unit))
                {
                    projectUnitPaths.Add(unit.Id, path);
                    projectUnitIdsByPath.Add(path, unit.Id);
                }
            }
        }
        // Flattens every library's units into one lookup. Project units from the maps above are
        // passed to the project separately.
        var units = unitLibraries.SelectMany(x => x.Units).ToImmutableDictionary(x => x.Key, x => x.Value);
        var projectId = new ProjectId(Guid.NewGuid());
        var projectDefinition = new ProjectDefinition(projectId, enableCmsis, ImmutableArray<FileSystemPath>.Empty, ImmutableArray.ToImmutableArray(intrinsics), ImmutableDictionary<UnitId, CodeGenerationParams>.Empty);
        var nodeLibrary = NodeLibrary.Empty.AddBuiltInNodes();
        foreach (var unitLibrary in unitLibraries)
        {
            nodeLibrary = nodeLibrary.AddUnitLibrary(unitLibrary, true, true);
        }
        var fakeProjectFilePath = CreateDummyFilePath(".improjv");
        var project = new Project(projectId, fakeProjectFilePath, projectDefinition, nodeLibrary, unitLibraries.ToImmutableArray(), units, projectUnits.ToImmutableDictionary(), projectUnitPaths.ToImmutableDictionary(), projectUnitIdsByPath.ToImmutableDictionary(), ImmutableDictionary<FileSystemPath, UnitFileState>.Empty, ImmutableDictionary<UnitId, CompoundUnitDocumentState>.Empty, null, false, false, false);
        // The hardware set is empty, with no boards or cameras.
        var hardware = new Hardware(EntityCollection<Model.HardwareDevices.Boards.BoardId, Model.HardwareDevices.Boards.Board>.Empty, EntityCollection<Model.HardwareDevices.Cameras.CameraId, Model.HardwareDevices.Cameras.Camera>.Empty);
        // Apart from the caller's platform, timestamps flag, prefix, CMSIS flag and notes, every
        // option here is fixed.
        var codegenConfig = new CodeGenerationConfig.Api(platform, enableTimestampsApi, cPrefix, enableCmsis, false, TfLiteApi.TensorFlowLiteMicro_BrirotraTinyCWrapper, true, notes, new MetaWareOptions(string.Empty, 50, 1000, 256, 128000, false), MlCoretoolsOptions.Default, true);
        var result = await codegenService.GenerateCodeAsync(project, hardware, mainUnit, codegenConfig, outputFilenameWithoutExtension, new FileSystemPath(outputDirectory), null, cancellationToken);
        // Files are saved only after generation has finished, so a failed or cancelled generation
        // writes nothing.
        await codegenService.SaveCodeFilesAsync(new FileSystemPath(outputDirectory), outputFilenameWithoutExtension, result.CodeFiles);
    }

    /// <summary>
    /// Builds the processing graph for the two models. All nodes are always added, and only the
    /// wiring depends on the quantization mode.
    /// </summary>
    private Unit.Compound CreateCompound(Shape inputShape, double inputFrequency, int arenaSize, string tfLiteFile, string inputH5File, List<string> labels, PreprocessorQuantization quantization)
    {
        var compound = Unit.Compound.CreateEmpty(new UnitId(Guid.NewGuid().ToString()), UnitInfo.Empty);
        // Declares the external int8 input with the caller's shape and sample frequency.
        compound = compound.AddApiInputNode("data_in", "Input features", inputShape, ImValueType.Int8, inputFrequency, out var inputNodeId);
        compound = compound.AddApiOutputNode("data_out", "Output features", out var outputNodeId);

        // Q15 selects "q15" and any other mode selects "q31". With None this node is still created
        // but is left unconnected below.
        compound = compound.AddUnitNode(new UnitId("Drarelix.Units.Math.Quantize"), out var quantizeNodeId, (node) =>
        {
            node = node with { };
            node = node with { ParameterValueOverrides = node.ParameterValueOverrides.Add(new ParameterId("output_type"), quantization == PreprocessorQuantization.Q15 ? "q15" : "q31") };
            return node;
        });

        // The preprocessor is a .NET method node for LoadPreprocessor, so its inputs and outputs
        // are declared by hand here.
        compound = compound.AddDotNetNode("Drarelix.Units.KerasModel", "Drarelix.Units.KerasModel.KerasModel", "LoadPreprocessor", out var kerasPreprocessorNodeId, node =>
        {
            node = node with
            {
                Inputs = node.Inputs
                    .Add(new ParameterId("File"), InputParameter.FileReference("File", null, null))
                    .Add(new ParameterId("input"), InputParameter.Tensor("input", null, null))
                    .Add(new ParameterId("Active"), InputParameter.Boolean("Active", null, null, false, null)),
                Outputs = node.Outputs
                    .Add(new ParameterId("output"), OutputParameter.Tensor("output", null, null)),
                
            };
            // Path.GetFullPath resolves a relative .h5 path against the current working directory
            // at build time.
            node = node with { ParameterValueOverrides = node.ParameterValueOverrides.Add(new ParameterId("File"), Path.GetFullPath(inputH5File)).Add(new ParameterId("Active"), true) };
            return node;
        });

        compound = compound.AddUnitNode(new UnitId("Drarelix.Units.Math.Dequantize"), out var dequantizeNodeId);

        compound = compound.AddUnitNode(new UnitId("Drarelix.Units.TensorFlowLite.TfLiteModel"), out var tfLiteModelNodeId, (node) =>
        {
            node = node with { };
            // Sets the arena size and an absolute path to the .tflite file on the model node.
            node = node with { ParameterValueOverrides = node.ParameterValueOverrides.Add(new ParameterId("model_arena_size"), arenaSize).Add(new ParameterId("file_path"), Path.GetFullPath(tfLiteFile)) };
            return node;
        });

        compound = compound.AddUnitNode(new UnitId("Drarelix.Units.Math.Labels"), out var labelsNodeId, (node) =>
        {
            node = node with { };
            // Each label is wrapped in quotes and joined with commas. For example ["cat","dog"]
            // becomes "cat","dog" with its quotes, and an empty list gives an empty string.
            node = node with { ParameterValueOverrides = node.ParameterValueOverrides.Add(new ParameterId("axis_names"), "Labels").Add(new ParameterId("axis_labels"), String.Join(",", labels.Select(x => "\"" + x + "\""))) };
            return node;
        });

        // Without quantization the data flows input, preprocessor, model, labels, output. The
        // quantize and dequantize nodes stay unwired.
        if (quantization == PreprocessorQuantization.None)
        {
            compound = compound
                .AddConnection(inputNodeId, new ParameterId("value"), kerasPreprocessorNodeId, new ParameterId("input"))
                .AddConnection(kerasPreprocessorNodeId, new ParameterId("output"), tfLiteModelNodeId, new ParameterId("input"))
                .AddConnection(tfLiteModelNodeId, new ParameterId("output"), labelsNodeId, new ParameterId("input"))
                .AddConnection(labelsNodeId, new ParameterId("output"), outputNodeId, new ParameterId("value"));
        }
        else
        {
            // With quantization the preprocessor runs between a quantize and a dequantize step
            // before the model.
            compound = compound
                .AddConnection(inputNodeId, new ParameterId("value"), quantizeNodeId, new ParameterId("input"))
                .AddConnection(quantizeNodeId, new ParameterId("output"), kerasPreprocessorNodeId, new ParameterId("input"))
                .AddConnection(kerasPreprocessorNodeId, new ParameterId("output"), dequantizeNodeId, new ParameterId("input"))
                .AddConnection(dequantizeNodeId, new ParameterId("output"), tfLiteModelNodeId, new ParameterId("input"))
                .AddConnection(tfLiteModelNodeId, new ParameterId("output"), labelsNodeId, new ParameterId("input"))
                .AddConnection(labelsNodeId, new ParameterId("output"), outputNodeId, new ParameterId("value"));
        }

        return compound;
    }

    /// <summary>
    /// Combines the temp folder with a new GUID and the extension. Only the path is formed; no file
    /// is created.
    /// </summary>
    private static FileSystemPath CreateDummyFilePath(string extension)
    {
        var path = new FileSystemPath(Path.GetTempPath());
        return path.CombineWith($"{Guid.NewGuid()}{extension}");
    }

    private static FileSystemPath ResolveCodePackagePath(string name)
    {
        // Maps a pack name to <assembly folder>/CodePacks/<name>/Package.impack.
        return new FileSystemPath(Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/CodePacks/" + name + "/Package.impack"));
    }

    private static FileSystemPath ResolveIntrinsicPath(string name)
    {
        // Maps a library name to a DLL beside the assembly. For example, "Drarelix.Units.Math"
        // becomes <assembly folder>/Drarelix.Units.Math.dll.
        return new FileSystemPath(Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/" + name + ".dll"));
    }
}
