// Example: does the host server's part with the stand-in host (stubs/) and runs the layout engine, the adapters and the plug-ins of src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.Data;
using torneTec.HostCoreServer.DataAccess.SignalChainAdapter;
using torneTec.HostCoreServer.DataAccessService;
using torneTec.HostCoreServer.DeviceTopology.DataLayer;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.IOFunctionLibrary;
using torneTec.HostCoreServer.LayoutEngine;
using torneTec.HostCoreServer.ModelSupport;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.SignalChainAutomation;
using torneTec.HostCoreServer.SystemConfiguration;
using torneTec.HostCoreServer.SystemConfiguration.HwResourceManagement;
using torneTec.HostCoreServer.Translation;
using DevicePort = torneTec.HostCoreServer.DeviceTopology.DevicePort;

namespace Example
{
    /// <summary>
    /// Builds one configuration in Main and then reads it back in four ways, each printed to the
    /// console: as the SignalChain tree of the data access service, as the structured data of a
    /// function block, as automation values of a block and a port, and as the tree items and
    /// categories a layout walk visits.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Created once for "en-US" and shared by every NamePrinter; Print asks it for the name,
        /// description and icon of each definition it visits.
        /// </summary>
        private static readonly ITranslationContext translation = TranslatorFactory.CreateTranslationContext("en-US");

        private static void Main()
        {
            // the host's configuration
            HwResourceManager resources = new HwResourceManager();
            // The same resource manager is given the channel mapping at the end of this section,
            // so that instance has to be kept.
            Configuration configuration = new Configuration(resources);
            Block voltageSources = new Block("Voltage Sources");
            // Both supplies belong to the Voltage Sources block; they differ only in their Voltage
            // value, and Supply 2 also gets a Ramp parameter.
            PluginFunctionBlock supply1 = CreateSupply("Supply 1", voltageSources, 12.0);
            PluginFunctionBlock supply2 = CreateSupply("Supply 2", voltageSources, 5.0);
            supply2.Parameters.Add(new ConsistentValue("Ramp", 1.5) { Unit = "V/ms" });
            configuration[ComponentType.FunctionGroups].Blocks.AddRange(new IBlock[] { supply1, supply2 });

            // First() throws if the block has no signal port; CreateSupply gives each supply
            // exactly one, the port named Out.
            PluginSignalPort output = (PluginSignalPort)supply1.SignalPorts.First();
            Block ecu = new Block("ECU");
            // The link is not kept in a variable; it joins Ignition (pin A1) to the supply output,
            // while Sensor Supply on pin B4 gets no link.
            new Link(CreateDevicePort(ecu, "Ignition", "A1", DevicePortSignalType.DigitalInput), output);
            CreateDevicePort(ecu, "Sensor Supply", "B4", DevicePortSignalType.AnalogInput);
            configuration[ComponentType.DevicePorts].Blocks.Add(ecu);

            Block engineModel = new Block("Engine Model");
            ModelDataPort throttle = engineModel.AddOuterPort(new ModelDataPort("Throttle", new Subsystem("Engine/Inputs"), ModelBlockType.DataInport) { Width = 1, MaxValue = 100, Unit = "%" });
            // The supply output is now joined to two ports: the Ignition device port and this
            // Throttle model port.
            new Link(output, throttle);
            configuration[ComponentType.ModelApplications].Blocks.Add(engineModel);

            TreeItem rack = new TreeItem("Rack 1");
            TreeItem board = rack.Add(new TreeItem("Unit 1")).Add(new TreeItem("Slot 3"));
            board.Properties.Add(new ConsistentNode("Info")).Add(new ConsistentValue("Name", "DS2211"));
            TreeItem group = board.Add(new TreeItem("Voltage Out"));
            // Channel 1 has two connector pins and Channel 2 has one; both have the same module
            // position.
            HardwareChannel used = group.Add(new HardwareChannel("Channel 1", new ModulePosition(0x0a70, 3), "X1,1", "X1,2"));
            group.Add(new HardwareChannel("Channel 2", new ModulePosition(0x0a70, 3), "X1,3"));
            configuration[ComponentType.Hardware].TreeItems.Add(rack);
            // The key is the same string as the ChannelRequest on the next line, and High is
            // paired with Out+, the potential name that the supply's port got in CreateSupply.
            supply1.HwRequirements.ChannelRoles.Add("Supply 1/Out", new ChannelRole("Out", new Dictionary<string, string> { { "High", "Out+" } }));
            // Only Channel 1 is mapped, to Supply 1; Channel 2 stays in the tree without a
            // mapping.
            resources.Map(used, new ChannelRequest("Supply 1/Out"), supply1);

            // the SignalChain data-access adapter, read through the registered tree and properties
            DataAccessService service = new DataAccessService();
            // The same instance fills both service arguments, because DataAccessService implements
            // both IService and IAdapterManagement.
            SignalChainAdapter adapter = new SignalChainAdapter(service, service, configuration);
            IEntityBase root = adapter.UpdateTopology(configuration);
            Console.WriteLine("SignalChain tree:");
            // PrintEntities starts below the root, so the root entity itself is not printed; it
            // also looks up the "SignalChain" tree and the "Data" property by name, and those
            // dictionary lookups throw unless the adapter registered both entries before this
            // point.
            PrintEntities(service, root, 1);

            // the micro data model of a function block
            Console.WriteLine();
            Console.WriteLine("Structured data of " + supply1.Name + ":");
            // PrintElement casts every leaf to ValueElement<string>, so the structured data must
            // contain only string leaves or the print throws.
            PrintElement(new torneTec.HostCoreServer.MicroDataModelAdapter.Adapter(supply1).GetStructuredData(), 1);

            // automation of a block and of a port
            SignalChainAutomationAdapter automation = new SignalChainAutomationAdapter();
            Console.WriteLine();
            PrintAutomation(automation, supply1);
            PrintAutomation(automation, output);
            // 24 lies within the 0 to 60 Voltage range set in CreateSupply; Mode was created with
            // the int 1 and is given a string here.
            Pair<string, object>[] values = { new Pair<string, object>("Voltage", 24.0), new Pair<string, object>("Mode", "Off") };
            Console.WriteLine("Set Voltage=24, Mode=Off: " + automation.SetValues(supply1, values));
            PrintAutomation(automation, supply1);
            Pair<string, object>[] refused = { new Pair<string, object>("Voltage", 30.0), new Pair<string, object>("Mode", "Maybe") };
            // 30 is also within the 0 to 60 Voltage range; the printout after this call shows
            // which of the two values were taken.
            Console.WriteLine("Set Voltage=30, Mode=Maybe: " + automation.SetValues(supply1, refused));
            PrintAutomation(automation, supply1);

            // the layout engine and the translator plug-ins name the tree items and categories of a layout
            Console.WriteLine();
            Console.WriteLine("Names of FunctionBlock.layout for " + supply1.Name + ":");
            // Each context gets its own working copy, keyed by the context's name, and the layout
            // walk reads these copies instead of the consistent elements.
            Dictionary<string, IWorkingElement> data = supply1.Contexts.ToDictionary(context => context.Key, context => context.Value.CreateWorking());
            new LayoutCreator("FunctionBlock.layout", "FunctionBlock").ApplyLayout(data, new NamePrinter());
        }

