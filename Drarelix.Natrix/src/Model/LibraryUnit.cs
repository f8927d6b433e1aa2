/*
 * Holds a unit's parameters in a dictionary keyed by parameter name. The dictionary serves both
 * enumeration through Parameters and lookup by name through TryGetParameter. Add is the only way a
 * parameter gets in, so each name appears at most once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Drarelix.Natrix.Model.Parameters;

namespace Drarelix.Natrix.Model
{
    public abstract class LibraryUnit : Unit
    {
        /// <summary>
        /// Keyed by UnitParameter.Name with the default comparer, so lookups are exact and
        /// case-sensitive.
        /// </summary>
        private readonly Dictionary<string, UnitParameter> _parameters;

        public override IEnumerable<UnitParameter> Parameters => _parameters.Values;
        public string JsonName { get; set; } // Used for plugin convert
        public string SourcePath { get; set; } // The path to the yml file
        public Dictionary<string, string>  Tags { get; set; }

        public LibraryUnit(string name) : base(name)
        {
            _parameters = new Dictionary<string, UnitParameter>();
        }

        public override bool TryGetParameter(string name, out UnitParameter parameter)
        {
            return _parameters.TryGetValue(name, out parameter);
        }

        public void Add(UnitParameter parameter)
        {
            // Dictionary.Add throws when the name is already present, so a duplicate is rejected
            // rather than replacing the earlier parameter.
            _parameters.Add(parameter.Name, parameter);
        }

        public bool SupportsQuantization()
        {
           // Only the presence of the key counts; its value is never read, and Tags must be
           // assigned before this call.
           return Tags.ContainsKey("SupportsQuantization");
        }
        
    }
}
