/*
 * Shared editor state: available languages, an observable error list views can track, and the
 * current search result, which may be null.
 */
using QuaneniaSoftware.Text.Searching;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MiveLia.Modules.SyntaxEditor.Api;

public interface ISyntaxEditorService : INotifyPropertyChanged
{
    IList<Language> Languages { 
        get; 
    }
    ObservableCollection<ErrorRow> Errors { 
        get; 
    }
    ISearchResultSet? SearchResult { 
        get; 
        set; 
    }
}
