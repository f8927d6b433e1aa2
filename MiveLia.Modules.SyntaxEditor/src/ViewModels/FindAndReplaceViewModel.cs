/*
 * Backs the find and replace panel. Bound properties hold the search text and options. Each
 * command packs them into a fresh EditorSearchOptions, runs the matching operation on the active
 * document's searcher and stores the result in the shared syntax editor service. A listener on
 * that service's SearchResult copies the options of any new result back into the panel, so
 * searches started elsewhere show up here. Commands do nothing when the active document is not a
 * SyntaxDocumentViewModel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using QuaneniaSoftware.Text.Searching;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Implementation;
using MiveLia.Modules.SyntaxEditor.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;

namespace MiveLia.Modules.SyntaxEditor.ViewModels
{
    public class FindAndReplaceViewModel : ToolBase
    {
        private readonly IDocumentService _documentService;
        private readonly ISyntaxEditorService _syntaxEditorService;
        private bool _canToggleReplace;
        private bool _isReplaceVisible;
        private bool _isFindAllButtonVisible;
        /// <summary>
        /// Passed unchanged into every search, and overwritten from the options of each incoming
        /// search result.
        /// </summary>
        private ISearchPatternProvider _patternProvider;
        private string _replaceText;
        private string _findText;
        private bool _searchUp;
        private bool _matchCase;
        private bool _matchWholeWord;
        private bool _isOptionsPanelExpanded;
        /// <summary>
        /// Held as text. Only the exact value "Document" searches the whole document; any other
        /// string, including null, maps to the selected range in CreateOptions.
        /// </summary>
        private string _scope;
        /// <summary>
        /// Starts as an empty list; the constructor never fills it.
        /// </summary>
        private IEnumerable<ISearchPatternProvider> _patternProviders;

        public ICommand ReplaceAllCommand { get; }
        public ICommand FindAllCommand { get; }
        public ICommand ReplaceNextCommand { get; }
        public ICommand FindNextCommand { get; }
        public ICommand ToggleOptionsPanelExpandedCommand { get; }

        public bool CanToggleReplace
        {
            get => _canToggleReplace;
            set => SetProperty(ref _canToggleReplace, value);
        }

        public bool IsReplaceVisible
        {
            get => _isReplaceVisible;
            set => SetProperty(ref _isReplaceVisible, value);
        }

        public bool IsFindAllButtonVisible
        {
            get => _isFindAllButtonVisible;
            set => SetProperty(ref _isFindAllButtonVisible, value);
        }

        public IEnumerable<ISearchPatternProvider> PatternProviders
        {
            get => _patternProviders;
            set => SetProperty(ref _patternProviders, value);
        }

        public ISearchPatternProvider PatternProvider
        {
            get => _patternProvider;
            set => SetProperty(ref _patternProvider, value);
        }

        public string ReplaceText
        {
            get => _replaceText;
            set => SetProperty(ref _replaceText, value);
        }

        public string FindText
        {
            get => _findText;
            set => SetProperty(ref _findText, value);
        }

        public bool SearchUp
        {
            get => _searchUp;
            set => SetProperty(ref _searchUp, value);
        }

        public bool MatchCase
        {
            get => _matchCase;
            set => SetProperty(ref _matchCase, value);
        }

        public bool MatchWholeWord
        {
            get => _matchWholeWord;
            set => SetProperty(ref _matchWholeWord, value);
        }

        public bool IsOptionsPanelExpanded
        {
            get => _isOptionsPanelExpanded;
            set => SetProperty(ref _isOptionsPanelExpanded, value);
        }

        public string Scope
        {
            get => _scope;
            set => SetProperty(ref _scope, value);
        }

        public FindAndReplaceViewModel(IDocumentService documentService, ISyntaxEditorService syntaxEditorService)
        {
            DefaultDockSide = ToolDockSide.Right;
            Icon = Images.FromResource("IconsVS/Search.png", "MiveLia.Wpf");
            Title = "Find & Replace";
            Description = "Finds or replaces text within the primary document";
            IsOpen = true;

            _syntaxEditorService = syntaxEditorService;
            syntaxEditorService.PropertyChanged += SyntaxEditorService_PropertyChanged;

            _documentService = documentService;
            documentService.PropertyChanged += DocumentService_PropertyChanged;

            // The defaults show the replace row and the options panel, search forward, ignore case
            // and whole-word rules, and cover the whole document.
            CanToggleReplace = true;
            IsReplaceVisible = true;
            IsFindAllButtonVisible = true;
            ReplaceText = "";
            FindText = "";
            SearchUp = false;
            MatchCase = false;
            MatchWholeWord = false;
            IsOptionsPanelExpanded = true;
            Scope = "Document";
            PatternProviders = new List<ISearchPatternProvider>();

            // The replace commands are enabled only while the replace row is visible, and
            // ObservesProperty re-evaluates CanExecute whenever IsReplaceVisible changes. The find
            // commands are always enabled.
            ReplaceAllCommand = new DelegateCommand(ReplaceAll, () => IsReplaceVisible).ObservesProperty(() => IsReplaceVisible);
            FindAllCommand = new DelegateCommand(FindAll);
            ReplaceNextCommand = new DelegateCommand(ReplaceNext, () => IsReplaceVisible).ObservesProperty(() => IsReplaceVisible);
            FindNextCommand = new DelegateCommand(FindNext);
            ToggleOptionsPanelExpandedCommand = new DelegateCommand(ToggleOptionsPanelExpanded);
        }

        private void ToggleOptionsPanelExpanded()
        {
            IsOptionsPanelExpanded = !IsOptionsPanelExpanded;
        }

        private void FindNext()
        {
            // Blank or whitespace-only find text makes this a no-op, so the previous SearchResult
            // stays as it was.
            if (string.IsNullOrWhiteSpace(FindText))
                return;

            if (_documentService.ActiveDocument is SyntaxDocumentViewModel document)
                _syntaxEditorService.SearchResult = document.EditorView.Searcher.FindNext(CreateOptions());
        }

        private void ReplaceNext()
        {
            if (string.IsNullOrWhiteSpace(FindText))
                return;

            // Both replace operations also require non-blank replacement text, so a replace with
            // an empty or whitespace-only string does nothing.
            if (string.IsNullOrWhiteSpace(ReplaceText))
                return;

            if (_documentService.ActiveDocument is SyntaxDocumentViewModel document)
                _syntaxEditorService.SearchResult = document.EditorView.Searcher.ReplaceNext(CreateOptions());
        }

        private void FindAll()
        {
            if (string.IsNullOrWhiteSpace(FindText))
                return;

            // The null-conditional chain stores null as SearchResult when the document has no
            // editor view or searcher.
            if (_documentService.ActiveDocument is SyntaxDocumentViewModel document)
                _syntaxEditorService.SearchResult = document.EditorView?.Searcher?.FindAll(CreateOptions());
        }

        private void ReplaceAll()
        {
            if (string.IsNullOrWhiteSpace(FindText))
                return;

            if (string.IsNullOrWhiteSpace(ReplaceText))
                return;

            if (_documentService.ActiveDocument is SyntaxDocumentViewModel document)
                _syntaxEditorService.SearchResult = document.EditorView.Searcher.ReplaceAll(CreateOptions());
        }

        /// <summary>
        /// Builds a new options object on every call from the current bound values. ReplaceText is
        /// included even for find operations, and Scope is mapped as described on its field.
        /// </summary>
        private IEditorSearchOptions CreateOptions()
        {
            return new EditorSearchOptions
            {
                FindText = this.FindText,
                ReplaceText = this.ReplaceText,
                MatchCase = this.MatchCase,
                MatchWholeWord = this.MatchWholeWord,
                SearchUp = this.SearchUp,
                Scope = Scope == "Document" ? EditorSearchScope.Document : EditorSearchScope.SelectedRange,
                PatternProvider = PatternProvider,
            };
        }

        /// <summary>
        /// Reacts only to SearchResult changes and ignores results whose options are null. Each
        /// command here sets SearchResult, so this handler also runs after every local search and
        /// writes back the values that were just sent. Scope is not copied back, so the panel keeps
        /// its own scope choice.
        /// </summary>
        private void SyntaxEditorService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISyntaxEditorService.SearchResult))
            {
                var options = _syntaxEditorService.SearchResult?.Options;
                if (options != null)
                {
                    FindText = options.FindText;
                    ReplaceText = options.ReplaceText;
                    MatchCase = options.MatchCase;
                    MatchWholeWord = options.MatchWholeWord;
                    SearchUp = options.SearchUp;
                    PatternProvider = options.PatternProvider;
                }
            }
        }

        private void DocumentService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
