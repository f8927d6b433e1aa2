using MiveLia.Track.Repositories;

namespace MiveLia.Track.Io;

/// <summary>An image label with a bounding box.</summary>
public class BoundingBoxLabelModel : ImageLabel, IBoundingBoxLabel
{
    /// <inheritdoc />
    public double X { get; }

    /// <inheritdoc />
    public double Y { get; }

    /// <inheritdoc />
    public double Width { get; }

    /// <inheritdoc />
    public double Height { get; }

    /// <summary>Initializes a new instance of the <see cref="BoundingBoxLabelModel" /> class.</summary>
    public BoundingBoxLabelModel(string text, double confidence, string comment, double x, double y, double width, double height) : base(text, confidence, comment)
    {
        // Stored as given; no unit or range is checked.
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }
}