        /// <summary>
        /// Every supply gets the same set of parameters, and only the Voltage value differs between
        /// them: Voltage in V with range 0 to 60, Mode, and a read-only Rating of 60. The supply
        /// also gets a single signal port, Out, that carries the potential Out+, plus an Enable
        /// function port.
        /// </summary>
        private static PluginFunctionBlock CreateSupply(string name, Block function, double voltage)
        {
            PluginFunctionBlock supply = new PluginFunctionBlock(name, function, "Voltage Source");
            supply.Parameters.Add(new ConsistentValue("Voltage", voltage) { Unit = "V", Range = new MinMaxDoubleRange(0, 60) });
            supply.Parameters.Add(new ConsistentValue("Mode", 1));
            supply.Parameters.Add(new ConsistentValue("Rating", 60.0) { ReadOnly = true });
            PluginSignalPort output = supply.AddSignalPort(new PluginSignalPort("Out", new Potential("Out+", "Out")));
            output.Properties.Add(new ConsistentValue("Current", 0.5) { Unit = "A", Range = new MinMaxDoubleRange(0, 2) });
            output.Properties.Add(new ConsistentNode("LoadConfiguration")).Add(new ConsistentValue("LoadDescription", "10 Ohm"));
            supply.FunctionPorts.Add(new ConsistentNode("Enable")).Add(new ConsistentValue("Active", true));
            return supply;
        }

        /// <summary>
        /// Adds an inner port to the device and tags it as an actuator whatever its signal type,
        /// with a single pin and no references. Its harness name is "H7-" plus the pin, so the
        /// Ignition port on pin A1 gets H7-A1.
        /// </summary>
        private static DevicePort CreateDevicePort(Block device, string name, string pin, DevicePortSignalType signalType)
        {
            DevicePort port = device.AddInnerPort(new DevicePort(name));
            port.Properties.Add(new ConsistentValue("DeviceName", device.Name));
            port.Properties.Add(new ConsistentValue("DeviceType", DeviceType.Actuator));
            port.Properties.Add(new ConsistentValue("PortName", name));
            port.Properties.Add(new ConsistentValue("PortSignalType", signalType));
            port.Properties.Add(new ConsistentValue("PortPysicalAttribute", DevicePortPhysicalAttribute.Signal));
            port.Properties.Add(new ConsistentValue("PortPins", new[] { pin }));
            port.Properties.Add(new ConsistentValue("PortReferences", new string[0]));
            port.Properties.Add(new ConsistentNode("PortUserAttributes")).Add(new ConsistentValue("Harness", "H7-" + pin));
            return port;
        }

