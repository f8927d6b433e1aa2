/*
 * Defines the Node Explorer tool window, which docks on the right by default and shows an
 * application icon. It holds an injected NodeExplorerToolViewModel and exposes it through
 * ViewModel.
 */
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Shell.Api.Services;
using MiveLia.Viper.ViewModels.Tools;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.ViperProject.ToolWindows;

internal class NodeExplorerToolWindow : ToolBase
{
    private readonly IDocumentService _documentService;
    private readonly ISolutionExplorerService _solutionExplorerService;
    private readonly NodeExplorerToolViewModel _viewModel;

    public NodeExplorerToolWindow(NodeExplorerToolViewModel viewModel, IDocumentService documentService, ISolutionExplorerService solutionExplorerService)
    {
        _documentService = documentService;
        _solutionExplorerService = solutionExplorerService;
        _viewModel = viewModel;
        DefaultDockSide = ToolDockSide.Right;
        // The icon is loaded by its resource path from the MiveLia.Wpf assembly, not from this
        // module.
        Icon = Images.FromResource("IconsVS/Application.png", "MiveLia.Wpf");
        Title = "Node Explorer";
    }

    public NodeExplorerToolViewModel ViewModel => _viewModel;
}
