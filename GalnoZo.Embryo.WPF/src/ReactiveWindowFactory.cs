using System;
using System.Collections.Generic;
using System.Windows;
using GalnoZo.Embryo.ReactiveUI;

namespace GalnoZo.Embryo.WPF;

/// <summary>
/// Makes the windows registered by name: the window shows the view model as its content, drawn by
/// the data template of the registered view name.
/// </summary>
public class ReactiveWindowFactory : IReactiveWindowFactory
{
    private readonly IDataTemplateProvider _dataTemplateProvider;
    private readonly Dictionary<string, (string ViewName, Func<Window> CreateWindow)> _windows = new();

    public ReactiveWindowFactory(IDataTemplateProvider dataTemplateProvider)
    {
        _dataTemplateProvider = dataTemplateProvider;
    }

    protected void RegisterWindow<TWindow>(string windowName, string viewName, Func<TWindow> createWindow)
        where TWindow : Window, IReactiveWindow
    {
        _windows[windowName] = (viewName, createWindow);
    }

    /// <summary>
    /// An unregistered window name throws KeyNotFoundException.
    /// </summary>
    public IReactiveWindow CreateWindow<TViewModel>(string windowName, Func<TViewModel> createViewModel)
    {
        var (viewName, createWindow) = _windows[windowName];
        var window = createWindow();

        window.ContentTemplate = _dataTemplateProvider.GetDataTemplate(viewName);
        window.Content = createViewModel();

        return (IReactiveWindow)window;
    }
}
