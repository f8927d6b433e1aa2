/*
 * Wraps one named bounding box annotation and turns any property change raised by its box into a
 * modified flag on the annotation. The box subscription moves when the box is replaced and is
 * removed by Delete, and IRaisePropertyChanged lets other code raise notifications on this object.
 */
using System.Windows.Media;
using MiveLia.Wpf.UndoRedo;
using Prism.Mvvm;

namespace MiveLia.Modules.ImageSession.ViewModels
{
    public class ImageSessionLabelTrackAnnotationViewModel : BindableBase, IRaisePropertyChanged
    {
        private AnnotationBoundingBoxViewModel _boundingBox;
        private bool _visible;
        private bool _isModified;
        private bool _isSelected;

        public ImageSessionLabelTrackAnnotationViewModel(string name,
            AnnotationBoundingBoxViewModel boundingBoxViewModel,
            IUndoRedoContext undoRedoContext,
            bool visible = true)
        {
            _boundingBox = boundingBoxViewModel;
            Name = name;
            Visible = visible;
            // From here on, every change the box reports sets IsModified, whatever property it
            // names.
            BoundingBox.PropertyChanged += BoundingBoxOnPropertyChanged;
        }

        private void BoundingBoxOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsModified = true;
        }

        public string Name { get; set; }

        public AnnotationBoundingBoxViewModel BoundingBox
        {
            get => _boundingBox;
            set
            {
                // The old box is captured before SetProperty overwrites the field, and the handler
                // moves only when the new box differs, so assigning an equal box does not
                // subscribe twice.
                var oldBoundingBox = _boundingBox;
                if (SetProperty(ref _boundingBox, value))
                {
                    oldBoundingBox.PropertyChanged -= BoundingBoxOnPropertyChanged;
                    value.PropertyChanged += BoundingBoxOnPropertyChanged;
                }
            }
        }

        public Brush Color { get; set; }

        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }

        public bool IsModified
        {
            get => _isModified;
            set => SetProperty(ref _isModified, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Detaches from the box so later box edits no longer mark this annotation modified.
        /// </summary>
        public void Delete()
        {
            BoundingBox.PropertyChanged -= BoundingBoxOnPropertyChanged;
        }

        void IRaisePropertyChanged.RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
