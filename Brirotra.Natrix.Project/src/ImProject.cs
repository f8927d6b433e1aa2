/*
 * Holds a labeled-data project with its label database, preprocessing and postprocessing layer
 * lists, model factory, models and job settings, and moves it to and from an XML project file.
 * Read and Load build a fresh instance and hand the root element to Parse, which fills each part
 * and then supplies a project type and default build steps where the XML lacks them. Write and
 * Save go the other way through Update. Export packs the project, job and unit configuration into
 * a zip, along with each model's configuration, weights file and a C or Python sampler.
 */
using System.Collections.Generic;
using System.Xml;
using Brirotra.Io;
using Drarelix.Natrix;
using Drarelix.Natrix.Object;
using Newtonsoft.Json;
using System.Linq;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Factory;
using Brirotra.Natrix.Storage;
using Brirotra.Xml;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.IO.Compression;
namespace Brirotra.Natrix.Project
{
    /// <summary>
    /// Brirotra project definition.
    /// </summary>
    public partial class ImProject : ISharedNetworkResources
    {
        /// <summary>
        /// File extension for project files.
        /// </summary>
        public const string FILE_EXTENSION = ".improj";



        /// <summary>
        /// Label database.
        /// </summary>
        public LabeledDatabase Database { get; }

        /// <summary>
        /// External collection of code units for use with preprocessing.
        /// </summary>
        public UnitLibraryConfig ExternalUnits { get; }

        /// <summary>
        /// Preprocessing layers.
        /// </summary>
        public LayerList Preprocessor { get; }

        /// <summary>
        /// Postprocessing layers.
        /// </summary>
        public LayerList Postprocessor { get; }

        /// <summary>
        /// Model factory.
        /// </summary>
        public ModelFactory ModelFactory { get; }

        /// <summary>
        /// List of models.
        /// </summary>
        public ModelList Models { get; }

        /// <summary>
        /// Collected job settings for running locally or using API pipelines.
        /// </summary>
        public Job Job { get; }

        /// <summary>
        /// Builds a new SymbolWeights from the database's symbol map on every read, so changing the
        /// returned object does not change the database.
        /// </summary>
        public SymbolWeights SymbolWeights
        {
            get
            {
                var sw = new SymbolWeights();
                foreach (var ws in Database.SymbolMap)
                    sw.Add(ws.Symbol, ws.Weight);
                return sw;
            }
        }

        public PredefinedLabelsList PredefinedLabels { get; }
        public CustomColumnsList CustomColumns { get; }
        public ProjectType ProjectType { get; set; }

        /// <summary>
        /// ModelFactory and Models receive this instance before any parsing happens, and
        /// CreateDefaultSets gives even an empty project its default database sets before Parse
        /// runs.
        /// </summary>
        public ImProject()
        {
            Database = new LabeledDatabase();
            Preprocessor = new LayerList();
            Postprocessor = new LayerList();
            ExternalUnits = new UnitLibraryConfig();
            ModelFactory = new ModelFactory(this);
            Models = new ModelList(this);
            PredefinedLabels = new PredefinedLabelsList();
            CustomColumns = new CustomColumnsList();
            Job = new Job();
            Database.CreateDefaultSets();
        }


