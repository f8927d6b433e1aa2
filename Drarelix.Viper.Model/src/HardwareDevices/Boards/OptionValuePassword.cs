/*
 * Carries a board option's password as a serialized string, paired with its option identifier.
 */
using System.Runtime.Serialization;

namespace Drarelix.Viper.Model.HardwareDevices.Boards
{
    [DataContract(IsReference = false)]
    public sealed record OptionValuePassword(
        int OptionId,
        [property: DataMember]
        string Value
    ) : OptionValue(OptionId)
    {
    }
}
