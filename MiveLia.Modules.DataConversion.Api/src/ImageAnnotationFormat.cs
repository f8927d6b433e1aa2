/*
 * Lists the annotation formats that image dataset conversion can be asked to use, including a
 * NoLabels value.
 */
namespace MiveLia.Modules.DataConversion.Api
{
    public enum ImageAnnotationFormat
    {
        PascalVoc,
        Coco,
        Yolo,
        LabelXml,
        NoLabels,
    }
}
