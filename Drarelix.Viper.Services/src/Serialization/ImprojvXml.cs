/*
 * Converts a project definition to and from a versioned XML file, with a MiveLia root wrapping a
 * Project element. ParseProjectDefinitionAsync checks the root and its major version, then reads
 * the project id, the included library paths, a CMSIS flag and one Unit element per
 * code-generation entry, each turned into a key/value pair by ParseCodeGenerationDialogState.
 * WriteProjectDefinitionAsync emits the same element names through GetCodeGenerationParamXml, so
 * reader and writer must change together. When reading, missing or unrecognised unit settings fall
 * back to CodeGenerationParams.Default, while writing throws on enum values it has no name for.
 */
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Serialization.Helpers;
using System.Collections.Immutable;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using LoadOptions = System.Xml.Linq.LoadOptions;
using SaveOptions = System.Xml.Linq.SaveOptions;

namespace Drarelix.Viper.Services.Serialization;

public static class ImprojvXml
{
    /// <summary>
    /// Written into every saved file. On load only its Major part is compared, so files with any
    /// minor, build or revision number under major 2 or higher are accepted.
    /// </summary>
    private static readonly Version FileFormatVersion = new Version(2, 0, 0, 0);

    /// <summary>
    /// Loads the whole stream as XML and validates the header before building the
    /// ProjectDefinition. Structural problems raise FormatException, while an unparsable version
    /// string raises XmlException.
    /// </summary>
    public static async Task<ProjectDefinition> ParseProjectDefinitionAsync(Stream stream,
        IEnumerable<string> builtInLibraryNames)
    {
        var doc = await XDocument.LoadAsync(stream, LoadOptions.None, CancellationToken.None);
        // The XPath is relative to the document, so this matches only a top-level MiveLia element;
        // a differently named root yields null and the load fails.
        var root = doc.XPathSelectElement("MiveLia");

        if (root == null)
        {
            throw new FormatException("'MiveLia' element missing");
        }

        var version = root.Attribute("version")?.Value;

        if (version == null)
        {
            throw new FormatException("File format 'version' attribute missing");
        }

        // Version.TryParse needs at least major and minor parts, so "2" fails here while "2.0"
        // passes.
        if (!Version.TryParse(version, out var parsedVersion))
        {
            throw new XmlException("Unable to parse 'version' attribute");
        }

        if (parsedVersion.Major < FileFormatVersion.Major)
        {
            throw new FormatException(
                $"File format version must be greater than or equal to {FileFormatVersion.Major}.x.x.x");
        }

        var project = root.XPathSelectElement("Project");

        if (project == null)
        {
            throw new FormatException("'Project' element missing");
        }

        // A missing id attribute gives the project a fresh random Guid, so the id differs on each
        // load until the file is saved again.
        var id = project.Attribute("id")?.Value.ParseGuid() ?? Guid.NewGuid();
        // Each IncludePackage text becomes a path in document order; an absent Resources element
        // simply gives an empty array.
        var libraryPaths = project.XPathSelectElements("Resources/IncludePackage")
            .Select(e => new FileSystemPath(e.Value)).ToImmutableArray();
        // Missing Options/UseCMSIS defaults to true rather than false.
        var useCmsis = project.XPathSelectElement("Options/UseCMSIS")?.Value.ParseBoolean() ?? true;

        // Each Unit becomes one dictionary entry keyed by its id; ImmutableDictionary rejects a
        // repeated key that maps to a different value.
        var state = project.XPathSelectElements("CodeGenerationParams/Unit")
            .Select(ParseCodeGenerationDialogState).ToImmutableDictionary();

        // The built-in library names come from the caller and are never read from or written to
        // the file.
        var result = new ProjectDefinition(new ProjectId(id), useCmsis, libraryPaths,
            builtInLibraryNames.ToImmutableArray(), state);

        return result;
    }

    /// <summary>
    /// Writes the same layout the parser reads: the version attribute, the project id,
    /// Options/UseCMSIS, Resources/IncludePackage paths and one Unit element per code-generation
    /// entry.
    /// </summary>
    public static async Task WriteProjectDefinitionAsync(Stream stream, ProjectDefinition project)
    {
        var libraryPathResources = new XElement("Resources");
        var options = new XElement("Options");
        var codeGenerationParams = new XElement(nameof(CodeGenerationParams));

        // The container elements are placed in the tree empty and filled afterwards; because they
        // have no parent yet they are attached rather than copied, so later Add calls appear in
        // the saved document.
        var xDocument = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"),
            new XElement("MiveLia",
                new XAttribute("version", FileFormatVersion.ToString()),
                new XElement("Project",
                    new XAttribute("id", project.Id.Id),
                    libraryPathResources,
                    options,
                    codeGenerationParams)));

