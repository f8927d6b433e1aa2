
using System.Windows;

namespace Brirotra.Natrix.DatabaseControls.ViewModels
{
    /// <summary>
    /// The different modes of the <see cref="LabelDisplay"/>.
    /// </summary>
    public enum LabelDisplayMode
    {
        /// <summary>
        /// Display label summary using the number of segments in each category.
        /// </summary>
        Count,
        /// <summary>
        /// Display label summary using the duration of the segments in each category.
        /// </summary>
        Time,
    }
}
