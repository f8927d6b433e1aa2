using System.Windows;
using Brirotra;
using Brirotra.Logger;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.Timeline.Controls;

namespace MiveLia.Modules.Timeline.Controls
{
    internal partial class MouseDragTimeBehaviour
    {
        /// <summary>
        /// Identifies the <see cref="Timeline"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TimelineProperty =
            DependencyProperty.Register(nameof(Timeline), typeof(ITimelineViewModel), typeof(MouseDragTimeBehaviour));

        /// <summary>
        /// Identifies the <see cref="Viewport" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty =
            DependencyProperty.Register(nameof(Viewport), typeof(TimeInterval), typeof(MouseDragTimeBehaviour), 
                new PropertyMetadata(TimeInterval.Zero, OnViewportChanged));


        /// <summary>
        /// Defaults to Select, so only the right button drags until MouseTool is set to Pan.
        /// </summary>
        public static readonly DependencyProperty MouseToolProperty =
            DependencyProperty.Register(nameof(MouseTool), typeof(TimelineMouseTool), typeof(MouseDragTimeBehaviour),
                new PropertyMetadata(TimelineMouseTool.Select, OnMouseToolChanged));
        /// <summary>
        /// Receives the zoom requests from the wheel; when it is null the wheel is ignored.
        /// </summary>
        public ITimelineViewModel? Timeline
        {
            get => (ITimelineViewModel?)GetValue(TimelineProperty);
            set => SetValue(TimelineProperty, value);
        }
    }
}
