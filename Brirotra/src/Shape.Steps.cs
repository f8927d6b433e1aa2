namespace Brirotra
{
    /// <summary>
    /// Steps and slots of a shape, as the expression language of unit files reads them.
    /// </summary>
    public partial class Shape
    {
        /// <summary>
        /// Elements per step along the given inner axis: the product of all axes inside it. For a
        /// negative axis, the product from that axis (counted from the outermost) to the innermost.
        /// </summary>
        public int GetStep(int axis) => axis >= 0 ? GetStep(0, axis) : GetStep(axis, 0);

        /// <summary>
        /// Product of the axes from start (inclusive) to stop (exclusive); axes beyond Count read
        /// as 1.
        /// </summary>
        public int GetStep(int start, int stop)
        {
            int step = 1;
            for (int i = start; i < stop; i++)
            {
                step *= this[i].Size;
            }
            return step;
        }

        /// <summary>
        /// Product of all axes outside the given inner axis.
        /// </summary>
        public int GetSlot(int axis) => GetStep(axis + 1, Count);

        /// <summary>
        /// Remove an inner axis; an axis beyond Count leaves the shape unchanged and returns
        /// <see cref="Dimension.Identity"/>.
        /// </summary>
        public Dimension Remove(int axis)
        {
            if (axis >= _items.Count)
            {
                return Dimension.Identity;
            }
            var dimension = _items[axis];
            _items.RemoveAt(axis);
            return dimension;
        }
    }
}
