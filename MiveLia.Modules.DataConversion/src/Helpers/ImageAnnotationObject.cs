namespace MiveLia.Modules.DataConversion.Helpers;

/// <summary>
/// One labelled box of an image; Name is the class name (or, for YOLO, the class index as text).
/// </summary>
public record ImageAnnotationObject(BoundingBox BoundingBox, string? Name);
