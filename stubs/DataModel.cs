// Stand-in for the host server: the HostCoreServer's data model (consistent elements and their working copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.DataModel;

namespace torneTec.HostCoreServer
{
    public enum ConfigurationStatus
    {
        Open,
        Running,
        Loaded,
        isEdit,
        isDisposed,
        isWriteDone,
        isCancel
    }

    /// <summary>
    /// A layout file and the tree in it that shows an element.
    /// </summary>
    public struct LayoutStruct
    {
        public LayoutStruct(string fileName, string treeName)
        {
            FileName = fileName;
            TreeName = treeName;
        }

        public string FileName { get; }

        public string TreeName { get; }
    }

    /// <summary>
    /// Root of a layout driven part of the configuration (function block, tree item).
    /// </summary>
    public interface IAdapterPlugin
    {
        IEnumerable<LayoutStruct> Layouts { get; }
        IDictionary<string, IConsistentElement> Contexts { get; }
        string PreSelectionId { get; }
        bool TryGetPreSelectionId(object element, out string preSelectionId);
        void OnConfigurationStatusChanged(ConfigurationStatus status);
        event EventHandler RefreshDisplay;
    }

    public interface IConsistentElement
    {
        string Name { get; }
        IConsistentNode Parent { get; }
        IWorkingElement CreateWorking();
        bool TryGetElement(string path, out IConsistentElement element);
    }

    public interface IConsistentNode : IConsistentElement, IEnumerable<IConsistentElement>
    {
        IConsistentValue GetValue(string path);
        bool TryGetValue(string path, out IConsistentValue value);
        IConsistentNode GetNode(string path);
    }

    public interface IConsistentValue : IConsistentElement
    {
        object Value { get; }
    }

    public interface IRange
    {
        bool Contains(object value);
    }

    public class MinMaxDoubleRange : IRange
    {
        public MinMaxDoubleRange(double minValue, double maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public double MinValue { get; }

        public double MaxValue { get; }

        public bool Contains(object value)
        {
            double number = Convert.ToDouble(value);
            return number >= MinValue && number <= MaxValue;
        }
    }

    public class MinMaxRange<T> : IRange where T : IComparable<T>
    {
        public MinMaxRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public bool Contains(object value)
        {
            return ((T)value).CompareTo(MinValue) >= 0 && ((T)value).CompareTo(MaxValue) <= 0;
        }
    }

    public interface IWorkingElement
    {
        string Name { get; }
        bool Enabled { get; }
        IWorkingNode Parent { get; }
        IWorkingNode Root { get; }
        IEnumerable<CheckResult> LastCheckResult { get; }
        string GetPath(IWorkingNode root);
        CheckResultCode Check();
        void SimpleCommit();
        void MetaCommit();
    }

    public interface IWorkingNode : IWorkingElement, IEnumerable<IWorkingElement>
    {
        IEnumerable<string> Names { get; }
        int Count { get; }
        bool TryGetElement(string path, out IWorkingElement element);
        bool TryGetNode(string path, out IWorkingNode node);
        bool TryGetValue(string path, out IWorkingValue value);
    }

    public interface IWorkingSortedNode : IWorkingNode
    {
        int IndexOf(IWorkingElement element);
    }

    public interface IWorkingValue : IWorkingElement
    {
        object Value { get; set; }
        IRange Range { get; }
        string Unit { get; }
        bool ReadOnly { get; }
    }

    /// <summary>
    /// Committed element of the data model, found by backslash paths (A\B\C) below its node.
    /// </summary>
    public abstract class ConsistentElement : IConsistentElement
    {
        protected ConsistentElement(string name)
        {
            Name = name;
            Enabled = true;
        }

        public string Name { get; }

        public IConsistentNode Parent { get; internal set; }

        public bool Enabled { get; set; }

        public IWorkingElement CreateWorking()
        {
            return CreateWorking(null);
        }

        internal abstract WorkingElement CreateWorking(WorkingNode parent);

        internal virtual ConsistentElement GetChild(string name)
        {
            return null;
        }

