namespace Brirotra.Storage;

/// <summary>
/// Kind of an entry. Directory, Group and Folder name the same kind (an HDF5 group); File stands for
/// a data entry and Event for a metadata-like entry of an imported track.
/// </summary>
public enum EntryType
{
    Directory = 0, Group = Directory, Folder = Directory,
    Tensor = 1, File = Tensor,
    Blob = 2, Event = Blob,
}

/// <summary>What the data of a tensor or blob holds; used for icons and imports.</summary>
public enum ContentType
{
    Generic = 0, Unknown = Generic, Raw = Generic,
    Audio, Video, Image, Sensor, Text, Label, Tabular, Model,
    Tensor = Tabular,
}

public enum CompressionType
{
    None = 0,
    Deflate = 1, GZip = Deflate, Gzip = Deflate,
    SZip = 2, Szip = SZip,
    LZF = 3, Lzf = LZF,
}

[Flags]
public enum TensorStreamMode
{
    Read = 1,
    Write = 2,
    Append = 4 | Write,
    Open = Read,
}

/// <summary>How a storage file or blob is opened.</summary>
public enum EntryOpenMode
{
    Open = 0, ReadWrite = Open,
    Read = 1,
    Create = 2, ReadWriteCreate = Create, Write = Create,
    CreateNew = 3,
    Metadata = 4,
}
