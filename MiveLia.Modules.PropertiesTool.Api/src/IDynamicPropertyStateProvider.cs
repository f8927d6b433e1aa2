/*
 * Declares hooks that observe dynamic property and category models as they are created or changed,
 * and supply per-property read-only state, description and display name.
 */
namespace MiveLia.Modules.PropertiesTool.Api
{
    public interface IDynamicPropertyStateProvider
    {
        /// <summary>
        /// Each member has a default body, so an implementer overrides only what it needs; the
        /// queries return null by default.
        /// </summary>
        void OnDynamicPropertyCreated(IExtendedPropertyModel model) { }
        void OnCategoryModelCreated(QuaneniaSoftware.Windows.Controls.Grids.PropertyData.CategoryModel model) { }
        void OnDynamicPropertyChanged(IExtendedPropertyModel model, string propertyName) { }

        bool? GetPropertyReadOnly(IExtendedPropertyModel model, string propertyName) { return null; }
        string GetPropertyDescription(IExtendedPropertyModel model, string propertyName) { return null; }
        string GetPropertyDisplayName(IExtendedPropertyModel model, string propertyName) { return null; }
    }
}
