/*
 * Extends the grid's IPropertyModel with visibility, the backing PropertyDescriptor, settable
 * add-child and remove callbacks, and sort order.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using System;

namespace MiveLia.Modules.PropertiesTool.Api
{
    public interface IExtendedPropertyModel : IPropertyModel
    {
        bool IsVisible { get; set; }
        System.ComponentModel.PropertyDescriptor PropertyDescriptor { get; }
        Action AddChildAction { get; set; }
        Action RemoveAction { get; set; }
        void SetSortOrder(int order);
    }
}
