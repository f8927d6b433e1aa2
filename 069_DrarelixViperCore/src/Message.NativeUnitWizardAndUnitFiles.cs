using System;
using Brirotra;

namespace Drarelix.Viper.Core;

public abstract partial record class Message
{
    public sealed partial record class CreateInNativeUnitWizardDialog
    {
    }

    public sealed record class SetLocationInNativeUnitWizardDialog(FileSystemPath Location) : Message(180)
    {
    }

    /// <summary>
    /// The name may be null, as may the relative location and unit name below, so each field can be
    /// left without a value.
    /// </summary>
    public sealed record class SetMainMethodNameInNativeUnitWizardDialog(string? MainMethodName) : Message(181)
    {
    }

    public sealed record class SetRelativeLocationInNativeUnitWizardDialog(string? RelativeLocation) : Message(182)
    {
    }

    public sealed record class SetUnitNameInNativeUnitWizardDialog(string? UnitName) : Message(183)
    {
    }

    public sealed record class OpenNodeExplorerToolWindow() : Message(184)
    {
    }

    /// <summary>
    /// As records, two messages with the same path and Guid compare equal.
    /// </summary>
    public sealed record class AssignNewUnitId(FileSystemPath UnitFilePath, Guid NewGuid) : Message(185)
    {
    }

    public sealed record class CreateCompoundUnitFile(FileSystemPath UnitFilePath, Guid NewGuid) : Message(186)
    {
    }

    public sealed record class CreateNativeUnitFile(FileSystemPath UnitFilePath) : Message(187)
    {
    }

    public sealed partial record class EnsureProjectIsLoaded(FileSystemPath ProjectFilePath) : Message(188)
    {
    }
}
