using System.Windows;

namespace GalnoZo.Embryo.WPF;

/// <summary>
/// Finds the data template that shows a view model, by view name.
/// </summary>
public interface IDataTemplateProvider
{
    DataTemplate GetDataTemplate(string name);
}
