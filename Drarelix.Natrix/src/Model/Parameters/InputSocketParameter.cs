/*
 * Describes an input socket by the pipe it reads and whether it may stay unconnected. ToString
 * renders this, for example, as "x // read pipe data (Optional=True)".
 */
namespace Drarelix.Natrix.Model.Parameters
{
    public class InputSocketParameter
        : UnitParameter
    {
        public string Pipe { get; }

        public bool Optional { get; }


        public InputSocketParameter(string name, string displayName, string description, int sortOrder, Unit owner, string pipe, bool optional)
            :  base(name, displayName, description, sortOrder, owner)
        {
            Pipe = pipe;
            Optional = optional;
        }

        public override string ToString()
        {
            return $"{Name} // read pipe {Pipe} (Optional={Optional})";
        }

        public override object GetDefaultValue()
        {
            return null;
        }

    }
}
