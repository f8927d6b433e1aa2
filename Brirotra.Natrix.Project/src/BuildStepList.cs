/*
 * Holds an ordered list of build steps and converts it to and from XML. Each step's element name
 * comes from the XmlElementNameAttribute on its class. Parse matches element names against
 * AllBuildStepTypes, creates each step with its parameterless constructor and lets the step read
 * its own element. Update does the reverse, in list order.
 */
using Brirotra.Xml;
using System.Reflection;
using System.Xml;

namespace Brirotra.Natrix.Project
{
    public class BuildStepList : List<IBuildStep>
    {
        /// <summary>
        /// Parse resolves element names against this registry. A step type missing here is rejected
        /// as unknown when read, though Update would still write it.
        /// </summary>
        public Type[] AllBuildStepTypes = new Type[]
        {
        typeof(BuildSteps.AnomalyThresholdBuildStep),
        typeof(BuildSteps.ConfusionMatrixBuildStep),
        typeof(BuildSteps.ConvertEvaluationDataBuildStep),
        typeof(BuildSteps.ConvertModelBuildStep),
        typeof(BuildSteps.MaeLossBuildStep),
        typeof(BuildSteps.ReplaceLayerBuildStep),
        typeof(BuildSteps.TrainingBuildStep),
        typeof(BuildSteps.NoMappingBuildStep),
        typeof(BuildSteps.RegressionEvaluationsBuildStep)
        };

        public BuildStepList() : base() { }

        public BuildStepList(IEnumerable<IBuildStep> steps) : base(steps.ToList()) { }

        /// <summary>
        /// Shallow copy: the new list is separate, but it holds the same step objects as this one.
        /// </summary>
        public BuildStepList Clone()
        {
            return new BuildStepList(this.ToList());
        }

        /// <summary>
        /// Throws instead of returning null, so Update and Parse stop at once on a class without
        /// the attribute.
        /// </summary>
        private string GetXmlElementName(Type type)
        {
            var attr = type.GetCustomAttribute<XmlElementNameAttribute>()?.ElementName;
            if (attr == null)
            {
                throw new ArgumentException($"Class {type.Name} must have [{nameof(XmlElementNameAttribute)}] defined.");
            }
            return attr;
        }

        public void Update(XmlElement element)
        {
            // Clears children and attributes first, so repeated updates do not pile up old steps.
            element.RemoveAll();
            foreach (var buildStep in this)
            {
                var stepElement = element.AddElement(GetXmlElementName(buildStep.GetType()));
                buildStep.Write(stepElement);
            }
        }

        public void Parse(XmlElement? element)
        {
            // The list is cleared before the null check, so a missing element yields an empty
            // list.
            Clear();
            if (element == null)
            {
                return;
            }
            // ToDictionary throws if two registered types share an element name.
            var xmlElementTypes = AllBuildStepTypes.ToDictionary(x => GetXmlElementName(x), x => x);
            foreach (var node in element.ChildNodes.OfType<XmlElement>())
            {
                // Only element children are read, so text and comments are skipped. An
                // unrecognised name stops the whole parse.
                if (!xmlElementTypes.TryGetValue(node.LocalName, out var type))
                {
                    throw new FormatException("Unknown build step <" + node.LocalName + ">");
                }
                // Each registered type needs a public parameterless constructor.
                IBuildStep buildStep = (IBuildStep)Activator.CreateInstance(type);
                buildStep.Read(node);
                Add(buildStep);
            }
        }
    }
}
