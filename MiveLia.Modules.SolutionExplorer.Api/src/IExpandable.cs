/*
 * Item that can be expanded on request and reports property changes.
 */
using System.ComponentModel;

namespace MiveLia.Modules.SolutionExplorer.Api;

public interface IExpandable : INotifyPropertyChanged
{
    void Expand();
}
