// Stand-in for the host server: the data contracts of the data access service that the SignalChain adapter fills.
using System;

namespace torneTec.HostCoreServer.DataAccess.DeviceTopology
{
    public enum DeviceType
    {
        Sensor,
        Actuator
    }

    [Flags]
    public enum FailureClass
    {
        None = 0,
        OpenCircuit = 1,
        ShortToGND = 2,
        ShortToVBAT = 4,
        ShortToSensor = 8,
        ShortToActuator = 16,
        ShortToBus = 32
    }

    public enum PortDisplayType
    {
        Unknown,
        DigitalInput,
        DigitalOutput,
        AnalogInput,
        AnalogOutput
    }

    public enum PortFunctionality
    {
        Other,
        Power,
        PowerGND,
        Signal
    }

    public class DevicePort
    {
        public string DeviceName { get; set; }
        public string DeviceDescription { get; set; }
        public DeviceType DeviceType { get; set; }
        public string ElectricalDefinition { get; set; }
        public string PortName { get; set; }
        public string PortGroup { get; set; }
        public string PortDescription { get; set; }
        public string LoadDescription { get; set; }
        public string[] Pins { get; set; }
        public string[] PortReferences { get; set; }
        public PortDisplayType SignalType { get; set; }
        public PortFunctionality PhysicalAttribute { get; set; }
        public bool FailureClassDefinition { get; set; }
        public bool Isolation { get; set; }
        public FailureClass AllowedFailureClasses { get; set; }
        public string[] SignalPorts { get; set; }
    }

    public class UserElement
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }
}

namespace torneTec.HostCoreServer.DataAccess.HardwareTopology.HIL
{
    public class Channel
    {
        public string ConnectorPins { get; set; }
        public string InternalLoad { get; set; }
        public string Slot { get; set; }
        public string ChannelNumber { get; set; }
        public string ChannelType { get; set; }
        public string BoardType { get; set; }
        public string Unit { get; set; }
        public string Rack { get; set; }
        public string SignalPort { get; set; }
        public string ConfiguredLoad { get; set; }
        public string FunctionType { get; set; }
        public string FunctionBlock { get; set; }
        public string FunctionRequirement { get; set; }
    }
}

namespace torneTec.HostCoreServer.DataAccess.ModelTopology
{
    public enum ModelBlockType
    {
        Unknown,
        DataInport,
        DataOutport,
        EventPort
    }

    public class ModelPort
    {
        public string Subsystem { get; set; }
        public string ModelPortBlock { get; set; }
        public string PortName { get; set; }
        public string PortDescription { get; set; }
        public ModelBlockType ModelBlockType { get; set; }
        public int DataWidth { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public string Unit { get; set; }
        public string ScaleType { get; set; }
        public double ScaleValue { get; set; }
        public double ScaleOffset { get; set; }
        public string[] Functions { get; set; }
    }
}
