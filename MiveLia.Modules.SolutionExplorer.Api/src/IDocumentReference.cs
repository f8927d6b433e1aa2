/*
 * Entry for the recent workspaces and documents lists, with its name, location, description, small
 * and large icons, pin state and last-opened time.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace MiveLia.Modules.SolutionExplorer.Api;

public interface IDocumentReference : INotifyPropertyChanged
{
    string Description { get; set; }
    ImageSource ImageSourceLarge { get; }
    ImageSource ImageSourceSmall { get; }
    bool IsPinned { get; set; }
    DateTime LastOpenedDateTime { get; set; }
    Uri Location { get; }
    string Name { get; }
}
