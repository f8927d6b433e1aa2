/*
 * Base record that gives every board option value a serialized integer option identifier.
 */
using Drarelix.Viper.Core.Domain;
using System.Runtime.Serialization;

namespace Drarelix.Viper.Model.HardwareDevices.Boards
{
    public abstract record OptionValue(
        [property: DataMember]
        int OptionId
    );
}
