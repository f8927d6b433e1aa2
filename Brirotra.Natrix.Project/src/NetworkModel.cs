/*
 * Describes one trainable network: training settings, optimizer, loss, layer list, build steps,
 * and optional custom symbol weights, preprocessor and postprocessor that override the shared
 * resources. Project XML, read by ParseProjectXml and written by WriteProjectXml, stores the
 * custom sections together with their enabled flags. Model XML, written by UpdateModelXml, holds
 * only the section in effect: the custom one when enabled, otherwise the shared one. UpdateXmlBase
 * writes the fields both formats share and must run first, because it clears the element.
 * WritePythonSampler compiles the active preprocessor to Python through an object-file factory.
 */
using Brirotra.Xml;
using Drarelix.Natrix.Backends.Python;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;
using System.Text;
using System.Xml;

namespace Brirotra.Natrix.Project
{
    public class NetworkModel
    {
        /// <summary>
        /// Supplies the shared sections used when a custom one is disabled. It may be null, in
        /// which case those sections are left out.
        /// </summary>
        ISharedNetworkResources _resources;
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Epochs { get; set; }
        public int BatchSize { get; set; }
        public int SplitCount { get; set; }
        public int Patience { get; set; }
        public LossFunction LossFunction { get; set; }
        public Optimizer Optimizer { get; }
        public string TrainedModel { get; set; }
        public SymbolWeights CustomSymbolWeights { get; }
        public bool CustomSymbolWeightsEnabled { get; set; }
        public LayerList CustomPreprocessor { get; }
        public bool CustomPreprocessorEnabled { get; set; }
        public LayerList CustomPostprocessor { get; }
        public bool CustomPostprocessorEnabled { get; set; }
        public LayerList Network { get; }
        public BuildStepList BuildSteps { get; set; }
        public string TrainingEnvironment { get; set; }

        /// <summary>
        /// These defaults apply to a new model and are also what ParseProjectXml keeps when an
        /// integer element is missing, e.g. 100 epochs and batch size 128. Id stays Guid.Empty, so
        /// UpdateXmlBase writes no id attribute until one is set.
        /// </summary>
        public NetworkModel(ISharedNetworkResources resources)
        {
            _resources = resources;
            Name = null;
            Epochs = 100;
            BatchSize = 128;
            SplitCount = 16;
            Patience = 40;
            Optimizer = new Optimizer();
            TrainedModel = string.Empty;
            CustomSymbolWeights = new SymbolWeights();
            CustomPreprocessor = new LayerList();
            CustomPostprocessor = new LayerList();
            Network = new LayerList();
            BuildSteps = new BuildStepList();
            TrainingEnvironment = string.Empty;
            LossFunction = LossFunction.CategoricalCrossentropy;
            Id = Guid.Empty;
        }

        /// <summary>
        /// Stores the given objects as they are, except the build step list. That list is cloned,
        /// so adding or removing steps here leaves the caller's list alone. The steps themselves
        /// and all layer lists stay shared.
        /// </summary>
        public NetworkModel(ISharedNetworkResources resources, Guid id, string name, int epochs, int batchSize, int splitCount, int patience, LossFunction lossFunction, Optimizer optimizer, SymbolWeights customSymbolWeights, bool customSymbolWeightsEnabled, LayerList customPreprocessor, bool customPreprocessorEnabled, LayerList network, LayerList customPostprocessor, bool customPostprocessorEnabled, BuildStepList buildSteps, string trainingEnvironment)
        {
            _resources = resources;
            Id = id;
            Name = name;
            Epochs = epochs;
            LossFunction = lossFunction;
            BatchSize = batchSize;
            SplitCount = splitCount;
            Patience = patience;
            Optimizer = optimizer;
            BuildSteps = buildSteps.Clone();
            TrainingEnvironment = trainingEnvironment;
            CustomSymbolWeights = customSymbolWeights;
            CustomSymbolWeightsEnabled = customSymbolWeightsEnabled;
            CustomPreprocessor = customPreprocessor;
            CustomPreprocessorEnabled = customPreprocessorEnabled;
            CustomPostprocessor = customPostprocessor;
            CustomPostprocessorEnabled = customPostprocessorEnabled;
            Network = network;
        }

