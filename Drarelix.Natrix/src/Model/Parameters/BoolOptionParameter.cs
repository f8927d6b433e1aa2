/*
 * A boolean option of a unit, holding its default and the binding name stored in the base
 * JsonBinding.
 */
namespace Drarelix.Natrix.Model.Parameters
{
    public class BoolOptionParameter
        : UnitParameter
    {
        public bool DefaultValue { get; }

        public BoolOptionParameter(string name, string displayName, string description, int sortOrder, Unit owner, bool defaultValue, string jsonBinding)
            : base(name, displayName, description, sortOrder, owner)
        {
            DefaultValue = defaultValue;
            JsonBinding = jsonBinding;
        }

        public override string ToString()
        {
            // Renders as the name, then " = // ", then the description.
            return Name + " = // " + Description;
        }

        public override object GetDefaultValue()
        {
            return DefaultValue;
        }

    }
}
