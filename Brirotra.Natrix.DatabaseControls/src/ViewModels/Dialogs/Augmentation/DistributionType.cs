using System.Text.Json.Serialization;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    /// <summary>
    /// How augmentation values are distributed.
    /// </summary>
    [JsonConverter(typeof(JsonLowerCaseStringEnumConverter))]
    public enum DistributionType
    {
        /// <summary>
        /// The converter writes this member in lower case, so stored files hold "even".
        /// </summary>
        Even
    }
}