        /// <summary>
        /// Two null dictionaries count as equal and one null as unequal. Values are compared with
        /// the default comparer, so {"units": 64} matches {"units": 64} when both values are ints.
        /// </summary>
        static bool DictionariesAreEqual<TKey, TValue>(IDictionary<TKey, TValue> dict1, IDictionary<TKey, TValue> dict2)
        {
            if (dict1 == null || dict2 == null)
                return dict1 == null && dict2 == null;

            if (dict1.Count != dict2.Count)
                return false;

            var comparer = EqualityComparer<TValue>.Default;
            foreach (var kvp in dict1)
            {
                if (!dict2.TryGetValue(kvp.Key, out var value2))
                    return false;
                if (!comparer.Equals(kvp.Value, value2))
                    return false;
            }

            foreach (var kvp in dict2)
            {
                if (!dict1.ContainsKey(kvp.Key))
                    return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NetworkModel);
        }

        /// <summary>
        /// Equality covers only the layer sequence (unit name and arguments, in order), learning
        /// rate, weight decay and loss function. Name, id, epochs, build steps and the custom
        /// sections are ignored.
        /// </summary>
        public bool Equals(NetworkModel obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            // Comparing counts first keeps the index loop inside both lists.
            if (Network.Count != obj.Network.Count)
            {
                return false;
            }

            for (int i = 0; i < Network.Count; i++)
            {
                if (!Network[i].UnitName.Equals(obj.Network[i].UnitName))
                {
                    return false;
                }
                if (!DictionariesAreEqual(Network[i].Arguments, obj.Network[i].Arguments))
                {
                    return false;
                }
            }

            if (Optimizer.LearningRate != obj.Optimizer.LearningRate || Optimizer.WeightDecay != obj.Optimizer.WeightDecay)
            {
                return false;
            }
            if (LossFunction != obj.LossFunction)
            {
                return false;
            }

            return true;
        }

        public void ParseProjectXml(XmlElement element)
        {
            if (element == null)
            {
                return;
            }

            // A missing name gives null and a missing id gives Guid.Empty, so a model read without
            // them writes neither attribute back.
            Name = element.GetStringAttribute("name", null, null);
            Id = element.GetGuidAttribute("id", null, () => Guid.Empty);

            // Each fallback returns the current value, so a missing element leaves the setting
            // unchanged. For example, a model with no <Epochs> keeps 100 from the constructor.
            Epochs = element.GetInt32Value("Epochs", () => Epochs);
            BatchSize = element.GetInt32Value("BatchSize", () => BatchSize);
            SplitCount = element.GetInt32Value("SplitCount", () => SplitCount);
            Patience = element.GetInt32Value("Patience", () => Patience);
            // Unlike the integers, a missing loss function resets to CategoricalCrossentropy
            // instead of keeping the current value.
            LossFunction = element.GetEnumValue<LossFunction>("LossFunction", () => LossFunction.CategoricalCrossentropy);

            // Missing subsections come through as null. Optimizer.ParseXml then keeps its values,
            // and BuildSteps.Parse empties the list.
            Optimizer.ParseXml(element.SelectSingleNode("Optimizer") as XmlElement);
            TrainedModel = element.GetStringValue("TrainedModel", null);
            BuildSteps.Parse(element.SelectSingleNode("BuildSteps") as XmlElement);
            TrainingEnvironment = element.GetStringValue("TrainingEnvironment", null);

            CustomSymbolWeights.ParseXml(element.SelectSingleNode("SymbolWeights") as XmlElement);
            // Each enabled flag is read as the "override" attribute named together with its
            // section. This matches the flag WriteProjectXml passes to UpdateXml.
            CustomSymbolWeightsEnabled = element.GetBoolAttribute("override", "SymbolWeights", null);

            CustomPreprocessor.ParseXml(element.SelectSingleNode("Preprocessor") as XmlElement);
            CustomPreprocessorEnabled = element.GetBoolAttribute("override", "Preprocessor", null);

            CustomPostprocessor.ParseXml(element.SelectSingleNode("Postprocessor") as XmlElement);
            CustomPostprocessorEnabled = element.GetBoolAttribute("override", "Postprocessor", null);

            Network.ParseXml(element.SelectSingleNode("Network") as XmlElement);
        }

