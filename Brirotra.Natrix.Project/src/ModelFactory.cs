/*
 * Holds the settings used to generate candidate neural network models for a project. It reads and
 * writes them as child elements of an XML element and adds the generated models to the owning
 * project's model list. GenerateNewNetworkList is the entry point: it optionally clears the
 * project's models, then GenerateModels records the preprocessor output shape, turns the enum
 * settings into the lowercase string map Config (SetUpConfig), validates the shape (ErrorCheck)
 * and dispatches on Config["family"] to the convolutional, convolutional-LSTM or dense generators.
 * Each generator creates an empty model with CreateModel and may add a reshape through UpdateDim.
 * It then appends layers while _stats tracks a running shape between StartBuildStats and
 * ResetStats, and UpdateOutputDim uses that shape to skip layers whose output would drop below 3
 * wide. Every layer helper reads Config by key, so SetUpConfig has to run before any of them.
 */
using Brirotra.Natrix.Project;
using Brirotra.Xml;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Brirotra.Natrix.Project
{
    /// <summary>
    /// Settings holder and model generator bound to one ImProject; the settings themselves are
    /// stored in properties and only become a string map when generation starts.
    /// </summary>
    public class ModelFactory
    {
        /// <summary>
        /// Owning project, supplying the preprocessor output shape and type, the database used for
        /// class counts and regression label shapes, the project type, and the Models list that
        /// generated models are added to.
        /// </summary>
        private ImProject _imProject;
        /// <summary>
        /// Running shape tracker for the model currently being built; it is created in
        /// StartBuildStats and cleared in ResetStats, so it is non-null only while one model's
        /// layers are being added, and the layer helpers read and replace its CurrentShape.
        /// </summary>
        private ModelStatistics _stats;
        /// <summary>
        /// Minimum size for the last one or two entries of the preprocessor output shape;
        /// ErrorCheck compares against it, and its value also appears in one error message.
        /// </summary>
        const int AllowedMinShape = 6;

        /// <summary>
        /// The configuration to use when model factory generates models
        /// </summary>
        public Dictionary<string, string> Config { get; set; }

        /// <summary>
        /// Amount of epochs for the new models
        /// </summary>
        public int Epochs { get; set; }

        /// <summary>
        /// Batch size for the new models
        /// </summary>
        public int BatchSize { get; set; }

        /// <summary>
        /// Split in folds when cross validating
        /// </summary>
        public int SplitCount { get; set; }

        /// <summary>
        /// Amount of epochs to wait for improvement before stopping training
        /// </summary>
        public int Patience { get; set; }

        /// <summary>
        /// Which loss function to use
        /// </summary>
        public LossFunction LossFunction { get; set; }

        /// <summary>
        /// Selects hardware-specific layers: Syntiant switches convolutions to valid padding,
        /// replaces 1D layers with height-1 2D layers and LSTM with GRU. The constructor does not
        /// set it, so it holds the enum's default until Parse assigns it.
        /// </summary>
        public HardwareType HardwareType { get; set; }

        /// <summary>
        /// Optimizer to use for model generation
        /// </summary>
        public Optimizer Optimizer { get; }

        /// <summary>
        /// Set by GenerateModels to the preprocessor output shape; GenerateDenseFromList reads its
        /// entry at index 1 when sizing the first dense layer, and Update omits it while null.
        /// </summary>
        public Drarelix.Natrix.Object.Shape LastNetworkInputShape { get; set; }

        /// <summary>
        /// One more than the database symbol count at the end of a successful generation; 0 means
        /// unset and is left out of the XML.
        /// </summary>
        public int LastClassCount { get; set; }

        /// <summary>
        /// Passed as the same instance, not a clone, to every NetworkModel created by CreateModel;
        /// Update writes it only when it contains items.
        /// </summary>
        public BuildStepList BuildSteps { get; set; }

        /// <summary>
        /// Handed unchanged to each created model; Parse resets it to empty when the element is
        /// missing.
        /// </summary>
        public string TrainingEnvironment { get; set; }

        public int MaxModelCount { get; set; }

        /// <summary>
        /// When false, GenerateNewNetworkList clears the project's existing models before
        /// generating new ones.
        /// </summary>
        public bool AppendModels { get; set; }

        /// <summary>
        /// Lowercased into Config["family"]; the exact strings conv1d, conv2d, conv1dlstm,
        /// conv2dlstm and dense pick a generator, while substring tests for "1d" and "2d" drive
        /// reshaping, shape checks, pooling and hardware handling.
        /// </summary>
        public ModelFamily ModelFamily { get; set; }

        /// <summary>
        /// Lowercased into Config["flavor"]; only the value "largekern" picks 5-wide kernels, every
        /// other value gets 3x3 kernels.
        /// </summary>
        public ModelFlavor ModelFlavor { get; set; }

        /// <summary>
        /// ClassifierType for generated models
        /// </summary>
        public ClassifierType ClassifierType { get; set; }

        /// <summary>
        /// Lowercased into Config["model-size"]; "small", "medium" and "large" choose the layer
        /// tables, and any other value produces no models.
        /// </summary>
        public ModelSize ModelSize { get; set; }

        /// <summary>
        /// Lowercased into Config["optimization"]; it becomes part of every model name, and
        /// "accuracy" adds batch normalization and ReLU between the stacked convolutions.
        /// </summary>
        public Optimization Optimization { get; set; }

        /// <summary>
        /// When true, GenerateConvEncoder adds a max-pooling layer after each convolution block
        /// whose stride is (1,1).
        /// </summary>
        public bool Pooling { get; set; }

        /// <summary>
        /// When true, each convolutional model starts with a 13-filter, 3-wide, stride-2 valid
        /// convolution before its encoder.
        /// </summary>
        public bool Downscale { get; set; }

        /// <summary>
        /// Learning rate for the models
        /// </summary>
        public LowMidHigh LearnRate { get; set; }

        /// <summary>
        /// Factor to use when regularising
        /// </summary>
        public LowMidHigh RegularizationFactor { get; set; }

        /// <summary>
        /// What version of Yolo to use, n = nano, s = small # After yolov7, everything is smaller than n
        /// </summary>
        public YoloVersion YoloVersion { get; set; }

        /// <summary>
        /// What side length to use for the images used in a YoloModel
        /// </summary>
        public int ImageSize { get; set; }

        /// <summary>
        /// Default model name, to easier see the model that was used to generate a new model.
        /// </summary>
        public string DefaultModelName { get; set; }

        /// <summary>
        /// Which Augmentations to use, only used in image projects
        /// </summary>
        public ImageAugmentation Augmentation { get; set; }

        /// <summary>
        /// More options that could be chosen
        /// </summary>
        public ImageAdvancedOptions AdvancedOptions { get; set; }

        /// <summary>
        /// Stores the owning project and sets the default settings; HardwareType,
        /// LastNetworkInputShape, LastClassCount and Config are left at their type defaults here.
        /// </summary>
        public ModelFactory(ImProject owner)
        {
            _imProject = owner;

            this.Epochs = 250;
            this.BatchSize = 128;
            this.Patience = 20;
            this.SplitCount = 16;
            this.TrainingEnvironment = string.Empty;

            this.Optimizer = new Optimizer();
            this.BuildSteps = new BuildStepList();

            this.MaxModelCount = 64;
            this.LossFunction = LossFunction.CategoricalCrossentropy;

            this.AppendModels = false;
            this.ModelFamily = ModelFamily.Conv1D;
            this.ModelFlavor = ModelFlavor.SmallKern;
            this.ClassifierType = ClassifierType.GlobalAveragePool;
            this.ModelSize = ModelSize.Medium;
            this.Optimization = Optimization.Balanced;
            this.Pooling = true;
            this.Downscale = false;
            this.LearnRate = LowMidHigh.Mid;
            this.RegularizationFactor = LowMidHigh.Low;
            this.YoloVersion = YoloVersion.yolov5n;
            this.ImageSize = 320;
            this.DefaultModelName = "model";
            this.Augmentation = new ImageAugmentation();
            this.AdvancedOptions = new ImageAdvancedOptions();
        }

        /// <summary>
        /// Reads settings from child elements of the given element; a null element leaves every
        /// setting as it is.
        /// </summary>
        public void Parse(XmlElement element)
        {
            if (element == null)
            {
                return;
            }

            // The fallback passed to each getter returns the property's current value, so when the
            // getter falls back the setting keeps what the constructor or an earlier Parse gave
            // it.
            this.Epochs = element.GetInt32Value("Epochs", () => this.Epochs);
            this.BatchSize = element.GetInt32Value("BatchSize", () => this.BatchSize);
            this.SplitCount = element.GetInt32Value("SplitCount", () => this.SplitCount);
            this.Patience = element.GetInt32Value("Patience", () => this.Patience);
            this.AppendModels = element.GetBoolValue("AppendModels", () => this.AppendModels);
            this.ModelFamily = element.GetEnumValue<ModelFamily>("ModelFamily", () => this.ModelFamily);
            this.ModelFlavor = element.GetEnumValue<ModelFlavor>("ModelFlavor", () => this.ModelFlavor);
            this.ClassifierType = element.GetEnumValue<ClassifierType>("ClassifierType", () => this.ClassifierType);
            this.ModelSize = element.GetEnumValue<ModelSize>("ModelSize", () => this.ModelSize);
            this.Optimization = element.GetEnumValue<Optimization>("Optimization", () => this.Optimization);
            this.Pooling = element.GetBoolValue("Pooling", () => this.Pooling);
            this.Downscale = element.GetBoolValue("Downscale", () => this.Downscale);
            this.LearnRate = element.GetEnumValue<LowMidHigh>("LearnRate", () => this.LearnRate);
            this.RegularizationFactor = element.GetEnumValue<LowMidHigh>("RegularizationFactor", () => this.RegularizationFactor);
            this.LossFunction = element.GetEnumValue<LossFunction>("LossFunction", () => this.LossFunction);
            // The Optimizer, BuildSteps, Augmentation and AdvancedOptions children are read by
            // their own parsers; "as XmlElement" hands them null when the child is absent.
            this.Optimizer.ParseXml(element.SelectSingleNode("Optimizer") as XmlElement);
            // A missing element defaults to Pelrebex, not to the current value as the other
            // settings do.
            this.HardwareType = ParseModelHardwareType(element.GetStringValue("HardwareType", () => "Pelrebex"));
            // Unlike the settings above, these three fall back to empty, null and 0 rather than to
            // their current values, so a missing element clears whatever was there before.
            this.TrainingEnvironment = element.GetStringValue("TrainingEnvironment", () => string.Empty);
            this.LastNetworkInputShape = element.GetShapeValue("LastNetworkInputShape", () => null);
            this.LastClassCount = element.GetInt32Value("LastClassCount", () => 0);
            this.BuildSteps.Parse(element.SelectSingleNode("BuildSteps") as XmlElement);
            this.YoloVersion = element.GetEnumValue<YoloVersion>("YoloVersion", () => this.YoloVersion);
            this.ImageSize = element.GetInt32Value("ImageSize", () => this.ImageSize);
            this.Augmentation.ParseXml(element.SelectSingleNode("Augmentation") as XmlElement);
            this.AdvancedOptions.ParseXml(element.SelectSingleNode("AdvancedOptions") as XmlElement);
        }

        /// <summary>
        /// Matching is effectively case-insensitive because the token is lowercased first, so
        /// "SYNTIANT" becomes "syntiant" and maps to Syntiant. Any unrecognised string maps to
        /// Generic, and a null token would fail at ToLower. Update writes the enum name, which maps
        /// back to the same value here.
        /// </summary>
        private HardwareType ParseModelHardwareType(string token)
        {
            switch (token.ToLower())
            {
                case "pelrebex":
                case "Pelrebex": 
                    return HardwareType.Pelrebex;
                case "syntiant":
                case "Syntiant":
                    return HardwareType.Syntiant;
                default:
                    return HardwareType.Generic;
            }
        }

        /// <summary>
        /// Writes every setting as a child element, turning each enum or bool value into text with
        /// ToString. RemoveAll first drops the element's existing children and attributes, so
        /// saving twice into the same element leaves no duplicates.
        /// </summary>
        public void Update(XmlElement element)
        {
            element.RemoveAll();

            element.AddElement("Epochs").InnerText = this.Epochs.ToString();
            element.AddElement("BatchSize").InnerText = this.BatchSize.ToString();
            element.AddElement("SplitCount").InnerText = this.SplitCount.ToString();
            element.AddElement("Patience").InnerText = this.Patience.ToString();
            element.AddElement("AppendModels").InnerText = this.AppendModels.ToString();
            element.AddElement("LossFunction").InnerText = this.LossFunction.ToString();
            element.AddElement("HardwareType").InnerText = this.HardwareType.ToString();
            element.AddElement("TrainingEnvironment").InnerText = this.TrainingEnvironment;

            element.AddElement("ModelFamily").InnerText = this.ModelFamily.ToString();
            element.AddElement("ModelSize").InnerText = this.ModelSize.ToString();
            element.AddElement("ModelFlavor").InnerText = this.ModelFlavor.ToString();
            element.AddElement("ClassifierType").InnerText = this.ClassifierType.ToString();
            element.AddElement("Optimization").InnerText = this.Optimization.ToString();
            element.AddElement("Pooling").InnerText = this.Pooling.ToString();
            element.AddElement("Downscale").InnerText = this.Downscale.ToString();
            element.AddElement("LearnRate").InnerText = this.LearnRate.ToString();
            element.AddElement("RegularizationFactor").InnerText = this.RegularizationFactor.ToString();

            // Optional values are written only when set, which matches Parse falling back to null
            // and 0 when they are missing.
            if (this.LastNetworkInputShape != null)
            {
                element.AddElement("LastNetworkInputShape").InnerText = this.LastNetworkInputShape.ToString();
            }

            if (this.LastClassCount != 0)
            {
                element.AddElement("LastClassCount").InnerText = this.LastClassCount.ToString();
            }

            // Optimizer and BuildSteps are written only when they contain items, so an empty one
            // leaves no element and Parse passes null to its parser.
            if (this.Optimizer.Any())
            {
                this.Optimizer.UpdateXml(element.AddElement("Optimizer"));
            }

            if (this.BuildSteps.Any())
            {
                this.BuildSteps.Update(element.AddElement("BuildSteps"));
            }

            // Image settings are written only for object detection and image classification
            // projects; Parse still reads them for any project and keeps the current values when
            // they are absent.
            if (_imProject.ProjectType == ProjectType.ObjectDetection || _imProject.ProjectType == ProjectType.ImageClassification)
            {
                element.AddElement("YoloVersion").InnerText = this.YoloVersion.ToString();
                element.AddElement("ImageSize").InnerText = this.ImageSize.ToString();
                this.Augmentation.UpdateXml(element.AddElement("Augmentation"));
                this.AdvancedOptions.UpdateXml(element.AddElement("AdvancedOptions"));
            }
        }

        /// <summary>
        /// Entry point for generation: clears the project's models unless AppendModels is set, then
        /// builds and adds new ones.
        /// </summary>
        public void GenerateNewNetworkList()
        {
            if (!this.AppendModels)
            {
                // The clear happens before generation, so if generation throws, the project is
                // left with an empty model list.
                _imProject.Models.Clear();
            }

            // Exceptions from shape validation, unsupported settings or an all-duplicate result
            // propagate to the caller.
            GenerateModels();
        }

        /// <summary>
        /// Builds a model with no hidden layers yet: input shape and type come from the
        /// preprocessor, output is Float32 with a class-count or label-shaped output, and the
        /// learning rate and weight decay go into a new Optimizer. Every caller here passes both
        /// rates from Config, so the defaults in the signature are not used by this class.
        /// </summary>
        private NetworkModel CreateModel(string name, double learningRate = 0.09623, double weightDecay = 0.00021)
        {
            // For classification the output width is one more than the symbol count, for example 3
            // symbols give an output shape of 4.
            int symbolCount = _imProject.Database.SymbolCount() + 1;

            Drarelix.Natrix.Object.Shape networkInputShape = _imProject.Preprocessor.OutputShape;
            ValueType networkInputType = _imProject.Preprocessor.OutputType;
            Drarelix.Natrix.Object.Shape networkOutputShape = new Drarelix.Natrix.Object.Shape(symbolCount);
            if (_imProject.ProjectType == ProjectType.Regression)
            {
                // For regression the output takes the LabelShape of the first item across all
                // database collections; an empty database makes FirstOrDefault return null.
                networkOutputShape = _imProject.Database.SelectMany(x => x).FirstOrDefault()?.LabelShape;

                if (networkOutputShape == null)
                {
                    // Without any label to copy, a regression model falls back to a single output
                    // value.
                    networkOutputShape = new Drarelix.Natrix.Object.Shape(1);
                }
            }
            
            ValueType networkOutputType = ValueType.Float32;
            LayerList networkDefinition = new LayerList(networkInputShape, networkInputType, networkOutputShape, networkOutputType);

            Optimizer optimizer = new Optimizer(learningRate, weightDecay);

            // Symbol weights, preprocessor and postprocessor are cloned for each model, while
            // BuildSteps and TrainingEnvironment are passed as they are.
            return new NetworkModel(
                _imProject,
                Guid.NewGuid(),
                name,
                this.Epochs,
                this.BatchSize,
                this.SplitCount,
                this.Patience,
                this.LossFunction,
                optimizer,
                _imProject.SymbolWeights.Clone(),
                false,
                _imProject.Preprocessor.Clone(),
                false,
                networkDefinition,
                _imProject.Postprocessor.Clone(),
                false,
                this.BuildSteps,
                this.TrainingEnvironment);
        }

        /// <summary>
        /// Runs one generation pass; the order matters, because ErrorCheck and every generator read
        /// Config, which SetUpConfig builds from the current properties.
        /// </summary>
        private void GenerateModels()
        {
            LastNetworkInputShape = _imProject.Preprocessor.OutputShape;
            // dim is the shape's rank minus one, e.g. a [40,13] preprocessor output gives dim 1
            // and an [n,1,1] output gives dim 2; dim 0 means a rank-1 shape.
            int dim = _imProject.Preprocessor.OutputShape.Count-1;
            int id = 0;
            List<NetworkModel> generatedNetworkModels = new List<NetworkModel>();
            SetUpConfig();
            ErrorCheck();

            // Models are generated only for classification and regression projects. Other
            // types reach AddGeneratedModelsToList with an empty list, which throws.
            if (_imProject.ProjectType == ProjectType.Classification || _imProject.ProjectType == ProjectType.Regression)
            {
                // ErrorCheck requires a 3-entry shape (dim 2) for Syntiant, so a 1D family on
                // Syntiant is built with dim forced down to 1.
                if (this.HardwareType == HardwareType.Syntiant && Config["family"].Contains("1d"))
                {
                    dim = 1;
                }

                // dim 3 or more means a shape of four or more entries, which the generators cannot
                // handle.
                if (dim > 2)
                {
                    throw new ArgumentException("Preprocessor output shape of >= 4 dimensions ([n,n,n,n]) is not supported. Add a Reshape layer.");
                }
                else if (_imProject.ProjectType != ProjectType.Regression && dim <= 0)
                {
                    throw new ArgumentException("Illegal value, model input can't have a rank of 0 or less.");
                }

                // Exact family strings choose the generator; a family that matches none of them
                // adds no models and ends in the exception thrown by AddGeneratedModelsToList.
                if (Config["family"].Equals("conv1d") || Config["family"].Equals("conv2d"))
                {
                    GenerateConvModels(ref id, ref generatedNetworkModels, dim);
                }
                else if (Config["family"].Equals("conv1dlstm") || Config["family"].Equals("conv2dlstm"))
                {
                    GenerateConvLstmModels(ref id, ref generatedNetworkModels, dim);
                }
                else if (Config["family"].Equals("dense"))
                {
                    GenerateDenseModels(ref id, ref generatedNetworkModels, dim);
                }
            }

            // Called for every project type, so the duplicate check and the no-models exception
            // also apply when nothing was generated.
            AddGeneratedModelsToList(generatedNetworkModels);
            // Reached only when the models were added, so LastClassCount records the class count
            // of the last successful generation.
            LastClassCount = _imProject.Database.SymbolCount() + 1;
        }

        /// <summary>
        /// Rebuilds Config from scratch on every call, so any map assigned to Config from outside
        /// is replaced. Rates are stored as invariant-culture strings and parsed back with
        /// InvariantCulture in the generators.
        /// </summary>
        private void SetUpConfig()
        {
            Dictionary<string, string> config = new Dictionary<string, string>()
            {
                { "model-size", this.ModelSize.ToString().ToLower() },
                { "optimization", this.Optimization.ToString().ToLower() },
                { "pooling", this.Pooling.ToString().ToLower() },
                { "downscale", this.Downscale.ToString().ToLower() },
                { "family", this.ModelFamily.ToString().ToLower() },
                { "flavor", this.ModelFlavor.ToString().ToLower() },
                { "classifier", this.ClassifierType.ToString().ToLower() },
            };

            // RegularizationFactor sets both the weight decay and the dropout level; e.g. High
            // gives "0.01" and "high", which later means 0.1 dropout after pooling and 0.2 in the
            // classifier head. Values other than Low and High fall to the Mid case.
            switch (RegularizationFactor)
            {
                case LowMidHigh.Low:
                    config["weight-decay"] = "0.0001";
                    config["dropout"] = "low";
                    break;
                case LowMidHigh.Mid:
                default:
                    config["weight-decay"] = "0.001";
                    config["dropout"] = "mid";
                    break;
                case LowMidHigh.High:
                    config["weight-decay"] = "0.01";
                    config["dropout"] = "high";
                    break;
            }

            // LearnRate maps Low, Mid and High to 0.0001, 0.004 and 0.01; unrecognised values also
            // use the Mid rate.
            switch (LearnRate)
            {
                case LowMidHigh.Low:
                    config["learn-rate"] = "0.0001";
                    break;
                case LowMidHigh.Mid:
                default:
                    config["learn-rate"] = "0.004";
                    break;
                case LowMidHigh.High:
                    config["learn-rate"] = "0.01";
                    break;
            }

            this.Config = config;
        }

        /// <summary>
        /// Adds each generated model that is not Equal to a model already in the project; the flag
        /// is set on the first successful add.
        /// </summary>
        private void AddGeneratedModelsToList(List<NetworkModel> generatedNetworkModels)
        {
            bool addedAnyway = false;
            foreach (NetworkModel networkModel in generatedNetworkModels)
            {
                if (!_imProject.Models.Any(model => model.Equals(networkModel)))
                {
                    _imProject.Models.Add(networkModel);
                    addedAnyway = true;
                }
            }
            // Throws when nothing was added, which covers both an empty generated list and a list
            // made up only of duplicates.
            if (!addedAnyway)
            {
                throw new Exception("We couldn't add new models, please change parameters to have different models.");
            }
        }

        /// <summary>
        /// Validates the preprocessor output shape against the chosen family and hardware before
        /// any model is built. shapeCheck counts how many of the last two entries reach
        /// AllowedMinShape: [40,13] gives 2, [40,4] gives 1 and [4,4] gives 0; for a rank-1 shape
        /// only the last entry counts.
        /// </summary>
        private void ErrorCheck()
        {
            int dim = _imProject.Preprocessor.OutputShape.Count - 1;
            Drarelix.Natrix.Object.Shape shape = _imProject.Preprocessor.OutputShape;
            int shapeCheck = 0;
            if (shape.Count >= 2) // Check if last or second last is too small
            {
                if (shape[shape.Count - 1] >= AllowedMinShape && shape[shape.Count - 2] >= AllowedMinShape)
                {
                    shapeCheck = 2;
                }
                else if (shape[shape.Count - 1] >= AllowedMinShape || shape[shape.Count - 2] >= AllowedMinShape)
                {
                    shapeCheck = 1;
                }
            }
            else // Check if last is too small
            {
                if (shape[shape.Count - 1] >= AllowedMinShape)
                {
                    shapeCheck = 1;
                }
            }

            // Model error checks
            if (_imProject.ProjectType != ProjectType.Regression && dim == 0 && !Config["family"].ToLower().Contains("dense"))
            {
                throw new ArgumentException("The preprocessor output shape needs to be 2D or 3D. Add a window layer at the end of the preprocessor if your data is 1D.");
            }
            // 1D families need at least one of the last two entries to be 6 or more; 2D families
            // need both.
            if (Config["family"].Contains("1d") && shapeCheck < 1)
            {
                // We check if the last shape is bigger than or equal to 6. We need that shape to be able to make a 1D convolution.
                throw new Exception($"All dimensions of the preprocessor output ({shape}) is too small for this model family. Try another model family.");
            }
            else if (Config["family"].Contains("2d") && shapeCheck < 2)
            {
                throw new Exception($"Some dimensions of the preprocessor output ({shape}) are too small for this model family. Try another model family.");
            }
            else if (HardwareType == HardwareType.Syntiant && dim != 2)
            {
                throw new ArgumentException("The Syntiant hardware requires a 3D preprocessor output shape (x,x,x).");
            }
            else if (HardwareType == HardwareType.Syntiant && dim == 2 && Config["family"].Contains("1d"))
            {
                // For a 1D family on Syntiant, the first two entries of the shape must both be 1.
                if (shape[0] != 1 || shape[1] != 1)
                {
                    throw new ArgumentException("The Syntiant hardware requires a [n,1,1] preprocessor output shape when generating 1D models.");
                }
            }
            // Outside regression and dense families, the last entry must be at least
            // AllowedMinShape whatever the rank.
            if (_imProject.ProjectType != ProjectType.Regression && shape.Last() < AllowedMinShape && !Config["family"].ToLower().Contains("dense"))
            {
                throw new Exception($"The first dimension in the preprocessor output needs to be >= {AllowedMinShape}");
            }
        }

        /// <summary>
        /// Picks convolution and LSTM tables by size and flavor and builds one model per row of
        /// conv filters, each row paired with the LSTM units at the same index. Small and medium
        /// give four models each; large makes two passes with two rows each, and the second pass
        /// uses stride 1 throughout with depths 3,2,2. id carries over between passes so the names
        /// stay distinct, and it is reset to 0 before returning.
        /// </summary>
        private void GenerateConvLstmModels(ref int id, ref List<NetworkModel> generatedNetworkModels, int dim)
        {
            var flavor = Config["flavor"];
            var size = Config["model-size"];
            (int, int)[] kernels;
            if (size.Equals("small"))
            {
                var convDepth = new int[] { 1, 2 };
                var strides = new (int, int)[] { (2, 2), (1, 1) };
                if (flavor.Equals("largekern"))
                {
                    kernels = new (int, int)[] { (5, 5), (5, 5) };
                }
                else
                {
                    kernels = new (int, int)[] { (3, 3), (3, 3) };
                }
                var filters = new int[][] {
                    new int[] { 12, 24 },
                    new int[] { 16, 16 },
                    new int[] { 16, 32 },
                    new int[] { 32, 32 }
                };
                var lstmFilters = new int[][]
                {
                    new int[] { 12 },
                    new int[] { 16 },
                    new int[] { 32 },
                    new int[] { 32 },

                };
                GenerateConvLstmFromLists(ref id, ref generatedNetworkModels, dim, filters, lstmFilters, convDepth, strides, kernels);
            }
            else if (size.Equals("medium"))
            {
                var convDepth = new int[] { 1, 2, 2 };
                // This initial strides value is replaced in both flavor branches; in the medium
                // size, largekern also uses stride 2 for the second block.
                var strides = new (int, int)[] { (2, 2), (1, 1), (1, 1) };
                if (flavor.Equals("largekern"))
                {
                    kernels = new (int, int)[] { (5, 5), (5, 5), (3, 3) };
                    strides = new (int, int)[] { (2, 2), (2, 2), (1, 1) };
                }
                else
                {
                    kernels = new (int, int)[] { (3, 3), (3, 3), (3, 3) };
                    strides = new (int, int)[] { (2, 2), (1, 1), (1, 1) };
                }
                var filters = new int[][]
                {
                    new int[] { 12, 24, 32 },
                    new int[] { 16, 16, 32 },
                    new int[] { 16, 32, 32 },
                    new int[] { 16, 32, 64 }
                };
                var lstmFilters = new int[][]
                {
                    new int[] { 16 },
                    new int[] { 32 },
                    new int[] { 64 },
                    new int[] { 64 },
                };
                GenerateConvLstmFromLists(ref id, ref generatedNetworkModels, dim, filters, lstmFilters, convDepth, strides, kernels);
            }
            else if (size.Equals("large"))
            {
                var convDepth = new int[] { 2, 3, 2 };
                var strides = new (int, int)[] { (2, 2), (1, 1), (1, 1) };
                if (flavor.Equals("largekern"))
                {
                    kernels = new (int, int)[] { (5, 5), (3, 3), (3, 3) };
                }
                else
                {
                    kernels = new (int, int)[] { (3, 3), (3, 3), (3, 3) };
                }
                var filters = new int[][]
                {
                    new int[] { 16, 32, 32 },
                    new int[] { 32, 48, 48 },

                };
                var lstmFilters = new int[][]
                {
                    new int[] { 32 },
                    new int[] { 64 },
                    new int[] { 128 },
                };
                GenerateConvLstmFromLists(ref id, ref generatedNetworkModels, dim, filters, lstmFilters, convDepth, strides, kernels);
                // Second large pass: kernels stay as chosen above, while depths and strides
                // change, so each filter row produces a second, less strided model.
                convDepth = new int[] { 3, 2, 2 };
                strides = new (int, int)[] { (1, 1), (1, 1), (1, 1) };

                filters = new int[][]
                {
                    new int[] { 16, 32, 32 },
                    new int[] { 32, 48, 48 },

                };
                lstmFilters = new int[][]
                {
                    new int[] { 32 },
                    new int[] { 64 },
                    new int[] { 128 },
                };
                GenerateConvLstmFromLists(ref id, ref generatedNetworkModels, dim, filters, lstmFilters, convDepth, strides, kernels);
            }
            id = 0;
        }

        /// <summary>
        /// Same tables and passes as the convolutional-LSTM generator without the recurrent part:
        /// four models for small and medium, and four for large across two passes, with id reset to
        /// 0 at the end.
        /// </summary>
        private void GenerateConvModels(ref int id, ref List<NetworkModel> generatedNetworkModels, int dim)
        {
            var flavor = Config["flavor"];
            var size = Config["model-size"];
            (int, int)[] kernels;
            if (size.Equals("small"))
            {
                var convDepth = new int[] { 1, 2 };
                var strides = new (int, int)[] { (2, 2), (1, 1) };
                if (flavor.Equals("largekern"))
                {
                    kernels = new (int, int)[] { (5, 5), (5, 5)};
                }
                else
                {
                    kernels = new (int, int)[] { (3, 3), (3, 3) };
                }
                var filters = new int[][] { 
                    new int[] { 12, 24 },
                    new int[] { 16, 16 },
                    new int[] { 16, 32 },
                    new int[] { 32, 32 } 
                };
                GenerateConvFromLists(ref id, ref generatedNetworkModels, dim, filters, convDepth, strides, kernels);
            }
            else if ( size.Equals("medium"))
            {
                var convDepth = new int[] { 1, 2, 2 };
                var strides = new (int, int)[] { (2, 2), (1, 1), (1, 1) };
                if (flavor.Equals("largekern"))
                {
                    kernels = new (int, int)[] { (5, 5), (5, 5), (3, 3) };
                    strides = new (int, int)[] { (2, 2), (2, 2), (1, 1) };
                }
                else
                {
                    kernels = new (int, int)[] { (3, 3), (3, 3), (3, 3) };
                    strides = new (int, int)[] { (2, 2), (1, 1), (1, 1) };
                }
                var filters = new int[][] { 
                    new int[] { 12, 24, 32 }, 
                    new int[] { 16, 16, 32 }, 
                    new int[] { 16, 32, 32 }, 
                    new int[] { 16, 32, 64 }
                };
                GenerateConvFromLists(ref id, ref generatedNetworkModels, dim, filters, convDepth, strides, kernels);
            }
            else if (size.Equals("large"))
            {
                var convDepth = new int[] { 2, 3, 2 };
                var strides = new (int, int)[] { (2, 2), (1, 1), (1, 1) };
                if (flavor.Equals("largekern"))
                {
                    kernels = new (int, int)[] { (5, 5), (3, 3), (3, 3) };
                }
                else
                {
                    kernels = new (int, int)[] { (3, 3), (3, 3), (3, 3) };
                }
                var filters = new int[][] { 
                    new int[] { 16, 32, 32 }, 
                    new int[] { 32, 48, 48 },
                    
                };
                GenerateConvFromLists(ref id, ref generatedNetworkModels, dim, filters, convDepth, strides, kernels);
                convDepth = new int[] { 3, 2, 2 };
                strides = new (int, int)[] { (1, 1), (1, 1), (1, 1) };

                filters = new int[][] {
                    new int[] { 16, 32, 32 },
                    new int[] { 32, 48, 48 },

                };
                GenerateConvFromLists(ref id, ref generatedNetworkModels, dim, filters, convDepth, strides, kernels);
            }
            id = 0;
        }

        /// <summary>
        /// Chooses four rows of dense layer widths by model size; a size not in the map produces no
        /// models. The map is built on each call, so the in-place changes GenerateDenseFromList
        /// makes to the rows do not carry over to later calls.
        /// </summary>
        private void GenerateDenseModels(ref int id, ref List<NetworkModel> generatedNetworkModels, int dim)
        {
            var size = Config["model-size"];
            var layerDict = new Dictionary<string, int[][]>()
            {
                {
                    "small", new int[][]
                    {
                        new int[]{ 32, 32 },
                        new int[]{ 16, 32 },
                        new int[]{ 16, 16 },
                        new int[]{ 32, 16 },
                    }
                },
                {
                    "medium", new int[][]
                    {
                        new int[]{ 32, 32, 16 },
                        new int[]{ 16, 32, 16 },
                        new int[]{ 32, 64, 32 },
                        new int[]{ 16, 32, 32 },
                    }
                },
                {
                    "large", new int[][]
                    {
                        new int[]{ 16, 32, 64, 32 },
                        new int[]{ 16, 32, 32, 16 },
                        new int[]{ 32, 64, 32, 16 },
                        new int[]{ 32, 64, 64, 32 },
                    }
                },
            };
            if (layerDict.TryGetValue(size, out var units))
            {
                GenerateDenseFromList(ref id, ref generatedNetworkModels, dim, units);
            }
        }

        /// <summary>
        /// Starts the shape tracker from the network's input and output shapes; it must be called
        /// before any helper that reads _stats.
        /// </summary>
        private void StartBuildStats(NetworkModel n)
        {
            _stats = new ModelStatistics(n.Network.InputShape, n.Network.OutputShape);
        }

        /// <summary>
        /// Ends tracking for the current model, so a helper that reads _stats outside a build fails
        /// instead of using a stale shape.
        /// </summary>
        private void ResetStats()
        {
            _stats = null;
        }

        /// <summary>
        /// Builds one convolutional model per row of filters. Each model is named
        /// family-size-optimization-id, e.g. "conv2d-medium-balanced-0", and gets rates parsed from
        /// Config, an optional reshape, an optional downscaler, the encoder and the head. dim is
        /// restored after each model because UpdateDim may have changed it for that model only.
        /// </summary>
        private void GenerateConvFromLists(ref int id, ref List<NetworkModel> generatedNetworkModels, int dim, int[][] filters, int[] convDepth, (int, int)[] strides, (int, int)[] kernels)
        {
            int initialDim = dim;
            for (int i = 0; i < filters.Length; i++)
            {
                string modelName = $"{Config["family"]}-{Config["model-size"]}-{Config["optimization"]}";
                double learningRate = double.Parse(Config["learn-rate"], CultureInfo.InvariantCulture.NumberFormat);
                double regularization = double.Parse(Config["weight-decay"], CultureInfo.InvariantCulture.NumberFormat);
                NetworkModel n = CreateModel($"{modelName}-{id++}", learningRate, regularization);
                dim = UpdateDim(dim, ref n, ref initialDim);

                StartBuildStats(n);
                if (Config["downscale"].Equals("true"))
                {
                    GenerateDownscaler(ref n, dim);
                }
                var currentKernels = kernels;
                var currentStrides = strides;
                var currentFilters = filters[i];
                GenerateConvEncoder(ref n, currentKernels, currentStrides, convDepth, currentFilters, dim);
                // The head width is the last entry of the network's output shape, which
                // CreateModel set from the class count or the regression label shape.
                GenerateClassifierOrRegression(ref n, n.Network.OutputShape.Last());
                ResetStats();

                dim = initialDim;
                generatedNetworkModels.Add(n);
            }
        }

        /// <summary>
        /// Same per-row steps as GenerateConvFromLists, with a recurrent encoder between the
        /// convolutions and the head; lstmUnits must have at least as many rows as convFilters,
        /// since it is indexed by the same i.
        /// </summary>
        private void GenerateConvLstmFromLists(ref int id, ref List<NetworkModel> generatedNetworkModels, int dim, int[][] convFilters, int[][] lstmUnits, int[] convDepth, (int, int)[] strides, (int, int)[] kernels)
        {
            int initialDim = dim;
            for (int i = 0; i < convFilters.Length; i++)
            {
                string modelName = $"{Config["family"]}-{Config["model-size"]}-{Config["optimization"]}";
                double learningRate = double.Parse(Config["learn-rate"], CultureInfo.InvariantCulture.NumberFormat);
                double regularization = double.Parse(Config["weight-decay"], CultureInfo.InvariantCulture.NumberFormat);
                NetworkModel n = CreateModel($"{modelName}-{id++}", learningRate, regularization);
                dim = UpdateDim(dim, ref n, ref initialDim);

                StartBuildStats(n);
                if (Config["downscale"].Equals("true"))
                {
                    GenerateDownscaler(ref n, dim);
                }
                var currentKernels = kernels;
                var currentStrides = strides;
                var currentFilters = convFilters[i];
                GenerateConvEncoder(ref n, currentKernels, currentStrides, convDepth, currentFilters, dim);
                GenerateLstmEncoder(ref n, lstmUnits[i], dim);
                GenerateClassifierOrRegression(ref n, n.Network.OutputShape.Last());
                ResetStats();

                dim = initialDim;
                generatedNetworkModels.Add(n);
            }
        }

        /// <summary>
        /// Builds one dense model per row of widths: a flatten, one Dense and ReLU pair per width,
        /// then the head. Widths that are small next to the input are replaced by randomised ones,
        /// so two runs can produce different models, and the row arrays are changed in place.
        /// </summary>
        private void GenerateDenseFromList(ref int id, ref List<NetworkModel> generatedNetworkModels, int dim, int[][] units)
        {
            int initialDim = dim;
            for (int i = 0; i < units.Length; i++)
            {
                string modelName = $"{Config["family"]}-{Config["model-size"]}-{Config["optimization"]}";
                double learningRate = double.Parse(Config["learn-rate"], CultureInfo.InvariantCulture.NumberFormat);
                double regularization = double.Parse(Config["weight-decay"], CultureInfo.InvariantCulture.NumberFormat);
                NetworkModel n = CreateModel($"{modelName}-{id++}", learningRate, regularization);
                dim = UpdateDim(dim, ref n, ref initialDim);

                StartBuildStats(n);

                if (dim >= 1) // We allow flattening with 2D input data, since most classifier layers only take 1D data.
                {
                    n.Flatten();
                }
                double initDenseScale = 1.0;
                Random rand = new Random();
                // The first width is kept if it exceeds a quarter of LastNetworkInputShape[1].
                // Otherwise it becomes that entry minus its remainder modulo a random multiple of
                // 8 from 16 to 64: for an entry of 400 with multiple 24, 400 % 24 = 16 and the
                // width becomes 384.
                units[i][0] = units[i][0] > (LastNetworkInputShape[1]/ 4) ? units[i][0] : LastNetworkInputShape[1] - (LastNetworkInputShape[1]%(rand.Next(2,9) * 8));
                for (int j = 0; j < units[i].Length; j++)
                {
                    // The scale halves before every layer (0.5, 0.25, ...), so replacement widths
                    // shrink with depth.
                    initDenseScale *= 0.5;
                    // When a width is under a quarter of the tracked flat size, it is recomputed
                    // from that size. For Flat 384, a table width of 32 is below 96, and with
                    // multiple 16 and scale 0.25 it becomes (384 - 0) * 0.25 = 96.
                    if (units[i][j] < (_stats.CurrentShape.Flat / 4))
                    {
                        var inputDepth = _stats.CurrentShape.Flat;
                        units[i][j] = (int)((inputDepth - (inputDepth % (rand.Next(2, 9) * 8))) * initDenseScale);
                    }
                    n.Dense(units[i][j], true);
                    n.Relu();
                    // The tracker is set to the layer width so the next layer's check compares
                    // against this output.
                    _stats.CurrentShape = new Drarelix.Natrix.Object.Shape(units[i][j]);
                }
                GenerateClassifierOrRegression(ref n, n.Network.OutputShape.Last());
                ResetStats();

                dim = initialDim;
                generatedNetworkModels.Add(n);
            }
        }

        /// <summary>
        /// Adds a reshape so the input rank fits the family: 2D families always get a 3-entry
        /// shape, and 1D families turn a 3-entry shape into 2 entries except on Syntiant, which
        /// keeps dim 2. prevDim receives the old dim, and the returned value is the dim the layer
        /// helpers should use.
        /// </summary>
        private int UpdateDim(int dim, ref NetworkModel net, ref int prevDim)
        {
            if (Config["family"].Contains("2d") && dim != 2)
            {
                AddReshape(ref net, 2);
                prevDim = dim;
                dim = 2;
            }
            if (Config["family"].Contains("1d") && dim == 2) // We allow 1d convolutions to be made from multi dimensional data
            {
                if (this.HardwareType == HardwareType.Syntiant) // If using Syntiant, we can't handle 1D data, so we evade this by exiting the reshaping.
                    return dim;
                AddReshape(ref net, 1);
                prevDim = dim;
                dim = 1;
            }
            return dim;
        }

        /// <summary>
        /// Reshapes the preprocessor output to newDim + 1 entries, padding with size-1 dimensions
        /// through AddInner or merging trailing entries by multiplication. For example [10,20,30]
        /// reshaped for newDim 1 drops 30 and multiplies it into 20, giving [10,600].
        /// </summary>
        private void AddReshape(ref NetworkModel n, int newDim)
        {
            var shape = _imProject.Preprocessor.OutputShape.Clone();
            if (newDim == 1 && shape.Count == 2)
            { // Case where we want a 1D shape from a 2D input,795,12 -> 9540, if we just reshape to 1D, we lose data because of EnableDynamicCalculation
                shape.AddInner(1);
            }
            int requiredShapeSize = newDim + 1;
            if (requiredShapeSize < 0)
                throw new ArgumentException("dim must be non-negative");
            while (shape.Count < requiredShapeSize)
                shape.AddInner(1);
            // Each merge multiplies the removed last entry into the new last entry, so the total
            // element count is kept.
            while (shape.Count > requiredShapeSize)
            {
                var value = shape.RemoveLast();
                shape[^1] *= value;
            }
            n.Reshape(shape);
        }

        /// <summary>
        /// Checks whether a convolution or pooling layer would leave its output at least 3 wide,
        /// and if so stores that output size in _stats. "same" padding gives ceil(w / stride) and
        /// any other padding gives (w - k) / stride + 1. With a tracked [40,13] and a 3x3 stride-2
        /// layer, same gives 20 and 7 while valid gives 19 and 6.
        /// </summary>
        private bool UpdateOutputDim((int, int) kernel, (int, int) stride, string paddingStr, int dim)
        {
            Drarelix.Natrix.Object.Shape statsShape = _stats.CurrentShape;
            bool same = paddingStr.Equals("same");
            int w0 = statsShape[statsShape.Count - 1];
            // For 1D only the last tracked entry is used, and the second output size is fixed at
            // 1.
            int w1 = dim == 1 ? 0 : statsShape[statsShape.Count - 2];
            int k0 = kernel.Item1;
            int k1 = dim == 1 ? 0 : kernel.Item2;
            int width0 = same ? (int)Math.Ceiling((float)w0 / (float)stride.Item1) : (w0 - k0) / stride.Item1 + 1;
            int width1 = 1;
            if (dim != 1)
            {
                width1 = same ? (int)Math.Ceiling((float)w1 / (float)stride.Item2) : (w1 - k1) / stride.Item2 + 1;
            }
            bool isValid = dim != 1 ? width0 >= 3 && width1 >= 3 : width0 >= 3;

            if (isValid)
            {
                // The tracker becomes a two-entry shape, and it is left untouched when the layer
                // would be too small, so callers that skip the layer also keep the old shape.
                _stats.CurrentShape = new Drarelix.Natrix.Object.Shape(width0, width1);
            }
            return isValid;
        }

        /// <summary>
        /// Adds a single 13-filter, 3-wide, stride-2 valid convolution ahead of the encoder; dims
        /// other than 1 or 2 throw.
        /// </summary>
        private void GenerateDownscaler(ref NetworkModel n, int dim)
        {
            if (dim > 2 || dim <= 0)
                throw new NotImplementedException("Can't generate convolutions that are not 1D or 2D shaped.");
            int filters = 13;
            (int, int) kernel = (3, 3);
            (int, int) stride = (2, 2);
            string padding = "valid";

            // As in GenerateModels, a 1D family on Syntiant is built with dim 1, using a height-1
            // Conv2D in place of Conv1D.
            if (this.HardwareType == HardwareType.Syntiant && Config["family"].Contains("1d"))
            {
                dim = 1;
            }

            if (dim == 2)
            { // 2D
                n.Conv2D(filters, kernel, stride, padding, true);
            }
            if (dim == 1)
            { // 1D
                if (this.HardwareType == HardwareType.Syntiant)
                {
                    // If Syntiant hardware model is to be created, we can't use Conv1D, but instead use Conv2D, but with a 1 height kernel.
                    n.Conv2D(filters, (kernel.Item1, 1), (stride.Item1, 1), padding, true);
                }
                else
                {
                    n.Conv1D(filters, kernel.Item1, stride.Item1, padding, true);
                }
            }
            // The layer is added before this check and its result is ignored, so the downscaler is
            // always present, while _stats changes only when the output stays at least 3 wide.
            UpdateOutputDim(kernel, stride, padding, dim);
        }

        /// <summary>
        /// Adds one stacked-convolution block per convDepth entry, using the kernel, stride and
        /// filter count at the same index, so kernels and strides must be at least as long. With
        /// pooling on and strides (2,2),(1,1),(1,1), pooling follows the second and third blocks.
        /// </summary>
        private void GenerateConvEncoder(ref NetworkModel n, (int, int)[] kernels, (int, int)[] strides, int[] convDepth, int[] filters, int dim = 2)
        {
            if (dim > 2 || dim <= 0)
                throw new NotImplementedException("Can't generate convolutions that are not 1D or 2D shaped.");
            if (filters.Length != convDepth.Length || filters.Length == 0)
            {
                throw new Exception("filters.Length nust be equal to convDepth.Length and greater than 0");
            }
            bool pooling = Config["pooling"].Equals("true");
            for (int j = 0; j < convDepth.Length; j++)
            {
                AddStackedConv(n, filters[j], kernels[j], strides[j], dim, convDepth[j]);
                if (pooling && strides[j].Item1 == 1 && strides[j].Item2 == 1)
                {
                    AddPooling(n, dim);
                }
            }
        }

        /// <summary>
        /// Adds one recurrent layer per unit count, GRU on Syntiant and LSTM otherwise. The fifth
        /// argument is true only for the last layer when the classifier is globalaveragepool or
        /// hybrid, and the GRU call takes an extra trailing true.
        /// </summary>
        private void GenerateLstmEncoder(ref NetworkModel n, int[] filters, int dim)
        {
            string classifier = Config["classifier"];
            bool globalPooling = classifier.Equals("globalaveragepool") || classifier.Equals("hybrid");
            ReshapeForRecurrentIfNeeded(ref n);
            for (int i = 0; i < filters.Length; i++)
            {
                if (globalPooling && i == filters.Length - 1)
                {
                    if (this.HardwareType == HardwareType.Syntiant)
                    {
                        n.Gru(filters[i], "tanh", "sigmoid", true, true, false, false, false, true);
                    }
                    else
                    {
                        n.Lstm(filters[i], "tanh", "sigmoid", true, true, false, false, false);
                    }
                }
                else
                {
                    if (this.HardwareType == HardwareType.Syntiant)
                    {
                        n.Gru(filters[i], "tanh", "sigmoid", true, false, false, false, false, true);
                    }
                    else
                    {
                        n.Lstm(filters[i], "tanh", "sigmoid", true, false, false, false, false);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Recurrent layers are given a two-entry shape: when the tracked shape has three entries,
        /// the first entry equal to 1 is removed and a Reshape layer is added. If no entry is 1,
        /// the reshape keeps all three entries.
        /// </summary>
        private void ReshapeForRecurrentIfNeeded(ref NetworkModel n)
        {
            if (_stats.CurrentShape.Count == 3) // If the shape is 3D (800, 1, 128) we need to reshape to 2D (800, 128)
            { // If our network comes here, the second dimension of the shape is always 1.
                var newShape = _stats.CurrentShape.Clone();

                for (int i = 0; i < newShape.Count; i++)
                {
                    if (newShape[i] == 1) // Removes the value of 1
                    {
                        newShape.Remove(i); 
                        break;
                    }
                }
                n.Reshape(newShape);
                _stats.CurrentShape = newShape;
            }
        }

        /// <summary>
        /// Adds up to depth convolutions, stopping as soon as UpdateOutputDim reports that the next
        /// one would be too small. A BatchNormalization and ReLU pair always closes the block, even
        /// when no convolution fit.
        /// </summary>
        private void AddStackedConv(NetworkModel n, int filters, (int, int) kernel, (int, int) strides, int dim, int depth = 3)
        {
            // If we are making models for Syntiant, we can't use Padding-"same", only padding-"valid"
            // This means that we don't have back-padding in the convolutional layers
            string padding = this.HardwareType == HardwareType.Syntiant ? "valid" : "same";

            for (int i = 0; i < depth; i++)
            {
                if (!UpdateOutputDim(kernel, strides, padding, dim))
                {
                    break;
                }
                if (dim == 2)
                {
                    n.Conv2D(filters, kernel, strides, padding, false);
                }
                else
                {
                    if (this.HardwareType == HardwareType.Syntiant)
                    {
                        // If Syntiant hardware model is to be created, we can't use Conv1D, but instead use Conv2D, but with a 1 height kernel.
                        n.Conv2D(filters, (kernel.Item1, 1), (strides.Item1, 1), padding, false);
                    }
                    else
                    {
                        n.Conv1D(filters, kernel.Item1, strides.Item1, padding, false);
                    }
                }

                // In accuracy mode every convolution but the last gets its own BatchNormalization
                // and ReLU, and the pair after the loop serves the last one.
                if (Config["optimization"].Equals("accuracy") && (i != depth-1))
                { // if accuracy, bn and relu before every convolutional layer except the last one
                    n.BatchNormalization();
                    n.Relu();
                }
            }
            n.BatchNormalization();
            n.Relu();
        }

        /// <summary>
        /// Adds a 2x2, stride-2 max pool and optional dropout, or nothing at all when the pooled
        /// output would be under 3 wide.
        /// </summary>
        private void AddPooling(NetworkModel n, int dim)
        {
            (int, int) poolSize = (2, 2);
            (int, int) strides = (2, 2);
            string padding = "valid";

            if (!UpdateOutputDim(poolSize, strides, padding, dim))
            {
                return;
            }
            if (dim == 2)
            {
                n.MaxPool2D(poolSize: poolSize, strides: strides, padding: padding);
            }
            else if (dim == 1)
            {
                if (this.HardwareType == HardwareType.Syntiant)
                {
                    // If Syntiant hardware model is to be created, we can't use MaxPooling1D, but instead use MaxPooling2D, but with a 1 height pool
                    n.MaxPool2D(poolSize: new(poolSize.Item1, 1), strides: new(strides.Item1, 1), padding: "same");
                }
                else
                {
                    n.MaxPool1D(poolSize.Item1, strides.Item1, padding);
                }
            }
            // Dropout follows pooling only for mid (0.05) and high (0.1); low adds none.
            if (Config["dropout"].Equals("mid"))
            {
                n.Dropout(0.05d);
            }
            else if (Config["dropout"].Equals("high"))
            {
                n.Dropout(0.1d);
            }
        }

        /// <summary>
        /// Collapses the spatial dimensions before the head, adding nothing when the tracked shape
        /// is empty, or when it has fewer than 2 entries for a 2D family.
        /// </summary>
        private void AddGlobalAveragePool(ref NetworkModel n)
        {
            Drarelix.Natrix.Object.Shape shape = _stats.CurrentShape;
            
            if (shape.Count < 1)
                return;

            if (Config["family"].Contains("2d") && shape.Count < 2)
                return;
            
            if (this.HardwareType == HardwareType.Syntiant)
            {
                // On Syntiant a plain average pool sized to the last two tracked entries, with
                // stride 1, stands in for global pooling and is followed by a Flatten.
                n.AveragePooling2D((shape[shape.Count - 1], shape[shape.Count - 2]), (1, 1), padding:"valid");
                n.Flatten();
                return;
            }

            if (Config["family"].Contains("2d"))
            {
                n.GlobalAveragePool2D();
                return;
            }

            if (Config["family"].Contains("1d"))
            {
                n.GlobalAveragePool1D();
                return;
            }
            // Families without "1d" or "2d", such as dense, reach this exception unless the
            // hardware is Syntiant.
            throw new NotImplementedException("Global average pooling is not supported for data with more than 2 dimensions.");
        }

        /// <summary>
        /// Ends the model with one of three heads chosen by Config["classifier"]. globalaveragepool
        /// adds pooling and a Dense of numOutputs; dense and hybrid add a hidden Dense ten times
        /// wider, e.g. 40 units for 4 outputs, then batch normalization (except for regression),
        /// ReLU, dropout and the output Dense. Any other classifier value throws.
        /// </summary>
        private void GenerateClassifierOrRegression(ref NetworkModel n, int numOutputs)
        {
            string classifier = Config["classifier"];
            string dropout = Config["dropout"];
            if (classifier.Equals("globalaveragepool"))
            {
                AddGlobalAveragePool(ref n);
                n.Dense(numOutputs, true);
            }
            else if (classifier.Equals("dense"))
            {
                object returnSequences;
                // The last layer's return_sequences argument decides, together with the tracked
                // rank, whether a Flatten is needed before the dense head; a layer without that
                // argument leaves returnSequences null.
                n.Network[^1].Arguments.TryGetValue("return_sequences", out returnSequences);
                if (((returnSequences != null && returnSequences.ToString() == "false")) || _stats.CurrentShape.Count > 1)
                {
                    n.Flatten();
                }
                n.Dense(numOutputs*10, false);
                if (_imProject.ProjectType != ProjectType.Regression)
                {
                    n.BatchNormalization();
                }
                n.Relu();
                // Head dropout is 0.1 for low regularization and 0.2 for both mid and high.
                if (dropout.Equals("low"))
                {
                    n.Dropout(0.1d);
                }
                else
                {
                    n.Dropout(0.2d);
                }
                n.Dense(numOutputs, false);
            }
            else if (classifier.Equals("hybrid"))
            {
                AddGlobalAveragePool(ref n);
                n.Dense(numOutputs*10, false);
                if (_imProject.ProjectType != ProjectType.Regression)
                {
                    n.BatchNormalization();
                }
                n.Relu();
                if (dropout.Equals("low"))
                {
                    n.Dropout(0.1d);
                }
                else
                {
                    n.Dropout(0.2d);
                }
                n.Dense(numOutputs, false);
            }
            else
            {
                throw new NotImplementedException("Trying to build a model with a not implemented classifier type.");
            }

            // A softmax follows the head only for classification project types, so regression
            // outputs stay unbounded.
            if (_imProject.ProjectType == ProjectType.Classification || _imProject.ProjectType == ProjectType.ImageClassification)
            {
                n.Softmax();
            }
        }

        /// <summary>
        /// True when no model in the project already uses this name, and also true when the project
        /// has no models.
        /// </summary>
        private bool CheckForUniqueModelName(string modelName)
        {
            return _imProject.Models.All(t => t.Name != modelName);
        }
    }
}
