using System.Collections.Immutable;

namespace Brirotra
{
    /// <summary>
    /// One axis of a <see cref="Shape"/>: its length, an optional name and optional names of its
    /// indices
    /// </summary>
    /// <param name="Size">Axis length</param>
    /// <param name="Name">Axis name, e.g. "Height"</param>
    /// <param name="IndexNames">One name per index, e.g. "Red", "Green", "Blue"</param>
    public record Dimension(int Size, string Name = "", IImmutableList<string> IndexNames = null)
    {
        /// <summary>
        /// An unnamed axis of length 1
        /// </summary>
        public static Dimension Identity { get; } = new Dimension(1);

        /// <summary>
        /// Axes compare by length only, so names do not keep shapes apart
        /// </summary>
        public virtual bool Equals(Dimension other) => other is not null && Size == other.Size;

        public override int GetHashCode() => Size.GetHashCode();

        public override string ToString() => Size.ToString();

        public static implicit operator int(Dimension dimension) => dimension.Size;

        public static implicit operator Dimension(int size) => new Dimension(size);
    }
}
