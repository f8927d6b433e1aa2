/*
 * Edits the error thresholds and the default-config choice of an EdgeCompareTestViewModel passed
 * in as the ViewModel parameter. OnDialogOpened copies the model's values into bindable
 * properties. Accepting writes them all back and closes with OK, but only if some property
 * changed; otherwise accept closes with Cancel, as the cancel command does. Every setter marks the
 * dialog as modified through SetProperty's callback.
 */
using System.Windows;
using Brirotra.Natrix.Storage;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixEdge.ViewModels.Dialogs
{
	internal class TestOptionsDialogViewModel : BindableBase, IDialogAware
	{
		/// <summary>
		/// Set by any setter whose value actually changes. SetProperty runs the callback only on a
		/// change, so assigning an equal value leaves this false.
		/// </summary>
		private bool _modified = false;

		private double _maxAbsoluteError;
		private bool _maxAbsoluteErrorEnabled;

		private double _maxRelativeError;
		private bool _maxRelativeErrorEnabled;

		private double _maxMeanError;
		private bool _maxMeanErrorEnabled;

		private double _maxArgmaxError;
		private bool _maxArgmaxErrorEnabled;

		private double _maxTimestampError;
		private bool _maxTimestampErrorEnabled;

		private bool _useDefaultConfig;

		/// <summary>
		/// The host's view model, which is edited in place on accept rather than returned in the
		/// dialog result.
		/// </summary>
		private EdgeCompareTestViewModel _model;

		private ISystemDialogService _dialogService;


		public string Title => "Test Settings";

		public DelegateCommand CancelDialogCommand { get; set; }
		public DelegateCommand AcceptDialogCommand { get; set; }
		public DialogCloseListener RequestClose { get; }

		public double MaxAbsoluteError
		{
			get => _maxAbsoluteError;
			set => SetProperty(ref _maxAbsoluteError, value, () => _modified = true);
		}
		public bool MaxAbsoluteErrorEnabled
		{
			get => _maxAbsoluteErrorEnabled;
			set => SetProperty(ref _maxAbsoluteErrorEnabled, value, () => _modified = true);
		}

		public double MaxRelativeError
		{
			get => _maxRelativeError;
			set => SetProperty(ref _maxRelativeError, value, () => _modified = true);
		}
		public bool MaxRelativeErrorEnabled
		{
			get => _maxRelativeErrorEnabled;
			set => SetProperty(ref _maxRelativeErrorEnabled, value, () => _modified = true);
		}

		public double MaxTimestampError
		{
			get => _maxTimestampError;
			set => SetProperty(ref _maxTimestampError, value, () => _modified = true);
		}
		public bool MaxTimestampErrorEnabled
		{
			get => _maxTimestampErrorEnabled;
			set => SetProperty(ref _maxTimestampErrorEnabled, value, () => _modified = true);
		}

		public double MaxMeanError
		{
			get => _maxMeanError;
			set => SetProperty(ref _maxMeanError, value, () => _modified = true);
		}
		public bool MaxMeanErrorEnabled
		{
			get => _maxMeanErrorEnabled;
			set => SetProperty(ref _maxMeanErrorEnabled, value, () => _modified = true);
		}
		public double MaxArgmaxError
		{
			get => _maxArgmaxError;
			set => SetProperty(ref _maxArgmaxError, value, () => _modified = true);
		}
		public bool MaxArgmaxErrorEnabled
		{
			get => _maxArgmaxErrorEnabled;
			set => SetProperty(ref _maxArgmaxErrorEnabled, value, () => _modified = true);
		}
		public bool UseDefaultConfig
		{
			get => _useDefaultConfig;
			set => SetProperty(ref _useDefaultConfig, value, () => _modified = true);
		}

		public TestOptionsDialogViewModel(ISystemDialogService dialogService)
		{
			this._dialogService = dialogService;
			CancelDialogCommand = new DelegateCommand(OnCancelDialog);
			AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
		}

		private void OnAcceptDialog()
		{
			// If nothing changed, the model is not written and the host receives Cancel rather
			// than OK.
			if (_modified)
			{
				_model.MaxAbsoluteError = MaxAbsoluteError;
				_model.MaxAbsoluteErrorEnabled = MaxAbsoluteErrorEnabled;
				_model.MaxRelativeError = MaxRelativeError;
				_model.MaxRelativeErrorEnabled = MaxRelativeErrorEnabled;
				_model.MaxMeanError = MaxMeanError;
				_model.MaxMeanErrorEnabled = MaxMeanErrorEnabled;
				_model.MaxArgmaxError = MaxArgmaxError;
				_model.MaxArgmaxErrorEnabled = MaxArgmaxErrorEnabled;
				_model.UseDefaultConfig = UseDefaultConfig;
				_model.MaxTimestampError = MaxTimestampError;
				_model.MaxTimestampErrorEnabled = MaxTimestampErrorEnabled;
				// OK tells the host that its own object now holds the new thresholds.
				RaiseRequestClose(new DialogResult(ButtonResult.OK));
			}
			else
			{
				RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
			}
		}

		private void OnCancelDialog()
		{
			RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
		}

		public virtual void RaiseRequestClose(IDialogResult dialogResult)
		{
			RequestClose.Invoke(dialogResult);
		}

		public bool CanCloseDialog()
		{
			return true;
		}

		public void OnDialogClosed()
		{
		}

		public void OnDialogOpened(IDialogParameters parameters)
		{
			// The model must be supplied, because it is dereferenced right away and kept for
			// OnAcceptDialog to write into.
			_model = parameters.GetValue<EdgeCompareTestViewModel>("ViewModel");
			// These assignments go through the setters, so any model value that differs from a
			// field's initial 0 or false already sets _modified. For example, a MaxAbsoluteError
			// of 0.5 makes a later accept return OK even if the user edits nothing.
			MaxAbsoluteError = _model.MaxAbsoluteError;
			MaxAbsoluteErrorEnabled = _model.MaxAbsoluteErrorEnabled;
			MaxRelativeError = _model.MaxRelativeError;
			MaxRelativeErrorEnabled = _model.MaxRelativeErrorEnabled;
			MaxMeanError = _model.MaxMeanError;
			MaxMeanErrorEnabled = _model.MaxMeanErrorEnabled;
			MaxArgmaxError = _model.MaxArgmaxError;
			MaxArgmaxErrorEnabled = _model.MaxArgmaxErrorEnabled;
			MaxTimestampError = _model.MaxTimestampError;
			MaxTimestampErrorEnabled = _model.MaxTimestampErrorEnabled;
			UseDefaultConfig = _model.UseDefaultConfig;
		}
	}
}
