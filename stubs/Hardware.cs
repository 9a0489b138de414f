// Stand-in for the host server: the HIL hardware (channels in racks, units, boards) and its resource management.
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Frame
{
    public interface IModuleId
    {
        ModulePosition ModulePosition { get; }
    }

    public class ModulePosition
    {
        public ModulePosition(int dsNumber, int slot)
        {
            DSNumber = dsNumber;
            Slot = slot;
        }

        /// <summary>
        /// The board's type number, e.g. 2502 or 0x0a70.
        /// </summary>
        public int DSNumber { get; }

        public int Slot { get; }
    }
}

namespace torneTec.HostCoreServer.SystemConfiguration.HwResourceManagement
{
    public interface IPin
    {
        string Name { get; }
    }

    public interface IChannel
    {
        IEnumerable<IPin> Pins { get; }
        bool IsUsed { get; }
    }

    public interface IChannelRequest
    {
        string Id { get; }
    }

    public interface IHwRequirements
    {
        IBlock GetOwningBlock(IChannelRequest request);
    }

    public interface IHwResourceManagement
    {
        IChannelRequest GetMappedRequest(ITreeItem channel);
        IHwRequirements Requirements { get; }
    }

    /// <summary>
    /// The role of a channel for a function: the signal it carries and the wiring label of each pin.
    /// </summary>
    public class ChannelRole
    {
        public ChannelRole(string signalName, IDictionary<string, string> pinRoles)
        {
            SignalName = signalName;
            PinRoles = pinRoles;
        }

        public string SignalName { get; }

        public IDictionary<string, string> PinRoles { get; }
    }

    public class Pin : IPin
    {
        public Pin(string name)
        {
            Name = name;
        }

        /// <summary>
        /// "Connector,Pin".
        /// </summary>
        public string Name { get; }
    }

    public class HardwareChannel : TreeItem, IChannel, IModuleId
    {
        public HardwareChannel(string name, ModulePosition modulePosition, params string[] pins)
            : base(name)
        {
            ModulePosition = modulePosition;
            Pins = pins.Select(pin => new Pin(pin)).ToList();
        }

        public IEnumerable<IPin> Pins { get; }

        public ModulePosition ModulePosition { get; }

        public bool IsUsed { get; internal set; }
    }

    public class ChannelRequest : IChannelRequest
    {
        public ChannelRequest(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public override string ToString()
        {
            return Id;
        }
    }

    /// <summary>
    /// Maps channels to the channel requests of function blocks.
    /// </summary>
    public class HwResourceManager : IHwResourceManagement, IHwRequirements
    {
        private readonly Dictionary<ITreeItem, IChannelRequest> mappedRequests = new Dictionary<ITreeItem, IChannelRequest>();
        private readonly Dictionary<IChannelRequest, IBlock> owningBlocks = new Dictionary<IChannelRequest, IBlock>();

        public IHwRequirements Requirements
        {
            get { return this; }
        }

        /// <summary>
        /// Maps the channel, which is then used, to the request of the owning block.
        /// </summary>
        public void Map(HardwareChannel channel, IChannelRequest request, IBlock owningBlock)
        {
            mappedRequests[channel] = request;
            owningBlocks[request] = owningBlock;
            channel.IsUsed = true;
        }

        public IChannelRequest GetMappedRequest(ITreeItem channel)
        {
            IChannelRequest request;
            return mappedRequests.TryGetValue(channel, out request) ? request : null;
        }

        public IBlock GetOwningBlock(IChannelRequest request)
        {
            return owningBlocks[request];
        }
    }
}
