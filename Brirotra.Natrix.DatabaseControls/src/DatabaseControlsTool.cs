/*
 * Holds two host-settable settings for the augmentation dialogs and registers this library's
 * dialogs, plus the label-generation service, with a Prism container. A static flag makes
 * registration happen once for the life of the process: the first call to RegisterDialogs
 * registers everything, and later calls return at once, whatever container they pass. Each dialog
 * is bound to its view model under a name from DialogNames. A Prism dialog service uses that name
 * as the key to open the dialog.
 */
using Brirotra.Natrix.DatabaseControls.Controls.EditablePieChart;
using Brirotra.Natrix.DatabaseControls.ViewModels;
using System.Runtime.CompilerServices;
using Brirotra.Natrix.DatabaseControls.Constants;
using Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs;
using Brirotra.Natrix.DatabaseControls.Views.Dialogs;
using Prism.Ioc;

namespace Brirotra.Natrix.DatabaseControls
{
    /// <summary>
    /// Static, so the settings and the registration flag are shared by every module that uses the
    /// library.
    /// </summary>
    public static class DatabaseControlsTool
    {
        /// <summary>
        /// False until the first RegisterDialogs call and never reset, so a different container
        /// passed in later gets none of these registrations.
        /// </summary>
        private static bool _isRegistered;

        /// <summary>
        /// The background-sound catalogue that the augmentation dialog lists and downloads from;
        /// it points at this machine unless the host sets another server.
        /// </summary>
        public static string BackgroundSoundDataUrl { get; set; } = "http://localhost:8080/v1/Data";

        /// <summary>
        /// The Python script the augmentation dialogs run with their configuration file's path;
        /// by default the augment.py that ships beside the studio.
        /// </summary>
        public static string AugmentationScript { get; set; } = System.IO.Path.Combine(System.AppContext.BaseDirectory, "augment.py");

        /// <summary>
        /// Registers the database dialogs once, however many modules call it.
        /// </summary>
        public static void RegisterDialogs(IContainerRegistry containerRegistry)
        {
            if (_isRegistered)
            {
                return;
            }

            // Set before any registration runs, so if one of the calls below throws, later calls
            // still return early and do not retry.
            _isRegistered = true;
            containerRegistry.RegisterDialog<AddNewCustomColumnDialog, AddNewColumnViewModel>(DialogNames.AddNewCustomColumnDialog);
            containerRegistry.RegisterDialog<EditCustomColumnNameDialog, EditCustomColumnNameViewModel>(DialogNames.EditCustomColumnNameDialog);
            containerRegistry.RegisterDialog<DeleteCustomColumnDialog, DeleteCustomColumnViewModel>(DialogNames.DeleteCustomColumnDialog);
            containerRegistry.RegisterDialog<SelectDataSetDialog, SelectDataSetViewModel>(DialogNames.SelectDataSetDialog);
            containerRegistry.RegisterDialog<ExportDatabaseDialog, ExportDatabaseViewModel>(DialogNames.ExportDatabaseDialog);
            containerRegistry.RegisterDialog<SelectActiveTracksDialog, SelectActiveTracksViewModel>(DialogNames.SelectActiveTracksDialog);
            containerRegistry.RegisterDialog<SetCustomColumnValueDialog, SetCustomColumnValueViewModel>(DialogNames.SetCustomColumnValueDialog);
            containerRegistry.RegisterDialog<RedistributeDialog, RedistributeViewModel>(DialogNames.RedistributeDialog);
            containerRegistry.RegisterDialog<RenameTrackDialog, RenameTrackViewModel>(DialogNames.RenameTrackDialog);
            containerRegistry.RegisterDialog<ImportDataDialog, ImportDataViewModel>(DialogNames.ImportDataDialog);
            containerRegistry.RegisterDialog<EditTracksDialog, EditTracksViewModel>(DialogNames.EditTracksDialog);
            containerRegistry.RegisterDialog<GenerateLabelsWizardDialog, GenerateLabelsWizardViewModel>(DialogNames.GenerateLabelsWizardDialog);
            // Register without a lifetime gives a transient registration in Prism, so each resolve
            // creates a new LabelGenerationService.
            containerRegistry.Register<Services.ILabelGenerationService, Services.LabelGenerationService>();
            containerRegistry.RegisterDialog<DataAugmentationWizardDialog, DataAugmentationWizardViewModel>(DialogNames.DataAugmentationWizardDialog);
            // The augmentation step views and view models are written with namespace-qualified
            // names because the using directives do not import the Augmentation namespaces.
            containerRegistry.RegisterDialog<Views.Dialogs.Augmentation.ModifyVolumeAugmentationDialog, ViewModels.Dialogs.Augmentation.ModifyVolumeAugmentationViewModel>(DialogNames.ModifyVolumeAugmentationDialog);
            containerRegistry.RegisterDialog<Views.Dialogs.Augmentation.SimulateDistanceAugmentationDialog, ViewModels.Dialogs.Augmentation.SimulateDistanceAugmentationViewModel>(DialogNames.SimulateDistanceAugmentationDialog);
            containerRegistry.RegisterDialog<Views.Dialogs.Augmentation.AddBackgroundSoundAugmentationDialog, ViewModels.Dialogs.Augmentation.AddBackgroundSoundAugmentationViewModel>(DialogNames.AddBackgroundSoundAugmentationDialog);
        }
    }
}
