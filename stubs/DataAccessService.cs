// Stand-in for the host server: the HostCoreServer's data access service, which adapters register with.
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.HostCoreServer.DataAccessService
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AdapterAttribute : Attribute
    {
        public AdapterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public enum SessionMode
    {
    }

    /// <summary>
    /// Handle of an entity of the data access service.
    /// </summary>
    public interface IEntityBase
    {
    }

    public interface IService
    {
    }

    public interface IAdapter
    {
        void AbortSession();
        void CommitSession();
        IEntityBase CreateEntity(string type, object data, IEntityBase parent);
        void DeleteEntity(IEntityBase entity);
        void RemoveTopology(object topology);
        void StartSession(SessionMode sessionMode, ISteerer steerer);
        IEntityBase UpdateTopology(object topology);
    }

    public interface IProperty<TKey, TValue>
    {
        IEnumerable<TValue> GetValues(IEnumerable<TKey> keys);
        bool IsAvailable(TKey key);
        void SetValues(IEnumerable<KeyValuePair<TKey, TValue>> data);
    }

    public interface ITree<T>
    {
        IEnumerable<T> GetChildrenForNode(T node);
        IEnumerable<T> GetSiblingsForNode(T node);
        bool HasChildren(T node);
        bool HasSiblings(T node);
    }

    public interface IAdapterManagement
    {
        void RegisterAdapter(IAdapter adapter, string[] entityTypes);
        void RegisterProperty(string name, IProperty<IEntityBase, object> property, IAdapter adapter);
        void RegisterTree(string name, ITree<IEntityBase> tree);
        IEntityBase CreateEntity();
        void RegisterEntity(IEntityBase entity, IAdapter adapter);
    }

    public class TreesChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The service: holds the registered adapters, their properties and trees by name, and each entity's adapter.
    /// </summary>
    public class DataAccessService : IService, IAdapterManagement
    {
        private readonly Dictionary<IEntityBase, IAdapter> entityAdapters = new Dictionary<IEntityBase, IAdapter>();

        public IList<IAdapter> Adapters { get; } = new List<IAdapter>();

        public IDictionary<string, IProperty<IEntityBase, object>> Properties { get; } = new Dictionary<string, IProperty<IEntityBase, object>>();

        public IDictionary<string, ITree<IEntityBase>> Trees { get; } = new Dictionary<string, ITree<IEntityBase>>();

        public void RegisterAdapter(IAdapter adapter, string[] entityTypes)
        {
            Adapters.Add(adapter);
        }

        public void RegisterProperty(string name, IProperty<IEntityBase, object> property, IAdapter adapter)
        {
            Properties.Add(name, property);
        }

        public void RegisterTree(string name, ITree<IEntityBase> tree)
        {
            Trees.Add(name, tree);
        }

        public IEntityBase CreateEntity()
        {
            return new Entity();
        }

        public void RegisterEntity(IEntityBase entity, IAdapter adapter)
        {
            entityAdapters[entity] = adapter;
        }

        public IAdapter GetAdapter(IEntityBase entity)
        {
            return entityAdapters[entity];
        }

        private class Entity : IEntityBase
        {
        }
    }
}
