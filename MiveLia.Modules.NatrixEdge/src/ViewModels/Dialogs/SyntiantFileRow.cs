/*
 * One selectable file entry, with a fixed display path, file path and PostSize, plus a Use flag
 * that raises change notification and starts as true.
 */
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixEdge.ViewModels.Dialogs
{
	internal class SyntiantFileRow : BindableBase
	{
		private bool _use;

		public string DisplayPath { get; }
		public string FilePath { get; }
		public bool Use
		{
			get => _use;
			set => SetProperty(ref _use, value);

		}
		public long PostSize { get; }

		public SyntiantFileRow(string displayPath, string filePath, long postSize)
		{
			this.Use = true;
			this.DisplayPath = displayPath;
			this.FilePath = filePath;
			this.PostSize = postSize;
		}
	}
}
