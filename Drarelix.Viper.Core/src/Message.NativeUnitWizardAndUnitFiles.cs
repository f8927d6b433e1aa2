/*
 * Declares message records for the native unit wizard dialog, the node explorer tool window and
 * unit files as nested sealed records of Message. Each one passes its own tag constant to the base
 * constructor, and its positional parameters become the message payload, which record value
 * equality compares.
 */
using System;
using Brirotra;

namespace Drarelix.Viper.Core;

public abstract partial record class Message
{
    public sealed partial record class CreateInNativeUnitWizardDialog
    {
    }

    public sealed record class SetLocationInNativeUnitWizardDialog(FileSystemPath Location) : Message(_SetLocationInNativeUnitWizardDialogTag)
    {
    }

    /// <summary>
    /// The name is nullable, so a message may carry no name at all.
    /// </summary>
    public sealed record class SetMainMethodNameInNativeUnitWizardDialog(string? MainMethodName) : Message(_SetMainMethodNameInNativeUnitWizardDialogTag)
    {
    }

    public sealed record class SetRelativeLocationInNativeUnitWizardDialog(string? RelativeLocation) : Message(_SetRelativeLocationInNativeUnitWizardDialogTag)
    {
    }

    public sealed record class SetUnitNameInNativeUnitWizardDialog(string? UnitName) : Message(_SetUnitNameInNativeUnitWizardDialogTag)
    {
    }

    /// <summary>
    /// Has no payload of its own, so only its type and base tag tell it apart.
    /// </summary>
    public sealed record class OpenNodeExplorerToolWindow() : Message(_OpenNodeExplorerToolWindowTag)
    {
    }

    /// <summary>
    /// The Guid comes from whoever builds the message and is not generated here.
    /// </summary>
    public sealed record class AssignNewUnitId(FileSystemPath UnitFilePath, Guid NewGuid) : Message(_AssignNewUnitIdTag)
    {
    }

    public sealed record class CreateCompoundUnitFile(FileSystemPath UnitFilePath, Guid NewGuid) : Message(_CreateCompoundUnitFileTag)
    {
    }

    public sealed record class CreateNativeUnitFile(FileSystemPath UnitFilePath) : Message(_CreateNativeUnitFileTag)
    {
    }

    public sealed partial record class EnsureProjectIsLoaded(FileSystemPath ProjectFilePath) : Message(_EnsureProjectIsLoadedTag)
    {
    }
}
