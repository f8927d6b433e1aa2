using System.Windows;
using GalnoZo.Embryo.ReactiveUI;

namespace GalnoZo.Embryo.WPF;

/// <summary>
/// Plain WPF window for dialogs; Window already has every member IReactiveWindow names.
/// </summary>
public class ReactiveDialogWindow : Window, IReactiveWindow
{
}
