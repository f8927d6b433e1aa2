namespace Drarelix.Natrix.Model;

/// <summary>
/// An image of known dimension and a data block
/// </summary>
public class FormattedImage : IFormattedText
{
    /// <summary>
    /// Width of the image, or null
    /// </summary>
    public int? Width { get; }

    /// <summary>
    /// Height of the image, or null
    /// </summary>
    public int? Height { get; }

    /// <summary>
    /// PNG data block
    /// </summary>
    public byte[] Data { get; }

    /// <summary>
    /// Construct a new image
    /// </summary>
    /// <param name="data"></param>    
    /// <param name="width"></param>
    /// <param name="height"></param>
    public FormattedImage(byte[] data, int? width, int? height)
    {
        this.Width = width;
        this.Height = height;
        this.Data = data;
    }
}
