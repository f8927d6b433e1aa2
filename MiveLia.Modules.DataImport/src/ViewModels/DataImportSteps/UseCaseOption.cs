/*
 * Defines options for a data-import step, each with a name, a bindable value, a read-only list of
 * sub-options and a kind tag. The one-of variant keeps its list of choices as the value. The
 * file-browse variant sets its value from an open-file dialog.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;

namespace MiveLia.Modules.DataImport.ViewModels.DataImportSteps
{
	class UseCaseOption : BindableBase, IUseCaseOption
	{
		private object _value;

		public string Description { get; }
		public string Name { get; }

		public object Value
		{
			get => _value;
			// Prism's SetProperty raises PropertyChanged only when the new value differs.
			set => SetProperty(ref _value, value);
		}

		public ReadOnlyCollection<IUseCaseOption> SubOptions { get; }
		public UseCaseOptionType UseCaseOptionType { get; set; }

		public UseCaseOption(string name, object value = null,
			List<IUseCaseOption> subOptions = null, UseCaseOptionType useCaseOptionType = UseCaseOptionType.OneOf)
		{
			Name = name;
			Value = value;
			// A null list becomes an empty collection, so SubOptions is never null; a non-null
			// list is wrapped, so later changes to it show through.
			SubOptions = new ReadOnlyCollection<IUseCaseOption>(subOptions ?? new List<IUseCaseOption>());
			UseCaseOptionType = useCaseOptionType;
		}
	}

	class OneOfUseCaseOption : UseCaseOption
	{
		/// <summary>
		/// The choices go into Value, leaving SubOptions empty.
		/// </summary>
		public OneOfUseCaseOption(string name, List<IUseCaseOption> value) : base(name, value,
			useCaseOptionType: UseCaseOptionType.OneOf)
		{
		}
	}

	class FileBrowseOption : UseCaseOption
	{
		private readonly ISystemDialogService _dialogService;
		private readonly string _fileFilter;

		public ICommand BrowseCommand { get; }

		public FileBrowseOption(string name, ISystemDialogService dialogService, string value = null, string fileFilter = null) : base(name, value,
			useCaseOptionType: UseCaseOptionType.FileBrowse)
		{
			_dialogService = dialogService;
			_fileFilter = fileFilter;
			BrowseCommand = new DelegateCommand(ExecuteBrowseCommand);
		}

		private void ExecuteBrowseCommand()
		{
			var file = _dialogService.ShowOpenFileBrowserDialog(_fileFilter, null);
			// A null result leaves the previous Value unchanged.
			if (file is null) return;

			Value = file;
		}
	}
}
