/*
 * A bindable copy of an ImageAugmentation object, made for editing in the UI. It holds fifteen
 * values: fourteen doubles and one CopyPasteMode. Each setter stores its value through
 * BindableBase.SetProperty with _project.SetModified as the callback. The project is therefore
 * marked as modified only when a value actually changes, and raising property-changed also
 * refreshes any bound controls. LoadModel fills the properties from a model object, and
 * UpdateModel writes them back. The model object is changed only by UpdateModel.
 */
using Brirotra.Natrix.Project;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixProject.ViewModels
{
    public class ImageAugmentationViewModel : BindableBase
    {
        /// <summary>
        /// Read-only reference, assigned once. Every setter depends on it to flag unsaved changes.
        /// </summary>
        private readonly IProject _project;

        /// <summary>
        /// Does not load any values. Until LoadModel is called, every property holds its default.
        /// </summary>
        public ImageAugmentationViewModel(IProject project)
        {
            _project = project;
        }

        public double Degrees
        {
            get { return _degrees; }
            set
            {
                // SetModified runs after the field is stored and the change notification is
                // raised. It runs only when the new value differs.
                SetProperty(ref _degrees, value, _project.SetModified);
            }
        }

        public double Translate
        {
            get { return _translate; }
            set
            {
                SetProperty(ref _translate, value, _project.SetModified);
            }
        }

        public double Scale
        {
            get { return _scale; }
            set
            {
                SetProperty(ref _scale, value, _project.SetModified);
            }
        }

        public double Shear
        {
            get { return _shear; }
            set
            {
                SetProperty(ref _shear, value, _project.SetModified);
            }
        }

        /// <summary>
        /// This setting is a double, not a bool, so it can hold any value and is copied through
        /// unchanged. The same is true of FlipUpDown.
        /// </summary>
        public double FlipLeftRight
        {
            get { return _flipLeftRight; }
            set
            {
                SetProperty(ref _flipLeftRight, value, _project.SetModified);
            }
        }

        public double FlipUpDown
        {
            get { return _flipUpDown; }
            set
            {
                SetProperty(ref _flipUpDown, value, _project.SetModified);
            }
        }

        public double Perspective
        {
            get { return _perspective; }
            set
            {
                SetProperty(ref _perspective, value, _project.SetModified);
            }
        }

        /// <summary>
        /// No clamping or validation happens here. Whatever the bound control sends is stored.
        /// </summary>
        public double Bgr
        {
            get { return _bgr; }
            set
            {
                SetProperty(ref _bgr, value, _project.SetModified);
            }
        }

        public double Mosaic
        {
            get { return _mosaic; }
            set
            {
                SetProperty(ref _mosaic, value, _project.SetModified);
            }
        }

        public double Mixup
        {
            get { return _mixup; }
            set
            {
                SetProperty(ref _mixup, value, _project.SetModified);
            }
        }

        /// <summary>
        /// The enum and the separate CopyPaste double below are independent values. Changing one
        /// does not touch the other.
        /// </summary>
        public CopyPasteMode CopyPasteMode
        {
            get { return _copyPasteMode; }
            set
            {
                SetProperty(ref _copyPasteMode, value, _project.SetModified);
            }
        }

        /// <summary>
        /// Like the other doubles, this is copied as it stands, with no check against
        /// CopyPasteMode.
        /// </summary>
        public double CopyPaste
        {
            get { return _copyPaste; }
            set
            {
                SetProperty(ref _copyPaste, value, _project.SetModified);
            }
        }

        public double HsvSaturation
        {
            get { return _hsvSaturation; }
            set
            {
                SetProperty(ref _hsvSaturation, value, _project.SetModified);
            }
        }

        public double HsvValue
        {
            get { return _hsvValue; }
            set
            {
                SetProperty(ref _hsvValue, value, _project.SetModified);
            }
        }

        public double HsvHue
        {
            get { return _hsvHue; }
            set
            {
                SetProperty(ref _hsvHue, value, _project.SetModified);
            }
        }

        /// <summary>
        /// Backing fields, declared after the properties. They start at 0 or the enum's zero value.
        /// </summary>
        private double _degrees;
        private double _translate;
        private double _scale;
        private double _shear;
        private double _flipLeftRight;
        private double _flipUpDown;
        private double _perspective;
        private double _bgr;
        private double _mosaic;
        private double _mixup;
        private CopyPasteMode _copyPasteMode;
        private double _copyPaste;
        private double _hsvSaturation;
        private double _hsvValue;
        private double _hsvHue;

        /// <summary>
        /// Assigns through the public setters. Each value that differs from the current one raises
        /// PropertyChanged and calls SetModified, so loading real data into a fresh instance
        /// usually marks the project as modified.
        /// </summary>
        public void LoadModel(ImageAugmentation augmentation)
        {
            Degrees = augmentation.Degrees;
            Translate = augmentation.Translate;
            Scale = augmentation.Scale;
            Shear = augmentation.Shear;
            FlipLeftRight = augmentation.FlipLeftRight;
            FlipUpDown = augmentation.FlipUpDown;
            Perspective = augmentation.Perspective;
            Bgr = augmentation.Bgr;
            Mosaic = augmentation.Mosaic;
            Mixup = augmentation.Mixup;
            // The enum is loaded in the same order as the other values. No property depends on
            // another here, so the order has no effect.
            CopyPasteMode = augmentation.CopyPasteMode;
            CopyPaste = augmentation.CopyPaste;
            HsvSaturation = augmentation.HsvSaturation;
            HsvValue = augmentation.HsvValue;
            HsvHue = augmentation.HsvHue;
        }

        /// <summary>
        /// Writes all fifteen values without condition. Nothing is raised and the project flag is
        /// not touched.
        /// </summary>
        public void UpdateModel(ImageAugmentation augmentation)
        {
            augmentation.Degrees = Degrees;
            augmentation.Translate = Translate;
            augmentation.Scale = Scale;
            augmentation.Shear = Shear;
            augmentation.FlipLeftRight = FlipLeftRight;
            augmentation.FlipUpDown = FlipUpDown;
            augmentation.Perspective = Perspective;
            augmentation.Bgr = Bgr;
            augmentation.Mosaic = Mosaic;
            augmentation.Mixup = Mixup;
            augmentation.CopyPasteMode = CopyPasteMode;
            augmentation.CopyPaste = CopyPaste;
            augmentation.HsvSaturation = HsvSaturation;
            augmentation.HsvValue = HsvValue;
            // The caller passes the target instance and keeps ownership of it. This method only
            // overwrites its fields.
            augmentation.HsvHue = HsvHue;
        }
    }
}
