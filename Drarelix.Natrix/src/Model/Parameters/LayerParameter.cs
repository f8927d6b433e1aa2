/*
 * Carries nothing beyond the base fields and its JSON binding name; its default value is null.
 */
namespace Drarelix.Natrix.Model.Parameters
{
    public class LayerParameter
        : UnitParameter
    {
        public LayerParameter(string name, string displayName, string description, int sortOrder, Unit owner, string jsonBinding)
            : base( name, displayName, description, sortOrder, owner)
        {
            JsonBinding = jsonBinding;
        }

        public override object GetDefaultValue()
        {
            return null;
        }
    }
}
