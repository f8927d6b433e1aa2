using System.Windows.Controls;

namespace MiveLia.Modules.Timeline.Controls
{
    /// <summary>
    /// A title strip/column displayed on a <see cref="TimelineEdit"/> track.
    /// </summary>
    internal partial class TrackTitle : UserControl
    {
        #region *** Constructors ***

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackTitle"/> class.
        /// </summary>
        public TrackTitle()
        {
            // Loads the XAML part, which declares no content of its own.
            this.InitializeComponent();
        }

        #endregion
    }
}
