/*
 * Lets a view model's selection state be read and set.
 */
namespace MiveLia.Viper.ViewModels.Tools;

public interface ISelectable
{
    bool IsSelected { get; set; }
}
