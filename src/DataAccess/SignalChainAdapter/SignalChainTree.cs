/*
 * Keeps a hierarchy of entities in three structures: a child list for each node, the parent of
 * each node (null for a top-level node), and the list of top-level nodes. AddEntity registers a
 * node under a parent that must already be in the tree, and DeleteEntity removes a node together
 * with its whole subtree, depth first. The sibling and child queries look up the parent to pick
 * either that parent's child list or the top-level list. A node that was never added makes the
 * dictionary lookups throw KeyNotFoundException.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.DataAccessService;

namespace torneTec.HostCoreServer.DataAccess.SignalChainAdapter
{
	public class Tree : ITree<IEntityBase>
    {
        private Dictionary<IEntityBase, List<IEntityBase>> children =
            new Dictionary<IEntityBase, List<IEntityBase>>();

        private Dictionary<IEntityBase, IEntityBase> parents =
            new Dictionary<IEntityBase, IEntityBase>();

        private List<IEntityBase> topNodes =
            new List<IEntityBase>();

        /// <summary>
        /// Fuegt dem Baum einen neuen Knoten hinzu.
        /// </summary>
        /// <param name="parent">Elternknoten</param>
        /// <param name="entity">Zu hinzufuegender Knoten</param>
        public void AddEntity(IEntityBase parent, IEntityBase entity)
        {
            // Adding the parent entry first means a duplicate entity throws ArgumentException
            // here, before any list has been changed.
            parents.Add(entity, parent);
            children.Add(entity, new List<IEntityBase>());
            // The parent's child list is looked up through the indexer, so the parent must have
            // been added before its children.
            if (parent != null)
                children[parent].Add(entity);
            else
                topNodes.Add(entity);
        }

       
        public void Clear()
        {
            topNodes.Clear();
            children.Clear();
            parents.Clear();
        }

        public void DeleteEntity(IEntityBase entity)
        {
            // The child list is copied because each recursive call removes the child from this
            // same list, and changing a list while enumerating it would throw.
            foreach (var child in new List<IEntityBase>(children[entity]))
                DeleteEntity(child);
            var parent = parents[entity];
            var parentList = parent != null ? children[parent] : topNodes;
            parentList.Remove(entity);
            children.Remove(entity);
            parents.Remove(entity);
        }

        public IEnumerable<IEntityBase> GetChildrenForNode(IEntityBase node)
        {
            // A null node stands for the invisible root, so its children are the top-level nodes.
            return node == null ? topNodes : children[node];
        }

        /// <summary>
        /// Runs lazily, so the parent lookup and any KeyNotFoundException happen only when the
        /// result is first enumerated, not when the method is called.
        /// </summary>
        public IEnumerable<IEntityBase> GetSiblingsForNode(IEntityBase node)
        {
            var parent = parents[node];
            var parentList = parent != null ? children[parent] : topNodes;
            foreach (var entity in parentList)
            {
                // The != on interface types compares references, so only the node instance itself
                // is skipped.
                if (entity != node)
                    yield return entity;
            }
        }

        public bool HasChildren(IEntityBase node)
        {
            return children[node].Count > 0;
        }

        public bool HasSiblings(IEntityBase node)
        {
            var parent = parents[node];
            var parentList = parent != null ? children[parent] : topNodes;
            // The list includes the node itself, so a count above one means at least one other
            // node shares its parent.
            return parentList.Count > 1;
        }
    }
}
