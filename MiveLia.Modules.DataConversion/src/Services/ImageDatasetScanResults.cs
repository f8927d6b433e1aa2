/*
 * Holds a scan's image samples, as a read-only wrapper over the given list, plus optional
 * statistics that the conversion service leaves null.
 */
using System.Collections.ObjectModel;

namespace MiveLia.Modules.DataConversion.Services;

public class ImageDatasetScanResults
{
    public ImageDatasetStatistics? Statistics { get; }

    public ReadOnlyCollection<ImageSample> ImageSamples { get; }

    public ImageDatasetScanResults(ImageDatasetStatistics? statistics, IList<ImageSample> imageSamples)
    {
        Statistics = statistics;
        ImageSamples = new ReadOnlyCollection<ImageSample>(imageSamples);
    }
}
