using System.Collections.Generic;
using System.Collections.ObjectModel;
using MiveLia.Modules.SyntaxEditor.Api;
using Prism.Mvvm;
using QuaneniaSoftware.Text.Searching;

namespace MiveLia.Modules.SyntaxEditor.Services
{
	/// <summary>
	/// Shared state of the syntax editor: the registered languages, the error list of the active
	/// document and the last search result.
	/// </summary>
	internal class SyntaxEditorService : BindableBase, ISyntaxEditorService
	{
		private ISearchResultSet? _searchResult;

		public IList<Language> Languages { get; } = new List<Language>();

		public ObservableCollection<ErrorRow> Errors { get; } = new ObservableCollection<ErrorRow>();

		/// <summary>
		/// Setting it raises PropertyChanged, which the find and replace tool follows.
		/// </summary>
		public ISearchResultSet? SearchResult
		{
			get => _searchResult;
			set => SetProperty(ref _searchResult, value);
		}
	}
}
