/*
 * Holds one extension-to-editor binding as observable state. The extension, name, window flag and
 * editor raise PropertyChanged through SetProperty when replaced, so bound views update; the icon
 * is fixed once built.
 */
using System.Windows.Media;
using MiveLia.Modules.SolutionExplorer.Api;
using Prism.Mvvm;

namespace MiveLia.Modules.SolutionExplorer.Services;

/// <summary>
/// Binds a file extension to the editor that opens it.
/// </summary>
internal class FileExtensionAssociation : BindableBase, IFileExtensionAssociation
{
    private string _extension;
    private string _name;
    private bool _windowAssociation;
    private IEditorConfiguration _editor;

    public string Extension { get => _extension; set => SetProperty(ref _extension, value); }
    public ImageSource Icon { get; }
    public string Name { get => _name; set => SetProperty(ref _name, value); }
    public bool WindowAssociation { get => _windowAssociation; set => SetProperty(ref _windowAssociation, value); }
    public IEditorConfiguration Editor { get => _editor; set => SetProperty(ref _editor, value); }

    /// <summary>
    /// Fills the backing fields directly, so building an association raises no change
    /// notifications; only later property sets do.
    /// </summary>
    public FileExtensionAssociation(string extension, string name, ImageSource icon, bool windowAssociation, IEditorConfiguration editor)
    {
        _extension = extension;
        _name = name;
        Icon = icon;
        _windowAssociation = windowAssociation;
        _editor = editor;
    }
}
