/*
 * A parameter whose only data is an unevaluated size expression; it has no JSON binding and no
 * default value.
 */
namespace Drarelix.Natrix.Model.Parameters
{
   public class HandleParameter :  UnitParameter
    {

        public string SizeExpression { get; }

        public HandleParameter(string name, string displayName, string description, int sortOrder, Unit owner, string sizeExpression)
            : base(name, displayName, description, sortOrder, owner)
        {
            SizeExpression = sizeExpression;
        }

 
        public override object GetDefaultValue()
        {
            return null;
        }

    }
}
