/*
 * Describes an editor document that is also a dockable item, raises property change notifications
 * and must be disposed. It exposes editable text with its encoding and line terminator, view state
 * such as zoom and overwrite mode, and zoom and language commands a view can bind to. It also has
 * methods to switch language, configure the document and select a text range.
 */
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
using MiveLia.Shell.Api.Document;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiveLia.Modules.SyntaxEditor.Api;

public interface ISyntaxDocument : IDocument, IDockingItem, INotifyPropertyChanged, IDisposable
{
    string Text { 
        get; 
        set; 
    }
    Encoding Encoding { 
        get; 
        set; 
    }
    LineTerminator LineTerminator { 
        get; 
        set; 
    }
    bool IsOverwriteModeActive { 
        get; 
        set; 
    }
    double ZoomLevel { 
        get; 
        set; 
    }

    IEditorView EditorView { 
        get; 
    }
    ICommand IncreaseZoomLevelCommand { 
        get; 
    }
    ICommand DecreaseZoomLevelCommand { 
        get; 
    }
    ICommand SetLanguageCommand { 
        get; 
    }
    ControlTemplate? DesignerTemplate { 
        get; 
        set; 
    }

    void SetLanguage(Language language);
    void Configure(params object[] args);
    void Select(TextRange range);
}
