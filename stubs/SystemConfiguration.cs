// Stand-in for the host server: the HostCoreServer's system configuration (blocks, ports, links, tree items).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.DataAccessService;
using torneTec.HostCoreServer.SystemConfiguration.HwResourceManagement;

namespace torneTec.HostCoreServer.SystemConfiguration
{
    public enum BlockState
    {
        Available,
        NotAvailableInFile
    }

    public enum ComponentType
    {
        FunctionGroups,
        DevicePorts,
        ModelApplications,
        Hardware
    }

    /// <summary>
    /// Marks the blocks and ports of the signal chain.
    /// </summary>
    public interface ISignalChainElement
    {
    }

    public interface IBlock : ISignalChainElement
    {
        string Name { get; }
        BlockState BlockState { get; }
        IEnumerable<IBlock> SubBlocks { get; }
        IEnumerable<IPort> InnerPorts { get; }
        IEnumerable<IPort> OuterPorts { get; }
    }

    public interface ISubBlock : IBlock
    {
        ISubBlock ParentBlock { get; }
        IConsistentNode ConfigData { get; }
    }

    public interface IPort : ISignalChainElement
    {
        IConsistentNode Properties { get; }
        IBlock MainBlock { get; }
        IEnumerable Links { get; }
    }

    public interface ILink
    {
        IPort InnerPort { get; }
        IPort OuterPort { get; }
    }

    public interface IBlockCollection : IEnumerable<IBlock>
    {
    }

    public interface ISystemConfigurationComponent
    {
    }

    public interface IHwConfigurationComponent : ISystemConfigurationComponent
    {
        IEnumerable<IChannel> AllChannels { get; }
    }

    public interface ISystemConfiguration
    {
        bool IsPartOfConfiguration(object element);
        ISystemConfigurationComponent GetComponent(ComponentType componentType);
        IBlockCollection GetBlockCollection(ISystemConfigurationComponent component);
        IHwResourceManagement HwResourceManagement { get; }
        event EventHandler<TreesChangedEventArgs> TreesChanged;
    }

    public interface ITreeItem
    {
        string Name { get; }
        ITreeItem Parent { get; }
        IEnumerable<ITreeItem> SubTreeItems { get; }
        IConsistentNode Properties { get; }
    }

    /// <summary>
    /// The configuration: its four components, and the hardware resource management.
    /// </summary>
    public class Configuration : ISystemConfiguration
    {
        private readonly Dictionary<ComponentType, ConfigurationComponent> components =
            Enum.GetValues<ComponentType>().ToDictionary(type => type, type => new ConfigurationComponent());

        public Configuration(IHwResourceManagement hwResourceManagement)
        {
            HwResourceManagement = hwResourceManagement;
        }

        public IHwResourceManagement HwResourceManagement { get; }

        public event EventHandler<TreesChangedEventArgs> TreesChanged;

        public ConfigurationComponent this[ComponentType componentType]
        {
            get { return components[componentType]; }
        }

        public ISystemConfigurationComponent GetComponent(ComponentType componentType)
        {
            return components[componentType];
        }

        public IBlockCollection GetBlockCollection(ISystemConfigurationComponent component)
        {
            return ((ConfigurationComponent)component).Blocks;
        }

        /// <summary>
        /// Tells whether the element is a block of a component, one of its sub blocks or a port of these.
        /// </summary>
        public bool IsPartOfConfiguration(object element)
        {
            return components.Values.SelectMany(component => component.Blocks).Any(block => Holds(block, element));
        }

        private static bool Holds(IBlock block, object element)
        {
            return block == element || block.InnerPorts.Concat(block.OuterPorts).Contains(element) ||
                block.SubBlocks.Any(subBlock => Holds(subBlock, element));
        }

        /// <summary>
        /// Tells the listeners that the configuration's trees changed.
        /// </summary>
        public void OnTreesChanged()
        {
            TreesChanged?.Invoke(this, new TreesChangedEventArgs());
        }
    }

    public class ConfigurationComponent : IHwConfigurationComponent
    {
        public BlockCollection Blocks { get; } = new BlockCollection();

        /// <summary>
        /// The hardware's tree (racks, units, boards, channel groups, channels).
        /// </summary>
        public IList<ITreeItem> TreeItems { get; } = new List<ITreeItem>();

        public IEnumerable<IChannel> AllChannels
        {
            get { return TreeItems.SelectMany(Descendants).OfType<IChannel>(); }
        }

        private static IEnumerable<ITreeItem> Descendants(ITreeItem treeItem)
        {
            return treeItem.SubTreeItems.SelectMany(Descendants).Prepend(treeItem);
        }
    }

    public class BlockCollection : List<IBlock>, IBlockCollection
    {
    }

    /// <summary>
    /// A block with its own data (ConfigData), its layouts and data model contexts, sub blocks and ports.
    /// </summary>
    public class Block : ISubBlock, IAdapterPlugin
    {
        private readonly List<IBlock> subBlocks = new List<IBlock>();
        private readonly List<IPort> innerPorts = new List<IPort>();
        private readonly List<IPort> outerPorts = new List<IPort>();

