/*
 * Carries the settings of the background-noise augmentation and writes them to JSON under
 * snake_case keys, beside the check_distortion flag inherited from the base class. The constructor
 * stores each value as given, keeping the list reference passed in, and does no range checks.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    public class AddBackgroundSoundParams : AugmentationParamsBase
    {
        [JsonPropertyName("background_files")]
        public List<string> BackgroundSoundFiles { get; }

        [JsonPropertyName("snr_db")]
        public double SignalToNoiseRatioInDb { get; }

        [JsonPropertyName("tolerance_db")]
        public double ToleranceInDb { get; }

        [JsonPropertyName("random_seed")]
        public int RandomSeed { get; }

        [JsonPropertyName("background_sound_category")]
        public string BackgroundSoundCategory { get; }

        public AddBackgroundSoundParams(
            List<string> backgroundSoundFiles,
            bool checkDistortion,
            double signalToNoiseRatioInDb,
            double toleranceInDb,
            int randomSeed,
            string backgroundSoundCategory) : base(checkDistortion)
        {
            BackgroundSoundFiles = backgroundSoundFiles;
            SignalToNoiseRatioInDb = signalToNoiseRatioInDb;
            ToleranceInDb = toleranceInDb;
            RandomSeed = randomSeed;
            BackgroundSoundCategory = backgroundSoundCategory;
        }
    }
}
