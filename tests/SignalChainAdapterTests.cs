/*
 * Tests the signal chain adapter, which publishes a configuration's function blocks, device ports,
 * model ports and mapped hardware channels through the data access service as one tree of entities
 * with property values. The constructor builds a configuration with two differently shaped
 * voltage-source blocks, an ECU device block and an engine model block. Each test adds ports or
 * channels, calls UpdateTopology and reads the 'SignalChain' tree and its properties back through
 * the service. The last tests check the service's Tree and Property types alone, the operations
 * the adapter refuses, and the rebuild on a configuration change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.Data;
using torneTec.HostCoreServer.DataAccess.DeviceTopology;
using torneTec.HostCoreServer.DataAccess.ModelTopology;
using torneTec.HostCoreServer.DataAccess.SignalChainAdapter;
using torneTec.HostCoreServer.DataAccessService;
using torneTec.HostCoreServer.DeviceTopology.DataLayer;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.ModelSupport;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.SystemConfiguration;
using torneTec.HostCoreServer.SystemConfiguration.HwResourceManagement;
using Xunit;
using HilChannel = torneTec.HostCoreServer.DataAccess.HardwareTopology.HIL.Channel;
using DevicePortContract = torneTec.HostCoreServer.DataAccess.DeviceTopology.DevicePort;
using HostDevicePort = torneTec.HostCoreServer.DeviceTopology.DevicePort;
using DeviceType = torneTec.HostCoreServer.DeviceTopology.DataLayer.DeviceType;
using ModelBlockType = torneTec.HostCoreServer.ModelSupport.ModelBlockType;

namespace Tests
{
    public class SignalChainAdapterTests
    {
        /// <summary>
        /// Passed as both service arguments of the adapter and read back by the tests, so
        /// everything the adapter publishes is looked up here.
        /// </summary>
        private readonly DataAccessService service = new DataAccessService();
        /// <summary>
        /// The configuration is built on this manager, and tests map hardware channels to blocks
        /// through it.
        /// </summary>
        private readonly HwResourceManager resources = new HwResourceManager();
        private readonly Configuration configuration;
        private readonly PluginFunctionBlock supplyA;
        private readonly PluginFunctionBlock supplyB;
        private readonly Block device = new Block("ECU");
        private readonly Block model = new Block("Engine Model");

        /// <summary>
        /// Supply A has Out and Sense ports, load data on Out and one Enable value; Supply B has
        /// one Out port with no potential, Limit and Current, an Enable port with Active and Delay,
        /// and an extra Ramp parameter. The first test expects each block padded with the other's
        /// entries as empty values, e.g. Supply A gets Limit=, Delay= and Ramp=.
        /// </summary>
        public SignalChainAdapterTests()
        {
            configuration = new Configuration(resources);
            supplyA = FunctionBlocks.Create("Supply A", "Voltage Source", "Out", "Sense");
            // This load description on Supply A's Out port is what the mapped channel reports as
            // ConfiguredLoad '10 Ohm'.
            supplyA.SignalPorts.Cast<PluginSignalPort>().First().Properties
                .Add(new ConsistentNode("LoadConfiguration")).Add(new ConsistentValue("LoadDescription", "10 Ohm"));
            supplyA.FunctionPorts.Add(new ConsistentNode("Enable")).Add(new ConsistentValue("Active", true));
            supplyB = FunctionBlocks.Create("Supply B", "Voltage Source");
            PluginSignalPort supplyBOut = supplyB.AddSignalPort(new PluginSignalPort("Out", null));
            supplyBOut.Properties.Add(new ConsistentValue("Limit", 3.0));
            supplyBOut.Properties.Add(new ConsistentValue("Current", 0.25));
            ConsistentNode enable = supplyB.FunctionPorts.Add(new ConsistentNode("Enable"));
            enable.Add(new ConsistentValue("Active", false));
            enable.Add(new ConsistentValue("Delay", 5));
            supplyB.Parameters.Add(new ConsistentValue("Ramp", 1.5));
            // Added A then B; the tree is expected to list them in that order as the root's first
            // two children.
            configuration[ComponentType.FunctionGroups].Blocks.AddRange(new IBlock[] { supplyA, supplyB });
            configuration[ComponentType.DevicePorts].Blocks.Add(device);
            configuration[ComponentType.ModelApplications].Blocks.Add(model);
        }

        private SignalChainAdapter CreateAdapter()
        {
            return new SignalChainAdapter(service, service, configuration);
        }

        /// <summary>
        /// Writes the property set read for a device port: names, types, pins A1 and A2, no
        /// references and a failure definition with protection on. PortToleratesFailures is true
        /// exactly when classes are given, and each class becomes a true flag named 'FailureClass'
        /// plus the class, e.g. 'OpenCircuit' gives 'FailureClassOpenCircuit'.
        /// </summary>
        private static HostDevicePort AddDevicePort(Block block, string name, DeviceType deviceType, DevicePortPhysicalAttribute attribute, DevicePortSignalType signalType, params string[] failureClasses)
        {
            HostDevicePort port = block.AddInnerPort(new HostDevicePort(name));
            ConsistentNode data = port.Properties;
            data.Add(new ConsistentValue("DeviceName", "ECU"));
            data.Add(new ConsistentValue("DeviceType", deviceType));
            data.Add(new ConsistentValue("PortName", name));
            data.Add(new ConsistentValue("PortToleratesFailures", failureClasses.Length > 0));
            data.Add(new ConsistentValue("PortSignalType", signalType));
            data.Add(new ConsistentValue("PortPysicalAttribute", attribute));
            data.Add(new ConsistentValue("PortPins", new[] { "A1", "A2" }));
            data.Add(new ConsistentValue("PortReferences", new string[0]));
            ConsistentNode failures = data.Add(new ConsistentNode("PortFailureDefinition"));
            failures.Add(new ConsistentValue("PortFailureProtection", true));
            ConsistentNode classes = failures.Add(new ConsistentNode("DevicePortFailureClasses"));
            foreach (string failureClass in failureClasses)
            {
                classes.Add(new ConsistentValue("FailureClass" + failureClass, true));
            }
            return port;
        }

        private HardwareChannel AddChannel(TreeItem parent, string name, int dsNumber)
        {
            // Every channel gets the given number and 4 in its module position and pins on X1 (1,
            // 2) and X2 (5); the first test expects 'X1(1, 2), X2(5)' and slot '4'.
            return parent.Add(new HardwareChannel(name, new ModulePosition(dsNumber, 4), "X1,1", "X1,2", "X2,5"));
        }

        /// <summary>
        /// Reads the given property ('Data' by default) for each child of node in the SignalChain
        /// tree, in child order.
        /// </summary>
        private List<object> Children(IEntityBase node, string property = "Data")
        {
            return service.Properties[property].GetValues(service.Trees["SignalChain"].GetChildrenForNode(node)).ToList();
        }

        [Fact]
        public void UpdateTopologyGivesTheSignalChainOfTheConfiguration()
        {
            // The port is created as a DigitalInput, yet the test expects DigitalOutput for it
            // further down.
            HostDevicePort ignition = AddDevicePort(device, "Ignition", DeviceType.Actuator, DevicePortPhysicalAttribute.Signal, DevicePortSignalType.DigitalInput);
            ignition.Properties.Add(new ConsistentNode("PortUserAttributes")).Add(new ConsistentValue("Harness", "H7"));
            // This link is why the device port lists Supply A\Out among its signal ports.
            new Link(ignition, supplyA.SignalPorts.Cast<PluginSignalPort>().First());
            ModelDataPort throttle = model.AddOuterPort(new ModelDataPort("Throttle", new Subsystem("Engine/Inputs"), ModelBlockType.DataInport) { Width = 1, MaxValue = 100, Unit = "%" });
            // The same Out port also feeds the model's Throttle inport, giving the model port the
            // function Supply A\Out.
            new Link(supplyA.SignalPorts.Cast<PluginSignalPort>().First(), throttle);
            TreeItem rack = new TreeItem("Rack 1");
            configuration[ComponentType.Hardware].TreeItems.Add(rack);
            // Hardware path rack, unit, board, group, channel; the mapped channel reports the
            // group, the board's info Name, the unit and the rack.
            TreeItem board = rack.Add(new TreeItem("Unit 1")).Add(new TreeItem("Board 1"));
            board.Properties.Add(new ConsistentNode("Info")).Add(new ConsistentValue("Name", "DS5380"));
            TreeItem group = board.Add(new TreeItem("Voltage Out"));
            HardwareChannel used = AddChannel(group, "Channel 3", 0x0a70);
            used.Properties.Add(new ConsistentValue("INTERNAL_LOAD", "1 kOhm"));
            // Channel 4 stays unmapped, and only the mapped Channel 3 is expected among the root's
            // children.
            AddChannel(group, "Channel 4", 0x0a70);
            // The requirement 'Supply A/1' ties the role to Supply A's Out port; the mapped
            // channel reports it as FunctionRequirement and 'Out' as SignalPort.
            supplyA.HwRequirements.ChannelRoles.Add("Supply A/1", new ChannelRole("Out", new Dictionary<string, string> { { "High", "Out+" } }));
            resources.Map(used, new ChannelRequest("Supply A/1"), supplyA);
            SignalChainAdapter adapter = CreateAdapter();

            IEntityBase root = adapter.UpdateTopology(null);

            ITree<IEntityBase> tree = service.Trees["SignalChain"];
            // The root is the only entity under null.
            Assert.Equal(new[] { root }, tree.GetChildrenForNode(null));
            List<IEntityBase> entities = tree.GetChildrenForNode(root).ToList();
            List<object> data = Children(root);
            // Children in fixed order: one NodeElement per function block, then device ports,
            // model ports and hardware channels.
            Assert.Equal(new[] { typeof(NodeElement), typeof(NodeElement), typeof(DevicePortContract), typeof(ModelPort), typeof(HilChannel) }, data.Select(item => item.GetType()));
            // Each group property holds one slice of the root's children: Functions the first two,
            // DevicePorts the third, ModelPorts the fourth, Hardware the rest.
            Assert.Equal(new[] { entities.Take(2) }, service.Properties["Functions"].GetValues(new[] { root }));
            Assert.Equal(new[] { entities.Skip(2).Take(1) }, service.Properties["DevicePorts"].GetValues(new[] { root }));
            Assert.Equal(new[] { entities.Skip(3).Take(1) }, service.Properties["ModelPorts"].GetValues(new[] { root }));
            Assert.Equal(new[] { entities.Skip(4) }, service.Properties["Hardware"].GetValues(new[] { root }));
            // After UpdateTopology the service is expected to hold this adapter as its only one
            // and to resolve child entities back to it.
            Assert.Same(adapter, service.Adapters.Single());
            Assert.Same(adapter, service.GetAdapter(entities[0]));

            // Missing entries of the other block are padded as empty values, and every signal port
            // and function port gets its name as first entry.
            Assert.Equal("Supply A(SignalPorts(Out(Signal Port Name=Out, Limit=, Current=0.5), Sense(Signal Port Name=Sense, Limit=, Current=0.5)), " +
                "FunctionPorts(Enable(Port Name=Enable, Active=True, Delay=)), " +
                "FunctionParameters(Voltage=12.5, Mode=1, Rating=60, Ramp=), Type=Voltage Source)", FunctionBlocks.Describe((NodeElement)data[0]));
            Assert.Equal("Supply B(SignalPorts(Out(Signal Port Name=Out, Limit=3, Current=0.25)), " +
                "FunctionPorts(Enable(Port Name=Enable, Active=False, Delay=5)), " +
                "FunctionParameters(Voltage=12.5, Mode=1, Rating=60, Ramp=1.5), Type=Voltage Source)", FunctionBlocks.Describe((NodeElement)data[1]));

            DevicePortContract devicePort = (DevicePortContract)data[2];
            // The signal type is expected with its direction swapped, input to output and output
            // to input, as the conversion test checks for all four types.
            Assert.Equal(new object[] { "ECU", "Ignition", PortDisplayType.DigitalOutput, PortFunctionality.Signal, torneTec.HostCoreServer.DataAccess.DeviceTopology.DeviceType.Actuator },
                new object[] { devicePort.DeviceName, devicePort.PortName, devicePort.SignalType, devicePort.PhysicalAttribute, devicePort.DeviceType });
            Assert.Equal(new[] { "A1", "A2" }, devicePort.Pins);
            Assert.Equal(new[] { "Supply A\\Out" }, devicePort.SignalPorts);
            // The PortUserAttributes value appears as one UserElement child of the device port
            // entity, here Harness=H7.
            UserElement userElement = (UserElement)Assert.Single(Children(entities[2]));
            Assert.Equal("Harness=H7", userElement.Name + "=" + userElement.Text);

            ModelPort modelPort = (ModelPort)data[3];
            // The data inport's type, width, maximum and unit carry over; MaxValue 100 is expected
            // as the double 100.0.
            Assert.Equal(new object[] { "Engine/Inputs", "Engine Model", "Throttle", torneTec.HostCoreServer.DataAccess.ModelTopology.ModelBlockType.DataInport, 1, 100.0, "%" },
                new object[] { modelPort.Subsystem, modelPort.ModelPortBlock, modelPort.PortName, modelPort.ModelBlockType, modelPort.DataWidth, modelPort.MaxValue, modelPort.Unit });
            Assert.Equal(new[] { "Supply A\\Out" }, modelPort.Functions);

            HilChannel channel = (HilChannel)data[4];
            // ChannelType is the group name, BoardType the board's info Name, FunctionType the
            // name of the block Create uses, and SignalPort the role's port.
            Assert.Equal(new[] { "X1(1, 2), X2(5)", "1 kOhm", "4", "3", "Voltage Out", "DS5380", "Unit 1", "Rack 1", "Out", "10 Ohm", "Voltage Sources", "Supply A", "Supply A/1" },
                new[] { channel.ConnectorPins, channel.InternalLoad, channel.Slot, channel.ChannelNumber, channel.ChannelType, channel.BoardType, channel.Unit, channel.Rack,
                    channel.SignalPort, channel.ConfiguredLoad, channel.FunctionType, channel.FunctionBlock, channel.FunctionRequirement });
        }

        [Fact]
        public void DevicePortTypesAndFailureClassesAreConverted()
        {
            // Failure classes are given in this casing; the expected output spells some
            // differently, e.g. ShortToGnd as ShortToGND.
            AddDevicePort(device, "P1", DeviceType.Sensor, DevicePortPhysicalAttribute.Power, DevicePortSignalType.DigitalInput, "OpenCircuit", "ShortToGnd");
            AddDevicePort(device, "P2", DeviceType.Actuator, DevicePortPhysicalAttribute.PowerGND, DevicePortSignalType.DigitalOutput, "ShortToVbat", "ShortToSensor");
            AddDevicePort(device, "P3", DeviceType.Sensor, DevicePortPhysicalAttribute.Signal, DevicePortSignalType.AnalogInput, "ShortToActuator", "ShortToBus");
            // P4 sits in a sub-block, yet it is expected first in the output.
            AddDevicePort(device.AddSubBlock(new Block("Connector")), "P4", DeviceType.Actuator, DevicePortPhysicalAttribute.Signal, DevicePortSignalType.AnalogOutput);
            // A port without properties and the empty Spare block are expected to give no device
            // port at all.
            device.AddInnerPort(new HostDevicePort("Without data"));
            configuration[ComponentType.DevicePorts].Blocks.Add(new Block("Spare"));

            List<DevicePortContract> ports = Children(CreateAdapter().UpdateTopology(null)).OfType<DevicePortContract>().ToList();

            // FailureClassDefinition is True only where classes were given, and P4, with none,
            // lists None; each signal type comes back with its direction swapped.
            Assert.Equal(new[]
            {
                "P4 Actuator Signal AnalogInput False None",
                "P1 Sensor Power DigitalOutput True OpenCircuit, ShortToGND",
                "P2 Actuator PowerGND DigitalInput True ShortToVBAT, ShortToSensor",
                "P3 Sensor Signal AnalogOutput True ShortToActuator, ShortToBus"
            }, ports.Select(port => string.Join(" ", port.PortName, port.DeviceType, port.PhysicalAttribute, port.SignalType, port.FailureClassDefinition, port.AllowedFailureClasses)));
            // Isolation is expected true for every port; AddDevicePort sets PortFailureProtection
            // true for all of them.
            Assert.All(ports, port => Assert.True(port.Isolation));
        }

        /// <summary>
        /// With inGroup the channel sits in a 'Group' item on a DS2211 board, and the group name
        /// becomes ChannelType; otherwise it sits directly on a board named after dsNumber, where
        /// DS2601 is expected to give 'Flexible In 1' and DS2502 an empty type. Every case expects
        /// channel number '3', whether the channel is named 'Channel 3' or just '3'.
        /// </summary>
        [Theory]
        [InlineData(0x0a70, true, "Channel 3", "3", "Group|DS2211|Unit 1|Rack 1")]
        [InlineData(2601, false, "Channel 3", "3", "Flexible In 1|DS2601|Unit 1|Rack 1")]
        [InlineData(2502, false, "3", "3", "|DS2502|Unit 1|Rack 1")]
        public void ChannelNumberAndBoardDataFollowTheBoardType(int dsNumber, bool inGroup, string channelName, string channelNumber, string boardData)
        {
            TreeItem rack = new TreeItem("Rack 1");
            configuration[ComponentType.Hardware].TreeItems.Add(rack);
            TreeItem boardItem = rack.Add(new TreeItem("Unit 1")).Add(new TreeItem("Board"));
            // E.g. dsNumber 2601 without a group gives the info name 'DS2601'.
            boardItem.Properties.Add(new ConsistentNode("Info")).Add(new ConsistentValue("Name", "DS" + (inGroup ? 2211 : dsNumber)));
            // Supply A has no channel role 'Unowned', and the channel's SignalPort is then
            // expected as '<obsolete>'.
            resources.Map(AddChannel(inGroup ? boardItem.Add(new TreeItem("Group")) : boardItem, channelName, dsNumber), new ChannelRequest("Unowned"), supplyA);

            HilChannel channel = Children(CreateAdapter().UpdateTopology(null)).OfType<HilChannel>().Single();

            Assert.Equal(channelNumber, channel.ChannelNumber);
            Assert.Equal(boardData, string.Join("|", channel.ChannelType, channel.BoardType, channel.Unit, channel.Rack));
            Assert.Equal("<obsolete>", channel.SignalPort);
        }

        [Theory]
        [InlineData(PortState.Opened, "Engine/Inputs")]
        [InlineData(PortState.NotOpened, null)]
        [InlineData(PortState.NotAvailable, "Unresolved")]
        public void ModelPortSubsystemFollowsThePortState(PortState portState, string subsystem)
        {
            // EventPort converts to the contract's EventPort in every case; the subsystem is kept
            // for Opened, null for NotOpened and 'Unresolved' for NotAvailable.
            model.AddOuterPort(new ModelDataPort("Throttle", new Subsystem("Engine/Inputs"), ModelBlockType.EventPort) { PortState = portState });
            // A plain Port on the model is expected to give no ModelPort, as Single shows.
            model.AddOuterPort(new Port("Not a data port"));

            ModelPort port = Children(CreateAdapter().UpdateTopology(null)).OfType<ModelPort>().Single();

            Assert.Equal(subsystem, port.Subsystem);
            Assert.Equal(torneTec.HostCoreServer.DataAccess.ModelTopology.ModelBlockType.EventPort, port.ModelBlockType);
        }

        [Fact]
        public void TreeAnswersChildrenAndSiblingsAndDeletesEntities()
        {
            // Tree and Property are tested directly, without the adapter; the service only
            // supplies the entities.
            Tree tree = new Tree();
            IEntityBase root = service.CreateEntity();
            IEntityBase first = service.CreateEntity();
            IEntityBase second = service.CreateEntity();
            tree.AddEntity(null, root);
            tree.AddEntity(root, first);
            tree.AddEntity(root, second);

            // Siblings of first exclude first itself; the root, alone under null, has none.
            Assert.Equal(new[] { second }, tree.GetSiblingsForNode(first));
            Assert.Empty(tree.GetSiblingsForNode(root));
            Assert.True(tree.HasSiblings(first));
            Assert.False(tree.HasSiblings(root));
            Assert.True(tree.HasChildren(root));
            Assert.False(tree.HasChildren(first));

            // Deleting first leaves second as root's only child, now without siblings.
            tree.DeleteEntity(first);

            Assert.Equal(new[] { second }, tree.GetChildrenForNode(root));
            Assert.False(tree.HasSiblings(second));

            // First is moved under second, second is deleted, and then first is added under root
            // again as its only child.
            tree.AddEntity(second, first);
            tree.DeleteEntity(second);
            tree.AddEntity(root, first);

            Assert.Equal(new[] { first }, tree.GetChildrenForNode(root));
        }

        [Fact]
        public void PropertyWritesAndReadsValuesByEntity()
        {
            Property property = new Property();
            IEntityBase first = service.CreateEntity();
            IEntityBase second = service.CreateEntity();

            // Values set for two entities in one call come back in the order of the entities asked
            // for, not the order set.
            property.SetValues(new[] { new KeyValuePair<IEntityBase, object>(first, "a"), new KeyValuePair<IEntityBase, object>(second, 2) });

            Assert.Equal(new object[] { 2, "a" }, property.GetValues(new[] { second, first }));
            Assert.True(property.IsAvailable(first));
            // A fresh entity has no value, so IsAvailable is false.
            Assert.False(property.IsAvailable(service.CreateEntity()));
        }

        [Fact]
        public void EntitiesAreNotCreatedOrDeletedThroughTheAdapter()
        {
            SignalChainAdapter adapter = CreateAdapter();
            IEntityBase root = adapter.UpdateTopology(null);

            // Creating entities, deleting them (reached through the service lookup) and removing
            // the topology each throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => adapter.CreateEntity("Function", null, root));
            Assert.Throws<NotSupportedException>(() => service.GetAdapter(root).DeleteEntity(root));
            Assert.Throws<NotSupportedException>(() => adapter.RemoveTopology(null));
        }

        [Fact]
        public void TreesChangedRebuildsTheSignalChain()
        {
            IEntityBase root = CreateAdapter().UpdateTopology(null);
            // Removing Supply B and raising OnTreesChanged is expected to replace the tree: a
            // single new root under null, not the old one, whose children name only Supply A.
            configuration[ComponentType.FunctionGroups].Blocks.Remove(supplyB);

            configuration.OnTreesChanged();

            IEntityBase newRoot = Assert.Single(service.Trees["SignalChain"].GetChildrenForNode(null));
            Assert.NotSame(root, newRoot);
            Assert.Equal(new[] { "Supply A" }, Children(newRoot).Cast<NodeElement>().Select(block => block.Name));
        }
    }
}
