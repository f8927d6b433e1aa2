using MiveLia.Modules.ImageSession.Api;
using MiveLia.Modules.ImageSession.ViewModels;
using MiveLia.Shell.Api.Services;
using Prism.Ioc;
using Prism.Modularity;

namespace MiveLia.Modules.ImageSession;

/// <summary>
/// Image-annotation documents: each resolve of IImageSessionDocument gives a new document.
/// </summary>
[Module(ModuleName = "ImageSessionModule")]
public class ImageSessionModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        // The document view comes from this template.
        containerProvider.Resolve<IResourceService>().AddResource("/Resources/ImplicitTemplates.xaml");
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.Register<IImageSessionDocument, ImageSessionDocument>();
    }
}
