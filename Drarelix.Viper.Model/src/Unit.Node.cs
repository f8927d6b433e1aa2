/*
 * Checks whether a unit declares a given parameter id, treating a fixed set of legacy ids as
 * always present.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Object.Functions;
using Unit = Drarelix.Viper.Model.Unit;

namespace Drarelix.Viper.Model;

public abstract partial record Unit
{
    /// <summary>
    /// Any id listed here makes ParameterExists return true for every unit kind.
    /// </summary>
    public static IImmutableList<ParameterId> IgnoreLegacyArguments = [
        new ParameterId("output"), new ParameterId("time_input"), new ParameterId("time_output")
    ];

    public bool ParameterExists(ParameterId parameterId)
    {
        if (IgnoreLegacyArguments.Contains(parameterId))
            return true;

        // Compounds look the id up as a key among their nodes' input parameters only. Functions
        // compare just the name against Parameters. Any other kind returns false.
        return this switch
        {
            Compound compound => compound.Nodes.InputParameters.Entities.ContainsKey(parameterId),
            Function viperFunction => viperFunction.Parameters.Any(p => p.Info.Name == parameterId.Name),
            _ => false
        };
    }
}
