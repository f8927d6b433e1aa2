/*
 * Enums that drive the conversion dialog: its wizard steps, how time values are obtained, and
 * their unit.
 */
using MiveLia.Modules.DataConversion.Constants;
using MiveLia.Modules.DataConversion.Converters;
using MiveLia.Modules.DataConversion.Hdf5File;
using MiveLia.Modules.DataConversion.Helpers;
using MiveLia.Modules.DataConversion.Services;
using Brirotra.Io.Csv;
using MiveLia.Shell.Api.Services;
using Prism.Dialogs;
using Prism.Ioc;
using MiveLia.Modules.BackgroundTasks.Api;
using Prism.Commands;
namespace MiveLia.Modules.DataConversion.ViewModels.Dialogs;

public enum ConvertStep
{
    /// <summary>
    /// Explicit values 0 to 2 fix each step's integer value and order.
    /// </summary>
    SelectDirectories = 0,
    SelectFilePattern = 1,
    SelectCsvColumns = 2,
}

public enum TimeMode
{
    /// <summary>
    /// Time comes either from data columns or from a fixed sampling frequency.
    /// </summary>
    TimeColumns,
    FixedFrequency,
}

public enum TimeUnit
{
    Seconds,
    Milliseconds,
}
