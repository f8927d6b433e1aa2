/*
 * Describes the input of a layer list: its shape, value type and frequency, each settable.
 */
using Drarelix.Natrix.Object;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Brirotra.Natrix.Project
{
    using Shape = Drarelix.Natrix.Object.Shape;

    public interface ILayerListInput
    {
        Shape InputShape { get; set; }

        ValueType InputType { get; set; }
        
        double InputFrequency { get; set; }
    }
}
