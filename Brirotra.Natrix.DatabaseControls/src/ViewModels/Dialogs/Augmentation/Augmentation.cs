using System.Text.Json.Serialization;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    /// <summary>
    /// A class for the augmentation, with the type of augmentations to perform.
    ///
    /// The actual parameters to use when performing one of the augmentations
    /// are in the <see cref="AugmentationParamsBase"/>.
    /// </summary>
    public class Augmentation
    {
        [JsonPropertyName("name")]
        public string Name { get; }

        /// <summary>
        /// Declared as the base type so that the polymorphic discriminator is written out.
        /// </summary>
        [JsonPropertyName("params")]
        public AugmentationParamsBase AugmentationParams { get; }

        public Augmentation(string name, AugmentationParamsBase augmentationParams)
        {
            Name = name; 
            AugmentationParams = augmentationParams;
        }
    }
}
