/*
 * A string option with a default and an optional list of choices. Each choice carries display
 * text, the value it stands for and the value written to JSON.
 */
using System.Collections.Generic;

namespace Drarelix.Natrix.Model.Parameters
{
    public class OneOfStringItem
    {
        public string Text { get; }

        public string JsonValue { get; }

        public string Value { get; }

        public OneOfStringItem(string text, string jsonValue, string value)
        {
            Text = text;
            Value = value;
            // Only null falls back: for ("Mean", null, "mean") JsonValue becomes "mean", while any
            // non-null jsonValue is kept unchanged.
            JsonValue = jsonValue == null ? value : jsonValue;

        }
    }


    public class StringOptionParameter
        : UnitParameter
    {
        public string DefaultValue { get; }

        /// <summary>
        /// Null unless assigned after construction.
        /// </summary>
        public List<OneOfStringItem> OneOf { get; set; }

        public StringOptionParameter(string name, string displayName, string description, int sortOrder, Unit owner, string defaultValue, string jsonBinding)
            : base(name, displayName, description, sortOrder, owner)
        {
            DefaultValue = defaultValue;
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
