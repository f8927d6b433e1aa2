/*
 * Presents an existing Tensor under a different Shape with the same Flat value, forwarding every
 * other property, reads and writes alike, to that tensor. Views of views collapse to the
 * underlying tensor, so all views share its segment, type, quantization and attributes; only Name
 * and Shape belong to the view itself.
 */
using System;
using Brirotra;
namespace Drarelix.Viper.Object.Expressions
{
    //
    // Interprets the tensor as if it was structured differently. No real interpretation, dims will never be checked or verified
    //
    public class TensorView : ITensor, IExpression, ITensorReference
    {
        private readonly Tensor _sourceBuffer;

        private Shape _shape;

        //
        // This is a wrapper class, these parameters are delegated to the wrapped tensor
        //
        public string Name { get; set; }

        /// <summary>
        /// Setters write through to the source tensor, so a change here is seen by every other view
        /// of it.
        /// </summary>
        public MemorySegment Segment { get { return _sourceBuffer.Segment; } set { _sourceBuffer.Segment = value; } }
        public int ByteSize { get { return _sourceBuffer.ByteSize; } }
        public int ByteAlignment { get { return _sourceBuffer.ByteAlignment; } set { _sourceBuffer.ByteAlignment = value; } }
        public Shape Shape
        {
            get
            {
                return _shape;
            }
            //
            // Make sure we dont extend the viewable region for this view
            //
            set
            {
                if(value.Flat != _sourceBuffer.Shape.Flat)
                    throw new ArgumentException($"Shape of view ({value}) must have the same number of elements as underlying buffer ({_sourceBuffer.Shape}).");
                _shape = value;
            }
        }
        public ImValueType Type { get { return _sourceBuffer.Type; } set { _sourceBuffer.Type = value; } }
        public Array InitValues { get { return _sourceBuffer.InitValues; } set { _sourceBuffer.InitValues = value; } }
        public double Frequency { get { return _sourceBuffer.Frequency; } set { _sourceBuffer.Frequency = value; } }
        public TensorAttributes Attributes { get { return _sourceBuffer.Attributes; } set { _sourceBuffer.Attributes = value; } }
        public Tensor SourceBuffer { get { return _sourceBuffer; } }
        public int? Shifted { get { return _sourceBuffer.Shifted; } set { _sourceBuffer.Shifted = value; } }
        public double? Scale { get { return _sourceBuffer.Scale; } set { _sourceBuffer.Scale = value; } }
        public long? Offset { get { return _sourceBuffer.Offset; } set { _sourceBuffer.Offset = value; } }

        public TensorView(ITensor sourceBuffer, Shape shape)
        {
            //
            // Avoid nested TensorViews
            //
            while (sourceBuffer is TensorView tensorView)
            {
                sourceBuffer = tensorView.SourceBuffer;
            }
            // The unwrapped source must be a Tensor; any other ITensor implementation makes this
            // cast throw InvalidCastException.
            _sourceBuffer = (Tensor)(object)sourceBuffer;

            // Assigning through the property runs the Flat check, so a mismatching shape throws
            // ArgumentException from the constructor.
            Shape = shape;
        }

        public override string ToString()
        {
            string shape;
            // For Q types this prints the integer and fraction bit counts derived from Shifted:
            // Q15 with Shifted 3 gives "4.12", that is 3 + 1 and 15 - 3. When Shifted is null both
            // sides are empty and only "." is printed.
            switch (Type)
            {
                case ImValueType.Q7:
                    shape = $"{Name} {Shape} {Shifted + 1}.{7 - Shifted}";
                    break;
                case ImValueType.Q15:
                    shape = $"{Name} {Shape} {Shifted + 1}.{15 - Shifted}";
                    break;
                case ImValueType.Q31:
                    shape = $"{Name} {Shape} {Shifted + 1}.{31 - Shifted}";
                    break;
                default:
                    shape = $"{Name} {Shape} {Type.GetShortName()}";
                    break;
            }
            return shape;
        }
    }
}
