/*
 * Hands out integer addresses from one linear address space and keeps the live sections in a list
 * ordered by address. Allocate places a request in the largest gap between live sections that can
 * hold it, or after the last section when no gap fits. Free releases a section by its start
 * address. Total and PeakUsage only grow.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Drarelix.Natrix.CompilerService
{
    public class BestFit : IAllocator
    {
        class Section
        {
            public int Address;
            public int Size;

            public override string ToString()
            {
                return $"Address={Address} Size={Size}";
            }
        }

        /// <summary>
        /// Live sections sorted by Address; inserting at the chosen gap's index keeps that order,
        /// and the gap scan relies on it.
        /// </summary>
        private readonly List<Section> _items;

        /// <summary>
        /// High-water mark of end addresses, which is the span needed to hold every allocation made
        /// so far.
        /// </summary>
        public int BlockSize { get; private set; }

        public int Total { get; private set; }

        public int Current { get; private set; }

        public int PeakUsage { get; private set; }

        public BestFit()
        {
            _items = new List<Section>();
        }

        public int Allocate(int size)
        {
            Total += size;
            Current += size;

            if (Current > PeakUsage)
                PeakUsage = Current;

            int address = -1;
            int largestBlock = 0;

            int lastAddress = 0;
            int lastReturn = 0;

            for (int i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                // Gap between the previous section's end (0 before the first section) and this
                // section's start. Example: with sections at 0 size 4 and at 10 size 2,
                // Allocate(3) sees gaps of 0 and 6, inserts at index 1 and returns 4.
                var currentBlock = item.Address - lastAddress;

                // The strict > keeps the earliest of equal gaps, and because largestBlock starts
                // at 0 a gap must be nonempty to be chosen.
                if (currentBlock >= size && currentBlock > largestBlock)
                {
                    largestBlock = currentBlock;
                    address = i;
                    lastReturn = lastAddress;
                }

                lastAddress = item.Address + item.Size;
            }

            if (address == -1)
            {
                // When no gap fits, the section goes after the last one, or at 0 when the list is
                // empty; space past the last section is never scanned.
                lastAddress = _items.Select(x => x.Address + x.Size).LastOrDefault();
                _items.Add(new Section() { Address = lastAddress, Size = size });
                var rtn = (lastAddress + size);
                if (rtn > BlockSize)
                    BlockSize = rtn;
                return lastAddress;
            }
            else
            {
                _items.Insert(address, new Section { Address = lastReturn, Size = size });
                var rtn = lastReturn + size;
                if (rtn > BlockSize)
                    BlockSize = rtn;

                return lastReturn;
            }
        }

        public int Free(int ptr)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                Section s = _items[i];
                // Removes the first section that starts at ptr; Current drops by its size, but
                // BlockSize and PeakUsage stay.
                if (s.Address == ptr)
                {
                    _items.RemoveAt(i);
                    Current -= s.Size;

                    return s.Size;
                }
            }

            throw new ArgumentException($"Unknown pointer 0x{ptr:x}.");
        }
    }
}
