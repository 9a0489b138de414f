/*
 * Element and attribute names used in property-automation XML files, grouped by the element they
 * belong to. The parser looks up the XML through these constants, so changing one changes which
 * documents it accepts.
 */
using System;
using System.Linq;

namespace torneTec.HostCoreServer.SignalChainAutomation
{
    internal static class Xml
    {
        internal class EntityType
        {
            internal const string Element = "Entity";
            internal const string Type = "type";
        }

        internal class Identification
        {
            internal const string Element = "Identification";
        }

        internal class DataModelIdentification
        {
            internal const string Element = "DataModel";
            internal const string Path = "path";
            internal const string Value = "value";
        }

        internal class Property
        {
            internal const string Element = "Property";
            internal const string Name = "name";
            /// <summary>
            /// This attribute holds a regular expression matched against data-model paths, not a
            /// literal path.
            /// </summary>
            internal const string DataModelPath = "dataModel";
            internal const string Translate = "translate";
        }

        internal class TypeConversion
        {
            internal const string Element = "TypeConversion";
            internal const string From = "from";
            internal const string To = "to";
        }
        
        /// <summary>
        /// Value elements sit inside a TypeConversion, and each gives one from/to pair converted to
        /// that element's declared types.
        /// </summary>
        internal class Value
        {
            internal const string Element = "Value";
            internal const string From = "from";
            internal const string To = "to";
        }

        internal static class AutomationProperties
        {
            internal const string Element = "AutomationProperties";
            internal const string Version = "version";
        }
    }
}
