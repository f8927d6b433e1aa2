/*
 * Turns a compound unit into code files in memory. It links the unit against the project and
 * hardware, checks for errors, compiles it to C, and writes the C, H and optional dot text into
 * CodeFile records. An Api config gives a C and an H file with its prefix, notes and target
 * platform. Any other config gives one C file with a main function, carrying the IPC settings of a
 * runner or preprocessing config. The result also lists the code packages used and the execution
 * context; SaveCodeFilesAsync writes the files to disk separately.
 */
using Brirotra;
using Drarelix.Viper.CodeGen;
using Drarelix.Viper.CodeGen.Dot;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using Drarelix.Viper.Services.Build;
using Drarelix.Viper.Services.Serialization;
using Drarelix.Viper.Utils;
using System.Collections.Immutable;

namespace Drarelix.Viper.Services.Shell;

/// <summary>
/// Links a compound unit, compiles it with 067's compiler and writes the C code: a C and an H file
/// for the API, or one C file with a main function for a runner.
/// </summary>
public class CodeGenerationService : ICodeGenerationService
{
    private readonly IFileSystem _fileSystem;
    private readonly IBoardService? _boardService;
    private readonly Func<string, FileSystemPath> _resolveBuiltInPackagePath;

    public CodeGenerationService(IFileSystem fileSystem, IBoardService? boardService, Func<string, FileSystemPath> resolveBuiltInPackagePath)
    {
        _fileSystem = fileSystem;
        _boardService = boardService;
        _resolveBuiltInPackagePath = resolveBuiltInPackagePath;
    }

    public Task<CodeGenerationResult> GenerateCodeAsync(Project project, Hardware hardware, Unit.Compound unit, CodeGenerationConfig config, string outputFileName, FileSystemPath? outputDirectory, MessageDelegate onMessage, CancellationToken cancellationToken)
    {
        // All linking and compiling runs on the thread pool. The token stops the work only before
        // it starts and at the check after linking.
        return Task.Run(async () =>
        {
            var api = config as CodeGenerationConfig.Api;
            // An Api config takes its CMSIS setting from itself; any other config takes it from
            // the project definition.
            var options = new LinkerOptions
            {
                EnableEnqueueDequeueApi = false,
                // A runner is a program: it gets a main function that runs the graph.
                GenerateMainFunction = api is null,
                EnableTimestampTracking = api?.EnableTimestampTracking ?? false,
                TargetPlatform = api?.TargetPlatform,
                IpcConfig = config switch
                {
                    CodeGenerationConfig.Runner runner => runner.IpcConfig,
                    CodeGenerationConfig.PreProcessing preProcessing => preProcessing.IpcConfig,
                    _ => null
                },
                Globals = new Dictionary<string, object> { { "global_use_cmsis", api?.UseCmsis ?? project.ProjectDefinition.UseCmsis } }
            };
            var graph = LinkedGraph.DoLink(new UnitResolver(project, hardware), _boardService, unit, options);
            // Errors throw before any warning is reported; warnings go to onMessage prefixed with
            // the node id.
            graph.ThrowIfError();
            foreach (var (node, warning) in graph.Root.Warnings)
            {
                onMessage?.Invoke($"Node {node.Id.Id}: {warning}", false);
            }
            cancellationToken.ThrowIfCancellationRequested();

            if (options.GenerateMainFunction)
            {
                // Main passes NULL for the API buffers that nothing binds in a runner.
                graph.AdditionalIncludes.Add(new CIncludeFragment("stddef.h", true));
            }
            var objectFile = graph.Compile(Language.C);
            var fragments = new FragmentResolver(_fileSystem, project);
            // A blank output file name falls back to the unit's id.
            var name = string.IsNullOrWhiteSpace(outputFileName) ? unit.Id.Id : outputFileName;
            var cOptions = CreateCOptions(api);
            var codeFiles = ImmutableList.CreateBuilder<CodeFile>();
            var cCode = new StringWriter();
            // A runner is one C file: it includes no header of its own, so its header's types
            // (q7_t to q63_t) and declarations are written at its top.
            if (api is null)
            {
                objectFile.WriteHFile(fragments, cCode, null, cOptions);
            }
            // An Api C file is given its own name, e.g. "model.c" for the name "model"; a runner's
            // gets null.
            objectFile.WriteCFile(fragments, cCode, api is null ? null : name + ".c", cOptions);
            codeFiles.Add(new CodeFile.CFile(cCode.ToString(), name + ".c"));
            if (api is not null)
            {
                var hCode = new StringWriter();
                objectFile.WriteHFile(fragments, hCode, name + ".h", cOptions);
                codeFiles.Add(new CodeFile.HFile(hCode.ToString(), name + ".h"));
            }
            if (config.GenerateDot)
            {
                var dot = new StringWriter();
                using (var writer = new DotWriter(dot, objectFile))
                {
                    writer.WriteDotFile();
                }
                // The dot file is named after the C file, e.g. model.c.dot.
                codeFiles.Add(new CodeFile.DotFile(dot.ToString(), name + ".c.dot"));
            }

            var packages = ImmutableList.CreateBuilder<CodePackage>();
            // Each package the compiled code uses is loaded from the built-in package folder that
            // the resolver gives for its name.
            foreach (var packageName in CodePackageHelper.FindUsedPackages(objectFile, fragments))
            {
                packages.Add(await ImpackXml.LoadSingle(_resolveBuiltInPackagePath(packageName).Path));
            }

            // A project path without a parent gives an empty path as the project folder.
            var executionContext = new GraphExecutionContext(project.Id, project.FilePath.ParentPath ?? new FileSystemPath(""), unit.Id,
                graph.Interops.ToImmutableList(), graph.Labels.ToImmutableHashSet(), graph.HasRecordingNodes);
            return new CodeGenerationResult(codeFiles.ToImmutable(), packages.ToImmutable(), executionContext);
        }, cancellationToken);
    }

