namespace Brirotra.Storage;

/// <summary>One axis of a sample: its size, an optional name and optional labels (one per index).</summary>
public sealed class StorageDimension
{
    public StorageDimension(int size, string name = "", IReadOnlyList<string> labels = null)
    {
        Size = size;
        // A null name is stored as "".
        Name = name ?? "";
        // Label count is not checked against Size here; TryParse checks it.
        Labels = labels;
    }

    public int Size { get; }

    public string Name { get; }

    public IReadOnlyList<string> Labels { get; }
}

/// <summary>The shape of one sample of a tensor.</summary>
public sealed class StorageShape
{
    public StorageShape(params StorageDimension[] dimensions)
    {
        Dimensions = dimensions;
    }

    public IReadOnlyList<StorageDimension> Dimensions { get; }

    public int Rank => Dimensions.Count;

    public StorageDimension this[int index] => Dimensions[index];

    /// <summary>
    /// Computed in long so large products do not overflow int. Rank 0 gives 1; for example [3, 4,
    /// 5] gives 60.
    /// </summary>
    public long TotalElements => Dimensions.Aggregate(1L, (n, d) => n * d.Size);

    /// <summary>
    /// Parses "10,20,30", "40:features" or "3:classes[a,b,c]" (sizes, names, labels); brackets
    /// around the whole list are allowed.
    /// </summary>
    public static bool TryParse(string text, out StorageShape shape)
    {
        shape = null;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }
        text = text.Trim();
        // Outer brackets are stripped only when there is no ':', because "3:classes[a,b,c]" also
        // ends in ']' as a label list.
        if (text.StartsWith('[') && text.EndsWith(']') && !text.Contains(':'))
        {
            text = text[1..^1];
        }
        var parts = new List<string>();
        int depth = 0, start = 0;
        // Commas inside brackets belong to label lists and do not split dimensions.
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '[') depth++;
            else if (text[i] == ']') depth--;
            else if (text[i] == ',' && depth == 0)
            {
                parts.Add(text[start..i]);
                start = i + 1;
            }
        }
        parts.Add(text[start..]);
        var dimensions = new List<StorageDimension>();
        foreach (string raw in parts)
        {
            string part = raw.Trim();
            string[] labels = null;
            int open = part.IndexOf('[');
            if (open >= 0)
            {
                if (!part.EndsWith(']'))
                {
                    return false;
                }
                labels = part[(open + 1)..^1].Split(',').Select(l => l.Trim()).ToArray();
                part = part[..open];
            }
            string[] sizeAndName = part.Split(':', 2);
            // Each size must be a positive integer.
            if (!int.TryParse(sizeAndName[0].Trim(), out int size) || size <= 0)
            {
                return false;
            }
            // The label count must equal the size, so "3:c[a,b]" fails.
            if (labels != null && labels.Length != size)
            {
                return false;
            }
            dimensions.Add(new StorageDimension(size, sizeAndName.Length > 1 ? sizeAndName[1].Trim() : "", labels));
        }
        shape = new StorageShape(dimensions.ToArray());
        return true;
    }

    /// <summary>
    /// Sizes only: shapes that differ just in names or labels print the same.
    /// </summary>
    public override string ToString() => "[" + string.Join(", ", Dimensions.Select(d => d.Size)) + "]";

    /// <summary>Sizes with their axis names, e.g. "[40:features, 3:classes]".</summary>
    public string ToDetailedString()
    {
        return "[" + string.Join(", ", Dimensions.Select(d => string.IsNullOrEmpty(d.Name) ? $"{d.Size}" : $"{d.Size}:{d.Name}")) + "]";
    }
}
