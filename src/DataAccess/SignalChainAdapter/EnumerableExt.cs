using System.Collections.Generic;
using System.Linq;

namespace torneTec.HostCoreServer.DataAccess.SignalChainAdapter
{
    /// <summary>
    /// Extensions of IEnumerable<string>.
    /// </summary>
    public static class EnumerableExt
    {
        /// <summary>
        /// Concatenates the members of a constructed System.Collections.Generic.IEnumerable<string> collection, using the specified separator between each member.
        /// </summary>
        /// <param name="source">An System.Collections.Generic.IEnumerable<string> that contains the strings to concatenate.</param>
        /// <param name="separator">The string to use as a separator. separator is included in the returned string only if array has more than one element.</param>
        /// <returns>A string that consists of the members of value delimited by the separator string. If value has no members, the method returns System.String.Empty.</returns>
        public static string Join(this IEnumerable<string> source, string separator)
        {
            // ToArray reads the sequence once before joining, and a null source throws
            // ArgumentNullException there. An empty source gives an empty string.
            return string.Join(separator, source.ToArray());
        }
    }
}
