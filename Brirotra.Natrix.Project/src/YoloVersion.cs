/*
 * YOLO variants to choose from: yolov5n or yolov8n.
 */
namespace Brirotra.Natrix.Project
{
    public enum YoloVersion
    {
        yolov5n,
        yolov8n
    }
}
