/*
 * A shape-valued option whose GetDefaultValue returns the Shape stored in DefaultValue at
 * construction; the type is written fully qualified.
 */
using System;

namespace Drarelix.Natrix.Model.Parameters
{
    public class ShapeOptionParameter : UnitParameter
    {
        public Drarelix.Natrix.Object.Shape DefaultValue { get; }

        public ShapeOptionParameter(string name, string displayName, string description, int sortOrder, Unit owner, Drarelix.Natrix.Object.Shape defaultValue, string jsonBinding)
            : base( name, displayName, description, sortOrder, owner)
        {
            DefaultValue = defaultValue;
            JsonBinding = jsonBinding;
        }

        public override object GetDefaultValue()
        {
            return DefaultValue;
        }
    }
}
