/*
 * Plain mutable data with no logic, describing one kind of track offered through the service's
 * TrackTemplates.
 */
using System.Windows.Media;

namespace MiveLia.Modules.Timeline.Api
{
    public class TrackTemplate
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ImageSource Icon { get; set; }
        public string DefaultTrackName { get; set; }
        public string DisplayPath { get; set; }
        public string CreateTrackDialog { get; set; }

    }
}
