/*
 * Hands out integer offsets in one growing address space by keeping a list of live sections and
 * placing each request in a gap between them, or after the last section when no gap qualifies.
 * Allocate and Free share that list and the counters: Current rises by each requested size and
 * falls by the recorded size on Free, PeakUsage keeps its highest value, Total only grows, and
 * BlockSize keeps the furthest end ever reached and never shrinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Viper.CompilerService;

/// <summary>
/// This memory manager remembers all allocations and tries to find the optimal placement for the allocation.
/// </summary>
public class BestFit : IAllocator
{
    /// <summary>
    /// Kept ordered by Address: Allocate either inserts a section before the one that closes the
    /// chosen gap or appends it at the tail.
    /// </summary>
    private readonly List<Section> _items;

    public BestFit()
    {
        _items = new List<Section>();
    }

    public int BlockSize { get; private set; }

    public int Total { get; private set; }

    public int Current { get; private set; }

    public int PeakUsage { get; private set; }

    // O(n)
    public int Allocate(int size, int align)
    {
        if (align <= 0)
            align = 1;

        Total += size;
        Current += size;
        if (Current > PeakUsage)
            PeakUsage = Current;

        var slot = -1;
        var slotSize = 0;

        var i = 0; // Index
        var address = 0; // Memory address

        var paddedAddress = 0; // Memory address with alignment
        var paddedOffset = 0; // actual padding of the memory block
        // Each pass measures the gap from the previous section's end, starting at 0, to this
        // section's start, and keeps the widest gap that holds size plus padding. Example:
        // sections [0,16) and [32,40) give gaps of 0 and 16; the space after 40 is not examined
        // here.
        for (i = 0; i < _items.Count; i++)
        {
            var section = _items[i];
            var slotWidth = section.Address - address;
            var paddedSlotEnd = MemoryUtils.Align(address, align);

            // if the slot fits AND is larger than the previous
            if (slotWidth >= size + paddedSlotEnd && slotWidth > slotSize)
            {
                slotSize = slotWidth;
                slot = i;
                paddedAddress = address;
                paddedOffset = paddedSlotEnd;
            }

            // New position
            address = section.Address + section.Size;
        }

        // No gap qualified, including when the list is empty: the request goes after the last
        // section, and its padding is folded into the recorded Size.
        if (slot == -1)
        {
            // No data found
            address = _items.Select(x => x.Address + x.Size).LastOrDefault();
            size += MemoryUtils.Align(address, align);
            _items.Add(new Section
                {
                    Address = address,
                    Size = size
                });

            var end = address + size;
            if (end > BlockSize)
                BlockSize = end;

            return address;
        }

        size += paddedOffset;
        _items.Insert(slot, new Section
            {
                Address = paddedAddress,
                Size = size
            });

        var endTarget = paddedAddress + size;
        if (endTarget > BlockSize)
            BlockSize = endTarget;

        return paddedAddress;
    }

    public int Free(int ptr)
    {
        for (var i = 0; i < _items.Count;i++)
        {
            var item = _items[i];
            if (item.Address == ptr)
            {
                _items.RemoveAt(i);
                Current -= item.Size;
                return item.Size;
            }
        }

        // Lookup is by exact start address only, so an interior pointer, or a second Free of the
        // same address, ends up here.
        throw new ArgumentException($"Unknown pointer 0x{ptr:x}.");
    }

    private class Section
    {
        public int Address;

        public int Size;

        public override string ToString()
        {
            return $"Address={Address} Size={Size}";
        }
    }
}
