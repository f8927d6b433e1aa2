namespace Drarelix.Natrix.Model.Parameters
{
    /// <summary>
    /// Base of all unit parameters; only the subclasses set JsonBinding, which stays null for those
    /// that never set it.
    /// </summary>
    public abstract class UnitParameter
    {
        public string Name { get; }

        public string Description { get; }

        public string DisplayName { get; }

        public Unit Owner { get; }

        public int SortOrder { get; }

        public string JsonBinding { get; protected set; }

        public UnitParameter(string name, string displayName, string description, int sortOrder, Unit owner)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
            Owner = owner;
            SortOrder = sortOrder;
        }
        
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns a default value for the parameter. If the parameter doesn't have a value in the ands file, this value is used.
        /// </summary>
        /// <returns></returns>
        public abstract object GetDefaultValue();
    }
}
