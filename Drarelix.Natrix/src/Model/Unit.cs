using System.Collections.Generic;
using Drarelix.Natrix.Model.Contracts;
using Drarelix.Natrix.Model.Parameters;

namespace Drarelix.Natrix.Model
{
    /// <summary>
    /// Base of all units; Key is fixed at construction while the display fields stay settable.
    /// </summary>
    public abstract class Unit
    {
        /// <summary>
        ///     Gets a generic key that uniquely identifies this unit within the context of this model
        /// </summary>
        public string Key { get; }

        public string DisplayName { get; set; }

        public IFormattedText Description { get; set; }

        public string DisplayPath { get; set; }

        public IList<Contract> Contracts { get; }

        public abstract IEnumerable<UnitParameter> Parameters { get; }

        protected Unit(string key)
        {
            Key = key;
            // Contracts starts empty and the list itself is never replaced, so callers add to it
            // directly.
            Contracts = new List<Contract>();
        }

        public abstract bool TryGetParameter(string name, out UnitParameter parameter);
    }
}