        /// <summary>
        /// Walks the tree depth first: each child is printed at the given depth, and then its own
        /// children are printed one level deeper. Single() throws unless the Data property gives
        /// exactly one value for the entity.
        /// </summary>
        private static void PrintEntities(DataAccessService service, IEntityBase node, int depth)
        {
            ITree<IEntityBase> tree = service.Trees["SignalChain"];
            foreach (IEntityBase entity in tree.GetChildrenForNode(node))
            {
                object data = service.Properties["Data"].GetValues(new[] { entity }).Single();
                if (data is Element)
                {
                    PrintElement((Element)data, depth);
                }
                else
                {
                    // Any value that is not an Element is printed by reflection as all of its
                    // public properties; array values go through Format, so the pins of the
                    // Ignition port would print as [A1].
                    Console.WriteLine(Indent(depth) + data.GetType().Name + ": " +
                        string.Join(", ", data.GetType().GetProperties().Select(property => property.Name + "=" + Format(property.GetValue(data)))));
                }
                PrintEntities(service, entity, depth + 1);
            }
        }

        /// <summary>
        /// A node prints its name and then its children one level deeper. Anything that is not a
        /// node is cast to ValueElement&lt;string&gt;, so a value of any other type throws
        /// InvalidCastException.
        /// </summary>
        private static void PrintElement(Element element, int depth)
        {
            if (element is NodeElement)
            {
                Console.WriteLine(Indent(depth) + element.Name);
                foreach (Element child in (NodeElement)element)
                {
                    PrintElement(child, depth + 1);
                }
            }
            else
            {
                Console.WriteLine(Indent(depth) + element.Name + " = " + ((ValueElement<string>)element).Value);
            }
        }

        private static void PrintAutomation(SignalChainAutomationAdapter automation, object element)
        {
            // The heading uses the element's own ToString; each property is shown as name=value,
            // and read-only properties get a "(read-only)" suffix.
            Console.WriteLine("Automation of " + element + ": " + string.Join(", ", automation.GetPropertyNames(element).Select(name =>
                name + "=" + Format(automation.GetValue(element, name)) + (automation.IsReadOnly(element, name) ? " (read-only)" : ""))));
        }

        private static string Format(object value)
        {
            // Sequences are printed in brackets, for example new[] { "A1" } gives "[A1]". Strings
            // are excluded from that case because they are themselves IEnumerable of char, and a
            // null value comes out as an empty string.
            return value is IEnumerable && !(value is string) ? "[" + string.Join(", ", ((IEnumerable)value).Cast<object>()) + "]" : Convert.ToString(value);
        }

        private static string Indent(int depth)
        {
            // Two spaces per level, so depth 3 gives six spaces.
            return new string(' ', 2 * depth);
        }

        /// <summary>
        /// Visit prints a line and raises the depth, and the matching Leave lowers it again, so the
        /// indentation stays right only if every visited tree item and category is also left.
        /// </summary>
        private class NamePrinter : ILayoutVisitor
        {
            /// <summary>
            /// Starts at 1 so that the top-level items are indented by two spaces, the same as the
            /// other printouts.
            /// </summary>
            private int depth = 1;

            public void VisitTreeItem(ITreeItemDefinition treeItemDef)
            {
                Print("tree item", treeItemDef);
            }

            public void LeaveTreeItem(ITreeItemDefinition treeItemDef)
            {
                depth--;
            }

            public void VisitCategory(ICategoryDefinition categoryDef)
            {
                Print("category", categoryDef);
            }

            public void LeaveCategory(ICategoryDefinition categoryDef)
            {
                depth--;
            }

            /// <summary>
            /// Properties are not printed and do not change the depth.
            /// </summary>
            public void VisitProperty(IPropertyDefintion propertyDef)
            {
            }

            private void Print(string kind, object definition)
            {
                // The post-increment prints this line at the current depth and puts everything
                // visited before the matching Leave one level deeper. A null icon shows as "none",
                // while a null name or description prints as empty text.
                Console.WriteLine(Indent(depth++) + kind + " " + translation.Translate(definition, TranslatableProperty.Name) +
                    " (description: '" + translation.Translate(definition, TranslatableProperty.Description) +
                    "', icon: " + (translation.Translate(definition, TranslatableProperty.Icon) ?? "none") + ")");
            }
        }
    }
}
