/*
 * Holds default L1 and L2 strengths for a regularizer option, along with its JSON binding name.
 */
using Drarelix.Natrix.Object;

namespace Drarelix.Natrix.Model.Parameters
{
    public class RegularizerOptionParameter
        : UnitParameter
    {
        public double DefaultL1 { get; }

        public double DefaultL2 { get; }

        public RegularizerOptionParameter(string name, string displayName, string description, int sortOrder, Unit owner, double defaultL1, double defaultL2, string jsonBinding)
            : base(name, displayName, description, sortOrder, owner)
        {
            DefaultL1 = defaultL1;
            DefaultL2 = defaultL2;
            JsonBinding = jsonBinding;
        }

        public override  object GetDefaultValue()
        {
            // A new Regularizer is constructed from the two stored values on every call rather
            // than kept in a field.
            return new Regularizer(DefaultL1, DefaultL2);
        }

    }
}
