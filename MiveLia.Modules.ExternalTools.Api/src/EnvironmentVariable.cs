/*
 * Holds one named environment variable, its value and how that value is applied; Clone builds a
 * new instance carrying the same three values.
 */
namespace MiveLia.Modules.ExternalTools.Api
{
    public class EnvironmentVariable
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public VariableAssignment Assignment { get; set; }

        public EnvironmentVariable(string name, string value, VariableAssignment assignment)
        {
            Name = name;
            Value = value;
            Assignment = assignment;
        }
        /// <summary>
        /// Returns a separate object, so changing the copy's properties leaves this instance
        /// unchanged.
        /// </summary>
        public EnvironmentVariable Clone()
        {
            return new EnvironmentVariable(Name, Value, Assignment);
        }
    }
}
