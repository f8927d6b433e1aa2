/*
 * Defines the message records for opening a unit file, reloading a project, selecting library
 * units or node explorer boards and devices, showing project messages, starting a unit session and
 * toggling development features. Each nested sealed record carries its data as positional
 * parameters and hands its own integer identifier to the Message base constructor, while equality
 * between messages follows record value semantics.
 */
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Services.Api;
using System.Diagnostics.CodeAnalysis;
using Brirotra;

namespace Drarelix.Viper.Core
{
    /// <summary>
    /// Base-class for core messaging.
    /// </summary>
    public abstract partial record Message
        : System.IEquatable<Message>
    {
        //Public: (Brirotra.FileSystemPath ProjectFilePath, Drarelix.Viper.Model.UnitId UnitId)
        partial record OpenLibraryUnit;

        //ctor: (Brirotra.FileSystemPath UnitFilePath)
        public sealed record OpenUnitFile (Brirotra.FileSystemPath UnitFilePath)
            : Message (OpenUnitFile_Id);

        /// <summary>
        /// Identifier OpenUnitFile passes to the base constructor; as a const it can serve as a
        /// switch case label.
        /// </summary>
        internal const int OpenUnitFile_Id = _OpenUnitFileTag;

        //ctor: (Brirotra.FileSystemPath ProjectFilePath)
        public sealed record ReloadProject (Brirotra.FileSystemPath ProjectFilePath)
            : Message (ReloadProject_Id);

        /// <summary>
        /// ReloadProject's identifier, equal to the matching tag constant; internal, so only this
        /// assembly can use it.
        /// </summary>
        internal const int ReloadProject_Id = _ReloadProjectTag;

        //ctor: (Drarelix.Viper.Model.UnitId UnitId)
        public sealed record SelectBuiltInLibraryUnit (Drarelix.Viper.Model.UnitId UnitId)
            : Message (SelectBuiltInLibraryUnit_Id);

        /// <summary>
        /// SelectBuiltInLibraryUnit carries only a UnitId, unlike SelectLibraryUnit, which also
        /// names a project file.
        /// </summary>
        internal const int SelectBuiltInLibraryUnit_Id = _SelectBuiltInLibraryUnitTag;

        //ctor: (Brirotra.FileSystemPath ProjectFilePath, Drarelix.Viper.Model.UnitId UnitId)
        public sealed record SelectLibraryUnit (Brirotra.FileSystemPath ProjectFilePath, Drarelix.Viper.Model.UnitId UnitId)
            : Message (SelectLibraryUnit_Id);

        /// <summary>
        /// SelectLibraryUnit's payload pairs a project file path with a unit id.
        /// </summary>
        internal const int SelectLibraryUnit_Id = _SelectLibraryUnitTag;

        //ctor: (Drarelix.Viper.Model.HardwareDevices.Boards.BoardId BoardId)
        public sealed record SelectNodeExplorerBoard (Drarelix.Viper.Model.HardwareDevices.Boards.BoardId BoardId)
            : Message (SelectNodeExplorerBoard_Id);

        /// <summary>
        /// SelectNodeExplorerBoard names a board alone.
        /// </summary>
        internal const int SelectNodeExplorerBoard_Id = _SelectNodeExplorerBoardTag;

        //ctor: (Drarelix.Viper.Model.HardwareDevices.Boards.BoardId BoardId, Drarelix.Viper.Model.HardwareDevices.Boards.DeviceId DeviceId)
        public sealed record SelectNodeExplorerDevice (Drarelix.Viper.Model.HardwareDevices.Boards.BoardId BoardId, Drarelix.Viper.Model.HardwareDevices.Boards.DeviceId DeviceId)
            : Message (SelectNodeExplorerDevice_Id);

        /// <summary>
        /// SelectNodeExplorerDevice names a device together with its board's BoardId.
        /// </summary>
        internal const int SelectNodeExplorerDevice_Id = _SelectNodeExplorerDeviceTag;

        //ctor: (Brirotra.FileSystemPath ProjectFilePath)
        public sealed record ShowProjectMessages (Brirotra.FileSystemPath ProjectFilePath)
            : Message (ShowProjectMessages_Id);

        /// <summary>
        /// ShowProjectMessages is keyed by the project file path.
        /// </summary>
        internal const int ShowProjectMessages_Id = _ShowProjectMessagesTag;

        //ctor: (Brirotra.FileSystemPath UnitFilePath)
        public sealed record StartUnitSession (Brirotra.FileSystemPath UnitFilePath)
            : Message (StartUnitSession_Id);

        /// <summary>
        /// StartUnitSession carries a unit file path, like OpenUnitFile.
        /// </summary>
        internal const int StartUnitSession_Id = _StartUnitSessionTag;

        //ctor: (bool Enabled)
        public sealed partial record SetDevelopmentFeaturesEnabled (bool Enabled)
            : Message (SetDevelopmentFeaturesEnabled_Id);

        /// <summary>
        /// A single Enabled flag covers both turning development features on and turning them off.
        /// </summary>
        internal const int SetDevelopmentFeaturesEnabled_Id = _SetDevelopmentFeaturesEnabledTag;
    }
}
