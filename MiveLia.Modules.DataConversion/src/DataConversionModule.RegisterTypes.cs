/*
 * Maps each conversion interface to a single shared instance per container, so any state a service
 * keeps is seen by every consumer that resolves it.
 */
using MiveLia.Modules.DataConversion.Api;
using MiveLia.Modules.DataConversion.Constants;
using MiveLia.Modules.DataConversion.Services;
using MiveLia.Modules.DataConversion.ViewModels.Dialogs;
using MiveLia.Modules.DataConversion.Views.Dialogs;
using Prism.Ioc;

namespace MiveLia.Modules.DataConversion;

public partial class DataConversionModule
{
    /// <summary>
    /// Registers the two conversion services and the convert-data wizard dialog.
    /// </summary>
    /// <param name="containerRegistry">The container registry.</param>
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<IDataConversionService, DataConversionService>();
        containerRegistry.RegisterSingleton<IImageDataConversionService, ImageDataConversionService>();
        // Prism's dialog service finds this dialog only by this registered name, so the name
        // passed when opening it must match.
        containerRegistry.RegisterDialog<ConvertDataDialog, ConvertDataViewModel>(DialogNames.ConvertDataDialog);
    }
}
