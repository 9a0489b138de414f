// Stand-in for the host server: the IO function library's function blocks and signal ports, the devices' ports
// and the model applications' data ports.
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.IOFunctionLibrary;
using torneTec.HostCoreServer.SystemConfiguration;
using torneTec.HostCoreServer.SystemConfiguration.HwResourceManagement;

namespace torneTec.HostCoreServer.IOFunctionLibrary
{
    public enum SignalPortType
    {
        Potential
    }

    /// <summary>
    /// The electrical potential a signal port stands for: the signals on it and its wiring label.
    /// </summary>
    public class Potential
    {
        public Potential(string wiringLabel, params string[] signalNames)
        {
            WiringLabel = wiringLabel;
            SignalNames = signalNames;
        }

        public IEnumerable<string> SignalNames { get; }

        public string WiringLabel { get; }
    }

    public abstract class BasePort : Port
    {
        protected BasePort(string name)
            : base(name)
        {
        }

        public IConsistentNode ConfigurationParameters
        {
            get { return Properties; }
        }
    }
}

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary
{
    public interface IPluginBasePort
    {
        object FunctionBlock { get; }
    }

    public interface IPluginSignalPort : IPluginBasePort
    {
        object Parent { get; }
        SignalPortType PortType { get; }
        Potential Potential { get; }
    }

    public interface IConcreteRequirements
    {
        ChannelRole GetChannelRole(string requestId);
    }

    public interface IPluginHwRequirements
    {
        IConcreteRequirements ConcreteRequirements { get; }
    }

    public interface IPluginFunctionBlock
    {
        object Parent { get; }
        IPluginHwRequirements HwRequirements { get; }
        IEnumerable<IPluginSignalPort> SignalPorts { get; }
    }

    /// <summary>
    /// The channel roles of a function block's channel requests, by request id.
    /// </summary>
    public class PluginHwRequirements : IPluginHwRequirements, IConcreteRequirements
    {
        public IDictionary<string, ChannelRole> ChannelRoles { get; } = new Dictionary<string, ChannelRole>();

        public IConcreteRequirements ConcreteRequirements
        {
            get { return this; }
        }

        public ChannelRole GetChannelRole(string requestId)
        {
            ChannelRole role;
            return ChannelRoles.TryGetValue(requestId, out role) ? role : null;
        }
    }

    /// <summary>
    /// A signal port of a function block; its data starts with its kind, "Signal".
    /// </summary>
    public class PluginSignalPort : BasePort, IPluginSignalPort
    {
        public PluginSignalPort(string name, Potential potential)
            : base(name)
        {
            Potential = potential;
            Properties.Add(new ConsistentValue("Kind", "Signal"));
        }

        public object FunctionBlock
        {
            get { return MainBlock; }
        }

        public object Parent
        {
            get { return MainBlock; }
        }

        public SignalPortType PortType
        {
            get { return SignalPortType.Potential; }
        }

        public Potential Potential { get; }
    }

    /// <summary>
    /// A function block of the stand-in's one function block type (the layouts and automation file in HostData/).
    /// Its data model context "FunctionBlock" holds Type, SignalPorts, FunctionPorts and Parameters.
    /// </summary>
    public class PluginFunctionBlock : Block, IPluginFunctionBlock
    {
        public const string Context = "FunctionBlock";

        private readonly ConsistentNode signalPorts;

        public PluginFunctionBlock(string name, object parent, string typeName)
            : base(name, new LayoutStruct("FunctionBlock.layout", "FunctionBlock"))
        {
            Parent = parent;
            ConfigData.Add(new ConsistentValue("Type", typeName));
            signalPorts = ConfigData.Add(new ConsistentNode("SignalPorts"));
            FunctionPorts = ConfigData.Add(new ConsistentNode("FunctionPorts"));
            Parameters = ConfigData.Add(new ConsistentNode("Parameters"));
            Contexts.Add(Context, ConfigData);
        }

        /// <summary>
        /// The function the block belongs to.
        /// </summary>
        public object Parent { get; }

        public ConsistentNode FunctionPorts { get; }

        public ConsistentNode Parameters { get; }

        public PluginHwRequirements HwRequirements { get; } = new PluginHwRequirements();

        IPluginHwRequirements IPluginFunctionBlock.HwRequirements
        {
            get { return HwRequirements; }
        }

        public IEnumerable<IPluginSignalPort> SignalPorts
        {
            get { return OuterPorts.OfType<IPluginSignalPort>(); }
        }

        /// <summary>
        /// Adds the port, and its data below SignalPorts.
        /// </summary>
        public PluginSignalPort AddSignalPort(PluginSignalPort port)
        {
            signalPorts.Add(port.Properties);
            return AddOuterPort(port);
        }
    }
}

