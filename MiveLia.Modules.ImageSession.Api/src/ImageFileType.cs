/*
 * The image file types a capture can use, Jpg or Png.
 */
namespace MiveLia.Modules.ImageSession.Api
{
    public enum ImageFileType
    {
        Jpg,
        Png,
    }
}
