using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using torneTec.Common.Collections;
using torneTec.HostCoreServer.Collections;
using torneTec.HostCoreServer.ComponentModel;
using torneTec.HostCoreServer.Data;
using torneTec.HostCoreServer.DataAccess.DeviceTopology;
using torneTec.HostCoreServer.DataAccess.HardwareTopology;
using torneTec.HostCoreServer.DataAccess.ModelTopology;
using torneTec.HostCoreServer.DataAccessService;
using torneTec.HostCoreServer.DeviceTopology.DataLayer;
using torneTec.HostCoreServer.HWSystem.Frame;
using torneTec.HostCoreServer.IOFunctionLibrary;
using torneTec.HostCoreServer.LINQ;
using torneTec.HostCoreServer.ModelSupport;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.SystemConfiguration;
using torneTec.HostCoreServer.SystemConfiguration.HwResourceManagement;
using torneTec.HostCoreServer.Translation;

namespace torneTec.HostCoreServer.DataAccess.SignalChainAdapter
{
    [Adapter("SignalChain")]
    public class SignalChainAdapter : IAdapter
    {
        private const string DeviceDescription = "DeviceDescription";
        private const string DeviceName = "DeviceName";
        private const string DevicePortFailureClasses = "DevicePortFailureClasses";
        private const string DevicePortUserAttributes = "PortUserAttributes";
        private const string DeviceType = "DeviceType";
        private const string FailureClassOpenCircuit = "FailureClassOpenCircuit";
        private const string FailureClassShortToActuator = "FailureClassShortToActuator";
        private const string FailureClassShortToBus = "FailureClassShortToBus";
        private const string FailureClassShortToGnd = "FailureClassShortToGnd";
        private const string FailureClassShortToSensor = "FailureClassShortToSensor";
        private const string FailureClassShortToVbat = "FailureClassShortToVbat";
        private const string PortDataSet = "PortDataSet";
        private const string PortDescription = "PortDescription";
        private const string PortElectricalDefinition = "PortElectricalDefinition";
        private const string PortFailureDefinition = "PortFailureDefinition";
        private const string PortFailureProtection = "PortFailureProtection";
        private const string PortGroup = "PortGroup";
        private const string PortLoadDescription = "PortLoadDescription";
        private const string PortName = "PortName";
        private const string PortPins = "PortPins";
        private const string PortPysicalAttribute = "PortPysicalAttribute";
        private const string PortReferences = "PortReferences";
        private const string PortSignalType = "PortSignalType";
        private const string PortToleratesFailures = "PortToleratesFailures";
        private readonly Property data = new Property();
        private readonly Property devicePorts = new Property();
        private readonly Property functions = new Property();
        private readonly Property hardware = new Property();
        private readonly Property modelPorts = new Property();
        private readonly ITranslationContext translationContext = TranslatorFactory.CreateTranslationContext("en-US");
        private readonly Tree tree = new Tree();
        private IAdapterManagement management;
        private IService service;
        private ISystemConfiguration systemConfiguration;


        public SignalChainAdapter(IService dataAccess, IAdapterManagement management, ISystemConfiguration systemConfiguration)
        {
            service = dataAccess;
            this.management = management;
            this.systemConfiguration = systemConfiguration;

            // The properties and the tree are registered once, and each Update refills these same
            // instances.
            this.management.RegisterAdapter(this, new string[0]);
            this.management.RegisterProperty("Data", data, this);
            this.management.RegisterProperty("ModelPorts", modelPorts, this);
            this.management.RegisterProperty("DevicePorts", devicePorts, this);
            this.management.RegisterProperty("Hardware", hardware, this);
            this.management.RegisterProperty("Functions", functions, this);
            this.management.RegisterTree("SignalChain", tree);
            // From here on, any change to the configuration's trees rebuilds the published tree.
            this.systemConfiguration.TreesChanged += TreesChanged;
        }


        /// <summary>
        /// Session calls have no effect on this adapter.
        /// </summary>
        public void AbortSession()
        {
        }


        public void CommitSession()
        {
        }


        /// <summary>
        /// Entities come from Update alone, so creating, deleting and removing topology are not
        /// supported here.
        /// </summary>
        public IEntityBase CreateEntity(string type, object data, IEntityBase parent)
        {
            throw new NotSupportedException();
        }


        public void DeleteEntity(IEntityBase entity)
        {
            throw new NotSupportedException();
        }


        public void RemoveTopology(object topology)
        {
            throw new NotSupportedException();
        }


        public void StartSession(SessionMode sessionMode, torneTec.Common.Foundation.BasicDataStructureInterfaces.ISteerer steerer)
        {
        }


        /// <summary>
        /// The argument is not read; the topology is always rebuilt from the configuration given to
        /// the constructor.
        /// </summary>
        public IEntityBase UpdateTopology(object topology)
        {
            return Update();
        }


        /// <summary>
        /// Creates a UserElement for set user element and registers it with the management, parent.
        /// </summary>
        /// <param name="nodeContract">The contract with the information for all user elements.</param>
        /// <param name="devicePortId">Id that references the current port.</param>
        private void AddUserElements(ConsistentNode nodeContract, IEntityBase devicePortId)
        {
            // Each child of the user-attributes node must be a consistent value with a non-null
            // Value, or the cast or ToString throws. For example, Harness = H7-A1 becomes a
            // UserElement named Harness with the text H7-A1.
            foreach (IConsistentElement variable in nodeContract.GetNode(DevicePortUserAttributes))
            {
                var userElement = new UserElement();
                userElement.Name = variable.Name;
                userElement.Text = ((IConsistentValue)variable).Value.ToString();
                IEntityBase userElementId = CreateIdAndSetData(userElement);
                tree.AddEntity(devicePortId, userElementId);
            }
        }


