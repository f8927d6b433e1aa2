namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// Reference to a pipe or port
    /// </summary>
    public class PipeReference : IArrayReference
    {
        public string Pipe { get; }

        public PipeReference(string pipe)
        {
            Pipe = pipe;
        }

        /// <summary>
        /// Allows a plain string to stand wherever a pipe reference is expected.
        /// </summary>
        public static implicit operator PipeReference(string pipe)
        {
            return new PipeReference(pipe);
        }
    }
}
