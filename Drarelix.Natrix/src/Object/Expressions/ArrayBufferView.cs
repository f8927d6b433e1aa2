/*
 * Presents an ArrayBuffer under a different shape. Only the name and shape belong to the view.
 * Every other property is forwarded to the underlying buffer, so a setter called through the view
 * changes that buffer.
 */
using Drarelix.Natrix.CompilerService;

namespace Drarelix.Natrix.Object.Expressions;

/// <summary>
/// A view of another buffer with a different shape.
/// </summary>
public class ArrayBufferView : IArrayBuffer
{
    private ArrayBuffer _sourceBuffer;
    private Shape _shape;

    public int Id => _sourceBuffer.Id;

    public string Name { get; set; }

    public MemorySegment Segment
    {
        get => _sourceBuffer.Segment;
        set => _sourceBuffer.Segment = value;
    }

    public int ByteSize => _sourceBuffer.ByteSize;

    public Shape Shape
    {
        get => _shape;
        set
        {
            // Only the element count has to match the underlying buffer. For example, a 2x6 view
            // over a 3x4 buffer passes because both hold 12 elements, while a 2x5 view throws.
            if (value.Flat != _sourceBuffer.Shape.Flat)
            {
                throw new ArgumentException("Shape of view must have the same number of elements as underlying buffer");
            }
            _shape = value;
        }
    }

    public ValueType Type 
    {
        get => _sourceBuffer.Type; 
        set => _sourceBuffer.Type = value; 
    }

    public Array InitValues 
    {
        get => _sourceBuffer.InitValues;
        set => _sourceBuffer.InitValues = value;
    }

    public double DataRateFactor 
    {
        get => _sourceBuffer.DataRateFactor;
        set => _sourceBuffer.DataRateFactor = value;
    }

    public ArrayBufferAttributes Attributes 
    {
        get => _sourceBuffer.Attributes;
        set => _sourceBuffer.Attributes = value;
    }

    public QParam Quantized { 
        get => _sourceBuffer.Quantized;
        set => _sourceBuffer.Quantized = value;
    }

    public ArrayBuffer SourceBuffer => _sourceBuffer;

    public ArrayBufferView(IArrayBuffer sourceBuffer, Shape shape)
    {
        // Views of views are unwrapped until the root buffer is reached. A source that is neither
        // a view nor an ArrayBuffer fails the cast below.
        while (sourceBuffer is ArrayBufferView buffer)
        {
            sourceBuffer = buffer.SourceBuffer;
        }
        _sourceBuffer = (ArrayBuffer)sourceBuffer;
        // This goes through the Shape setter after _sourceBuffer is assigned, so the element-count
        // check runs against the root buffer.
        Shape = shape;
    }

    public override string ToString()
    {
        return $@"{Name} {Shape} {Type.GetShortName()}";
    }
}
