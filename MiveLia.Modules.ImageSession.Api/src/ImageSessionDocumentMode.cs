/*
 * The two modes of a session document, Capture or Browse.
 */
namespace MiveLia.Modules.ImageSession.Api
{
    public enum ImageSessionDocumentMode
    {
        Capture,
        Browse,
    }
}
