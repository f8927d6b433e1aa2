namespace Drarelix.Natrix.Object
{
    public class MemorySegmentInfo
    {
        /// <summary>
        /// Size in bytes
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Peak usage in bytes
        /// </summary>
        public int PeakUsage { get; }

        /// <summary>
        /// Efficiency of utilizaton Peak/Size (more is better)
        /// </summary>
        public float Efficiency => Size > 0 ? (float)PeakUsage / Size : 1f;

        public MemorySegmentInfo(int size, int peekUsage)
        {
            Size = size;
            PeakUsage = peekUsage;
        }

        public override string ToString()
        {
            return $"{Size} bytes";
        }
    }
}
