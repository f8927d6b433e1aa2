/*
 * Lets a value expand into child properties in a property grid, but drops every child property
 * without a CategoryAttribute.
 */
using System.ComponentModel;
using System.Linq;

namespace MiveLia.Modules.PropertiesTool.Api
{
    public class RequireCategoryTypeConverter : ExpandableObjectConverter
    {
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            // The base expandable converter supplies the descriptors, and OfType turns that
            // non-generic collection into a sequence that can be filtered.
            return new PropertyDescriptorCollection
                   (
                        base.GetProperties(context, value, attributes)
                        .OfType<PropertyDescriptor>()
                        .Where(x => x.Attributes.OfType<CategoryAttribute>().Any())
                        .ToArray()
                   );
        }
    }
}
