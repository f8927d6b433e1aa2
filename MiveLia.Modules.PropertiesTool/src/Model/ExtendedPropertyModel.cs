using System;
using System.ComponentModel;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using MiveLia.Modules.PropertiesTool.Api;

namespace MiveLia.Modules.PropertiesTool.Model
{
    /// <summary>
    /// A property model of the grid whose read-only state, description and display name can be
    /// overridden by the target when it implements <see cref="IDynamicPropertyStateProvider"/>. The
    /// target is told when the model is created and when the value is changed through it.
    /// </summary>
    internal class ExtendedPropertyModel : PropertyDescriptorPropertyModel, IExtendedPropertyModel
    {
        private bool _isVisible = true;

        public ExtendedPropertyModel(object target, PropertyDescriptor propertyDescriptor)
            : base(target, propertyDescriptor)
        {
            StateProvider?.OnDynamicPropertyCreated(this);
        }

        private IDynamicPropertyStateProvider StateProvider => Target as IDynamicPropertyStateProvider;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                NotifyPropertyChanged(nameof(IsVisible));
            }
        }

        public Action AddChildAction { get; set; }

        public Action RemoveAction { get; set; }

        /// <summary>
        /// Position of the property within its category; lower comes first.
        /// </summary>
        public int SortOrder { get; private set; }

        public void SetSortOrder(int order)
        {
            SortOrder = order;
            NotifyPropertyChanged(nameof(SortOrder));
        }

        public override bool IsReadOnly => StateProvider?.GetPropertyReadOnly(this, Name) ?? base.IsReadOnly;

        public override string Description => StateProvider?.GetPropertyDescription(this, Name) ?? base.Description;

        public override string DisplayName => StateProvider?.GetPropertyDisplayName(this, Name) ?? base.DisplayName;

        public override object Value
        {
            get => base.Value;
            set
            {
                base.Value = value;
                StateProvider?.OnDynamicPropertyChanged(this, Name);
            }
        }
    }
}
