/*
 * Loads and saves project and unit XML files through the injected file system, creates the folder,
 * unit file and header template for a new native unit, and builds node templates for a Keras .h5
 * model. Loading a project parses its definition with the built-in library list, then scans the
 * project file's folder for units and code fragments and pairs each unit with its file's
 * last-modified time. Keras support reaches the KerasModel assembly by reflection to check whether
 * the file has a preprocessor.
 */
using GalnoZo.Embryo.Entities;
using Brirotra;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Serialization;
using System.Collections.Immutable;
using Drarelix.Viper.Services.Serialization.Helpers;
using System.Reflection;

namespace Drarelix.Viper.Services;

public class ProjectService : IProjectService
{
    IFileSystem fileSystem;

    public ProjectService(IFileSystem fileSystem)
    {
        this.fileSystem = fileSystem;

        // The list is passed to every project definition parse, in both LoadProjectAsync and
        // LoadProjectDefinitionAsync.
        BuiltInLibraryNames = new[]
                            {  "Drarelix.Units.Base"
                             , "Drarelix.Units.Math"
                             , "Drarelix.Units.Io"
                             , "Drarelix.Units.Signal"
                             , "Drarelix.Units.TensorFlow"
                             , "Drarelix.Units.TensorFlowLite"
                             , "Drarelix.Units.KerasModel"
                             , "Drarelix.Units.Metaware"
                             , "MiveLia.Modules.DataTrack.Unit"
                             , "MiveLia.Modules.LabelTrack.Unit"
                             , "MiveLia.Modules.LiveVideoTrack.Unit"
                             , "MiveLia.Modules.BoundingBoxTrack.Unit"
                             };
    }

    public readonly string[] BuiltInLibraryNames;

    public async Task<LoadProjectResult> LoadProjectAsync(FileSystemPath projectFilePath)
    {
        await using Stream projectFileStream = fileSystem.AccessFile(projectFilePath).OpenForRead();

        ProjectDefinition projectDefinition = await ImprojvXml.ParseProjectDefinitionAsync(projectFileStream, BuiltInLibraryNames);

        // The folder scanned is the project file's parent, so units and code files are found
        // beside the project file.
        ViperDirectoryParsingUtil.Result viperDirectoryResult = await ViperDirectoryParsingUtil.ParseDirectoryAsync(fileSystem, projectFilePath.ParentPath.Value, false);

        // Each unit is keyed by its path and paired with its file's modification time, with
        // DateTime.MinValue used when the file system reports none.
        return new LoadProjectResult(projectDefinition
                                   , viperDirectoryResult.Units.ToImmutableDictionary(kvp => kvp.Key, kvp => (kvp.Value, fileSystem.GetLastModifiedTimestamp(kvp.Key) ?? DateTime.MinValue))
                                   , viperDirectoryResult.UnitFileLoadErrors
                                   , viperDirectoryResult.CodeFragments
                                   , viperDirectoryResult.CodeFileLoadErrors);
    }

    public async Task<LoadUnitResult> LoadUnitAsync(FileSystemPath unitFilePath)
    {
        await using Stream unitStream = fileSystem.AccessFile(unitFilePath).OpenForRead();
        Unit unit = await ImunitXml.ParseUnitAsync(unitStream);
        // DateTime.MinValue is returned in place of the timestamp when the file system gives none.
        return new LoadUnitResult(unit, fileSystem.GetLastModifiedTimestamp(unitFilePath) ?? DateTime.MinValue);
    }

    public async Task<DateTime> SaveCompoundUnitAsync(Unit.Compound unit, FileSystemPath unitFilePath)
    {
        await using Stream stream = fileSystem.AccessFile(unitFilePath).OpenForWrite(true);
        await ImunitXml.WriteCompoundUnitAsync(stream, unit);
        return fileSystem.GetLastModifiedTimestamp(unitFilePath) ?? DateTime.MinValue;
    }

    public async Task<CreateNativeUnitResult> CreateNativeUnitAsync(FileSystemPath location, string unitName, string mainMethodName)
    {
        // A new GUID string becomes the unit id on every call.
        UnitId unitId = new(Guid.NewGuid().ToString());
        // The names come from unitName and mainMethodName: the unit file uses PascalCase with
        // .imunit, the header uses snake case forced to lower case with .h, and the main method is
        // lower-cased, so "Run" becomes "run".
        string unitFileName = $"{unitName.ToPascalCase()}.imunit";
        string hFileName = $"{unitName.ToSnakeCase().ToLower()}.h";
        string mainMethod = mainMethodName.ToLower();

        // This one reference, which ties the unit id to the header file name and main method, is
        // written into both the unit file and the header template.
        CodeFragmentRef fragmentRef = new(unitId, new(hFileName), mainMethod);


        //New unit folder
        FileSystemPath unitFolderPath = location.CombineWith(unitName);
        // The folder is named with the raw unitName, not the converted names, and it has to exist
        // before either file is opened for writing.
        fileSystem.EnsureDirectoryExists(unitFolderPath);
        
        //Unit file
        FileSystemPath unitFilePath = unitFolderPath.CombineWith(unitFileName);
        await using Stream unitStream = fileSystem.AccessFile(unitFilePath).OpenForWrite(true);
        // GenerateNativeUnitAsync writes the unit XML and also returns the Unit object that is
        // handed back in the result.
        var unit = (await ImunitXml.GenerateNativeUnitAsync(unitStream, unitId, fragmentRef, mainMethod, unitName));

        
        //New headerfile inside new folder
        FileSystemPath hFilePath = unitFolderPath.CombineWith(hFileName);
        await using Stream headerStream = fileSystem.AccessFile(hFilePath).OpenForWrite(true);
        // The header template is built from the same fragment reference and main method name as
        // the unit file.
        await FragmentParserNew.GenerateTemplateFileAsync(headerStream, fragmentRef, mainMethod);


        // The returned timestamp belongs to the unit file, not the header.
        return new CreateNativeUnitResult(unitFilePath, unit, hFilePath, fileSystem.GetLastModifiedTimestamp(unitFilePath) ?? DateTime.MinValue);
    }
    
