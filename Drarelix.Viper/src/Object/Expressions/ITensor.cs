/*
 * Tensor expression contract covering name, memory segment, byte size and alignment, shape,
 * element type, initial values, frequency, flags and a source buffer. Shift, offset and scale are
 * nullable. HFileWriter writes 0, 0 and 1.0 when they are absent.
 */
using Brirotra;
using System;
using System.Collections.Immutable;

namespace Drarelix.Viper.Object.Expressions
{
    public interface ITensor : IExpression, ITensorReference
    {
        string Name { get; set; }
        MemorySegment Segment { get; set; }

        int ByteSize { get; }
        int ByteAlignment { get; set; }

        Shape Shape { get; set; }
        
        int? Shifted { get; set; }
        long? Offset { get; set; }
        double? Scale { get; set; }

        ImValueType Type { get; set; }

        Array InitValues { get; set; }

        double Frequency { get; set; }

        TensorAttributes Attributes { get; set; }

        Tensor SourceBuffer { get; }
    }
}
