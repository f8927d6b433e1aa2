/*
 * Base for the unit kinds. It stores the id, type tag and info, and hands out a unit's input and
 * output parameter collections according to its kind.
 */
using System;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Object.Functions;
using System.Collections.Immutable;
using Drarelix.Viper.Model.Deprecated;

namespace Drarelix.Viper.Model;

public abstract partial record Unit
{
    /// <summary>
    /// Private, so only nested records such as Compound and Function can derive, each passing its
    /// own fixed type.
    /// </summary>
    private Unit(UnitId id, UnitType type, UnitInfo info)
    {
        Id = id;
        Type = type;
        Info = info;
    }

    public UnitId Id { get; init; }

    public UnitType Type { get; init; }

    public UnitInfo Info { get; init; }

    /// <summary>
    /// Compounds take the collection from their nodes and functions from their own property. Any
    /// other kind throws ArgumentException.
    /// </summary>
    public EntityCollection<ParameterId, InputParameter> GetInputParameters() => this switch
    {
        Compound { Nodes.InputParameters: var inputParameters } => inputParameters,
        Function { InputParameters: var inputParameters } => inputParameters,
        _ => throw new ArgumentException()
    };

    /// <summary>
    /// Mirrors GetInputParameters for output parameters, with the same throw for other kinds.
    /// </summary>
    public EntityCollection<ParameterId, OutputParameter> GetOutputParameters() => this switch
    {
        Compound { Nodes.OutputParameters: var outputParameters } => outputParameters,
        Function { OutputParameters: var outputParameters } => outputParameters,
         _ => throw new ArgumentException()
    };
}
