using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Object.Expressions;
using System;

namespace Drarelix.Natrix.Object.Expressions;

public interface IArrayBuffer : IExpression, IArrayReference
{
    /// <summary>
    /// Gets the unique numerical id of an ArrayBuffer object.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets or sets the name of the ArrayBuffer object.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the memory section where the buffer will be allocated.
    /// </summary>
    MemorySegment Segment { get; set; }

    /// <summary>
    /// Gets the byte size of this array buffer object
    /// </summary>
    /// <returns>Byte size</returns>
    int ByteSize { get; }

    /// <summary>
    /// Gets or sets the shape of this array buffer.
    /// </summary>
    Shape Shape { get; set; }

    /// <summary>
    /// Gets or sets the type of this array buffer.
    /// </summary>
    ValueType Type { get; set; }

    /// <summary>
    /// Gets or sets initialization values
    /// </summary>
    Array? InitValues { get; set; }

    /// <summary>
    /// Scales the data rate of the buffer; its units are defined by the code that uses it.
    /// </summary>
    double DataRateFactor { get; set; }

    /// <summary>
    /// Gets or sets the quantized values associated with this array buffer.
    /// </summary>
    QParam? Quantized { get; set; }

    ArrayBufferAttributes Attributes { get; set; }

    /// <summary>
    /// The buffer that this one refers to.
    /// </summary>
    ArrayBuffer SourceBuffer { get; }
}
