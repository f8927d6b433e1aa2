using System;
using Drarelix.Natrix.Utils;
using Drarelix.Natrix.CompilerService;

namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// Represents an array buffer
    /// </summary>
    public class ArrayBuffer : IArrayReference, IArrayBuffer
    {
        public string Name { get; set; }

        /// <summary>
        /// Memory location of the buffer
        /// </summary>
        public MemorySegment Segment { get; set; }

        /// <summary>
        /// Size of the buffer in bytes.
        /// </summary>
        public int ByteSize { get { return Shape.Flat * Type.ByteSize(); } }

        /// <summary>
        /// An absent id falls back to 0 in the constructor, so several unnumbered buffers share Id
        /// 0 and the default name "K0".
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Size of the buffer.
        /// </summary>
        public Shape Shape { get; set; }

        /// <summary>
        /// Type of each element inside the buffer.
        /// </summary>
        public ValueType Type { get; set; }

        /// <summary>
        /// When set in the constructor, the element count and layout must match Shape; later
        /// assignments are not checked.
        /// </summary>
        public Array InitValues { get; set; }
        
        /// <summary>
        /// Relative factor to file size
        /// </summary>
        public double DataRateFactor { get; set; }

        /// <summary>
        /// Metadata about the array buffer
        /// </summary>
        public ArrayBufferAttributes Attributes { get; set; }

        /// <summary>
        /// A plain buffer is its own source, so code that follows SourceBuffer stops here.
        /// </summary>
        public ArrayBuffer SourceBuffer => this;

        public QParam Quantized { get; set; }

        public ArrayBuffer(int? id, Shape shape, ValueType type, MemorySegment segment, Array init = null, string label = null)
        {
            Shape = shape;
            Type = type;
            Segment = segment;
            // NaN marks that no data rate factor has been assigned yet.
            DataRateFactor = double.NaN;
            Id = id ?? default;
            Name = label ?? $"K{Id}";
            InitValues = init;
            // Init data is checked against the full shape, not just the element count, so a 2x3
            // array for a shape of 6 is rejected.
            if (init != null && new Shape(init) != shape)
            {
                throw new ArgumentException($"Invalid init size. Expected {Shape.Flat} (as {Shape}) items, but got {init.Length} as {new Shape(init)}.");
            }
        }

        public override string ToString()
        {
            return $@"{Name} {Shape} {Type.GetShortName()}";
        }
    }
}