namespace torneTec.HostCoreServer.DeviceTopology
{
    /// <summary>
    /// A port of a device, whose own data is a data set of the device port values.
    /// </summary>
    public class DevicePort : Port
    {
        public DevicePort(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Fills the data set with the port's own data; says whether the port had any.
        /// </summary>
        public bool FillDataSet(ConsistentNode dataSet)
        {
            return Fill(dataSet, Properties);
        }

        private static bool Fill(ConsistentNode dataSet, IConsistentNode data)
        {
            bool filled = false;
            foreach (IConsistentElement element in data)
            {
                IConsistentElement target;
                if (!dataSet.TryGetElement(element.Name, out target))
                    target = element is IConsistentNode ? dataSet.Add(new ConsistentNode(element.Name)) : dataSet.Add(new ConsistentValue(element.Name));
                if (element is IConsistentNode)
                    filled |= Fill((ConsistentNode)target, (IConsistentNode)element);
                else
                {
                    ((ConsistentValue)target).Value = ((IConsistentValue)element).Value;
                    filled = true;
                }
            }
            return filled;
        }
    }
}

namespace torneTec.HostCoreServer.DeviceTopology.DataLayer
{
    public enum DeviceType
    {
        Sensor,
        Actuator
    }

    public enum DevicePortPhysicalAttribute
    {
        Power,
        PowerGND,
        Signal
    }

    public enum DevicePortSignalType
    {
        DigitalInput,
        DigitalOutput,
        AnalogInput,
        AnalogOutput
    }
}

namespace torneTec.HostCoreServer.ModelSupport
{
    public enum ModelBlockType
    {
        DataInport,
        DataOutport,
        EventPort
    }

    public enum PortState
    {
        Opened,
        Changed,
        Created,
        NotOpened,
        NotAvailable
    }

    public interface ISubsystem
    {
        string SubsystemPath { get; }
    }

    public interface IModelDataPort : IPort
    {
        PortState PortState { get; }
        ISubsystem ParentSubsystem { get; }
        ModelBlockType BlockType { get; }
        int Width { get; }
        double MinValue { get; }
        double MaxValue { get; }
        string Unit { get; }
        string ScaleType { get; }
        double ScaleValue { get; }
        double ScaleOffset { get; }
    }

    public class Subsystem : ISubsystem
    {
        public Subsystem(string subsystemPath)
        {
            SubsystemPath = subsystemPath;
        }

        public string SubsystemPath { get; }
    }

    /// <summary>
    /// A data port of a model application.
    /// </summary>
    public class ModelDataPort : Port, IModelDataPort
    {
        public ModelDataPort(string name, ISubsystem parentSubsystem, ModelBlockType blockType)
            : base(name)
        {
            ParentSubsystem = parentSubsystem;
            BlockType = blockType;
        }

        public PortState PortState { get; set; }
        public ISubsystem ParentSubsystem { get; }
        public ModelBlockType BlockType { get; }
        public int Width { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public string Unit { get; set; }
        public string ScaleType { get; set; }
        public double ScaleValue { get; set; }
        public double ScaleOffset { get; set; }
    }
}