        /// <summary>
        /// Converts the value of the nodeContract into the enum value of DeviceType.
        /// </summary>
        /// <param name="nodeContract">The contract with the device type value.</param>
        /// <returns>The value of the DeviceType enum.</returns>
        private static torneTec.HostCoreServer.DataAccess.DeviceTopology.DeviceType ConvertToDeviceType(ConsistentNode nodeContract)
        {
            // A null value reads as the default enum value. Values other than Sensor and Actuator
            // fall back to Sensor.
            switch (GetValueAs<torneTec.HostCoreServer.DeviceTopology.DataLayer.DeviceType>(nodeContract, DeviceType))
            {
            case torneTec.HostCoreServer.DeviceTopology.DataLayer.DeviceType.Sensor:
                return torneTec.HostCoreServer.DataAccess.DeviceTopology.DeviceType.Sensor;
            case torneTec.HostCoreServer.DeviceTopology.DataLayer.DeviceType.Actuator:
                return torneTec.HostCoreServer.DataAccess.DeviceTopology.DeviceType.Actuator;
            default:
                return torneTec.HostCoreServer.DataAccess.DeviceTopology.DeviceType.Sensor;
            }
        }


        /// <summary>
        /// Converts the value of the nodeContract into the enum value of PortFunctionality.
        /// </summary>
        /// <param name="nodeContract">The contract with the port physical attribute value.</param>
        /// <returns>The value of the PortFunctionality enum.</returns>
        private static PortFunctionality ConvertToPhysicalAttribute(ConsistentNode nodeContract)
        {
            // Values other than Power, PowerGND and Signal map to Other.
            switch (GetValueAs<DevicePortPhysicalAttribute>(nodeContract, PortPysicalAttribute))
            {
            case DevicePortPhysicalAttribute.Power:
                return PortFunctionality.Power;
            case DevicePortPhysicalAttribute.PowerGND:
                return PortFunctionality.PowerGND;
            case DevicePortPhysicalAttribute.Signal:
                return PortFunctionality.Signal;
            default:
                return PortFunctionality.Other;
            }
        }


        /// <summary>
        /// Converts the value of the nodeContract into the enum value of PortDisplayType.
        /// </summary>
        /// <param name="nodeContract">The contract with the device port signal type value.</param>
        /// <returns>The value of the PortDisplayType enum.</returns>
        private static PortDisplayType ConvertToPortDisplayType(ConsistentNode nodeContract)
        {
            // The display type is mirrored: an input of the device is shown as an output and the
            // reverse, so a DigitalInput port appears as DigitalOutput. Unlisted types map to
            // Unknown.
            switch (GetValueAs<DevicePortSignalType>(nodeContract, PortSignalType))
            {
            case DevicePortSignalType.DigitalInput:
                return PortDisplayType.DigitalOutput;
            case DevicePortSignalType.DigitalOutput:
                return PortDisplayType.DigitalInput;
            case DevicePortSignalType.AnalogInput:
                return PortDisplayType.AnalogOutput;
            case DevicePortSignalType.AnalogOutput:
                return PortDisplayType.AnalogInput;
            default:
                return PortDisplayType.Unknown;
            }
        }


        /// <summary>
        /// Creates the data contract with the predefined values.
        /// </summary>
        /// <returns>A consistent node, use as a data contract for the device port.</returns>
        private static ConsistentNode CreateDevicePinContract()
        {
            // These names are the slots that DevicePort.FillDataSet fills and that
            // FillDevicePortContract, GetFailureClasses and AddUserElements read back. A new node
            // is built per call, so no values carry over between ports.
            return new ConsistentNode(PortDataSet, new IConsistentElement[]
            {
                new ConsistentValue(DeviceName),
                new ConsistentValue(DeviceType),
                new ConsistentValue(DeviceDescription),
                new ConsistentValue(PortName),
                new ConsistentValue(PortGroup),
                new ConsistentValue(PortDescription),
                new ConsistentValue(PortElectricalDefinition),
                new ConsistentValue(PortLoadDescription),
                new ConsistentValue(PortToleratesFailures),
                new ConsistentValue(PortSignalType),
                new ConsistentValue(PortPysicalAttribute),
                new ConsistentValue(PortPins),
                new ConsistentValue(PortReferences),
                // User can define own user element for device ports. It's from type consistent node.
                new ConsistentNode(DevicePortUserAttributes),
                new ConsistentNode(PortFailureDefinition, new IConsistentElement[]
                {
                    new ConsistentValue(PortFailureProtection),
                    new ConsistentNode(DevicePortFailureClasses, new IConsistentElement[]
                    {
                        new ConsistentValue(FailureClassOpenCircuit),
                        new ConsistentValue(FailureClassShortToGnd),
                        new ConsistentValue(FailureClassShortToVbat),
                        new ConsistentValue(FailureClassShortToSensor),
                        new ConsistentValue(FailureClassShortToActuator),
                        new ConsistentValue(FailureClassShortToBus),
                    }),
                }),
            });
        }




        /// <summary>
        /// Create function ports depending with the given nodes.
        /// </summary>
        /// <param name="node">The node with the functions to create the new "FunctionPorts" node</param>
        /// <param name="sort">The sort order of the functions</param>
        /// <returns>The elements for a new "FunctionPorts" node with the properties in the given sort order.</returns>
        private static IEnumerable<Element> CreateFunctionPorts(NodeElement node, IList<string> sort)
        {
            var functionPorts = node.GetItem<NodeElement>(1);

            foreach (Element item in functionPorts)
            {
                var currentNode = item as NodeElement;
                if (currentNode != null)
                {
                    // Each port node gets a Port Name entry first, then its properties in the
                    // shared order, with empty values for names it lacks.
                    yield return new NodeElement(currentNode.Name, new ValueElement<string>("Port Name", currentNode.Name).ToEnumerable().Concat(GetPropertiesInOrder(currentNode, sort)), false);
                }
                else
                {
                    // Items that are not nodes pass through unchanged.
                    yield return item;
                }
            }
        }


