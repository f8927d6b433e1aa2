/*
 * Describes an integer option with a default, lower and upper bounds, a UI hint and an optional
 * list of named choices. The bounds are stored as given, and the default is not checked against
 * them.
 */
using System.Collections.Generic;

namespace Drarelix.Natrix.Model.Parameters
{

    public class OneOfInt32Item
    {
        public string Text { get; }

        public int Value { get; }

        public OneOfInt32Item(string text, int value)
        {
            Text = text;
            Value = value;
        }
    }


    public class Int32OptionParameter
        : UnitParameter
    {
        public int DefaultValue { get; }

        public int MaxValue { get; }

        public int MinValue { get; }

        public Int32UiType UiType { get; }

        /// <summary>
        /// Null unless assigned after construction; each item pairs display text with the integer
        /// it stands for.
        /// </summary>
        public List<OneOfInt32Item> OneOf { get; set; }


        /// <summary>
        /// minValue comes before maxValue here, the reverse of the property order above.
        /// </summary>
        public Int32OptionParameter(string name, string displayName, string description, int sortOrder, Unit owner, int defaultValue, int minValue, int maxValue, Int32UiType uiType, string jsonBinding)
            : base(name, displayName,  description, sortOrder, owner)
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

        public override  object GetDefaultValue()
        {
            return DefaultValue;
        }

    }
}
