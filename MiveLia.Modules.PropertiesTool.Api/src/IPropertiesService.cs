/*
 * Defines the service that holds the selected object, tracks lock hosts and keyed property locks,
 * and collects registered property and category editors, raising change notifications through
 * INotifyPropertyChanged.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using System.Collections.Generic;
using System.ComponentModel;

namespace MiveLia.Modules.PropertiesTool.Api
{
    public interface IPropertiesService : INotifyPropertyChanged
    {
        object SelectedObject { get; set; }
        void RegisterLockHost(object obj);
        bool UnregisterLockHost(object obj);
        /// <summary>
        /// A lock is addressed by a key plus a property name and carries a value; unlocking needs
        /// only the key and name.
        /// </summary>
        void LockProperty(string key, string propertyName, object value);
        void UnlockProperty(string key, string propertyName);

        void RegisterPropertyEditors(IEnumerable<PropertyEditor> propertyEditors);
        PropertyEditorCollection PropertyEditors { get; }

        void RegisterPropertyCategories(IEnumerable<CategoryEditor> propertyCategories);
        CategoryEditorCollection CategoryEditors { get; }
    }
}
