/*
 * Holds the per-tensor part of TensorFlow Lite metadata: name, description, dimension names,
 * statistics and tensor-level associated files. From fills it from one TensorMetadata flatbuffer
 * table. ClassNames starts empty and From never sets it.
 */
using System.Collections.Generic;

namespace Drarelix.Units.TensorFlowLite.TfLiteModel.MetaModelInfo
{
    public class TensorInfo
    {
        public List<string> ClassNames { get; set; } = new();
        public List<string> DimensionNames { get; } = new();
        public List<AssociatedFile> Files { get; } = new();
        public string Name { get; set; }
        public string Description { get; set; }
        public float[] MinVaues { get; set; }
        public float[] MaxVaues { get; set; }

        public static TensorInfo From(tflite.TensorMetadata meta)
        {
            var r = new TensorInfo
            {
                Name = meta.Name,
                Description = meta.Description
            };

            for (int i = 0; i < meta.DimensionNamesLength; i++)
            {
                r.DimensionNames.Add(meta.DimensionNames(i));
            }

            // MinVaues and MaxVaues stay null when the tensor has no stats table. Otherwise they
            // hold the min and max arrays as stored, one value per entry.
            if (meta.Stats != null)
            {
                r.MinVaues = meta.Stats.Value.GetMinArray();
                r.MaxVaues = meta.Stats.Value.GetMaxArray();
            }

            for (int i = 0; i < meta.AssociatedFilesLength; i++)
            {
                var attached = meta.AssociatedFiles(i);
                if (attached != null)
                    r.Files.Add(new AssociatedFile(attached.Value));
            }

            return r;
        }
    }
}
