/*
 * Holds one label track: a set of annotations plus a count of annotations per annotation name.
 * Both are immutable collections that are replaced whole on each add or delete, so bindings see a
 * new instance. The track listens to each member annotation and sets its own IsModified when an
 * annotation reports itself modified, and adding or deleting also sets it. Changing Visible pushes
 * the same value down to every annotation.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using Prism.Mvvm;

namespace MiveLia.Modules.ImageSession.ViewModels
{
    public class ImageSessionLabelTrackViewModel : BindableBase
    {
        private ImmutableHashSet<ImageSessionLabelTrackAnnotationViewModel> _annotations;
        private ImmutableDictionary<string, int> _countPerClass;
        private bool _visible;
        private string _name;
        private bool _isModified;

        public ImageSessionLabelTrackViewModel(string name, IList<ImageSessionLabelTrackAnnotationViewModel> annotations, bool isVisible = true)
        {
            _name = name;
            _annotations =
                annotations.Select((a) =>
                {
                    a.PropertyChanged += Annotation_PropertyChanged;
                    return a;
                }).ToImmutableHashSet();
            _visible = isVisible;
            // Counts start from the given list grouped by Name; for names car, car, person this
            // yields car 2 and person 1.
            _countPerClass =
                _annotations.GroupBy(x => x.Name)
                    .ToImmutableDictionary(
                        x => x.Key,
                        x => x.Count());
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (SetProperty(ref _visible, value))
                {
                    foreach (var annotation in _annotations)
                    {
                        annotation.Visible = value;
                    }
                }
            }
        }

        public bool IsModified
        {
            get => _isModified;
            set => SetProperty(ref _isModified, value);
        }

        public IReadOnlySet<ImageSessionLabelTrackAnnotationViewModel> Annotations
        {
            get => _annotations;
            // Anything other than an ImmutableHashSet, null included, is stored as the empty set.
            private set => SetProperty(ref _annotations, value as ImmutableHashSet<ImageSessionLabelTrackAnnotationViewModel> ?? ImmutableHashSet<ImageSessionLabelTrackAnnotationViewModel>.Empty);
        }

        public IReadOnlyDictionary<string, int> CountPerClass
        {
            get => _countPerClass;
            private set => SetProperty(ref _countPerClass, value as ImmutableDictionary<string, int> ?? ImmutableDictionary<string, int>.Empty);
        }

        public void DeleteAnnotation(ImageSessionLabelTrackAnnotationViewModel annotationToDelete)
        {
            if (!Annotations.Contains(annotationToDelete))
            {
                return;
            }

            // The annotation drops its box subscription and the track drops its annotation
            // subscription before removal, so a deleted annotation no longer flags this track.
            annotationToDelete.Delete();
            annotationToDelete.PropertyChanged -= Annotation_PropertyChanged;
            Annotations = _annotations.Remove(annotationToDelete);
            var builder = ImmutableDictionary.CreateBuilder<string, int>();
            builder.AddRange(_countPerClass);
            // The entry stays at zero rather than being removed, so car 1 becomes car 0. The
            // annotation's Name must still equal the key it was counted under, or the builder's
            // indexer throws KeyNotFoundException.
            builder[annotationToDelete.Name] -= 1;
            CountPerClass = builder.ToImmutable();
            IsModified = true;
        }

        private void Annotation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only raises the track's flag; an annotation being reset to false leaves the track's
            // flag as it is.
            if (e.PropertyName == nameof(IsModified) && sender is ImageSessionLabelTrackAnnotationViewModel annotation && annotation.IsModified)
            {
                IsModified = true;
            }
        }

        public void AddAnnotation(ImageSessionLabelTrackAnnotationViewModel annotationToAdd)
        {
            if (_annotations.Contains(annotationToAdd))
            {
                return;
            }
            annotationToAdd.PropertyChanged += Annotation_PropertyChanged;
            Annotations = _annotations.Add(annotationToAdd);
            var builder = ImmutableDictionary.CreateBuilder<string, int>();
            builder.AddRange(_countPerClass);
            // A name seen for the first time starts at 0 and is then raised to 1.
            if (!builder.ContainsKey(annotationToAdd.Name))
            {
                builder.Add(annotationToAdd.Name, 0);
            }
            builder[annotationToAdd.Name] += 1;
            CountPerClass = builder.ToImmutable();
            // Setting IsModified raises PropertyChanged, which the owning session view model
            // listens to.
            IsModified = true;
        }
    }
}