    public async Task<IImmutableList<FileSystemPath>> SaveCodeFilesAsync(FileSystemPath outputDirectory, string outputFileName, IEnumerable<CodeFile> codeFiles)
    {
        // The directory is created if missing; each file is written and its path returned, in the
        // order given.
        _fileSystem.EnsureDirectoryExists(outputDirectory);
        var written = ImmutableList.CreateBuilder<FileSystemPath>();
        foreach (var codeFile in codeFiles)
        {
            // C, H and dot files take their names from outputFileName alone, so a name stored in
            // the record is not used. A .cc file keeps its own name when one is set, a misc file
            // always does, and any other kind throws.
            var (code, fileName) = codeFile switch
            {
                CodeFile.CFile f => (f.Code, outputFileName + ".c"),
                CodeFile.HFile f => (f.Code, outputFileName + ".h"),
                CodeFile.DotFile f => (f.Code, outputFileName + ".c.dot"),
                CodeFile.CCFile f => (f.Code, f.Name ?? outputFileName + ".cc"),
                CodeFile.MiscFile f => (f.Code, f.Name),
                _ => throw new NotSupportedException(codeFile.GetType().Name)
            };
            var path = outputDirectory.CombineWith(fileName);
            await using (var writer = new StreamWriter(_fileSystem.AccessFile(path).OpenForWrite(true)))
            {
                await writer.WriteAsync(code);
            }
            written.Add(path);
        }
        return written.ToImmutable();
    }

    /// <summary>The C prefix and notes of the API configuration; a runner keeps the defaults.</summary>
    private static CodeGen.C.COptions CreateCOptions(CodeGenerationConfig.Api? api)
    {
        // An empty prefix or null notes leave the COptions defaults in place.
        var options = new CodeGen.C.COptions();
        if (!string.IsNullOrEmpty(api?.CPrefix))
        {
            options.ExternalPrefix = api.CPrefix;
        }
        if (api?.Notes is not null)
        {
            options.Notes = api.Notes;
        }
        return options;
    }
}
