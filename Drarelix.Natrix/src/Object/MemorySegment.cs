namespace Drarelix.Natrix.Object;

/// <summary>
/// The permission of a buffer
/// </summary>
public enum MemorySegment
{
    /// <summary>
    /// Automatic storage
    /// </summary>
    Stack = 0,

    /// <summary>
    /// Buffer storage - Heap memory
    /// </summary>
    Buffer = 1,

    /// <summary>
    /// Static storage - Memory will exist as long as the program is running
    /// </summary>
    Static = 2,

    /// <summary>
    /// Specifies the storage class for placing a variable in ROM
    /// </summary>
    ReadOnly = 3,
}