        /// <summary>
        /// Registers the data and assoziate it with its id.
        /// </summary>
        /// <param name="data">The data to registers.</param>
        /// <returns>The new created IEntityBase id.</returns>
        private IEntityBase CreateIdAndSetData(object data)
        {
            // The entity is registered and given a Data value before it is returned, so every
            // entity added below the root has a Data entry.
            IEntityBase id = management.CreateEntity();
            management.RegisterEntity(id, this);
            this.data[id] = data;
            return id;
        }


        /// <summary>
        /// Create signal ports depending with the given nodes.
        /// </summary>
        /// <param name="node">The node with the functions to create the new "SignalPorts" node</param>
        /// <param name="sort">The sort order of the signal port</param>
        /// <returns>The elements for a new "SignalPorts" node with the properties in the given sort order.</returns>
        private static IEnumerable<Element> CreateSignalPorts(NodeElement node, IList<string> sort)
        {
            var signalPorts = node.GetItem<NodeElement>(0);

            // differenciate between signal and function ports
            foreach (Element item in signalPorts)
            {
                var currentNode = item as NodeElement;
                if (currentNode != null)
                {
                    // Only port nodes whose first item is the value Signal are kept, and that item
                    // must be a string value element or the cast throws. The item is not repeated
                    // in the output, because the sort names exclude it.
                    if (((ValueElement<string>)currentNode[0]).Value == "Signal")
                    {
                        yield return new NodeElement(currentNode.Name, new ValueElement<string>("Signal Port Name", currentNode.Name).ToEnumerable().Concat(GetPropertiesInOrder(currentNode, sort)), false);
                    }
                }
                else
                {
                    yield return item;
                }
            }
        }


        /// <summary>
        /// Fills the DevicePort contract.
        /// </summary>
        /// <param name="port">The dsa port interface.</param>
        /// <param name="nodeContract">The node contract with the filetered DataSet containing the necessary informations.</param>
        /// <returns>A DevicePort contract.</returns>
        private DevicePort FillDevicePortContract(IPort port, ConsistentNode nodeContract)
        {
            var devicePort = new DevicePort();

            devicePort.DeviceName = GetValueAs<string>(nodeContract, DeviceName);
            devicePort.DeviceDescription = GetValueAs<string>(nodeContract, DeviceDescription);
            devicePort.DeviceType = ConvertToDeviceType(nodeContract);

            devicePort.ElectricalDefinition = GetValueAs<string>(nodeContract, PortElectricalDefinition);
            devicePort.PortName = GetValueAs<string>(nodeContract, PortName);
            devicePort.PortGroup = GetValueAs<string>(nodeContract, PortGroup);
            devicePort.PortDescription = GetValueAs<string>(nodeContract, PortDescription);
            devicePort.LoadDescription = GetValueAs<string>(nodeContract, PortLoadDescription);
            // GetValueAs gives null for a null pins or references value, and ToArray would then
            // throw. Both must therefore be set; an empty array is enough.
            devicePort.Pins = GetValueAs<IEnumerable<string>>(nodeContract, PortPins).ToArray();
            devicePort.PortReferences = GetValueAs<IEnumerable<string>>(nodeContract, PortReferences).ToArray();

            devicePort.SignalType = ConvertToPortDisplayType(nodeContract);
            devicePort.PhysicalAttribute = ConvertToPhysicalAttribute(nodeContract);
            devicePort.FailureClassDefinition = GetValueAs<bool>(nodeContract, PortToleratesFailures);
            // The failure settings are read only when the contract holds the failure node; the
            // Node\Value path addresses the value inside it.
            if (nodeContract.Contains(PortFailureDefinition))
            {
                devicePort.Isolation = GetValueOrDefaultAs<bool>(nodeContract, PortFailureDefinition + '\\' + PortFailureProtection);
                devicePort.AllowedFailureClasses = GetFailureClasses(nodeContract.GetNode(PortFailureDefinition).GetNode(DevicePortFailureClasses));
            }
            devicePort.SignalPorts = GetSignalPorts(port);

            return devicePort;
        }


        /// <summary>
        /// Fills the ModelPort contract.
        /// </summary>
        /// <param name="block">The parent block from the model data port.</param>
        /// <param name="port">The model data port.</param>
        /// <param name="modelDataPort">The dsa model data port interface.</param>
        /// <returns>A ModelPort contract.</returns>
        private ModelPort FillModelPortDataContract(IBlock block, IPort port, IModelDataPort modelDataPort)
        {
            var modelPort = new ModelPort();

            // Subsystem is set only for states whose parent subsystem can be resolved.
            // NotAvailable gets the fixed text Unresolved, and any other state leaves it unset.
            switch (modelDataPort.PortState)
            {
            case PortState.Opened:
            case PortState.Changed:
            case PortState.Created:
                modelPort.Subsystem = modelDataPort.ParentSubsystem.SubsystemPath;
                break;
            case PortState.NotOpened:
                // For a not opened model port, the condition modelDataPort.ParentUserInterface.UserInterface == null is true
                // and results in a wrong value. So avoid calling SubsystemPath, when PortState is NotOpened
                break;
            case PortState.NotAvailable:
                modelPort.Subsystem = "Unresolved";
                break;
            }

            modelPort.ModelPortBlock = Translate(block, TranslatableProperty.Name);
            modelPort.PortName = Translate(port, TranslatableProperty.Name);
            modelPort.PortDescription = Translate(port, TranslatableProperty.Description);
            modelPort.ModelBlockType = GetModelBlockType(modelDataPort.BlockType);
            modelPort.DataWidth = modelDataPort.Width;
            modelPort.MinValue = modelDataPort.MinValue;
            modelPort.MaxValue = modelDataPort.MaxValue;
            modelPort.Unit = modelDataPort.Unit;
            modelPort.ScaleType = modelDataPort.ScaleType;
            modelPort.ScaleValue = modelDataPort.ScaleValue;
            modelPort.ScaleOffset = modelDataPort.ScaleOffset;
            // Each link's inner port must be a plugin port; its function and port names are joined
            // as Function\Port.
            modelPort.Functions = modelDataPort.Links.Cast<ILink>().Select(link =>
            {
                IPort sp = link.InnerPort;
                var pluginIOFunctionLibraryPort = (IPluginBasePort)sp;
                string functions = Translate(pluginIOFunctionLibraryPort.FunctionBlock, TranslatableProperty.Name);
                string signalPort = Translate(sp, TranslatableProperty.Name);
                return functions + '\\' + signalPort;
            }).ToArray();
            return modelPort;
        }


