/*
 * Stores an expression string as given, shown by ToString as "Name = Expression"; it has no
 * default value and leaves JsonBinding unset.
 */
namespace Drarelix.Natrix.Model.Parameters
{
    public class LazyParameter
        : UnitParameter
    {
        public string Expression { get; }

        public LazyParameter(string name, string displayName, string description, int sortOrder, Unit owner, string expression)
            : base( name, displayName, description, sortOrder, owner)
        {
            Expression = expression;
        }

        public override string ToString()
        {
            return Name + " = " + Expression;
        }

        public override object GetDefaultValue()
        {
            return null;
        }

    }
}
