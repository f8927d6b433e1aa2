/*
 * Holds an image file's path together with its pixel width, height and channel count, all set once
 * in the constructor.
 */
namespace MiveLia.Modules.DataConversion.Services;

public class ImageInfo
{
    public ImageInfo(int width, int height, int channels, string filePath)
    {
        Width = width;
        Height = height;
        Channels = channels;
        FilePath = filePath;
    }

    public int Width { get; }

    public int Height { get; }

    public int Channels { get; }

    public string FilePath { get; }
}
