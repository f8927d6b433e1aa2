using System.IO;
using System.Linq;
using System.Windows.Input;
using MiveLia.Modules.NatrixEdge.ViewModels.Dialogs;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixEdge.ViewModels.Panels
{
    /// <summary>
    /// The Syntiant options of an .h5 model: the posterior handler, its confidence threshold and
    /// the choice of test files that go with the package.
    /// </summary>
    internal class SyntiantViewModel : BindableBase
    {
        private readonly ISystemDialogService _dialogService;
        private double _confidenceThreshold = 0.5;
        private string _posteriorHandlerFile;
        private string _testFileDirectory;

        public double ConfidenceThreshold
        {
            get => _confidenceThreshold;
            set => SetProperty(ref _confidenceThreshold, value);
        }

        public string PosteriorHandlerFile
        {
            get => _posteriorHandlerFile;
            set => SetProperty(ref _posteriorHandlerFile, value);
        }

        public string TestFileDirectory
        {
            get => _testFileDirectory;
            set => SetProperty(ref _testFileDirectory, value);
        }

        public ICommand SelectTestFilesCommand { get; }

        public SyntiantViewModel(ISystemDialogService dialogService)
        {
            _dialogService = dialogService;
            SelectTestFilesCommand = new DelegateCommand(SelectTestFiles);
        }

        /// <summary>
        /// Lists the files of the test file folder, one row each, for the user to pick from.
        /// </summary>
        private void SelectTestFiles()
        {
            var directory = _dialogService.ShowOpenDirectoryBrowserDialog(TestFileDirectory);
            if (string.IsNullOrWhiteSpace(directory))
            {
                return;
            }

            TestFileDirectory = directory;
            var rows = Directory.GetFiles(directory)
                .Select(x => new SyntiantFileRow(Path.GetFileName(x), x, new FileInfo(x).Length))
                .ToArray();
            _dialogService.ShowDialog("/Modules/NatrixEdge/Dialogs/SyntiantEdgeDialog", new DialogParameters { { "Rows", rows } }, _ => { });
        }
    }
}
