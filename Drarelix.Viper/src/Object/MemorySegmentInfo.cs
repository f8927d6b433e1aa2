/*
 * Records a memory segment's size in bytes and its peak usage, and reports the used fraction.
 */
using Drarelix.Viper.Object.Functions;
using System;

namespace Drarelix.Viper.Object
{
	public class MemorySegmentInfo
	{
        public int Size { get; set; }

        public int PeakUsage { get; }

        /// <summary>
        /// PeakUsage divided by Size, e.g. 750 of 1000 bytes gives 0.75; a zero or negative size
        /// returns 1 instead of dividing by zero.
        /// </summary>
        public float Efficiency
        {
            get
            {
                if (Size <= 0)
                {
                    return 1.0f;
                }

                return (float)PeakUsage / (float)Size;
            }
        }

        public MemorySegmentInfo(int size, int peekUsage)
		{
			Size = size;
			PeakUsage = peekUsage;
		}

		public override string ToString()
		{
			return($"{Size} bytes");
		}
    }
}
