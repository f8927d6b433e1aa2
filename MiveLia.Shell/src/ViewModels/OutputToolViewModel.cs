/*
 * Turns the output pane into a tool. Its view gets the output window service through a property,
 * and the constructor sets the pane's title, description and bottom dock side.
 */
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Shell.Api.Services;

namespace MiveLia.Shell.ViewModels;

/// <summary>
/// The output pane, docked at the bottom.
/// </summary>
internal class OutputToolViewModel : ToolBase
{
    public IOutputWindowService OutputWindowService { get; }

    public OutputToolViewModel(IOutputWindowService outputWindowService)
    {
        OutputWindowService = outputWindowService;
        Title = "Output";
        Description = "Messages of the studio and its tools.";
        DefaultDockSide = ToolDockSide.Bottom;
    }
}