        /// <summary>
        /// Gets all pins from the connector, where a channel is attached.
        /// </summary>
        /// <param name="ch">The given connector.</param>
        /// <returns>The connector pins as a string concatenated by comma.</returns>
        private static string GetConnectorPins(IChannel ch)
        {

            // Each pin name must contain a comma that separates connector and pin; text after a
            // second comma is dropped. Pins are grouped by connector in first-seen order, so X1,1
            // and X1,2 form one group X1 holding 1 and 2.
            IEnumerable<string> connectorPins = ch.Pins.Select(pin => pin.Name).Select(pinName => pinName.Split(',')).ToLookup(pinNameParts => pinNameParts[0], pinNameParts => pinNameParts[1]).Select(group => string.Format("{0}({1})", group.Key, group.Join(", ")));

            return connectorPins.Join(", ");
        }


        /// <summary>
        /// Gets the signal port mapped to the given channel
        /// via the hardware resource manager with its current function.
        /// </summary>
        /// <param name="hwrm">The hardware resource manager interface with all configured requirements.</param>
        /// <param name="req">The central container for all hardware requirements.</param>
        /// <param name="dcch">The data contract for the found signal element path and its blocks</param>
        /// <param name="tiChannel">The current processed channel.</param>
        private void GetSignalPortAndFunctionData(IHwResourceManagement hwrm, IHwRequirements req, torneTec.HostCoreServer.DataAccess.HardwareTopology.HIL.Channel dcch, ITreeItem tiChannel)
        {
            // Both texts are reset first, so a channel without a mapped request reports empty
            // strings rather than null.
            IChannelRequest cr = hwrm.GetMappedRequest(tiChannel);
            dcch.SignalPort = string.Empty;
            dcch.ConfiguredLoad = string.Empty;
            if (cr != null)
            {
                IBlock owningBlock = req.GetOwningBlock(cr);

                // The owning block must be a plugin function block; the cast throws otherwise.
                var pluginBlock = (IPluginFunctionBlock)owningBlock;
                ChannelRole role = pluginBlock.HwRequirements.ConcreteRequirements.GetChannelRole(cr.Id);

                if (role != null)
                {
                    // Matches signal ports of potential type whose potential carries the role's
                    // signal name and whose wiring label is one of the role's pin roles. The query
                    // is lazy and runs twice, once for the names and once for the first port.
                    IEnumerable<BasePort> ports = (from s in pluginBlock.SignalPorts
                                                   where s.PortType == SignalPortType.Potential && s.Potential != null
                                                   from sn in s.Potential.SignalNames
                                                   where sn == role.SignalName
                                                   from p in role.PinRoles.Values
                                                   where p == s.Potential.WiringLabel
                                                   select s).Cast<BasePort>();
                    dcch.SignalPort = ports.Select(sp => Translate(sp, TranslatableProperty.Name)).Join(", ");

                    BasePort firstPort = ports.FirstOrDefault();
                    IConsistentValue loadDescription;
                    // The configured load comes from the first matching port only. It stays empty
                    // when that port has no LoadConfiguration\LoadDescription value, and becomes
                    // null when the value is not a string.
                    if (firstPort != null && firstPort.ConfigurationParameters.TryGetValue("LoadConfiguration\\LoadDescription", out loadDescription))
                    {
                        dcch.ConfiguredLoad = loadDescription.Value as string;
                    }
                }
                else
                {
                    // marker so that it's apparent there's something wrong, but the server didn't get a fit
                    dcch.SignalPort = "<obsolete>";
                }

                // Function type, block and requirement are filled even when the role is missing.
                dcch.FunctionType = Translate(pluginBlock.Parent, TranslatableProperty.Name);
                dcch.FunctionBlock = Translate(pluginBlock, TranslatableProperty.Name);
                dcch.FunctionRequirement = Translate(cr, TranslatableProperty.Name);
            }
        }


