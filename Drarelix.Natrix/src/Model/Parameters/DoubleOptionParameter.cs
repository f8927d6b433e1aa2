/*
 * Describes a numeric option with a default, lower and upper bounds, a UI hint and an optional
 * list of named choices. The bounds are stored as given; nothing here checks the default against
 * them.
 */
using System.Collections.Generic;

namespace Drarelix.Natrix.Model.Parameters
{
    public class OneOfDoubleItem
    {
        public string Text { get; }

        public double Value { get; }

        public OneOfDoubleItem(string text, double value)
        {
            Text = text;
            Value = value;
        }
    }

    public class DoubleOptionParameter
        : UnitParameter
    {
        public double DefaultValue { get; }

        public double MaxValue { get; }

        public double MinValue { get; }

        public DoubleUiType UiType { get; }

        /// <summary>
        /// Null unless assigned after construction; each item pairs display text with the number it
        /// stands for.
        /// </summary>
        public List<OneOfDoubleItem> OneOf { get; set; }

        /// <summary>
        /// The argument order is minValue before maxValue, the reverse of the property order above.
        /// </summary>
        public DoubleOptionParameter(string name, string displayName, string description, int sortOrder, Unit owner, double defaultValue, double minValue, double maxValue, DoubleUiType uiType, string jsonBinding)
            : base(name, displayName, description, sortOrder, owner)
        {
            DefaultValue = defaultValue;
            MaxValue = maxValue;
            MinValue = minValue;
            UiType = uiType;
            JsonBinding = jsonBinding;
        }

        public override string ToString()
        {
            return Name + " = // " + Description;
        }

        public override object GetDefaultValue()
        {
            return DefaultValue;
        }

    }
}
