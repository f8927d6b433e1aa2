using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    /// <summary>
    /// A class for the augmentation.
    /// </summary>
    public class AugmentationConfig
    {
        /// <summary>
        /// The entire augmentation object is serialized into JSON that is sent into the application.
        /// </summary>
        [JsonPropertyName("augmentations")]
        public List<Augmentation> Augmentations { get; }

        /// <summary>
        /// This gathers the input files into one place, and is not a part of the Augmentation part.
        /// </summary>
        [JsonPropertyName("input_files")]
        public List<string> InputFiles { get; }

        /// <summary>
        /// This gathers the output files into one place, and is not a part of the Augmentation part.
        /// </summary>
        [JsonPropertyName("output_dir")]
        public string OutputDirectory { get; }

        /// <summary>
        /// The list allows several techniques in one configuration, but the background-sound dialog
        /// always supplies exactly one.
        /// </summary>
        public AugmentationConfig(List<Augmentation> augmentations, List<string> inputFiles, string outputDirectory)
        {
            Augmentations = augmentations;
            InputFiles = inputFiles;
            OutputDirectory = outputDirectory;
        }
    }
}