        /// <summary>
        /// Gets the neccessary data for the london board for the given channel.
        /// </summary>
        /// <param name="dcch">The data contract with all necessary data.</param>
        /// <param name="tiChannel">The current channel.</param>
        private static void GetLondonData(torneTec.HostCoreServer.DataAccess.HardwareTopology.HIL.Channel dcch, ITreeItem tiChannel)
        {
            // Expects the nesting channel, group, board, unit, rack. Each level is optional, and
            // the walk stops at the first missing parent. With the tree built in the example this
            // gives ChannelType Voltage Out, Unit Unit 1 and Rack Rack 1.
            ITreeItem group = tiChannel.Parent;
            if (group != null)
            {
                dcch.ChannelType = group.Name;

                ITreeItem board = group.Parent;
                if (board != null)
                {
                    IConsistentValue tempBoardName;
                    // BoardType stays null when the name value is not a string.
                    if (board.Properties.TryGetValue("Info\\Name", out tempBoardName))
                    {
                        dcch.BoardType = tempBoardName.Value as string;
                    }

                    ITreeItem unit = board.Parent;
                    if (unit != null)
                    {
                        dcch.Unit = unit.Name;

                        ITreeItem rack = unit.Parent;
                        if (rack != null)
                        {
                            dcch.Rack = rack.Name;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets the neccessary data of flexible boards for the given channel.
        /// </summary>
        /// <param name="dcch">The data contract with all necessary data.</param>
        /// <param name="tiChannel">The current channel.</param>
        /// <param name="moduleId">The module interface with all informations of its position.</param>
        private static void GetHighFlexData(torneTec.HostCoreServer.DataAccess.HardwareTopology.HIL.Channel dcch, ITreeItem tiChannel, IModuleId moduleId)
        {
            // Module numbers not listed leave ChannelType unset.
            switch (moduleId.ModulePosition.DSNumber)
            {
            case 2601:
                dcch.ChannelType = "Flexible In 1";
                break;
            case 2621:
                dcch.ChannelType = "Flexible Out 1";
                break;
            case 2901:
                dcch.ChannelType = "Power Control 1";
                break;
            case 2671:
                dcch.ChannelType = "Bus 1";
                break;
            case 2642:
                dcch.ChannelType = "Power Switch 1";
                break;
            default:
                break;
            }

            // Unlike GetLondonData, there is no group level here: the channel's parent is taken as
            // the board.
            ITreeItem board = tiChannel.Parent;
            if (board != null)
            {
                IConsistentValue tempBoardName;
                if (board.Properties.TryGetValue("Info\\Name", out tempBoardName))
                {
                    dcch.BoardType = tempBoardName.Value as string;
                }

                ITreeItem unit = board.Parent;
                if (unit != null)
                {
                    dcch.Unit = unit.Name;

                    ITreeItem rack = unit.Parent;
                    if (rack != null)
                    {
                        dcch.Rack = rack.Name;
                    }
                }
            }
        }


        /// <summary>
        /// Creates a hardware channel contract from the given resource manager pin.
        /// </summary>
        /// <param name="hwrm">The resource manager, use to get all configured signal and function port names.</param>
        /// <param name="req">Use to get all requirements from the current pin functions.</param>
        /// <param name="ch">The resource manager pin, contains all hardware informations.</param>
        /// <returns>A data contract for the hardware channel.</returns>
        private IEntityBase GetChannel(IHwResourceManagement hwrm, IHwRequirements req, IChannel ch)
        {
            var dcch = new torneTec.HostCoreServer.DataAccess.HardwareTopology.HIL.Channel();
            // The channel must also be a tree item and carry a module id; both casts throw
            // otherwise.
            var tiChannel = (ITreeItem)ch;
            var moduleId = (IModuleId)ch;
            dcch.ConnectorPins = GetConnectorPins(ch);
            // A missing or null INTERNAL_LOAD reads as an empty string.
            dcch.InternalLoad = GetValueOrDefaultAs<string>(tiChannel.Properties, "INTERNAL_LOAD") ?? string.Empty;
            dcch.Slot = moduleId.ModulePosition.Slot.ToString();

            if (moduleId.ModulePosition.DSNumber == 2502)
            {
                dcch.ChannelNumber = tiChannel.Name;
            }
            else
            {
                // All other modules drop the first 8 characters of the channel name, so Channel 1
                // gives 1; a name shorter than 8 characters throws.
                dcch.ChannelNumber = tiChannel.Name.Remove(0, 8);
            }

            // The two module numbers listed take the channel, group, board nesting of
            // GetLondonData; every other number takes GetHighFlexData.
            switch (moduleId.ModulePosition.DSNumber)
            {
            case 0x0a70:
            case 0x0a78:
                GetLondonData(dcch, tiChannel);
                break;
            default:
                GetHighFlexData(dcch, tiChannel, moduleId);
                break;
            }

            GetSignalPortAndFunctionData(hwrm, req, dcch, tiChannel);

            return CreateIdAndSetData(dcch);
        }


        private void GetDevicePorts(List<IEntityBase> devicePorts, IBlock block, IEntityBase signalChainId)
        {
            // Sub-blocks are walked first, so their ports come before the block's own ports in the
            // list and in the tree.
            foreach (IBlock sb in block.SubBlocks)
            {
                GetDevicePorts(devicePorts, sb, signalChainId);
            }

            foreach (IPort p in block.InnerPorts)
            {
                // Fill data set with all required properties
                ConsistentNode pinContract = CreateDevicePinContract();
                // A fresh contract is made per port because FillDataSet fills it in place. Through
                // the short-circuit, ports outside the configuration are skipped before the cast,
                // and every port inside it must be a DeviceTopology.DevicePort. Ports whose
                // FillDataSet returns false are left out.
                if (systemConfiguration.IsPartOfConfiguration(p) && ((torneTec.HostCoreServer.DeviceTopology.DevicePort)p).FillDataSet(pinContract))
                {
                    DevicePort devicePort = FillDevicePortContract(p, pinContract);
                    var devicePortId = CreateIdAndSetData(devicePort);

                    devicePorts.Add(devicePortId);
                    tree.AddEntity(signalChainId, devicePortId);

                    // The user attributes become child entities of the port entity just added.
                    AddUserElements(pinContract, devicePortId);
                }
            }
        }


        /// <summary>
        /// Returns the failure classes for the given node.
        /// </summary>
        /// <param name="node">The node with the informations about the failure classes.</param>
        private static FailureClass GetFailureClasses(IConsistentNode node)
        {
            // Flags are combined with OR. A null value counts as false, and with none set the
            // result is None.
            FailureClass failureClass = FailureClass.None;
            if (GetValueAs<bool>(node, FailureClassOpenCircuit))
            {
                failureClass |= FailureClass.OpenCircuit;
            }
            if (GetValueAs<bool>(node, FailureClassShortToActuator))
            {
                failureClass |= FailureClass.ShortToActuator;
            }
            if (GetValueAs<bool>(node, FailureClassShortToBus))
            {
                failureClass |= FailureClass.ShortToBus;
            }
            if (GetValueAs<bool>(node, FailureClassShortToGnd))
            {
                failureClass |= FailureClass.ShortToGND;
            }
            if (GetValueAs<bool>(node, FailureClassShortToSensor))
            {
                failureClass |= FailureClass.ShortToSensor;
            }
            if (GetValueAs<bool>(node, FailureClassShortToVbat))
            {
                failureClass |= FailureClass.ShortToVBAT;
            }
            return failureClass;
        }


        /// <summary>
        /// Converts the block type of the model port into the block type of the model port contract.
        /// </summary>
        /// <param name="blockType">The block type of the model port.</param>
        /// <returns>The block type of the contract.</returns>
        private static torneTec.HostCoreServer.DataAccess.ModelTopology.ModelBlockType GetModelBlockType(torneTec.HostCoreServer.ModelSupport.ModelBlockType blockType)
        {
            switch (blockType)
            {
            case torneTec.HostCoreServer.ModelSupport.ModelBlockType.DataInport:
                return torneTec.HostCoreServer.DataAccess.ModelTopology.ModelBlockType.DataInport;
            case torneTec.HostCoreServer.ModelSupport.ModelBlockType.DataOutport:
                return torneTec.HostCoreServer.DataAccess.ModelTopology.ModelBlockType.DataOutport;
            case torneTec.HostCoreServer.ModelSupport.ModelBlockType.EventPort:
                return torneTec.HostCoreServer.DataAccess.ModelTopology.ModelBlockType.EventPort;
            default:
                return torneTec.HostCoreServer.DataAccess.ModelTopology.ModelBlockType.Unknown;
            }
        }


        /// <summary>
        /// Returns the elements of the source in the given name order, missing elements are created empty.
        /// </summary>
        /// <param name="source">The elements to order.</param>
        /// <param name="nameOrder">The names in the requested order.</param>
        /// <returns>The ordered elements.</returns>
        private static IEnumerable<Element> GetPropertiesInOrder(IEnumerable<Element> source, IEnumerable<string> nameOrder)
        {
            // Names must be unique in source, or ToDictionary throws. Elements whose names are not
            // in nameOrder are dropped. For example, source A,C with order A,B,C gives A, an empty
            // B, and C.
            Dictionary<string, Element> temp = source.ToDictionary(e => e.Name);

            foreach (string item in nameOrder)
            {
                if (temp.ContainsKey(item))
                {
                    yield return temp[item];
                }
                else
                {
                    yield return new ValueElement<string>(item, string.Empty);
                }
            }
        }


        /// <summary>
        /// Gets the names of the signal ports linked to the given port.
        /// </summary>
        /// <param name="port">The port with the links.</param>
        /// <returns>The signal port names with their function.</returns>
        private string[] GetSignalPorts(IPort port)
        {
            // Only links whose outer port is a plugin signal port count. Each is named as the
            // function name, a backslash, then the port name.
            IEnumerable<ILink> links = port.Links.Cast<ILink>();
            IEnumerable<IPluginSignalPort> signalPorts = links.Select(link => link.OuterPort).OfType<IPluginSignalPort>();
            return signalPorts.Select(sp => TranslateName(sp.Parent) + '\\' + TranslateName(sp)).ToArray();
        }


        /// <summary>
        /// Gets the value as the given type, or the default value if the value is null.
        /// </summary>
        /// <param name="node">The containing node.</param>
        /// <param name="path">The path to the inner item.</param>
        /// <typeparam name="T">The type of the item to get.</typeparam>
        /// <returns>The value of the item.</returns>
        private static T GetValueAs<T>(IConsistentNode node, string path)
        {
            // The path must exist, and a null value gives default(T). The cast unboxes, so for
            // value types the stored type must match T.
            object data = node.GetValue(path).Value;
            if (data == null)
            {
                return default(T);
            }
            return (T)data;
        }


        /// <summary>
        /// Gets the value as the given type, if available, otherwise the default value.
        /// </summary>
        /// <param name="node">The containing node.</param>
        /// <param name="path">The path to the inner item.</param>
        /// <typeparam name="T">The type of the item to get.</typeparam>
        /// <returns>The value of the item or default, if not available.</returns>
        private static T GetValueOrDefaultAs<T>(IConsistentNode node, string path)
        {
            // Unlike GetValueAs, a missing path is allowed and also gives default(T).
            T result = default(T);
            IConsistentValue temp;
            if (node.TryGetValue(path, out temp))
            {
                object tempValue = temp.Value;
                if (tempValue != null)
                {
                    result = (T)tempValue;
                }
            }

            return result;
        }


        /// <summary>
        /// Collects the signal and function port names of all function groups in a combined order.
        /// </summary>
        /// <param name="functionGroups">A block collection to get all function group informations.</param>
        /// <returns>The signal and function port names and the functions grouped by their type.</returns>
        private torneTec.HostCoreServer.Collections.Tuple<List<string>, List<string>, Dictionary<string, List<NodeElement>>> PrepareSignalAndFunctionPorts(IBlockCollection functionGroups)
        {
            IEnumerable<string> allSignalPorts = Enumerable.Empty<string>();
            IEnumerable<string> allFunctionPorts = Enumerable.Empty<string>();
            var typeNames = new Dictionary<string, List<NodeElement>>();

            var equalitycomparer = EqualityComparer<string>.Default;

            foreach (IBlock ib in functionGroups)
            {
                // Blocks outside the configuration or missing from their file are left out of both
                // the sort orders and the type groups.
                if (systemConfiguration.IsPartOfConfiguration(ib) && ib.BlockState != BlockState.NotAvailableInFile)
                {
                    // The structured data is read by position: item 0 holds the signal ports, item
                    // 1 the function ports, item 2 the parameters and item 3 the type value, which
                    // groups blocks of one type. CreateSignalPorts, CreateFunctionPorts and
                    // UpdateFunctionLib rely on the same positions.
                    try
                    {
                        // Create micro data model node from given block
                        var currB = new torneTec.HostCoreServer.MicroDataModelAdapter.Adapter(ib).GetStructuredData();

                        // Join all blocks with the same type.
                        string typeName = currB.GetItem<ValueElement<string>>(3).Value;

                        if (!typeNames.ContainsKey(typeName))
                        {
                            typeNames.Add(typeName, new List<NodeElement>());
                        }

                        typeNames[typeName].Add(currB);

                        foreach (NodeElement signal in currB.GetItem<NodeElement>(0).OfType<NodeElement>())
                        {
                            // Skip(1) leaves out the first item of each signal port, the kind
                            // value that CreateSignalPorts tests, so it never becomes a sort
                            // column.
                            allSignalPorts = UniqueCombine(allSignalPorts, signal.Skip(1).Select((Element e) => e.Name), equalitycomparer);
                        }

                        foreach (NodeElement function in currB.GetItem<NodeElement>(1).OfType<NodeElement>())
                        {
                            allFunctionPorts = UniqueCombine(allFunctionPorts, function.Select(e => e.Name), equalitycomparer);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure is wrapped with the block name so the failing function can
                        // be found; the original exception is kept as the inner one.
                        throw new Exception("Internal failure in function " + ib.Name, ex);
                    }
                }
            }
            // UniqueCombine can emit an element twice when the inputs disagree on order. First A,B
            // and second B,A give B,A,B, which Distinct reduces to B,A. The nested UniqueCombine
            // calls are lazy and are all evaluated here.
            return torneTec.HostCoreServer.Collections.Tuple.Create(new List<string>(allSignalPorts.Distinct(equalitycomparer)), new List<string>(allFunctionPorts.Distinct(equalitycomparer)), typeNames);
        }


        /// <summary>
        /// Translate the given item to its string, works as a short cut.
        /// </summary>
        /// <param name="item">The item to use for the translation.</param>
        /// <param name="translatableProperty">The property to specify how the translation should work.</param>
        /// <returns>The translated string.</returns>
        private string Translate(object item, TranslatableProperty translatableProperty)
        {
            // A null translation reads as an empty string; a result that is not a string makes the
            // cast throw.
            return (string)translationContext.Translate(item, translatableProperty) ?? string.Empty;
        }


        private string TranslateName(object obj)
        {
            return Translate(obj, TranslatableProperty.Name);
        }


        /// <summary>
        /// Handles changes of the trees.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void TreesChanged(object sender, TreesChangedEventArgs e)
        {
            // Any tree change triggers a full rebuild through Update.
            Update();
        }


        /// <summary>
        /// Merges the given sequences into one, keeping the order of both.
        /// Elements of the second sequence are inserted before their next common element of the first.
        /// </summary>
        /// <example>
        /// If first is: 1,2,3,4,5,6 and second is: 1,3,5,7,9
        /// the result is: 1,2,3,4,5,6,7,9
        /// </example>
        /// <typeparam name="T">The container type, e.g.: integer</typeparam>
        /// <param name="first">The first container.</param>
        /// <param name="second">The second container.</param>
        /// <param name="comparer">The container comparer.</param>
        /// <returns>An enumerable colleciton.</returns>
        private static IEnumerable<T> UniqueCombine<T>(IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer)
        {
            if (first == null)
            {
                throw new ArgumentNullException("first", "first is null.");
            }

            if (second == null)
            {
                throw new ArgumentNullException("second", "second is null.");
            }

            if (comparer == null)
            {
                comparer = EqualityComparer<T>.Default;
            }

            // The merge is lazy: nothing runs until the result is enumerated, so the null checks
            // above also fire only on the first MoveNext, not at the call. When an element of
            // first is not found in the rest of second, the scanned elements are cached and become
            // the new second, so they are still offered against later elements of first. For
            // example, first A,C and second B,C give A,B,C.
            using (IEnumerator<T> e1 = first.GetEnumerator())
            {
                IEnumerator<T> e2 = second.GetEnumerator();
                try
                {
                    bool hasSecond = e2.MoveNext();
                    while (e1.MoveNext())
                    {
                        if (hasSecond)
                        {
                            if (comparer.Equals(e2.Current, e1.Current))
                            {
                                hasSecond = e2.MoveNext();
                            }
                            else
                            {
                                // cache the elements of the second container until the current element of the first is found
                                var cache = new SingleLinkedList<T>();
                                while (hasSecond && !comparer.Equals(e2.Current, e1.Current))
                                {
                                    cache.Add(e2.Current);
                                    hasSecond = e2.MoveNext();
                                }

                                // Found: the skipped elements of second are emitted before the
                                // common element, which the yield below then emits once.
                                if (hasSecond)
                                {
                                    foreach (T ec2 in cache)
                                    {
                                        yield return ec2;
                                    }
                                    hasSecond = e2.MoveNext();
                                }
                                else
                                {
                                    // not found, the cached elements follow later
                                    e2.Dispose();
                                    // Not found: the old enumerator is exhausted, and its cached
                                    // elements replace it so each can still meet a later element
                                    // of first.
                                    e2 = cache.GetEnumerator();
                                    hasSecond = e2.MoveNext();
                                }
                            }
                        }
                        yield return e1.Current;
                    }

                    // Whatever is left of second, cached or not, follows after first.
                    while (hasSecond)
                    {
                        yield return e2.Current;
                        hasSecond = e2.MoveNext();
                    }
                }
                finally
                {
                    // By now e2 may be a cache enumerator rather than the one taken from second;
                    // either way the current one is disposed here.
                    if (e2 != null)
                    {
                        e2.Dispose();
                    }
                }
            }
        }


        private static IEnumerable<string> Merge(IEnumerable<string> a, IEnumerable<string> b)
        {
            var orderA = new LinkedList<string>(a);
            var orderB = new LinkedList<string>(b);
            var result = new LinkedList<string>();

            LinkedListNode<string> nA = orderA.First;
            LinkedListNode<string> nB = orderB.First;

            while (nA != null)
            {
                if (nB != null)
                {
                    if (nB.Value == nA.Value)
                    {
                        nB = nB.Next;
                    }
                    else
                    {
                        // search nA.Value in nB
                        LinkedListNode<string> search = nB;
                        while (search != null && search.Value != nA.Value)
                        {
                            search = search.Next;
                        }

                        // stop at first found occurence
                        if (search != null)
                        {
                            while (nB != search)
                            {
                                result.AddLast(nB.Value);
                                nB = nB.Next;
                            }

                            nB = nB.Next;
                        }
                    }
                }

                result.AddLast(nA.Value);
                nA = nA.Next;
            }

            while (nB != null)
            {
                result.AddLast(nB.Value);
                nB = nB.Next;
            }

            return result;
        }


        /// <summary>
        /// Fills DevicePorts into the tree and registers it to its management.
        /// </summary>
        private void UpdateDeviceTopology(IEntityBase signalChainId)
        {
            ISystemConfigurationComponent dp = systemConfiguration.GetComponent(ComponentType.DevicePorts);
            IBlockCollection dblocks = systemConfiguration.GetBlockCollection(dp);
            var devicePorts = new List<IEntityBase>();
            // The list is stored under the root before it is filled. The property holds the same
            // list, so it sees every port added afterwards.
            this.devicePorts[signalChainId] = devicePorts;

            foreach (IBlock block in dblocks)
            {
                GetDevicePorts(devicePorts, block, signalChainId);
            }
        }


        /// <summary>
        /// Updates all necessary informataion of the dsa layer.
        /// </summary>
        /// <returns>The IEntityBase id.</returns>
        private IEntityBase Update()
        {
            // Every call rebuilds the whole tree from the system configuration: the tree is
            // emptied and a new root entity is made, with null as its parent.
            tree.Clear();

            IEntityBase result = management.CreateEntity();
            management.RegisterEntity(result, this);
            tree.AddEntity(null, result);

            // The four parts are added as children of the root in this order: functions, device
            // ports, model ports, then used hardware channels.
            UpdateFunctionLib(result);
            UpdateDeviceTopology(result);
            UpdateModelTopology(result);
            UpdateHardwareTopology(result);
            return result;
        }


        /// <summary>
        /// Fills signal property with signals from the function library and registers it to its management.
        /// </summary>
        private void UpdateFunctionLib(IEntityBase signalChainId)
        {
            ISystemConfigurationComponent fg = systemConfiguration.GetComponent(ComponentType.FunctionGroups);
            IBlockCollection dblocks = systemConfiguration.GetBlockCollection(fg);
            torneTec.HostCoreServer.Collections.Tuple<List<string>, List<string>, Dictionary<string, List<NodeElement>>> sortOrder = PrepareSignalAndFunctionPorts(dblocks);

            var functions = new List<IEntityBase>();
            // Stored before filling; the property holds this same list.
            this.functions[signalChainId] = functions;

            foreach (List<NodeElement> typeList in sortOrder.Value3.Values)
            {
                // Collects the parameter names of all blocks of one type, in first-seen order.
                // Each block of the type then gets a value for every name, empty where it has
                // none, so all rows of a type have the same columns.
                IEnumerable<string> distinctFunctionParameters = typeList.SelectMany(node => node.GetItem<NodeElement>(2)).Select(node => node.Name).Distinct().ToList();

                foreach (NodeElement type in typeList)
                {
                    NodeElement parameters = type.GetItem<NodeElement>(2);
                    IEnumerable<string> parameterNames = parameters.Select(item => item.Name);

                    IEnumerable<Element> functionParameters = distinctFunctionParameters.Select(name => !parameterNames.Contains(name) ? new ValueElement<string>(name, "") : parameters[name]);

                    // The rebuilt node keeps the positions of the input: signal ports, function
                    // ports, parameters, then the unchanged type item.
                    var block = new NodeElement(type.Name, new Element[]
                                                    {
                                                        new NodeElement("SignalPorts", CreateSignalPorts(type, sortOrder.Value1), false),
                                                        new NodeElement("FunctionPorts", CreateFunctionPorts(type, sortOrder.Value2), false),
                                                        new NodeElement("FunctionParameters", functionParameters, false),
                                                        type[3],
                                                    });

                    IEntityBase id = CreateIdAndSetData(block);
                    tree.AddEntity(signalChainId, id);
                    functions.Add(id);
                }
            }
        }


        /// <summary>
        /// Fills hardware channels into the tree and registers it to its management.
        /// </summary>
        private void UpdateHardwareTopology(IEntityBase signalChainId)
        {
            IHwResourceManagement resMan = systemConfiguration.HwResourceManagement;
            var hardware = (IHwConfigurationComponent)systemConfiguration.GetComponent(ComponentType.Hardware);
            var channels = new List<IEntityBase>();
            // Stored before filling; the property holds this same list.
            this.hardware[signalChainId] = channels;

            IHwRequirements req = resMan.Requirements;

            foreach (IChannel ch in hardware.AllChannels)
            {
                // for all channels which are in use
                if (ch.IsUsed)
                {
                    IEntityBase channelId = GetChannel(resMan, req, ch);
                    channels.Add(channelId);
                    tree.AddEntity(signalChainId, channelId);
                }
            }
        }


        /// <summary>
        /// Fills ModelPort Informations into the tree and registers it to its management.
        /// </summary>
        private void UpdateModelTopology(IEntityBase signalChainId)
        {
            ISystemConfigurationComponent ma = systemConfiguration.GetComponent(ComponentType.ModelApplications);
            IBlockCollection mblocks = systemConfiguration.GetBlockCollection(ma);
            var modelPorts = new List<IEntityBase>();
            // Stored before filling; the property holds this same list.
            this.modelPorts[signalChainId] = modelPorts;

            foreach (IBlock block in mblocks)
            {
                foreach (IPort port in block.OuterPorts)
                {
                    // Only outer ports that are part of the configuration and are model data ports
                    // are published.
                    if (systemConfiguration.IsPartOfConfiguration(port) && port is IModelDataPort modelDataPort)
                    {
                        ModelPort modelPort = FillModelPortDataContract(block, port, modelDataPort);
                        var modelPortEntity = CreateIdAndSetData(modelPort);
                        modelPorts.Add(modelPortEntity);
                        tree.AddEntity(signalChainId, modelPortEntity);
                    }
                }
            }
        }
    }
}
