/*
 * Holds the storage, file path, layer list input, code resource manager and source session files
 * as required properties, so any object initializer creating an instance must set all five.
 */
using System.Collections.Generic;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage;
using Drarelix.Natrix.ResourceManager;

namespace MiveLia.Modules.NatrixProject.Helpers
{
    public class PreprocessorProject
    {
        public required IStorage Storage { get; set; }
        public required string FilePath { get; set; }
        public required ILayerListInput LayerListInput { get; set; }
        public required ICodeResourceManager ResourceManager { get; set; }
        public required List<SessionFiles> SourceSessionFiles { get; set; }
    }
}
