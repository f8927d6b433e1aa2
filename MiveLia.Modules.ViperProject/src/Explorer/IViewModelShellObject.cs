using QuaneniaSoftware.Shell;
using System;
using System.ComponentModel;

namespace MiveLia.Modules.ViperProject.Explorer;

/// <summary>
/// Represents a shell object that is also a viewmodel.
/// </summary>
public interface IViewModelShellObject : IShellObject, IDisposable, INotifyPropertyChanged
{
    /// <summary>
    /// Kept apart from Dispose so the view-model side can be released separately.
    /// </summary>
    void DisposeViewModel();
}