        public Block(string name, params LayoutStruct[] layouts)
        {
            Name = name;
            Layouts = layouts;
            ConfigData = new ConsistentNode(name);
        }

        public string Name { get; }

        public BlockState BlockState { get; set; }

        public ISubBlock ParentBlock { get; private set; }

        public ConsistentNode ConfigData { get; }

        IConsistentNode ISubBlock.ConfigData
        {
            get { return ConfigData; }
        }

        public IEnumerable<IBlock> SubBlocks
        {
            get { return subBlocks; }
        }

        public IEnumerable<IPort> InnerPorts
        {
            get { return innerPorts; }
        }

        public IEnumerable<IPort> OuterPorts
        {
            get { return outerPorts; }
        }

        public IEnumerable<LayoutStruct> Layouts { get; }

        public IDictionary<string, IConsistentElement> Contexts { get; } = new Dictionary<string, IConsistentElement>();

        /// <summary>
        /// The configuration states the block was told of, in order.
        /// </summary>
        public IList<ConfigurationStatus> StatusChanges { get; } = new List<ConfigurationStatus>();

        public string PreSelectionId
        {
            get { return Name; }
        }

        public event EventHandler RefreshDisplay;

        public T AddSubBlock<T>(T block) where T : Block
        {
            block.ParentBlock = this;
            subBlocks.Add(block);
            return block;
        }

        public T AddInnerPort<T>(T port) where T : Port
        {
            port.MainBlock = this;
            innerPorts.Add(port);
            return port;
        }

        public T AddOuterPort<T>(T port) where T : Port
        {
            port.MainBlock = this;
            outerPorts.Add(port);
            return port;
        }

        /// <summary>
        /// A port or sub block is found by its name.
        /// </summary>
        public bool TryGetPreSelectionId(object element, out string preSelectionId)
        {
            preSelectionId = element is Port || (element is Block && element != this) ? element.ToString() : null;
            return preSelectionId != null;
        }

        public void OnConfigurationStatusChanged(ConfigurationStatus status)
        {
            StatusChanges.Add(status);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Port : IPort
    {
        private readonly List<ILink> links = new List<ILink>();

        public Port(string name)
        {
            Name = name;
            Properties = new ConsistentNode(name);
        }

        public string Name { get; }

        /// <summary>
        /// The port's own data.
        /// </summary>
        public ConsistentNode Properties { get; }

        IConsistentNode IPort.Properties
        {
            get { return Properties; }
        }

        public IBlock MainBlock { get; internal set; }

        public IEnumerable Links
        {
            get { return links; }
        }

        internal void AddLink(ILink link)
        {
            links.Add(link);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Connects two ports: the link is in the links of both.
    /// </summary>
    public class Link : ILink
    {
        public Link(Port innerPort, Port outerPort)
        {
            InnerPort = innerPort;
            OuterPort = outerPort;
            innerPort.AddLink(this);
            outerPort.AddLink(this);
        }

        public IPort InnerPort { get; }

        public IPort OuterPort { get; }
    }

    public class TreeItem : ITreeItem
    {
        private readonly List<ITreeItem> subTreeItems = new List<ITreeItem>();

        public TreeItem(string name)
        {
            Name = name;
            Properties = new ConsistentNode(name);
        }

        public string Name { get; }

        public ITreeItem Parent { get; private set; }

        public IEnumerable<ITreeItem> SubTreeItems
        {
            get { return subTreeItems; }
        }

        public ConsistentNode Properties { get; }

        IConsistentNode ITreeItem.Properties
        {
            get { return Properties; }
        }

        public T Add<T>(T treeItem) where T : TreeItem
        {
            treeItem.Parent = this;
            subTreeItems.Add(treeItem);
            return treeItem;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A tree item shown by a layout of its own, with the data model contexts it is shown from.
    /// </summary>
    public class PluginTreeItem : TreeItem, IAdapterPlugin
    {
        public PluginTreeItem(string name, params LayoutStruct[] layouts)
            : base(name)
        {
            Layouts = layouts;
        }

        public IEnumerable<LayoutStruct> Layouts { get; }

        public IDictionary<string, IConsistentElement> Contexts { get; } = new Dictionary<string, IConsistentElement>();

        public IList<ConfigurationStatus> StatusChanges { get; } = new List<ConfigurationStatus>();

        public string PreSelectionId
        {
            get { return Name; }
        }

        public event EventHandler RefreshDisplay;

        /// <summary>
        /// A tree item below is found by its name.
        /// </summary>
        public bool TryGetPreSelectionId(object element, out string preSelectionId)
        {
            preSelectionId = element is TreeItem && element != this ? element.ToString() : null;
            return preSelectionId != null;
        }

        public void OnConfigurationStatusChanged(ConfigurationStatus status)
        {
            StatusChanges.Add(status);
        }
    }
}
