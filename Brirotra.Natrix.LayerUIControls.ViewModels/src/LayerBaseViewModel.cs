/*
 * Base view model for one layer's display state, holding its name, description, error text and
 * latest output buffer. Prism's SetProperty raises change notifications for each property. The
 * OutputBuffer setter is what refreshes Shape, TypeName and Rate from the new buffer, and
 * ClearOutput resets them through that same setter. Derived classes receive the project and dialog
 * service through the constructor, and only they can assign PropertiesCommand.
 */
namespace Brirotra.Natrix.LayerUIControls.ViewModels
{
    using Drarelix.Natrix.Model;
    using Drarelix.Natrix.Object;
    using Drarelix.Natrix.Object.Expressions;
    using Brirotra.Natrix.Project;
    using MiveLia.Shell.Api.Services;
    using Prism.Mvvm;
    using System;
    using System.Windows.Input;

    public abstract class LayerBaseViewModel : BindableBase
    {
        private string _displayName;
        private string _errorMessage;
        private IFormattedText _description;
        private Shape _shape;
        private IArrayBuffer _outputBuffer;
        private string _typeName;
        private double _rate;

        protected IProject Project { get; }
        protected ISystemDialogService DialogService { get; }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                SetProperty(ref _displayName, value);
            }
        }

        public IFormattedText Description
        {
            get => _description;
            set { SetProperty(ref _description, value); }
        }

        public IArrayBuffer OutputBuffer
        {
            get => _outputBuffer;
            set
            {
                // The callback runs only when SetProperty sees a value unequal to the stored one,
                // so assigning the same buffer again does not re-derive Shape, TypeName or Rate.
                SetProperty(ref _outputBuffer, value, OutputBufferChanged);
            }
        }


        public double Rate
        {
            get => _rate;
            set
            {
                SetProperty(ref _rate, value);
            }
        }


        public Shape Shape
        {
            get => _shape;
            set
            {
                SetProperty(ref _shape, value);
            }
        }


        public string TypeName
        {
            get => _typeName;
            protected set
            {
                SetProperty(ref _typeName, value);
            }
        }

        public ICommand PropertiesCommand { get; protected set; }

        public string Error
        {
            get => _errorMessage;
            set
            {
                SetProperty(ref _errorMessage, value);
            }
        }

        protected LayerBaseViewModel(IProject project, ISystemDialogService dialogService)
        {
            this.DialogService = dialogService;
            this.Project = project;
        }

        public virtual void ClearOutput()
        {
            this.Error = null;
            // This goes through the property rather than the field so that OutputBufferChanged
            // also clears Shape, TypeName and Rate.
            this.OutputBuffer = null;
        }

        private void OutputBufferChanged()
        {
            // With no buffer, the derived values go back to empty; Rate is a double, so it becomes
            // 0.0 rather than null.
            if (OutputBuffer == null)
            {
                Shape = null;
                TypeName = null;
                Rate = 0.0;
            }
            else
            {
                // These values are read once at assignment, so they reflect the buffer as it was
                // when set.
                Shape = OutputBuffer.Shape;
                TypeName = OutputBuffer.Type.GetLongName();
                Rate = OutputBuffer.DataRateFactor;
            }
        }
    }
}
