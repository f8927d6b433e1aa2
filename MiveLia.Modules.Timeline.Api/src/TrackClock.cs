using System.Windows.Media.Animation;

namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// This is a wrapper around the standard WPF media clock and the service object that facilitates the timing needed
    /// for real-time visualization.
    /// </summary>
    public class TrackClock
    {
        /// <summary>
        /// Service coupled to the application clock.
        /// </summary>
        public IClockService Global { get; }

        /// <summary>
        /// Service that tracks time for a visualizer using media time and local clock for synchronization.
        /// </summary>
        public Clock Native { get; }

        /// <summary>
        /// Both arguments are stored as given without null checks, so Global or Native can be null.
        /// </summary>
        public TrackClock(IClockService clockService, Clock native)
        {
            Global = clockService;
            Native = native;
        }
    }
}
