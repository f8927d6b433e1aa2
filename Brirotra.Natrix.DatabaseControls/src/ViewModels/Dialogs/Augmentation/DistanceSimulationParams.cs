/*
 * Holds the settings of a distance simulation augmentation, written to JSON under snake_case keys
 * together with the inherited check_distortion flag. It describes a range from MinDistance to
 * MaxDistance, a minimum RMS that may be null, a room effect flag, a count of augmentations and a
 * distribution type. The constructor copies each value unchecked, so nothing here ensures that the
 * minimum is at most the maximum.
 */
using System.Text.Json.Serialization;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    public class DistanceSimulationParams : AugmentationParamsBase
    {
        [JsonPropertyName("min_distance")]
        public double MinDistance { get; }

        [JsonPropertyName("max_distance")]
        public double MaxDistance { get; }

        [JsonPropertyName("min_rms")]
        public double? MinRms { get; }

        [JsonPropertyName("room_effect")]
        public bool RoomEffect { get; }

        [JsonPropertyName("num_augmentations")]
        public int NumberOfAugmentations { get; }

        [JsonPropertyName("distribution_type")]
        public DistributionType DistributionType { get; }

        public DistanceSimulationParams(
            double minDistance,
            double maxDistance,
            bool checkDistortion,
            double? minRms,
            bool roomEffect,
            int numberOfAugmentations,
            DistributionType distributionType) : base(checkDistortion)
        {
            MinDistance = minDistance;
            MaxDistance = maxDistance;
            MinRms = minRms;
            RoomEffect = roomEffect;
            NumberOfAugmentations = numberOfAugmentations;
            DistributionType = distributionType;
        }
    }
}
