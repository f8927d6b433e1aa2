using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions.ImplementationConstraints;
using Drarelix.Natrix.ResourceManager.CodeResources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Natrix.Object.Functions
{
    /// <summary>
    /// Description of an implementation of a function.
    /// </summary>
    public class FunctionImplementation
    {
        /// <summary>
        /// Source code containing the function in Code.
        /// </summary>
        public ICodeResource Code { get; }
        /// <summary>
        /// Short name of the function identifying all implementations that can be used.
        /// </summary>
        public string FunctionName { get; }
        /// <summary>
        /// Name of the C struct.
        /// </summary>
        public string ClassName { get; }
        /// <summary>
        /// Copied at construction, so later changes to the source sequence are not seen.
        /// </summary>
        public IReadOnlyList<ImplementationParameter> Parameters { get; }
        /// <summary>
        /// Language of this implementation.
        /// </summary>
        public Language Language { get; }
        /// <summary>
        /// Additional constraints that need to be fulfilled.
        /// </summary>
        public IList<ImplementationConstraint> Constraints { get; }

        /// <summary>
        /// Constraints start empty and are added afterward through the Constraints list.
        /// </summary>
        public FunctionImplementation(ICodeResource code, string className, string functionName,
            IEnumerable<ImplementationParameter> parameters, Language language)
        {
            Code = code;
            ClassName = className;
            FunctionName = functionName;
            Parameters = parameters.ToList();
            Language = language;
            Constraints = new List<ImplementationConstraint>();
        }

        public override string ToString()
        {
            return FunctionName;
        }
    }
}
