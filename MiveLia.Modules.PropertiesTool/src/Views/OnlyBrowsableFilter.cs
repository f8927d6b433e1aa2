/*
 * Data filter for the property grid that hides every cached property model whose parent is named
 * "Misc" and lets all other items through, whatever the context is.
 */
using System;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using QuaneniaSoftware.Windows.Data.Filtering;

namespace MiveLia.Modules.PropertiesTool.Views
{
    internal class OnlyBrowsableFilter : IDataFilter
    {
        public DataFilterResult Filter(object item, object context)
        {
            if (item is CachedPropertyModelBase model && model.Parent?.Name == "Misc")
                return DataFilterResult.Excluded; // Hide items in the Misc category.

            return DataFilterResult.Included;
        }

        public event EventHandler FilterChanged;

        public bool IsEnabled { get; set; } = true;
    }
}
