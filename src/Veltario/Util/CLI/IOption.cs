/*
 * A command-line option that parses its value from an enumerator.
 */
using System;

namespace Veltario.Util.CLI
{
    public interface IOption
    {
        bool Required { get;}
        int Position { get; }
        String Parse(ListEnumerator enumerator);
    }
}
