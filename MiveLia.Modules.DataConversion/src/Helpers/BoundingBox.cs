namespace MiveLia.Modules.DataConversion.Helpers;

/// <summary>
/// A box in image-relative units (0 to 1): the centre (X, Y) and the size, as YOLO writes them.
/// </summary>
public record BoundingBox(double X, double Y, double Width, double Height);
