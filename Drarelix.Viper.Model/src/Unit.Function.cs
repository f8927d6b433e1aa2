/*
 * Defines the function kind of unit. It carries optional interop data, a parameter list, keyed
 * input and output parameter collections, and six separate functions: init, soft reset,
 * destructor, body, new domain and status. Each function is fully qualified because, inside this
 * nested record, the bare name Function would refer to the record itself.
 */
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Object.Functions;
using System.Collections.Immutable;

namespace Drarelix.Viper.Model;

public partial record Unit
{
    /// <summary>
    /// ParameterExists matches against Parameters by name. GetInputParameters and
    /// GetOutputParameters return the InputParameters and OutputParameters collections.
    /// </summary>
    public sealed record Function(UnitId Id,
                                  UnitInfo Info,
                                  FunctionUnitInterop? Interop,
                                  IImmutableList<FunctionUnitParameter> Parameters,
                                  EntityCollection<ParameterId, InputParameter> InputParameters,
                                  EntityCollection<ParameterId, OutputParameter> OutputParameters,
                                  Drarelix.Viper.Object.Functions.Function Init,
                                  Drarelix.Viper.Object.Functions.Function SoftReset,
                                  Drarelix.Viper.Object.Functions.Function Destructor,
                                  Drarelix.Viper.Object.Functions.Function Body,
                                  Drarelix.Viper.Object.Functions.Function NewDomain,
                                  Drarelix.Viper.Object.Functions.Function Status) : Unit(Id, UnitType.Function, Info)
    {
        /// <summary>
        /// Unlike Compound's summary, only the id and kind are shown, with no counts.
        /// </summary>
        public override string ToString()
        {
            return $"[{Id}] Function";
        }
    }
}
