/*
 * Code fragment with a key, a collection of other fragments as dependencies, and a method
 * returning its formatted source.
 */
using System.Collections.Generic;

namespace Drarelix.Viper.Fragments
{
    public interface IFragment
    {
        string Key { get; }
        ICollection<IFragment> Dependencies { get; }
        string FormatSource();
    }
}