        options.Add(new XElement("UseCMSIS", project.UseCmsis));

        foreach (var path in project.CustomLibraryPaths)
        {
            libraryPathResources.Add(new XElement("IncludePackage", path.Path));
        }

        // Entries are emitted in the dictionary's enumeration order; the parser does not depend on
        // Unit order.
        foreach (var (unitId, state) in project.CodeGenerationParams)
        {
            codeGenerationParams.Add(GetCodeGenerationParamXml(unitId, state));
        }

        // SaveOptions.None produces indented output after the UTF-8 declaration.
        await xDocument.SaveAsync(stream, SaveOptions.None, CancellationToken.None);
    }

    /// <summary>
    /// Builds one Unit element with its settings and two option subtrees, MetaWareOptions and
    /// MlCoreToolsOptions, mirroring the names ParseCodeGenerationDialogState looks up.
    /// </summary>
    private static XElement GetCodeGenerationParamXml(UnitId id, CodeGenerationParams state)
    {
        var unit = new XElement("Unit", new XAttribute("id", id.Id));

        // Input and Output are omitted when unset; on read an absent element maps back to the
        // default node id.
        if (state.InputNodeId.HasValue)
        {
            unit.Add(new XElement("Input", state.InputNodeId.Value.Id));
        }

        if (state.OutputNodeId.HasValue)
        {
            unit.Add(new XElement("Output", state.OutputNodeId.Value.Id));
        }

        // Scalar values are stored as their default text form; booleans become "true" or "false".
        unit.Add(new XElement("Platform", state.TargetPlatform));
        unit.Add(new XElement("OutputFileName", state.OutputFileName));
        unit.Add(new XElement("OutputDirectory", state.RelativeOutputDirectory));
        unit.Add(new XElement("CPrefix", state.CPrefix));
        unit.Add(new XElement("TimestampTracking", state.EnableTimestampTracking));
        unit.Add(new XElement("UseCmsis", state.UseCmsis));
        unit.Add(new XElement("TensorFlowLiteMicroApi", state.TfLiteApi));

        var metaWareOptions = new XElement(nameof(CodeGenerationParams.MetaWareOptions));
        metaWareOptions.Add(new XElement(nameof(MetaWareOptions.VBufferSize),
            state.MetaWareOptions.VBufferSize));
        metaWareOptions.Add(new XElement(nameof(MetaWareOptions.BatchSize), state.MetaWareOptions.BatchSize));
        metaWareOptions.Add(new XElement(nameof(MetaWareOptions.SampleCount), state.MetaWareOptions.SampleCount));
        metaWareOptions.Add(new XElement(nameof(MetaWareOptions.Clusters), state.MetaWareOptions.Clusters));
        metaWareOptions.Add(new XElement(nameof(MetaWareOptions.ReGenerateData),
            state.MetaWareOptions.ReGenerateData));
        unit.Add(metaWareOptions);

        // The literal "MlCoreToolsOptions" differs in casing from the MlCoretoolsOptions type
        // name, and the parser uses the same literal, so both must stay identical.
        var mlCoretoolsOptions = new XElement("MlCoreToolsOptions");

        mlCoretoolsOptions.Add(new XElement(nameof(MlCoretoolsOptions.RecursionLimit),
            state.MlCoretoolsOptions.RecursionLimit));
        mlCoretoolsOptions.Add(new XElement(nameof(MlCoretoolsOptions.MaxBlockDependency),
            state.MlCoretoolsOptions.MaxBlockDependency));
        mlCoretoolsOptions.Add(new XElement(nameof(MlCoretoolsOptions.Sparsity), state.MlCoretoolsOptions.Sparsity));
        // Each enum is written as its member name. Any value not listed in a switch throws
        // ArgumentOutOfRangeException, so adding an enum member requires a new arm here and a
        // matching arm in the parser.
        mlCoretoolsOptions.Add(new XElement(nameof(MlCoretoolsOptions.EthosUMemoryMode),
            state.MlCoretoolsOptions.EthosUMemoryMode switch
            {
                EthosUMemoryMode.SharedSram => nameof(EthosUMemoryMode.SharedSram),
                EthosUMemoryMode.SramOnly => nameof(EthosUMemoryMode.SramOnly),
                _ => throw new ArgumentOutOfRangeException(nameof(state))
            }));
        mlCoretoolsOptions.Add(new XElement(nameof(MlCoretoolsOptions.EthosUOptimize),
            state.MlCoretoolsOptions.EthosUOptimize switch
            {
                EthosUOptimize.Size => nameof(EthosUOptimize.Size),
                EthosUOptimize.Performance => nameof(EthosUOptimize.Performance),
                _ => throw new ArgumentOutOfRangeException(nameof(state))
            }));
        mlCoretoolsOptions.Add(new XElement(nameof(MlCoretoolsOptions.EthosUSystemConfig),
            state.MlCoretoolsOptions.EthosUSystemConfig switch
            {
                EthosUSystemConfig.Pse84M55U55400MHz => nameof(EthosUSystemConfig.Pse84M55U55400MHz),
                _ => throw new ArgumentOutOfRangeException(nameof(state))
            }));
        mlCoretoolsOptions.Add(new XElement(nameof(MlCoretoolsOptions.EthosUTensorAllocator),
            state.MlCoretoolsOptions.EthosUTensorAllocator switch
            {
                EthosUTensorAllocator.Linear => nameof(EthosUTensorAllocator.Linear),
                EthosUTensorAllocator.Greedy => nameof(EthosUTensorAllocator.Greedy),
                EthosUTensorAllocator.HillClimb => nameof(EthosUTensorAllocator.HillClimb),
                _ => throw new ArgumentOutOfRangeException(nameof(state))
            }));
        unit.Add(mlCoretoolsOptions);

        return unit;
    }

    /// <summary>
    /// Reads one Unit element into a (UnitId, CodeGenerationParams) pair. Only the id attribute is
    /// mandatory; every other child is optional and falls back to the matching value in
    /// CodeGenerationParams.Default.
    /// </summary>
    private static KeyValuePair<UnitId, CodeGenerationParams> ParseCodeGenerationDialogState(XElement element)
    {
        var idString = element.Attribute("id")?.Value;
        // A Unit without an id attribute is a hard error, since the id becomes the dictionary key.
        if (idString == null)
        {
            throw new FormatException($"Attribute unit is required for element {element.Name.LocalName}");
        }
        // These lookups stay null when an element is absent, which the constructor call below
        // replaces with defaults.
        var inputNode = element.Element("Input")?.Value;
        var outputNode = element.Element("Output")?.Value;
        var platform = element.Element("Platform")?.Value.ParseEnum<CodeGenerationTargetPlatform>();
        var outputFilename = element.Element(nameof(CodeGenerationParams.OutputFileName))?.Value;
        var outputDirectory = element.Element("OutputDirectory")?.Value;
        var cPrefix = element.Element(nameof(CodeGenerationParams.CPrefix))?.Value;
        var timestampTracking = element.Element("TimestampTracking")?.Value
            .ParseBoolean();
        var useCmsis = element.Element(nameof(CodeGenerationParams.UseCmsis))?.Value.ParseBoolean();
        var tfLiteApi = element.Element("TensorFlowLiteMicroApi")?.Value.ParseEnum<TfLiteApi>();

        // Default options, typically to use in case the file we're reading isn't very recent
        var fallback = CodeGenerationParams.Default;

        // For example, a MetaWareOptions element holding only BatchSize 8 gives BatchSize 8, with
        // the other four values taken from the default.
        var metaWareOptions = element.Element(nameof(CodeGenerationParams.MetaWareOptions));

        var batchSize =
            metaWareOptions?.Element(nameof(MetaWareOptions.BatchSize))?.Value.ParseInteger()
            ;
        var sampleCount = metaWareOptions?.Element(nameof(MetaWareOptions.SampleCount))?.Value.ParseInteger()
            ;
        var vBufferSize =
            metaWareOptions?.Element(nameof(MetaWareOptions.VBufferSize))?.Value.ParseInteger();
        var clusters =
            metaWareOptions?.Element(nameof(MetaWareOptions.Clusters))?.Value.ParseInteger()
            ;
        var reGenerateData = metaWareOptions?.Element(nameof(MetaWareOptions.ReGenerateData))?.Value.ParseBoolean();

        // The with expression starts from the default record, so any MetaWareOptions member not
        // listed here also keeps its default.
        var parsedMetaWareOptions = fallback.MetaWareOptions with
        {
            BatchSize = batchSize ?? fallback.MetaWareOptions.BatchSize,
            VBufferSize = vBufferSize ?? fallback.MetaWareOptions.VBufferSize,
            SampleCount = sampleCount ?? fallback.MetaWareOptions.SampleCount,
            Clusters = clusters ?? fallback.MetaWareOptions.Clusters,
            ReGenerateData = reGenerateData ?? fallback.MetaWareOptions.ReGenerateData
        };

        // An absent element leaves this null, and every ?. below then yields null and falls
        // through to the fallback.
        var mlCoreToolsOptions = element.Element("MlCoreToolsOptions");

        var maxBlockDependency =
            mlCoreToolsOptions?.Element(nameof(MlCoretoolsOptions.MaxBlockDependency))
                ?.Value.ParseInteger() ?? fallback.MlCoretoolsOptions.MaxBlockDependency;
        var recursionLimit =
            mlCoreToolsOptions?.Element(nameof(MlCoretoolsOptions.RecursionLimit))?.Value.ParseInteger()
            ?? fallback.MlCoretoolsOptions.RecursionLimit;
        var sparsity =
            mlCoreToolsOptions?.Element(nameof(MlCoretoolsOptions.Sparsity))?.Value
                .ParseBoolean() ?? fallback.MlCoretoolsOptions.Sparsity;
        // Unlike the writer, these switches never throw: an unknown name, or a missing element
        // with null Value, matches the discard arm and takes the default mode.
        var ethosUMemoryMode = mlCoreToolsOptions?.Element(nameof(MlCoretoolsOptions.EthosUMemoryMode))
            ?.Value switch
        {
            nameof(EthosUMemoryMode.SharedSram) => EthosUMemoryMode.SharedSram,
            nameof(EthosUMemoryMode.SramOnly) => EthosUMemoryMode.SramOnly,
            _ => fallback.MlCoretoolsOptions.EthosUMemoryMode
        };
        var ethosUOptimize = mlCoreToolsOptions?.Element(nameof(MlCoretoolsOptions.EthosUOptimize))
            ?.Value switch
        {
            nameof(EthosUOptimize.Size) => EthosUOptimize.Size,
            nameof(EthosUOptimize.Performance) => EthosUOptimize.Performance,
            _ => fallback.MlCoretoolsOptions.EthosUOptimize
        };
        // Only one system configuration is recognised; any other text silently becomes the default
        // configuration.
        var ethosUSystemConfig = mlCoreToolsOptions?.Element(nameof(MlCoretoolsOptions.EthosUSystemConfig))
            ?.Value switch
        {
            nameof(EthosUSystemConfig.Pse84M55U55400MHz) => EthosUSystemConfig.Pse84M55U55400MHz,
            _ => fallback.MlCoretoolsOptions.EthosUSystemConfig
        };

        var ethosUTensorAllocator = mlCoreToolsOptions?.Element(nameof(MlCoretoolsOptions.EthosUTensorAllocator))
            ?.Value switch
        {
            nameof(EthosUTensorAllocator.Linear) => EthosUTensorAllocator.Linear,
            nameof(EthosUTensorAllocator.Greedy) => EthosUTensorAllocator.Greedy,
            nameof(EthosUTensorAllocator.HillClimb) => EthosUTensorAllocator.HillClimb,
            _ => fallback.MlCoretoolsOptions.EthosUTensorAllocator
        };

        // All seven parsed values already carry their fallbacks, so this with only overrides
        // members that were read.
        var parsedMlCoretoolsOptions = fallback.MlCoretoolsOptions with
        {
            MaxBlockDependency = maxBlockDependency,
            RecursionLimit = recursionLimit,
            Sparsity = sparsity,
            EthosUMemoryMode = ethosUMemoryMode,
            EthosUOptimize = ethosUOptimize,
            EthosUSystemConfig = ethosUSystemConfig,
            EthosUTensorAllocator = ethosUTensorAllocator
        };

        // Arguments are positional, so their order must match the CodeGenerationParams
        // constructor; a present but empty Input or Output element still creates a NodeId from the
        // empty text.
        var codeGenState = new CodeGenerationParams(inputNode == null ? fallback.InputNodeId : new NodeId(inputNode),
            outputNode == null ? fallback.OutputNodeId : new NodeId(outputNode),
            platform ?? fallback.TargetPlatform, outputFilename ?? fallback.OutputFileName,
            outputDirectory ?? fallback.RelativeOutputDirectory, cPrefix ?? fallback.CPrefix,
            timestampTracking ?? fallback.EnableTimestampTracking, useCmsis ?? fallback.UseCmsis, tfLiteApi ?? fallback.TfLiteApi,
            parsedMetaWareOptions, parsedMlCoretoolsOptions);

        // The id string is wrapped as is, without trimming or validation.
        return new KeyValuePair<UnitId, CodeGenerationParams>(new UnitId(idString), codeGenState);
    }
}
