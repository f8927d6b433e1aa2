/*
 * Bindable holder for one unit search directory path that raises change notification when Path is
 * set.
 */
using Prism.Mvvm;

namespace Brirotra.Natrix.LayerUIControls.ViewModels
{
    public class UnitSearchPath : BindableBase
    {
        private string _path;

        public string Path
        {
            get => _path;
            set => SetProperty(ref _path, value);
        }

        public UnitSearchPath(string path)
        {
            Path = path;
        }
    }
}
