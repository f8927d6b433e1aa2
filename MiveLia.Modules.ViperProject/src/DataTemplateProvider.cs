/*
 * Resolves WPF data templates by resource key, handing each lookup to the resource service
 * injected through the constructor.
 */
using GalnoZo.Embryo.WPF;
using MiveLia.Shell.Api.Services;
using System.Windows;

namespace MiveLia.Modules.ViperProject
{
	public class DataTemplateProvider: IDataTemplateProvider
	{
		private readonly IResourceService _resourceService;

		public DataTemplateProvider(IResourceService resourceService)
		{
			_resourceService = resourceService;
		}

		public DataTemplate GetDataTemplate(string name)
		{
			return _resourceService.FindResource<DataTemplate>(name);
		}
	}
}