    public async Task SaveProjectDefinitionAsync(FileSystemPath projectFilePath, ProjectDefinition projectDefinition)
    {
        await using Stream stream = fileSystem.AccessFile(projectFilePath).OpenForWrite(true);
        await ImprojvXml.WriteProjectDefinitionAsync(stream, projectDefinition);
    }

    public async Task<ProjectDefinition> LoadProjectDefinitionAsync(FileSystemPath projectFilePath)
    {
        await using Stream projectFileStream = fileSystem.AccessFile(projectFilePath).OpenForRead();
        return await ImprojvXml.ParseProjectDefinitionAsync(projectFileStream, BuiltInLibraryNames);
    }

    public Task<NodeTemplate.Collection> LoadH5FileAsNodesAsync(FileSystemPath h5FileSystemPath)
    {
        // The whole build, including the reflection-based preprocessor check, runs on a
        // thread-pool thread.
        return Task.Run(() =>
               {
                   List<NodeTemplate> nodeTemplates = new();
                   List<ConnectionTemplate> connectionTemplates = new();

                   // The model node calls KerasModel.LoadNetwork, and its File input is preset to
                   // the .h5 path through ParameterValueOverrides, leaving the tensor input to be
                   // wired.
                   NodeTemplate.DotNet modelNode = new(DisplayName: h5FileSystemPath.NameWithoutExtension + " model"
                                                     , AssemblyName: "Drarelix.Units.KerasModel"
                                                     , ClassName: "Drarelix.Units.KerasModel.KerasModel"
                                                     , MethodName: "LoadNetwork"
                                                     , UiEvents: null
                                                     , Inputs: EntityCollection<ParameterId, InputParameter>.Empty
                                                                                                                     .Add(new ParameterId("File"), InputParameter.FileReference("File", "File", null))
                                                                                                                     .Add(new ParameterId("input"), InputParameter.Tensor("input", "Input", null))
                                                     , Outputs: EntityCollection<ParameterId, OutputParameter>.Empty
                                                                                                                       .Add(new ParameterId("output"), OutputParameter.Tensor("output", "Output", null))
                                                     , ParameterValueOverrides: EntityCollection<ParameterId, object>.Empty
                                                                                                      .Add(new ParameterId("File"), h5FileSystemPath.Path)
                                                     );

                   nodeTemplates.Add(modelNode);

                   if (HasPreprocessor(h5FileSystemPath.Path))
                   {
                       NodeTemplate.DotNet preprocessingNode = new(DisplayName: h5FileSystemPath.NameWithoutExtension + " preprocessor"
                                                                 , AssemblyName: "Drarelix.Units.KerasModel"
                                                                 , ClassName: "Drarelix.Units.KerasModel.KerasModel"
                                                                 , MethodName: "LoadPreprocessor"
                                                                 , UiEvents: null
                                                                 , Inputs: EntityCollection<ParameterId, InputParameter>.Empty.Add(new ParameterId("File"), InputParameter.FileReference("File", "File", null)).Add(new ParameterId("input"), InputParameter.Tensor("input", "Input", null))
                                                                 , Outputs: EntityCollection<ParameterId, OutputParameter>.Empty.Add(new ParameterId("output"), OutputParameter.Tensor("output", null, null))
                                                                 , ParameterValueOverrides: EntityCollection<ParameterId, object>.Empty
                                                                                                                  .Add(new ParameterId("File"), h5FileSystemPath.Path)
                                                                 );

                       // Inserting at index 0 moves the model node to index 1, which the
                       // connection below depends on: node 0's output feeds node 1's input, so the
                       // preprocessor feeds the model. With no preprocessor, the collection holds
                       // only the model node and no connections.
                       nodeTemplates.Insert(0, preprocessingNode);

                       connectionTemplates.Add(new ConnectionTemplate(0, new ParameterId("output"), 1, new ParameterId("input")));
                   }

                   return new NodeTemplate.Collection(nodeTemplates.ToImmutableArray(), connectionTemplates.ToImmutableArray());
               }
        );
    }

    private static bool HasPreprocessor(string h5FilePath)
    {
        // KerasModel.HasPreprocessor is looked up by name on every call with no caching, and a
        // missing method raises a FormatException.
        MethodInfo? method = Assembly.Load(new AssemblyName("Drarelix.Units.KerasModel"))
                                    .GetType("Drarelix.Units.KerasModel.KerasModel")
                                    .GetMethod("HasPreprocessor");

        if (method is null) throw new FormatException("Unable to resolve static method HasPreprocessor in class Drarelix.Units.KerasModel.KerasModel");

        object? result = method.Invoke(null, new object[] { h5FilePath });
        // Any result that is not a bool, null included, counts as no preprocessor.
        return result is bool b && b;
    }
}
