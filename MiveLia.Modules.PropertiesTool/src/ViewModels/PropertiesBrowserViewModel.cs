/*
 * Sets up the Properties tool window's title, description, icon and default docking on the right
 * side. PropertiesService obtains it through GetOrCreateTool and sets its flash, open and active
 * state.
 */
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Wpf.Utils;
using System.Runtime.CompilerServices;

namespace MiveLia.Modules.PropertiesTool.ViewModels
{
    public class PropertiesBrowserViewModel : ToolBase
    {
        public PropertiesBrowserViewModel()
        {
            Title = "Properties";
            Description = "Selected item properties tree.";
            DefaultDockSide = ToolDockSide.Right;
            Icon = Images.FromResource("IconsVS/Property.png", "MiveLia.Wpf");
        }
    }
}
