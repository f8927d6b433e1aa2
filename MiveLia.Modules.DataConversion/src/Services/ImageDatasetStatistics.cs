/*
 * Holds a read-only summary of an annotated image dataset: image and annotation counts, per-class
 * counts, heatmaps and a recommended limit on images per session, all set once by the constructor
 * except that limit.
 */
using System.Collections.ObjectModel;

namespace MiveLia.Modules.DataConversion.Services;

public class ImageDatasetStatistics
{
    public ImageDatasetStatistics(int totalImageCount, int nonAnnotatedImagesCount,
        int totalAnnotationCount, int[,] totalAnnotationHeatmap,
        Dictionary<string, int> annotationCountByClass,
        Dictionary<string, int[,]> annotationHeatmapByClass, int maximumNumberOfImagesPerSession)
    {
        TotalImageCount = totalImageCount;
        NonAnnotatedImagesCount = nonAnnotatedImagesCount;
        TotalAnnotationCount = totalAnnotationCount;
        // The dictionaries are wrapped, not copied, so later changes to the caller's dictionaries
        // show through; the heatmap arrays themselves stay writable.
        AnnotationCountByClass = new ReadOnlyDictionary<string, int>(annotationCountByClass);
        AnnotationHeatmapByClass =
            new ReadOnlyDictionary<string, int[,]>(annotationHeatmapByClass);
        TotalAnnotationHeatmap = totalAnnotationHeatmap;
        // The maximumNumberOfImagesPerSession argument becomes
        // RecommendedMaximumNumberOfImagesPerSession, the only property with a setter.
        RecommendedMaximumNumberOfImagesPerSession = maximumNumberOfImagesPerSession;
    }

    public int TotalImageCount { get; }

    public int NonAnnotatedImagesCount { get; }

    public int TotalAnnotationCount { get; }

    public int[,] TotalAnnotationHeatmap { get; }

    public ReadOnlyDictionary<string, int> AnnotationCountByClass { get; }

    public ReadOnlyDictionary<string, int[,]> AnnotationHeatmapByClass { get; }

    public int RecommendedMaximumNumberOfImagesPerSession { get; set; }
}
