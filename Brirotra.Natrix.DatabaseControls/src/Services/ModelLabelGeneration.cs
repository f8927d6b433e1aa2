using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Brirotra.Io;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage.Drive;
using Drarelix.Natrix.Hdf5;
using MiveLia.Modules.NatrixProject.Helpers;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;
using MiveLia.Track.Repositories;

namespace Brirotra.Natrix.DatabaseControls.Services
{
    /// <summary>
    /// Runs a Keras model over sessions the way preprocessor tracks are built, and reads its
    /// outputs back as labels.
    /// </summary>
    public static class ModelLabelGeneration
    {
        /// <summary>
        /// Builds the model's embedded preprocessor (the given one when the file has none) and its
        /// layers into a track per session under outputDirectory. Per session (timeline id) each run
        /// of output frames whose best score reaches the threshold becomes one label, named after
        /// that output; confidence joins the frames' best scores.
        /// </summary>
        public static Dictionary<Guid, List<ILabel>> Run(PreprocessorProject project, IEnumerable<IBuildable> preprocessorLayers, string modelFile, IReadOnlyList<string> outputLabels,
            double threshold, Func<IEnumerable<double>, double> confidence, string outputDirectory, Action<string, string, bool> execute)
        {
            var layers = preprocessorLayers.ToList();
            using (var tf = TensorFlowFile.OpenH5File(modelFile))
            {
                if (tf.ImModelConfig != null)
                {
                    var model = new NetworkModel(null);
                    model.ParseProjectXml((XmlElement)tf.ImModelConfig.SelectSingleNode("MiveLia/Model"));
                    project.LayerListInput = model.CustomPreprocessor;
                    layers = model.CustomPreprocessor.Cast<IBuildable>().ToList();
                }

                foreach (var tfLayer in tf.ParseLayers(project.ResourceManager.UnitLibrary).Where(x => x.Unit.Key != "Core.Layers.Input"))
                {
                    var layer = new Layer(tfLayer.Unit.Key);
                    foreach (var argument in tfLayer.Arguments)
                    {
                        layer.Arguments.Add(argument.Key, argument.Value);
                    }

                    layers.Add(layer);
                }
            }

            PreprocessorTracksHelper.BuildPreprocessorTracks(project, layers, false, DataFileFormat.Zip, "Predictions", outputDirectory, () => true, execute);

            var result = new Dictionary<Guid, List<ILabel>>();
            foreach (var file in project.Storage.List(PathEx.Normalize(Path.GetDirectoryName(project.FilePath) + "/" + outputDirectory), true, "*.imsession").OfType<FileStorageItem>())
            {
                var timeline = new SessionFileContext(file.FileSystemPath).GetTimelines().Single();
                var rows = File.ReadLines(Path.Combine(Path.GetDirectoryName(file.FileSystemPath), ((ILocalTrackEntity)timeline.Tracks.Single()).FileName)).Skip(1)
                    .Select(x => x.Split(',').Select(y => double.Parse(y, CultureInfo.InvariantCulture)).ToArray())
                    .ToList();
                var labels = new List<(string Text, double Start, double End, List<double> Scores)>();
                for (var i = 0; i < rows.Count; i++)
                {
                    var scores = rows[i][1..];
                    var best = Array.IndexOf(scores, scores.Max());
                    var start = rows[i][0];
                    // A frame lasts until the next one starts; the last lasts as long as the one before.
                    var end = i + 1 < rows.Count ? rows[i + 1][0] : start + (i > 0 ? start - rows[i - 1][0] : 0);
                    var text = best < outputLabels.Count ? outputLabels[best] : best.ToString(CultureInfo.InvariantCulture);
                    if (scores[best] < threshold)
                    {
                        continue;
                    }

                    if (labels.Count > 0 && labels[^1].Text == text && labels[^1].End == start)
                    {
                        labels[^1] = labels[^1] with { End = end };
                        labels[^1].Scores.Add(scores[best]);
                    }
                    else
                    {
                        labels.Add((text, start, end, new List<double> { scores[best] }));
                    }
                }

                result[timeline.Id] = labels.Select(x => (ILabel)new LabelModel(x.Text, x.Start, x.End - x.Start, confidence(x.Scores), "")).ToList();
            }

            return result;
        }
    }
}
