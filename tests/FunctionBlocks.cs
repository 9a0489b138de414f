/*
 * Builds the voltage-source function blocks the adapter tests share, and renders micro data model
 * trees as compact strings so whole structures can be compared in one assertion. Create gives
 * every block the same three parameters and one signal port per given name; Describe walks the
 * resulting element tree recursively.
 */
using System.Linq;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.Data;
using torneTec.HostCoreServer.IOFunctionLibrary;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.SystemConfiguration;

namespace Tests
{
    /// <summary>
    /// The tests' own function blocks of the stand-in's function block type.
    /// </summary>
    internal static class FunctionBlocks
    {
        /// <summary>
        /// One static block passed to every block Create makes; the signal chain test expects its
        /// name, 'Voltage Sources', as a mapped channel's FunctionType.
        /// </summary>
        public static readonly Block VoltageSources = new Block("Voltage Sources");

        public static PluginFunctionBlock Create(string name, string typeName, params string[] signalPorts)
        {
            PluginFunctionBlock block = new PluginFunctionBlock(name, VoltageSources, typeName);
            // Every block gets these three parameters in this order; the adapter tests expect them
            // as Voltage=12.5, Mode=1, Rating=60, the double 60.0 printing as 60.
            block.Parameters.Add(new ConsistentValue("Voltage", 12.5) { Unit = "V", Range = new MinMaxDoubleRange(0, 60) });
            block.Parameters.Add(new ConsistentValue("Mode", 1));
            block.Parameters.Add(new ConsistentValue("Rating", 60.0) { ReadOnly = true });
            foreach (string signalPort in signalPorts)
            {
                // Each name gives one port whose potential is the name plus '+', e.g. 'Out' gives
                // 'Out+', and whose Current of 0.5 the adapter tests read back.
                PluginSignalPort port = block.AddSignalPort(new PluginSignalPort(signalPort, new Potential(signalPort + "+", signalPort)));
                port.Properties.Add(new ConsistentValue("Current", 0.5) { Unit = "A", Range = new MinMaxDoubleRange(0, 2) });
            }
            return block;
        }

        /// <summary>
        /// Writes a micro data model element as "Name(child, child)" or "Name=Value".
        /// </summary>
        public static string Describe(Element element)
        {
            NodeElement node = element as NodeElement;
            if (node == null)
            {
                // Any element that is not a node must be a string value element; another element
                // type throws InvalidCastException here.
                return element.Name + "=" + ((ValueElement<string>)element).Value;
            }
            // Children are described recursively and joined with ', ', so a node Enable holding
            // Active=True gives 'Enable(Active=True)' and a childless node gives 'Name()'.
            return node.Name + "(" + string.Join(", ", node.Select(Describe)) + ")";
        }
    }
}
