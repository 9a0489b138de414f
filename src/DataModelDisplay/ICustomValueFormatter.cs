using System;
using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Layout specific formatting of data model values.
    /// </summary>
    public interface ICustomValueFormatter
    {
        /// <summary>
        /// Gets the layout specific string format.
        /// </summary>
        string Format { get; }

        /// <summary>
        /// Gets the layout specific format provider.
        /// </summary>
        IFormatProvider FormatProvider { get; }

        /// <summary>
        /// Gets the layout specific input string to data model value mapping.
        /// </summary>
        IDictionary<string, object> FilterMap { get; }
    }
}
