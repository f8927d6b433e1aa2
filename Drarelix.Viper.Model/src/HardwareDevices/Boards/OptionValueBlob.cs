/*
 * Carries a board option's raw bytes with its option identifier, and compares and hashes by byte
 * contents rather than by array identity.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Drarelix.Viper.Model.HardwareDevices.Boards
{
    [DataContract(IsReference = false)]
    public sealed record OptionValueBlob(
        int OptionId,
        [property: DataMember]
        byte[] Value
    ) : OptionValue(OptionId)
    {
        public bool Equals(OptionValueBlob other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Compares element by element, so two distinct arrays holding the same bytes count as
            // equal; by default a record compares the array by reference.
            return OptionId == other.OptionId
                && StructuralComparisons.StructuralEqualityComparer.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            // Hashes the array contents so that values equal under Equals also get equal hash
            // codes.
            return HashCode.Combine(OptionId, StructuralComparisons.StructuralEqualityComparer.GetHashCode(Value));
        }
    }
}
