/*
 * Holds path-style string constants that identify the data management dialogs, all under one
 * shared module prefix. The CA1056 warning is switched off around the class because these URI-like
 * values are plain strings.
 */
namespace Brirotra.Natrix.DatabaseControls.Constants
{
    /// <summary>
    /// Dialog names
    /// </summary>
#pragma warning disable CA1056 // URI-like properties should not be strings
    public static class DialogNames
    {

        #region Data Management Dialog names
        /// <summary>
        /// Each value is the prefix /Modules/DataManagementModule/Dialogs/ followed by a dialog
        /// name. A new dialog follows the same pattern. These are const fields, so their values are
        /// compiled into every assembly that uses them. Changing a value means rebuilding those
        /// callers as well.
        /// </summary>
        public const string SelectActiveTracksDialog = "/Modules/DataManagementModule/Dialogs/SelectActiveTracksDialog";
        public const string ExportDatabaseDialog = "/Modules/DataManagementModule/Dialogs/ExportDatabaseDialog";
        public const string RedistributeDialog = "/Modules/DataManagementModule/Dialogs/RedistributeDialog";
        public const string ImportDataDialog = "/Modules/DataManagementModule/Dialogs/ImportDataDialog";
        /// <summary>
        /// This kept beside ImportDataDialog as a second, separate path, so the two entries can be
        /// targeted independently.
        /// </summary>
        public const string ImportDataDialogLegacy = "/Modules/DataManagementModule/Dialogs/ImportDataDialogLegacy";
        public const string EditTracksDialog = "/Modules/DataManagementModule/Dialogs/EditTracksDialog";
        public const string RenameTrackDialog = "/Modules/DataManagementModule/Dialogs/RenameTrackDialog";
        public const string SelectDataSetDialog = "/Modules/DataManagementModule/Dialogs/SelectDataSetDialog";
        public const string GenerateLabelsWizardDialog = "/Modules/DataManagementModule/Dialogs/GenerateLabelsWizardDialog";
        /// <summary>
        /// These four entries cover the custom column actions: add, delete, set value and rename.
        /// </summary>
        public const string AddNewCustomColumnDialog = "/Modules/DataManagementModule/Dialogs/AddNewCustomColumnDialog";
        public const string DeleteCustomColumnDialog = "/Modules/DataManagementModule/Dialogs/DeleteCustomColumnDialog";
        public const string SetCustomColumnValueDialog = "/Modules/DataManagementModule/Dialogs/SetCustomColumnValueDialog";
        public const string EditCustomColumnNameDialog = "/Modules/DataManagementModule/Dialogs/EditCustomColumnNameDialog";
        /// <summary>
        /// The wizard entry and the three augmentation entries after it share the same prefix as
        /// the rest of the class.
        /// </summary>
        public const string DataAugmentationWizardDialog = "/Modules/DataManagementModule/Dialogs/DataAugmentationWizardDialog";
        public const string AddBackgroundSoundAugmentationDialog = "/Modules/DataManagementModule/Dialogs/AddBackgroundSoundAugmentationDialog";
        public const string ModifyVolumeAugmentationDialog = "/Modules/DataManagementModule/Dialogs/ModifyVolumeAugmentationDialog";
        public const string SimulateDistanceAugmentationDialog = "/Modules/DataManagementModule/Dialogs/SimulateDistanceeAugmentationDialog";
        #endregion


    }

#pragma warning restore CA1056 // URI-like properties should not be strings

}
