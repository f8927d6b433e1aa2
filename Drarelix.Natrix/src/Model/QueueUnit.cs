using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object.Functions;

namespace Drarelix.Natrix.Model
{
    /// <summary>
    /// A library unit whose behaviour is given by three functions: one-time init, enqueue and
    /// dequeue of a tensor.
    /// </summary>
    public class QueueUnit
        : LibraryUnit
    {
        /// <summary>
        ///     Initialize any persistent resources
        /// </summary>
        public Function Init { get; set; }

        /// <summary>
        ///     Enqueue a tensor
        /// </summary>
        public Function Enqueue { get; set; }

        /// <summary>
        ///     Dequeue a tensor
        /// </summary>
        public Function Dequeue { get; set; }

        public QueueUnit(string name) : base(name)
        {
        }
        
    }
}
