/*
 * The two annotation modes a session view model can be set to.
 */
namespace MiveLia.Modules.ImageSession.Api
{
    public enum AnnotationMode
    {
        Classification,
        ObjectDetection
    }
}
