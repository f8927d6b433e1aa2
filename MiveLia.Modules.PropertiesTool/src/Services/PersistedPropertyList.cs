/*
 * Flattens locked values into group, property and value records and round-trips them as XAML text.
 * PropertiesService builds the list from its groups to save it and parses it back on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Markup;

namespace MiveLia.Modules.PropertiesTool.Services
{
    [Serializable]
    public class PersistedProperty
    {
        /// <summary>
        /// Group name taken from ShowLockablePropertyColumnAttribute, used as the dictionary key on
        /// load.
        /// </summary>
        public string? Group { get; set; }
        public string? Property { get; set; }
        public object? Value { get; set; }
    }

    [Serializable]
    public class PersistedPropertyList : List<PersistedProperty>
    {
        public PersistedPropertyList() { }

        /// <summary>
        /// Serialize to internal property list format.
        /// </summary>
        /// <param name="values"></param>
        internal PersistedPropertyList(IDictionary<string, LockablePropertyGroup> values)
        {
            // Produces one record for each locked value in each group; groups with no locked
            // values add nothing.
            foreach (var (groupName, group) in values)
            {
                foreach (var (name, value) in group.LockedValues)
                {
                    Add(new PersistedProperty()
                    {
                        Group = groupName,
                        Property = name,
                        Value = value,
                    });
                }
            }
        }

        public string? SerializeToString()
        {
            StringBuilder sb = new StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                // XamlWriter writes the list and each record's public properties, so Value must be
                // something XamlWriter can write.
                XamlWriter.Save(this, writer);
                return sb.ToString();
            }
        }

        public static PersistedPropertyList Deserialize(string xml)
        {
            // Throws on malformed text, and the cast throws if the root element is not a
            // PersistedPropertyList; LoadLockedValues catches both.
            return (PersistedPropertyList)XamlReader.Parse(xml);
        }
    }
}
