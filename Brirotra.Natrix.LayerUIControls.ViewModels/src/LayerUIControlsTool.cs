/*
 * Registers the unit browser and unit layer properties dialogs with Prism, each paired with its
 * view model, under names built from one shared folder path.
 */
using Brirotra.Natrix.LayerUIControls.ViewModels.Dialogs;
using Brirotra.Natrix.LayerUIControls.Views;
using Prism.Ioc;

namespace Brirotra.Natrix.LayerUIControls
{
    /// <summary>
    /// Registers the dialogs that the layer view models open by name.
    /// </summary>
    public static class LayerUIControlsTool
    {
        public static void RegisterDialogs(IContainerRegistry containerRegistry)
        {
            // Names come out as, for example, "/Modules/ModelModule/Dialogs/UnitBrowserDialog",
            // and callers must open the dialogs with exactly these strings.
            const string modelsDir = "/Modules/ModelModule/Dialogs";

            containerRegistry.RegisterDialog<UnitBrowserDialog, UnitBrowserDialogViewModel>($"{modelsDir}/UnitBrowserDialog");
            containerRegistry.RegisterDialog<UnitLayerPropertiesDialog, UnitLayerPropertiesDialogViewModel>($"{modelsDir}/UnitLayerPropertiesDialog");
        }
    }
}
