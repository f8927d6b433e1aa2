/*
 * Lets the user choose which files to include, given as SyntiantFileRow items in the Rows
 * parameter. It sums the PostSize of the selected rows, warns when the total is between 1 GiB and
 * 2 GiB, and refuses to accept above 2 GiB. A slider count and the rows' Use flags are kept in
 * step both ways: moving the slider toggles rows in a shuffled order, and toggling a row updates
 * the total and the slider. _inhibitSliderUpdate keeps the slider from being reset while the
 * slider itself is changing rows.
 */
using Brirotra;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using Path = System.IO.Path;

namespace MiveLia.Modules.NatrixEdge.ViewModels.Dialogs
{
	internal class SyntiantEdgeDialogViewModel : BindableBase, IDialogAware
	{
		private ISystemDialogService _dialogService;
		private SyntiantFileRow[] _rows;
		private List<SyntiantFileRow> _rowsShuffled;
		private bool _inhibitSliderUpdate;
		private bool _showSizeWarning;
		private int _sliderRows;
		private long _totalSize;
		private bool _showSizeError;

		public string Title => "Syntiant Quantization Service";
		public DelegateCommand CancelDialogCommand { get; set; }
		public DelegateCommand AcceptDialogCommand { get; set; }
		public DialogCloseListener RequestClose { get; }

		public SyntiantFileRow[] Rows
		{
			get => _rows;
			set => SetProperty(ref _rows, value);
		}

		public int SliderRows
		{
			get => _sliderRows;
			set => SetProperty(ref _sliderRows, value, OnSliderRowsChanged);
		}

		public long TotalPostSize
		{
			get => _totalSize; set => SetProperty(ref _totalSize, value, () =>
			{
				// Show warnings, let the user decide what to do - Ask them to reduce amount of data used for quantization
				this.ShowSizeWarning = value > 1024L * 1024 * 1024 && value < 2048L * 1024 * 1024;
				this.ShowSizeError = value > 2048L * 1024 * 1024;
			});
		}

		public bool ShowSizeWarning { get => _showSizeWarning; set => SetProperty(ref _showSizeWarning, value); }
		public bool ShowSizeError { get => _showSizeError; set => SetProperty(ref _showSizeError, value); }

		public SyntiantEdgeDialogViewModel(ISystemDialogService dialogService)
		{
			_dialogService = dialogService;
			CancelDialogCommand = new DelegateCommand(OnCancelDialog);
			AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
		}

		private void OnSliderRowsChanged()
		{
			_inhibitSliderUpdate = true;
			// Rows are walked in the shuffled order fixed at opening, not in list order, and the
			// loop stops once the used count equals SliderRows.
			foreach (var row in _rowsShuffled)
			{
				// The count is recomputed at each step because toggling a row changes it. For
				// example, with 10 rows all in use and SliderRows at 7, the first three shuffled
				// rows are turned off.
				var curUseCount = _rowsShuffled.Count(x => x.Use);
				if (curUseCount == this.SliderRows) break;
				if (curUseCount < this.SliderRows && row.Use == false) row.Use = true;
				if (curUseCount > this.SliderRows && row.Use == true) row.Use = false;
			}
			_inhibitSliderUpdate = false;
		}

		private void OnAcceptDialog()
		{
			if (this.ShowSizeError)
			{
				_dialogService.ShowErrorDialog("Estimated size cannot be larger than 2 GB. Please limit the amount of data used for quantization using the slider.");
				return;
			}
			RaiseRequestClose(new DialogResult(ButtonResult.OK));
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
			Rows = parameters.GetValue<SyntiantFileRow[]>("Rows");
			_rowsShuffled = new List<SyntiantFileRow>(_rows);
			_rowsShuffled.Shuffle();
			foreach (var row in Rows)
			{
				row.PropertyChanged += Row_PropertyChanged;
			}
			UpdateTotalSize();
		}

		private void Row_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(SyntiantFileRow.Use))
			{
				UpdateTotalSize();
			}
		}

		private void UpdateTotalSize()
		{
			TotalPostSize = Rows.Where(x => x.Use).Sum(x => x.PostSize);
			if (!_inhibitSliderUpdate)
			{
				this.SliderRows = Rows.Count(x => x.Use);
			}
		}
	}
}
