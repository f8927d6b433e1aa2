/*
 * Presents one node library entry as a leaf in the shell tree, taking its name, template and icon
 * from the entry. The default action opens the unit and selection selects it, both through the
 * supplied callbacks. Each callback receives the unit id only when the template is a unit
 * template; for any other template, both actions do nothing.
 */
using System;
using QuaneniaSoftware.Shell;
using Drarelix.Viper.Model;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Viper.ViewModels.Graph;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.ViperProject.Explorer;

public class ViperLibraryEntryShellOject : VirtualShellObject, IDefaultAction, INodeLibraryEntry, ISelectable
{
    private readonly Action<UnitId> _onOpenUnit;
    private readonly Action<UnitId> _onSelectUnit;

    public ViperLibraryEntryShellOject(IShellService shellService, NodeLibraryEntry entry, Action<UnitId> onOpenUnit, Action<UnitId> onSelectUnit) : base(shellService, entry.Name)
    {
        _onOpenUnit = onOpenUnit;
        _onSelectUnit = onSelectUnit;
        Template = entry.NodeTemplate;
        // An entry whose Icon is X.png loads Images/X.png.
        SmallIcon = Images.FromResource("Images/" + entry.Icon);
    }

    public override ShellObjectKind Kind => ShellObjectKind.ToolExtra;
    public override bool IsFolder => false;
    public void OnDefaultAction()
    {
        if (Template is NodeTemplate.Unit unitTemplate)
        {
            _onOpenUnit(unitTemplate.UnitId);
        }
    }
    public NodeTemplate Template { get; }
    public void OnSelected()
    {
        if (Template is NodeTemplate.Unit unitTemplate)
        {
            _onSelectUnit(unitTemplate.UnitId);
        }
    }
}