        /// <summary>
        /// Exports trained models with summary and networks and the sampler which was used
        /// to train the network models, as backup for future use.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        /// <param name="baseDirectory">Base directory where this project is located.</param>
        /// <param name="storage">Project storage resource provider.</param>
        public void Export(Stream stream, string baseDirectory, IStorage storage,
            Drarelix.Natrix.ResourceManager.ICodeResourceManager library)
        {
            // With no library supplied, a resource manager is built that loads every external unit
            // path, resolved against baseDirectory through the given storage.
            if (library == null)
            {
                library = new Drarelix.Natrix.Middleware.ResourceManager(true);
                foreach (var p in ExternalUnits.Paths)
                    library.LoadDirectory(storage, Path.Combine(baseDirectory, p), true);
            }

            /* Generate unique names for each model so Py, C and textmodels don't overwrite each other */
            var uniqueNames = new Dictionary<string, int>();
            // Renames the models in place, so Project.improj written later in this method also
            // carries the new names. The counter is keyed on the name before the suffix is added.
            // Three models named "Net" become "Net", "Net_1" and "Net_2", and "My Net" then
            // becomes "My_Net".
            foreach (var mod in Models)
            {
                var name = mod.Name;
                if (uniqueNames.Keys.Contains(name))
                {
                    uniqueNames[name]++;
                    mod.Name = name + "_" + uniqueNames[name];
                }
                else
                    uniqueNames[name] = 0;
                //Name can't contain spaces for directory name with Python sampler
                mod.Name = mod.Name.Replace(' ', '_');
            }
            
            // Update mode needs a stream that can be read, written and seeked. Passing true for
            // leaveOpen keeps the caller's stream open after the archive is disposed.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Update, true))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("Readme.txt").Open()))
                {
                    writer.WriteLine("Information about this package.");
                    writer.WriteLine("===============================");
                    writer.WriteLine($"Exported {DateTime.UtcNow:yyyy-MM-dd HH:mm UTC}");
                    writer.WriteLine();
                    // The padding widths in this header match the ones in the per-model rows
                    // below, so the Readme columns line up.
                    writer.WriteLine($"{"Name",-15} {"BatchSize",-11} {"Epochs",-9} " +
                                     $"{"LayerCount",-12} {"LearningRate",-20} {"WeightDecay",-20} " +
                                     $"{"SplitCount",-9} {"Patience",-9}");
                    foreach (var model in Models)
                    {
                        writer.WriteLine($"{model.Name,-15} {model.BatchSize,-11} {model.Epochs,-9} " +
                                         $"{model.Network.Count,-12} {model.Optimizer.LearningRate,-20} {model.Optimizer.WeightDecay,-20} " +
                                         $"{model.SplitCount,-9} {model.Patience,-9}");
                    }
                }
                
                // Write seeks and truncates the stream it is given, here the new entry's stream,
                // before it saves the XML.
                using (var output = archive.CreateEntry("Project.improj").Open())
                    Write(output);
                
                using (var output = archive.CreateEntry("job.xml").Open())
                    Job.Write(output);
                
                using (var output = archive.CreateEntry("unit_config.xml").Open())
                    ExternalUnits.Write(output);
                
                foreach (var model in Models)
                {
                    var path = "models/" + PathEx.SafeFileName(model.Name);
                    
                    using (var output = archive.CreateEntry(path + "/model_config.xml").Open())
                        model.WriteModelXml(output);

                    // Object detection and image classification models get only model_config.xml.
                    // Every other project type also gets the JSON model, the weights file and a
                    // sampler.
                    if (ProjectType != ProjectType.ObjectDetection && ProjectType != ProjectType.ImageClassification)
                    {
                        using (var output = archive.CreateEntry(path + "/model_config.json").Open())
                            TensorFlowJsonFactory.WriteTensorFlowModelJson(model.Name, model.Network, output,
                                library.UnitLibrary);
                        
                        if (!string.IsNullOrEmpty(model.TrainedModel))
                        {
                            // The archive entry is created and opened before the file is checked.
                            // So when the weights file is missing, the exception is thrown with
                            // the entry already in the archive.
                            using (var output = archive.CreateEntry(path + "/" + System.IO.Path.GetFileName(model.TrainedModel)).Open())
                            {
                                // TrainedModel is treated as a path relative to baseDirectory and
                                // joined with "/", not Path.Combine, for the storage lookup.
                                var filepath = baseDirectory + "/" + model.TrainedModel;
                                if (storage.GetInfo(filepath) == null)
                                    throw new FileNotFoundException("The .h5 containing weight information for model " + model.Name + " was not found in path: " + filepath);
                                
                                using (var h5Source = storage.OpenRead(filepath))
                                    h5Source.CopyTo(output);
                            }
                        }

                        string errormsg = null;
                        try
                        {
                            // The sampler is built from the model's own preprocessor when that is
                            // enabled, and from the project-wide Preprocessor otherwise, then
                            // compiled to C.
                            var ofFactory = new ObjectFileFactory(library, true, model.Id);
                            if (model.CustomPreprocessorEnabled)
                                model.CustomPreprocessor.Build(ofFactory);
                            else
                                Preprocessor.Build(ofFactory);
                            var obj = ofFactory.Compile(Drarelix.Natrix.Object.Functions.Language.C);
                            var cFileEntry = archive.CreateEntry(path + "/sampler.c");
                            var hFileEntry = archive.CreateEntry(path + "/sampler.h");
                            using (var cFileStream = cFileEntry.Open())
                            using (var hFileStream = hFileEntry.Open())
                            {
                                // Both writers use UTF-8 without a byte-order mark. Each writer is
                                // disposed before the entry streams that hold it are closed.
                                using (var cFileWriter = new StreamWriter(cFileStream, new UTF8Encoding(false)))
                                    obj.WriteCFile(cFileWriter, "sampler");
                                using (var hFileWriter = new StreamWriter(hFileStream, new UTF8Encoding(false)))
                                    obj.WriteHFile(hFileWriter, "sampler");
                            }
                        }
                        catch (DrarelixMissingUnitException e)
                        {
                            Console.WriteLine(e);
                            errormsg = e.Message;
                        }

                        // preprocessor.py is written only when the C sampler could not be
                        // produced. If the Python sampler also lacks a unit, both messages are
                        // joined with a newline and rethrown as one exception.
                        if (errormsg != null)
                        {
                            try
                            {
                                using (var pyFileEntry = archive.CreateEntry(path + "/preprocessor.py").Open())
                                    model.WritePythonSampler(pyFileEntry, library);
                            }
                            catch (DrarelixMissingUnitException e)
                            {
                                Console.WriteLine(e);
                                errormsg += "\n" + e.Message;
                                throw new DrarelixMissingUnitException(errormsg);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects the project root element. The order matters: ProjectType is set before
        /// AddBuildStepsToOldImprojFiles, which chooses default build steps from it. Database
        /// receives projectFileDirectory to resolve its paths.
        /// </summary>
        public void Parse(XmlElement xml, string projectFileDirectory)
        {
            ExternalUnits.Parse((XmlElement) xml.SelectSingleNode("UnitLibrary"));
            // A top-level Preprocessor element takes precedence, and Model/Preprocessor is read
            // only when it is absent.
            Preprocessor.ParseXml((XmlElement) xml.SelectSingleNode("Preprocessor") ?? (XmlElement) xml.SelectSingleNode("Model/Preprocessor"));
            Postprocessor.ParseXml((XmlElement) xml.SelectSingleNode("Postprocessor"));
            ModelFactory.Parse((XmlElement) xml.SelectSingleNode("ModelFactory"));
            Models.ParseProjectXml((XmlElement) xml.SelectSingleNode("Models"));
            PredefinedLabels.ParseXml((XmlElement) xml.SelectSingleNode("PredefinedLabels"));
            CustomColumns.ParseXml((XmlElement) xml.SelectSingleNode("CustomColumns"));
            Database.Parse((XmlElement) xml.SelectSingleNode("Database"), projectFileDirectory);
            Job.Parse((XmlElement) xml.SelectSingleNode("Job"));
            // When the ProjectType element is missing, the type is inferred from the database
            // contents instead.
            if (xml.SelectSingleNode("ProjectType") != null)
            {
                ProjectType = xml.GetEnumValue<ProjectType>("ProjectType");
            }
            else AddProjectTypeToOldImprojFiles(); // Add for compatibility with old .improj files
            
            AddBuildStepsToOldImprojFiles();
        }

        private void AddProjectTypeToOldImprojFiles()
        {
            // A project with sessions and symbols becomes Classification, and one with sessions
            // but no symbols becomes Regression. A project with no sessions at all also falls back
            // to Classification.
            if (Database.SessionCount() > 0)
            {
                if (Database.SymbolMap.Count > 0)
                    ProjectType = ProjectType.Classification;
                else
                    ProjectType = ProjectType.Regression;
            }
            else ProjectType = ProjectType.Classification; // Default value if no sessions or symbols exist, but prob. not correct
        }

        /// <summary>
        /// Default factory build steps are added only when the factory has none. Each model with an
        /// empty step list then receives all of the factory's steps, while models that already have
        /// steps keep them.
        /// </summary>
        private void AddBuildStepsToOldImprojFiles()
        {
            var projectType = ProjectType;
            
            if (!ModelFactory.BuildSteps.Any())
            {
                switch (projectType)
                {
                    case ProjectType.Classification:
                        ModelFactory.BuildSteps.Add(new BuildSteps.TrainingBuildStep());
                        ModelFactory.BuildSteps.Add(new BuildSteps.ConfusionMatrixBuildStep());
                        break;
                    case ProjectType.Anomaly:
                        ModelFactory.BuildSteps.Add(new BuildSteps.TrainingBuildStep());
                        ModelFactory.BuildSteps.Add(new BuildSteps.MaeLossBuildStep());
                        // The anomaly threshold step is given a fixed argument of 65.
                        ModelFactory.BuildSteps.Add(new BuildSteps.AnomalyThresholdBuildStep(65));
                        ModelFactory.BuildSteps.Add(new BuildSteps.ConfusionMatrixBuildStep());
                        break;
                    case ProjectType.Regression:
                        ModelFactory.BuildSteps.Add(new BuildSteps.NoMappingBuildStep());
                        ModelFactory.BuildSteps.Add(new BuildSteps.TrainingBuildStep());
                        ModelFactory.BuildSteps.Add(new BuildSteps.RegressionEvaluationsBuildStep());
                        break;
                    // Any other project type throws when the factory has no build steps. This
                    // covers ObjectDetection and ImageClassification.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }      

            foreach (var model in Models)
            {
                if (!model.BuildSteps.Any())
                    model.BuildSteps.AddRange(ModelFactory.BuildSteps);
            }
        }
        
        
        /// <summary>
        /// Job, ProjectType, ModelFactory and Database are always written. Unit library,
        /// preprocessor, postprocessor, models, predefined labels and custom columns are written
        /// only when non-empty. When their element is absent, Parse receives null for it.
        /// </summary>
        public void Update(XmlElement xml)
        {
            Job.Update(xml.AddElement("Job"));
            xml.AddElement("ProjectType").InnerText = ProjectType.ToString();
            
            if (ExternalUnits.Paths.Any())
                ExternalUnits.Update(xml.AddElement("UnitLibrary"));
            if (Preprocessor.Any())
                Preprocessor.UpdateXml(xml.AddElement("Preprocessor"), null);
            if (Postprocessor.Any())
                Postprocessor.UpdateXml(xml.AddElement("Postprocessor"), null);
            ModelFactory.Update(xml.AddElement("ModelFactory"));
            if (Models.Any())
                Models.UpdateProjectXml(xml.AddElement("Models"));
            Database.Update(xml.AddElement("Database"), true);
            if (PredefinedLabels.PredefinedLabels.Any())
                PredefinedLabels.Update(xml.AddElement("PredefinedLabels"));
            if (CustomColumns.CustomColumns.Any())
                CustomColumns.Update(xml.AddElement("CustomColumns"));
        }


        /// <summary>
        /// Rewinds and truncates before saving, so a shorter document leaves no trailing bytes of
        /// the old content. The stream must therefore be seekable and allow SetLength.
        /// </summary>
        public void Write(Stream stream)
        {
            var doc = CreateXmlDocument();
            Update(doc.DocumentElement);
            stream.Seek(0, SeekOrigin.Begin);
            stream.SetLength(0);
            doc.Save(stream);
        }

        public static ImProject Read(Stream stream, string projectDirectory)
        {
            var doc = new XmlDocument();
            doc.Load(stream);
            var p = new ImProject();
            // The root element must be MiveLia. Any other root gives Parse a null element.
            p.Parse(doc.SelectSingleNode("MiveLia") as XmlElement, projectDirectory);
            return p;
        }

        /// <summary>
        /// Same as the stream overload, but takes the XML as text. The root element must also be
        /// MiveLia here.
        /// </summary>
        public static ImProject Read(string xmlText, string projectDirectory)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xmlText);
            var p = new ImProject();
            p.Parse(doc.SelectSingleNode("MiveLia") as XmlElement, projectDirectory);
            return p;
        }

        /// <summary>
        /// The file's directory becomes the project directory passed on to Parse, and Database
        /// resolves its paths against it.
        /// </summary>
        public static ImProject Load(string filePath)
        {
            using (var projectFile = File.OpenRead(filePath))
            {
                return Read(projectFile, Path.GetDirectoryName(filePath));
            }
        }

        /// <summary>
        /// File.OpenWrite does not truncate an existing file, so the length is cleared here, and
        /// Write clears it again before saving.
        /// </summary>
        public void Save(string filePath)
        {
            using (var projectFile = File.OpenWrite(filePath))
            {
                projectFile.SetLength(0);
                Write(projectFile);
            }
        }
    }
}
