using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Brirotra;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Unit;

namespace  Drarelix.Viper.Services.Api;
/// <summary>
/// A project service that provides project operations such as loading and saving.
/// </summary>
public interface IProjectService
{
    /// <summary>
    /// Loads a project file and any units mentioned in the project file.
    /// </summary>
    /// <returns>
    ///   An awaitable task with a <see cref="LoadProjectResult"/> as its result.
    /// </returns>
    Task<LoadProjectResult> LoadProjectAsync( FileSystemPath projectFilePath );
    /// <summary>
    /// Loads a single unit file on its own, without a project file.
    /// </summary>
    Task<LoadUnitResult> LoadUnitAsync( FileSystemPath unitFilePath );
    /// <summary>
    /// Saves a compound unit.
    /// </summary>
    /// <param name="unit">The unit.</param>
    /// <param name="unitFilePath">The file to save to.</param>
    /// <returns>An awaitable task with when the unit is saved as its result.</returns>
    Task<DateTime> SaveCompoundUnitAsync( Compound unit, FileSystemPath unitFilePath );

    /// <summary>
    /// Creates a native unit at the given location, named by unitName, with mainMethodName as its
    /// entry point.
    /// </summary>
    Task<CreateNativeUnitResult> CreateNativeUnitAsync( FileSystemPath location, string unitName, string mainMethodName );
    Task SaveProjectDefinitionAsync( FileSystemPath projectFilePath, ProjectDefinition projectDefinition );
    /// <summary>
    /// Reads only the project definition, without loading the units that LoadProjectAsync also
    /// loads.
    /// </summary>
    Task<ProjectDefinition> LoadProjectDefinitionAsync( FileSystemPath projectFilePath );
    /// <summary>
    /// The parameter is named as a project path, but the H5 model it names is read as a collection
    /// of node templates.
    /// </summary>
    Task<NodeTemplate.Collection> LoadH5FileAsNodesAsync( FileSystemPath projectFilePath );
}
