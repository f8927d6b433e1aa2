/*
 * Decides which dragged items the graph accepts, and turns a drop into a message that adds a node
 * at the drop point. Library entries, explorer units and devices carry or build a NodeTemplate
 * directly. Files are mapped by extension to a reader unit whose file_path parameter points at the
 * file. The project directory and the unit's own file path are fetched through delegates on every
 * call, so both reflect the current state. A .h5 file gets no template and is loaded through its
 * own message instead.
 */
using QuaneniaSoftware.Shell;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Tools;
using System.IO;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.Entities;
using System.Reactive.Subjects;
using Point = Brirotra.GraphView.Api.Point;

namespace MiveLia.Viper.ViewModels.Graph.Handlers {

    public class DropHandler : IDropHandler {

        private readonly Action<Message> dispatch;
        private readonly Func<FileSystemPath> getProjectDirectory;
        private readonly Func<FileSystemPath?> getUnitFilePath;

        public DropHandler(Action<Message> dispatch, Func<FileSystemPath> getProjectDirectory, Func<FileSystemPath?> getUnitFilePath) {
            this.dispatch=dispatch;
            this.getProjectDirectory=getProjectDirectory;
            this.getUnitFilePath=getUnitFilePath;
        }

        public bool CanDrop(object? data) {
            // Always allow dragging devices
            if(data is NodeExplorerDeviceViewModel) 
                return true;

            var filepath = (data as IShellObject)?.FileSystemPath;
            if(data is INodeLibraryEntry libraryEntry) {
                if(filepath==null)
                    return libraryEntry.Template!=null;

                // Only allow script units within the project directory, and never the unit itself,
                // as this would cause a circular dependency
                var projectDirectory = getProjectDirectory();
                var path = new FileSystemPath(filepath);
                return path.IsChildOf(projectDirectory) && path != getUnitFilePath() && libraryEntry.Template!=null;
            } 
            else if(filepath!=null) {
                var extension = Path.GetExtension(filepath);
                // Files that are not library entries are judged only by extension, with no
                // project-directory check; the comparison is exact, so ".CSV" is refused.
                if(extension==".h5" || extension==".data" || extension==".csv" ||extension==".wav" || extension==".tflite" || extension==".improj") {
                    return true;
                }
            }

            return false;
        }

        public void OnDrop(object? data, Point position) {
            // Arm order matters: a library entry without a template falls through to the
            // IShellObject arm when it is also a shell object, so its file is mapped by extension.
            // A device gets a template with no parameter values.
            NodeTemplate? template = data switch {
                INodeLibraryEntry { Template: not null } libraryEntry => libraryEntry.Template,
                IShellObject shellObject => GetNodeTemplate(shellObject),
                NodeExplorerLibraryUnitViewModel vm => vm.LibraryEntry?.NodeTemplate,
                NodeExplorerDeviceViewModel device => new NodeTemplate.Device(device.Name, device.BoardId, device.BoardName, device.DeviceId, EntityCollection<ParameterId, object>.Empty),
                _ => null
            };

                
            if(template!=null) {
                if(template is NodeTemplate.Device) {
                    dispatch(new Message.AddDeviceNodeToGraph(template, position.X, position.Y));
                }   
                else {
                    dispatch(new Message.AddLibraryNodeToGraph(template, position.X, position.Y));
                }
            }
            else if(data is IShellObject shellObject && Path.GetExtension(shellObject.FileSystemPath)==".h5") {
                dispatch(new Message.LoadH5FileToGraph(shellObject.FileSystemPath, position.X, position.Y));
            }
        }

        private NodeTemplate? GetNodeTemplate(IShellObject shellObject) {

            var unitId = Path.GetExtension(shellObject.FileSystemPath) switch {
                ".data"or".csv" => new UnitId("Drarelix.Units.Io.CsvFileReader"),
                ".wav" => new UnitId("Drarelix.Units.Io.WaveFileReader"),
                ".tflite" => new UnitId("Drarelix.Units.TensorFlowLite.TfLiteModel"),
                ".improj" => new UnitId("Drarelix.Units.Io.DatasetReader"),
                _ => default(UnitId?)
            };

            if(unitId == null) 
                return null;

            
            var projectDirectory = getProjectDirectory();
            FileSystemPath? unitFilePath = getUnitFilePath();
            FileSystemPath? unitDirectory = unitFilePath == null ? null : unitFilePath.Value.ParentPath;
            
            var filepath = new FileSystemPath(shellObject.FileSystemPath);
            // For example, with the unit file at /p/units/a and a dropped file at /p/data/x.csv,
            // the path is expressed relative to /p/units. A file outside the project, or a drop
            // while there is no unit file path, keeps the full path.
            if(filepath.IsChildOf(projectDirectory) && unitDirectory.HasValue) {
                // If the dropped asset is a child of the project directory and the unit is within a directory, pass on a path relative to the unit
                filepath = filepath.RelativeTo(unitDirectory.Value);
            }

            var parameters = EntityCollection<ParameterId, object>.Empty
                .Add(new ParameterId("file_path"), filepath.Path);

            // The node is named after the file without its extension, such as x for x.csv.
            return new NodeTemplate.Unit(DisplayName: Path.GetFileNameWithoutExtension(filepath.Path), unitId.Value, parameters);
        }
    }
}
