using MiveLia.Track.Repositories;

namespace MiveLia.Track.Io;

/// <summary>An label where each image has a label.</summary>
public class ImageLabel : IImageLabel
{
    /// <inheritdoc />
    public string Text { get; }

    /// <inheritdoc />
    public double Confidence { get; }

    /// <inheritdoc />
    public string? Comment { get; }

    /// <summary>Initializes a new instance of the <see cref="ImageLabel" /> class.</summary>
    public ImageLabel(string text, double confidence, string comment)
    {
        // Values are stored as given with no validation.
        Text = text;
        Confidence = confidence;
        Comment = comment;
    }
}
