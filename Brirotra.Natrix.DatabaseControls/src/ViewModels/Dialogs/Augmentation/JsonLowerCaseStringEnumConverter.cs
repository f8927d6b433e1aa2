using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    /// <summary>
    /// This converter makes sure that the enum string wrote as a snake_case lower string.
    /// So for instance the enum "DistributePerLabel" has to be sent into the application
    /// as the string "distribute_per_label".
    /// </summary>
    public class JsonLowerCaseStringEnumConverter : JsonStringEnumConverter
    {
        /// <summary>
        /// The true argument still allows integer values when reading JSON, alongside the
        /// snake_case names.
        /// </summary>
        public JsonLowerCaseStringEnumConverter() : base(JsonNamingPolicy.SnakeCaseLower, true)
        {
        }
    }
}