        /// <summary>
        /// Writes the parts that project XML and model XML share. The element is cleared first, so
        /// callers must add their own sections only after this call.
        /// </summary>
        private void UpdateXmlBase(XmlElement element)
        {
            element.RemoveAll();

            if (Name != null)
            {
                element.SetAttribute("name", Name);
            }

            if (Id != Guid.Empty)
            {
                element.SetAttribute("id", Id.ToString());
            }

            // TrainingEnvironment is written as a child element, as ParseProjectXml reads it.
            element.AddElement("LossFunction").InnerText = LossFunction.ToString();
            element.AddElement("Epochs").InnerText = Epochs.ToString();
            element.AddElement("BatchSize").InnerText = BatchSize.ToString();
            element.AddElement("SplitCount").InnerText = SplitCount.ToString();
            element.AddElement("Patience").InnerText = Patience.ToString();
            element.AddElement("TrainingEnvironment").InnerText = TrainingEnvironment;

            // Optimizer.Any is false only when both values are NaN. In that case no Optimizer
            // element is written, and a later parse keeps the optimizer's current values.
            if (Optimizer.Any())
            {
                Optimizer.UpdateXml(element.AddElement("Optimizer"));
            }

            if (!string.IsNullOrEmpty(TrainedModel))
            {
                element.AddElement("TrainedModel").InnerText = TrainedModel;
            }

            // An empty network or build step list produces no element. On parse, BuildSteps.Parse
            // treats the missing element as an empty list.
            if (Network.Any())
            {
                Network.UpdateXml(element.AddElement("Network"), null);
            }

            if (BuildSteps.Any())
            {
                BuildSteps.Update(element.AddElement("BuildSteps"));
            }
        }

        /// <summary>
        /// Writes the effective configuration: for each of the three sections, the custom version
        /// when its flag is set, otherwise the shared one.
        /// </summary>
        public void UpdateModelXml(XmlElement element)
        {
            UpdateXmlBase(element);

            if (CustomSymbolWeightsEnabled)
            {
                CustomSymbolWeights.UpdateXml(element.AddElement("SymbolWeights"), null);
            }
            else
            {
                // With no shared resources, the null-conditional skips the whole call, including
                // AddElement, so no SymbolWeights element appears. The same holds for the
                // preprocessor and postprocessor below.
                _resources?.SymbolWeights.UpdateXml(element.AddElement("SymbolWeights"), null);
            }

            if (CustomPreprocessorEnabled)
            {
                CustomPreprocessor.UpdateXml(element.AddElement("Preprocessor"), null);
            }
            else
            {
                _resources?.Preprocessor.UpdateXml(element.AddElement("Preprocessor"), null);
            }

            if (CustomPostprocessorEnabled)
            {
                CustomPostprocessor.UpdateXml(element.AddElement("Postprocessor"), null);
            }
            else
            {
                _resources?.Postprocessor.UpdateXml(element.AddElement("Postprocessor"), null);
            }
        }

        /// <summary>
        /// Always writes all three custom sections, enabled or not, and passes each flag so it
        /// survives a round trip through ParseProjectXml.
        /// </summary>
        public void WriteProjectXml(XmlElement element)
        {
            UpdateXmlBase(element);
            CustomSymbolWeights.UpdateXml(element.AddElement("SymbolWeights"), CustomSymbolWeightsEnabled);
            CustomPreprocessor.UpdateXml(element.AddElement("Preprocessor"), CustomPreprocessorEnabled);
            CustomPostprocessor.UpdateXml(element.AddElement("Postprocessor"), CustomPostprocessorEnabled);
        }

        /// <summary>
        /// Wraps the model XML in a new document, as a "Model" child of its root element.
        /// </summary>
        public XmlDocument GetModelXmlDocument()
        {
            var document = ImProject.CreateXmlDocument();
            var element = document.DocumentElement.AddElement("Model");
            UpdateModelXml(element);
            return document;
        }

        /// <summary>
        /// Writes the associated Model.xml.
        /// </summary>
        public void WriteModelXml(Stream stream)
        {
            // Truncates the stream first so that a shorter new document leaves no trailing bytes
            // from an earlier, longer one. This needs a seekable, writable stream.
            stream.SetLength(0);
            var document = GetModelXmlDocument();
            document.Save(stream);
        }

        /// <summary>
        /// Writes the associated Sampler.py.
        /// </summary>
        public void WritePythonSampler(Stream stream, Drarelix.Natrix.ResourceManager.ICodeResourceManager library)
        {
            // Only the preprocessor is built into the factory. The network, postprocessor and
            // symbol weights play no part in the sampler.
            var factory = new ObjectFileFactory(library, true, Id);

            if (CustomPreprocessorEnabled)
            {
                // use custom Preprocessor
                CustomPreprocessor.Build(factory);
            }
            else
            {
                // Like UpdateModelXml, nothing is built from the shared resources when there are
                // none.
                _resources?.Preprocessor.Build(factory);
            }
            var file = factory.Compile(Language.Python, Optimizations.Sampler, null, new string[] { "/Common/Return/ReturnStatus.py:ReturnStatus" });

            // Writes UTF-8 without a byte order mark. Disposing the writer at the end of the
            // method also disposes the stream passed in.
            using var writer = new StreamWriter(stream, new UTF8Encoding(false));
            file.WritePyFile(writer, "sampler", null);
        }
    }

}
