/*
 * Models a tensor buffer: its shape, element type, memory segment, optional initial data, and
 * shift, scale and offset fields that appear in its text form. The constructor rejects initial
 * data whose shape differs from the declared one, and SourceBuffer refers back to the tensor
 * itself.
 */
using Brirotra;

namespace Drarelix.Viper.Object.Expressions;

public class Tensor : ITensorReference, ITensor
{
    public string Name { get; set; }
    public MemorySegment Segment { get; set; }
    /// <summary>
    /// Element count times element size; for example, Flat 12 with a 4-byte type gives 48.
    /// </summary>
    public int ByteSize => Shape.Flat * Type.ByteSize();
    public Shape Shape { get; set; }
    public ImValueType Type { get; set; }
    public Array? InitValues { get; set; }
    public double Frequency { get; set; }
    public TensorAttributes Attributes { get; set; }
    public Tensor SourceBuffer => this;
    public int? Shifted { get; set; }
    public long? Offset { get; set; }
    public double? Scale { get; set; }
    public int ByteAlignment { get; set; } = 1;

    public Tensor(Shape shape, ImValueType type, MemorySegment segment, Array? init = null, string? label = null) {
        Shape = shape;
        Type = type;
        Segment = segment;
        // Frequency starts as NaN rather than zero until a caller assigns it.
        Frequency = double.NaN;
        // A missing label falls back to the name "K".
        Name = label ?? "K";
        InitValues = init;

        // The shape derived from the init array must equal the declared shape; otherwise the
        // constructor throws, and the message gives both shapes and the expected element count.
        if (init != null && new Shape(init) != shape)
        {
            throw new ArgumentException($"Invalid init size. Expected {Shape.Flat} (as {Shape}) items, but got {init.Length} as {new Shape(init)}.");
        }
    }


    public override string ToString()
    {
        // Q types print integer.fraction bits from Shifted, so Q15 with Shifted 3 prints 4.12, and
        // a null Shifted leaves both parts empty; D types print the reciprocal of Scale, using 1
        // when it is unset, followed by Offset.
        return Type switch
        {
            ImValueType.Q7 => $"{Name} {Shape} {1+Shifted}.{7-Shifted}",
            ImValueType.Q15 => $"{Name} {Shape} {1+Shifted}.{15-Shifted}",
            ImValueType.Q31 => $"{Name} {Shape} {1+Shifted}.{31-Shifted}",
            ImValueType.D8 => $"{Name} {Shape} (D8 S={1f/(float)(Scale??1)} O={Offset})",
            ImValueType.D16 => $"{Name} {Shape} (D16 S={1f/(float)(Scale??1)} O={Offset})",
            ImValueType.D32 => $"{Name} {Shape} (D32 S={1f/(float)(Scale??1)} O={Offset})",
            _ => $"{Name} {Shape} {Type.GetShortName()}",
        };
    }
}
