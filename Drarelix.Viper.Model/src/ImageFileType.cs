namespace Drarelix.Viper.Model;

/// <summary>
/// Encoding of the images an image collection node stores. The image session module has its own
/// enum of the same name; the studio maps between the two.
/// </summary>
public enum ImageFileType
{
    Jpg,
    Png
}