        public bool TryGetElement(string path, out IConsistentElement element)
        {
            ConsistentElement current = this;
            foreach (string name in path.Split('\\'))
            {
                current = current.GetChild(name);
                if (current == null)
                    break;
            }
            element = current;
            return current != null;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ConsistentValue : ConsistentElement, IConsistentValue
    {
        public ConsistentValue(string name)
            : base(name)
        {
        }

        public ConsistentValue(string name, object value)
            : base(name)
        {
            Value = value;
        }

        public object Value { get; set; }

        public string Unit { get; set; }

        public IRange Range { get; set; }

        public bool ReadOnly { get; set; }

        internal override WorkingElement CreateWorking(WorkingNode parent)
        {
            return new WorkingValue(this, parent);
        }
    }

    public class ConsistentNode : ConsistentElement, IConsistentNode
    {
        private readonly List<ConsistentElement> elements = new List<ConsistentElement>();

        public ConsistentNode(string name)
            : base(name)
        {
        }

        public ConsistentNode(string name, IEnumerable<IConsistentElement> elements)
            : base(name)
        {
            foreach (IConsistentElement element in elements)
                Add((ConsistentElement)element);
        }

        /// <summary>
        /// Appends an element below this node and returns it.
        /// </summary>
        public T Add<T>(T element) where T : ConsistentElement
        {
            element.Parent = this;
            elements.Add(element);
            return element;
        }

        public bool Contains(string path)
        {
            IConsistentElement element;
            return TryGetElement(path, out element);
        }

        public IConsistentValue GetValue(string path)
        {
            IConsistentValue value;
            if (!TryGetValue(path, out value))
                throw new KeyNotFoundException("No data model value at " + path);
            return value;
        }

        public bool TryGetValue(string path, out IConsistentValue value)
        {
            IConsistentElement element;
            value = TryGetElement(path, out element) ? element as IConsistentValue : null;
            return value != null;
        }

        public IConsistentNode GetNode(string path)
        {
            IConsistentElement element;
            IConsistentNode node = TryGetElement(path, out element) ? element as IConsistentNode : null;
            if (node == null)
                throw new KeyNotFoundException("No data model node at " + path);
            return node;
        }

        internal override ConsistentElement GetChild(string name)
        {
            return elements.FirstOrDefault(element => element.Name == name);
        }

        internal override WorkingElement CreateWorking(WorkingNode parent)
        {
            return new WorkingNode(this, parent);
        }

        public IEnumerator<IConsistentElement> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace torneTec.HostCoreServer.DataModel
{
    public enum CheckResultCode
    {
        rsOk,
        rsError
    }

    public class CheckResult
    {
        public CheckResult(IWorkingElement element, string message)
        {
            Element = element;
            Message = message;
        }

        public IWorkingElement Element { get; }

        public string Message { get; }
    }

    /// <summary>
    /// Proxy of a "manageable" context, whose working copies the host keeps in step.
    /// </summary>
    public interface IProxyManager
    {
        IWorkingElement CreateWorking();
        void SetWorkingManager(object manager, Guid guid);
        void UpdateConsistent();
        event EventHandler WorkingUpdated;
    }

    public abstract class ProxyManagerBase
    {
        /// <summary>
        /// Gets the proxy that manages the element; the stand-in host proxies no context, so there is none.
        /// </summary>
        public static IProxyManager GetProxy(object element)
        {
            return null;
        }
    }

    /// <summary>
    /// Editable copy of a consistent element: changes reach the consistent element on commit.
    /// </summary>
    public abstract class WorkingElement : IWorkingElement
    {
        private readonly ConsistentElement consistent;
        private readonly WorkingNode parent;
        private readonly Guid guid = Guid.NewGuid();

        internal WorkingElement(ConsistentElement consistent, WorkingNode parent)
        {
            this.consistent = consistent;
            this.parent = parent;
        }

        public string Name
        {
            get { return consistent.Name; }
        }

        public bool Enabled
        {
            get { return consistent.Enabled; }
        }

        public IWorkingNode Parent
        {
            get { return parent; }
        }

        public IWorkingNode Root
        {
            get
            {
                IWorkingElement element = this;
                while (element.Parent != null)
                    element = element.Parent;
                return element as IWorkingNode;
            }
        }

        /// <summary>
        /// The consistent element this copy was made from.
        /// </summary>
        public object Manager
        {
            get { return consistent; }
        }

        public Guid Guid
        {
            get { return guid; }
        }

        public IEnumerable<CheckResult> LastCheckResult { get; protected set; }

        /// <summary>
        /// Gets the backslash path from the root (exclusive) to this element.
        /// </summary>
        public string GetPath(IWorkingNode root)
        {
            if (this == root || parent == null)
                return string.Empty;
            string parentPath = parent.GetPath(root);
            return parentPath.Length == 0 ? Name : parentPath + "\\" + Name;
        }

        public abstract CheckResultCode Check();

        public abstract void SimpleCommit();

        /// <summary>
        /// Commits the meta data; a working copy has none of its own to commit.
        /// </summary>
        public void MetaCommit()
        {
        }

        internal virtual WorkingElement GetChild(string name)
        {
            return null;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class WorkingValue : WorkingElement, IWorkingValue
    {
        private readonly ConsistentValue consistent;

        internal WorkingValue(ConsistentValue consistent, WorkingNode parent)
            : base(consistent, parent)
        {
            this.consistent = consistent;
            Value = consistent.Value;
        }

        public object Value { get; set; }

        public IRange Range
        {
            get { return consistent.Range; }
        }

        public string Unit
        {
            get { return consistent.Unit; }
        }

        public bool ReadOnly
        {
            get { return consistent.ReadOnly; }
        }

        /// <summary>
        /// Refuses a value outside the value's range.
        /// </summary>
        public override CheckResultCode Check()
        {
            LastCheckResult = null;
            if (Range == null || Range.Contains(Value))
                return CheckResultCode.rsOk;
            LastCheckResult = new[] { new CheckResult(this, Name + ": " + Value + " is out of range") };
            return CheckResultCode.rsError;
        }

        public override void SimpleCommit()
        {
            consistent.Value = Value;
        }
    }

    public class WorkingNode : WorkingElement, IWorkingSortedNode
    {
        private readonly List<WorkingElement> elements;

        internal WorkingNode(ConsistentNode consistent, WorkingNode parent)
            : base(consistent, parent)
        {
            elements = consistent.Select(element => ((ConsistentElement)element).CreateWorking(this)).ToList();
        }

        public IEnumerable<string> Names
        {
            get { return elements.Select(element => element.Name); }
        }

        public int Count
        {
            get { return elements.Count; }
        }

        public int IndexOf(IWorkingElement element)
        {
            return elements.IndexOf((WorkingElement)element);
        }

        public bool TryGetElement(string path, out IWorkingElement element)
        {
            WorkingElement current = this;
            foreach (string name in path.Split('\\'))
            {
                current = current.GetChild(name);
                if (current == null)
                    break;
            }
            element = current;
            return current != null;
        }

        public bool TryGetNode(string path, out IWorkingNode node)
        {
            IWorkingElement element;
            node = TryGetElement(path, out element) ? element as IWorkingNode : null;
            return node != null;
        }

        public bool TryGetValue(string path, out IWorkingValue value)
        {
            IWorkingElement element;
            value = TryGetElement(path, out element) ? element as IWorkingValue : null;
            return value != null;
        }

        internal override WorkingElement GetChild(string name)
        {
            return elements.FirstOrDefault(element => element.Name == name);
        }

        public override CheckResultCode Check()
        {
            List<CheckResult> results = new List<CheckResult>();
            foreach (WorkingElement element in elements)
            {
                if (element.Check() == CheckResultCode.rsError)
                    results.AddRange(element.LastCheckResult);
            }
            LastCheckResult = results;
            return results.Count == 0 ? CheckResultCode.rsOk : CheckResultCode.rsError;
        }

        public override void SimpleCommit()
        {
            foreach (WorkingElement element in elements)
                element.SimpleCommit();
        }

        public IEnumerator<IWorkingElement> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
