/*
 * Answers unit, device and file-path lookups for a build from one project and hardware
 * description, copying the project's units into immutable dictionaries at construction. Units held
 * in open document states replace the project's stored units, and project units in turn replace
 * library units with the same id, so later lookups see those versions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Model.HardwareDevices.Boards;

using Unit = Drarelix.Viper.Model.Unit;

namespace Drarelix.Viper.Services.Build;

public class UnitResolver : IUnitResolver
{
    public UnitResolver(Project project, Hardware hardware)
    {
        this.Project = project;
        this.Hardware = hardware;

        // SetItems overwrites existing keys, so a document state's unit wins over the stored
        // project unit with the same id.
        _projectUnits = project.ProjectUnits.SetItems(project.UnitDocumentStates.ToDictionary(kvp => kvp.Key, kvp => (Unit)kvp.Value.Unit));
        _unitsById = project.LibraryUnits.SetItems(_projectUnits);
        // Only units with a Keras name are indexed; ToImmutableDictionary throws if two of them
        // share the same name.
        _unitsByKerasName = _unitsById.Values.Where(u => u.Info.KerasName is not null).ToImmutableDictionary(u => u.Info.KerasName!, u => u);
        _projectUnitPathsById = ImmutableDictionary<UnitId, string>.Empty.SetItems(project.ProjectUnitPaths.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Path));
    }

    public Project Project { get; }
    public Hardware Hardware { get; }

    public bool TryGetDevice(BoardId boardId, DeviceId deviceId, [MaybeNullWhen(false)] out Device device)
    {
        device = this.Hardware.FindDevice(boardId, deviceId);
        return device is not null;
    }

    public bool TryGetDevice(string boardName, DeviceId deviceId, [MaybeNullWhen(false)] out Device device)
    {
        device = this.Hardware.FindDevice(boardName, deviceId);
        return device is not null;
    }

    public string ProjectDirectory => Project.FilePath.ParentPath!.Value.Path;

    private readonly IImmutableDictionary<UnitId, Unit> _projectUnits;
    public IEnumerable<T> GetProjectUnits<T>() where T : Unit => _projectUnits.Values.OfType<T>();

    private readonly IImmutableDictionary<UnitId, Unit> _unitsById;
    public T GetUnit<T>(UnitId id) where T : Unit
    {
        return this.TryGetUnit<T>(id) ?? throw new Exception($"Unit {id.Id} not found");
    }
    
    /// <summary>
    /// Returns null both when no unit has the id and when the unit is not a T, so callers cannot
    /// tell the two apart; GetUnit turns either case into an exception.
    /// </summary>
    public T? TryGetUnit<T>(UnitId id) where T : Unit
    {
        if (!_unitsById.TryGetValue(id, out var res))
        {
            return default;
        }
        return res as T;
    }

    private readonly IImmutableDictionary<string, Unit> _unitsByKerasName;
    /// <summary>
    /// Follows the same rule as TryGetUnit: an unknown name or a unit of another type gives null.
    /// </summary>
    public T? GetUnitFromKerasName<T>(string kerasName) where T : Unit
    {
        if (!_unitsByKerasName.TryGetValue(kerasName, out var res))
        {
            return default;
        }

        return res as T;
    }

    private readonly IImmutableDictionary<UnitId, string> _projectUnitPathsById;
    public bool TryGetUnitFilePath(UnitId id, [MaybeNullWhen(false)] out string path) => _projectUnitPathsById.TryGetValue(id, out path);
}
