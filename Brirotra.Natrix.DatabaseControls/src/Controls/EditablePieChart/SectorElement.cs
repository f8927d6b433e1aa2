/*
 * Draws one pie-chart wedge as a ContentControl's content. Its Path has one figure that runs from
 * the control's centre to the Start point, along a clockwise arc to the End point, and back to the
 * centre. UpdateGeometry moves the points of the existing segments whenever Start, End or the
 * render size changes, and also sets TextLocation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Brirotra.Natrix.DatabaseControls.Controls.EditablePieChart
{
    public class SectorElement : ContentControl
    {
        /// <summary>
        /// _path is the whole content of the control. Its three segments are kept as fields so
        /// UpdateGeometry can move their points in place.
        /// </summary>
        private readonly Path _path;
        private readonly PathFigure _figure;
        private readonly LineSegment _line0;
        private readonly LineSegment _line1;
        private readonly ArcSegment _arc;

        private double _start;
        private double _end;

        private Point _textLocation;
        /// <summary>
        /// Raised by the TextLocation setter only when the new point differs from the stored one.
        /// It is a public delegate field, so callers assign or combine handlers directly.
        /// </summary>
        public EventHandler<PointEventArgs> TextLocationChanged;
        public double Start
        {
            get
            {
                return _start;
            }
            set
            {
                // The setter recomputes the wedge even if the value is unchanged, so setting both
                // Start and End runs UpdateGeometry twice.
                _start = value;
                UpdateGeometry();
                InvalidateVisual();
            }
        }

        public double End
        {
            get
            {
                return _end;
            }
            set
            {
                _end = value;
                UpdateGeometry();
                InvalidateVisual();
            }
        }

        public Brush Fill
        {
            get
            {
                return _path.Fill;
            }
            set
            {
                _path.Fill = value;
            }
        }

        public Point TextLocation
        {
            get
            {
                return _textLocation;
            }
            set
            {
                if (_textLocation != value)
                {
                    _textLocation = value;
                    TextLocationChanged?.Invoke(this, new PointEventArgs(value));
                }
            }
        }

        public SectorElement(double start, double end)
        {
            _start = start;
            _end = end;
            _line0 = new LineSegment();
            _line1 = new LineSegment();
            _arc = new ArcSegment
            {
                SweepDirection = SweepDirection.Clockwise
            };
            _figure = new PathFigure
            {
                Segments =
                {
                    _line0,
                    _arc,
                    _line1
                }
            };
            var pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(_figure);
            _path = new Path
            {
                Stroke = Brushes.Black,
                StrokeThickness = 1,
                Fill = new SolidColorBrush(Colors.Red),
                Data = pathGeometry
            };
            Content = _path;

            // ActualWidth and ActualHeight are still zero at this point, so every point collapses
            // to the origin. OnRenderSizeChanged redraws the wedge once the control has a size.
            UpdateGeometry();
        }

        private void UpdateGeometry()
        {
            // The radius is half the smaller side, so the wedge fits the control. For a 200 by 100
            // control, the centre is (100, 50) and the radius is 50.
            var center = new Vector(ActualWidth / 2, ActualHeight / 2);
            var radius = Math.Min(ActualWidth, ActualHeight) / 2;
            var startVector = Util.RadToVect(Start) * radius;
            var startPoint = startVector + center;
            var endVector = Util.RadToVect(End) * radius;
            var endPoint = endVector + center;
            // The label length is four thirds of the radius, about 66.7 for radius 50.
            var labelVector = Util.RadToVect((Util.RadMiddle(Start, End))) * (radius * 4 / 3);
            var labelPoint = (Point)labelVector;

            _figure.StartPoint = (Point)center;
            _line0.Point = (Point)startPoint;
            _arc.Point = (Point)endPoint;
            _arc.Size = new Size(radius, radius);
            // The two endpoints alone allow two arcs. Util.IsLargeArc picks between them, and the
            // direction is fixed as Clockwise in the constructor.
            _arc.IsLargeArc = Util.IsLargeArc(Start, End);
            _line1.Point = (Point)center;
            TextLocation = labelPoint;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateGeometry();
        }
    }
}
