namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// A null value
    /// </summary>
    public class NullConstant : ICompileConstant
    {
        /// <summary>
        /// Has no textual form; callers must handle a null StringValue.
        /// </summary>
        public string StringValue => null;
    }
}
