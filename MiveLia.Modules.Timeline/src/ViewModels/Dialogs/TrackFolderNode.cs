/*
 * One folder in the template browser's path tree: a name, child folders and the templates stored
 * directly at that path. It starts expanded, so the tree opens fully visible.
 */
using System.Collections.Generic;
using MiveLia.Modules.Timeline.Api;
using Prism.Mvvm;

namespace MiveLia.Modules.Timeline.ViewModels.Dialogs;

internal class TrackFolderNode : BindableBase
{
    private bool _isExpanded;

    public string Name { get; }
    public List<TrackFolderNode> Children { get; } = new List<TrackFolderNode>();
    public List<TrackTemplate> Templates { get; } = new List<TrackTemplate>();

    public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }

    public TrackFolderNode(string name)
    {
        Name = name;
        IsExpanded = true;
    }
}
