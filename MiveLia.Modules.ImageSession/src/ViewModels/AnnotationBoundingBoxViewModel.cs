/*
 * Holds an annotation box as four edges in fractions of the image size and derives Width and
 * Height from them. Each edge setter also raises the change of the size it feeds, so a binding to
 * Width or Height updates when an edge moves.
 */
using Prism.Mvvm;

namespace MiveLia.Modules.ImageSession.ViewModels
{
    /// <summary>
    /// The edges of an annotation box as fractions of the image size, from 0 to 1.
    /// </summary>
    public class AnnotationBoundingBoxViewModel : BindableBase
    {
        private double _left;
        private double _right;
        private double _top;
        private double _bottom;

        public AnnotationBoundingBoxViewModel(double left, double right, double top, double bottom)
        {
            _left = left;
            _right = right;
            _top = top;
            _bottom = bottom;
        }

        public double Left
        {
            get => _left;
            set
            {
                // SetProperty returns false for an unchanged value, so Width is re-raised only on
                // a real change.
                if (SetProperty(ref _left, value))
                    RaisePropertyChanged(nameof(Width));
            }
        }

        public double Right
        {
            get => _right;
            set
            {
                if (SetProperty(ref _right, value))
                    RaisePropertyChanged(nameof(Width));
            }
        }

        public double Top
        {
            get => _top;
            set
            {
                if (SetProperty(ref _top, value))
                    RaisePropertyChanged(nameof(Height));
            }
        }

        public double Bottom
        {
            get => _bottom;
            set
            {
                if (SetProperty(ref _bottom, value))
                    RaisePropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        /// Example: Left 0.2 and Right 0.5 give a Width of 0.3. Nothing here keeps Right above
        /// Left, so swapped edges give a negative size.
        /// </summary>
        public double Width => Right - Left;

        public double Height => Bottom - Top;
    }
}
