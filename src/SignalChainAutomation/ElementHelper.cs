/*
 * Wraps the two kinds of element, signal chain elements and tree items, behind one IElementHelper.
 * Each helper finds the element's root adapter plugin once, in its constructor, and then answers
 * questions against it. The questions are the element's local property node, the objects under the
 * root, and pre-selection ids. Signal chain roots are found by following parent blocks or a port's
 * main block. Tree item roots are found by climbing to plugin ancestors until the layout file or
 * tree name changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.HostCoreServer.SystemConfiguration;
using Tuple = torneTec.Common.Foundation.FundamentalTypes.Tuple;

namespace torneTec.HostCoreServer.SignalChainAutomation
{
    internal class ElementHelper
    {
        /// <summary>
        /// The ISignalChainElement check comes first, so an object implementing both interfaces
        /// gets the signal chain helper; any other type throws ArgumentException.
        /// </summary>
        internal static IElementHelper Create(object element)
        {
            if (element is ISignalChainElement)
                return new SignalChainElementHelper((ISignalChainElement)element);
            else if (element is ITreeItem)
                return new TreeItemElementHelper((ITreeItem)element);

            throw new ArgumentException(string.Format("Unsupported element type '{0}'.", element.GetType()));
        }

        private class SignalChainElementHelper : IElementHelper
        {
            /// <summary>
            /// The element the helper was created for; root is derived from it once and is not
            /// recomputed if the chain changes later.
            /// </summary>
            readonly ISignalChainElement element;
            readonly IAdapterPlugin root;

            internal SignalChainElementHelper(ISignalChainElement element)
            {
                this.element = element;
                root = GetRoot(element);
            }

            object IElementHelper.Element
            {
                get { return element; }
            }

            IAdapterPlugin IElementHelper.Root
            {
                get { return root; }
            }

            IEnumerable<object> IElementHelper.GetObjects()
            {
                // Relies on the root being an ISubBlock; GetRoot returns either a parentless
                // IBlock, the topmost ISubBlock or a port's main block.
                return GetWithSubElements((ISubBlock)root);
            }

            bool IElementHelper.TryGetPreSelectionId(object element, out string preSelectId)
            {
                return root.TryGetPreSelectionId(element, out preSelectId);
            }

            IConsistentNode IElementHelper.LocalRoot
            {
                get
                {
                    // Blocks expose their ConfigData and ports their Properties; any other signal
                    // chain element has no local root and yields null.
                    ISubBlock block = element as ISubBlock;
                    if (block != null)
                    {
                        return block.ConfigData;
                    }
                    else
                    {
                        IPort port = element as IPort;
                        if (port != null)
                        {
                            return port.Properties;
                        }
                    }

                    return null;
                }
            }

            private static IAdapterPlugin GetRoot(ISignalChainElement element)
            {
                // A parentless IBlock is its own root; a nested sub-block climbs ParentBlock until
                // it reaches the topmost block.
                if (element is IBlock && ((ISubBlock)element).ParentBlock == null)
                    return (IAdapterPlugin)element;

                if (element is ISubBlock)
                {
                    ISubBlock block = (ISubBlock)element;

                    while (block.ParentBlock != null)
                    {
                        block = block.ParentBlock;
                    }
                    return (IAdapterPlugin)block;
                }
                if (element is IPort)
                {
                    // A port takes its main block as root, without climbing further parents.
                    return (IAdapterPlugin)((IPort)element).MainBlock;
                }

                throw new Exception("Unable to resolve ISignalChainElement structure.");
            }

            /// <summary>
            /// Builds a pre-order list. Each block comes first, then the full subtree of every
            /// sub-block, then its own inner ports, then its outer ports. For root R with sub-block
            /// S (outer port p) and inner port i, the order is R, S, p, i.
            /// </summary>
            private IEnumerable<object> GetWithSubElements(ISubBlock block)
            {
                // add block
                List<object> enumerationElements = new List<object>(new object[] { block });

                // add with sub elements
                if (block.SubBlocks != null)
                {
                    foreach (ISubBlock subBlock in block.SubBlocks)
                    {
                        enumerationElements.AddRange(GetWithSubElements(subBlock));
                    }
                }

                // add inner ports
                if (block.InnerPorts != null)
                {
                    foreach (IPort innerPort in block.InnerPorts)
                    {
                        enumerationElements.Add(innerPort);
                    }
                }

                // add outer ports
                if (block.OuterPorts != null)
                {
                    foreach (IPort outerPort in block.OuterPorts)
                    {
                        enumerationElements.Add(outerPort);
                    }
                }

                return enumerationElements;
            }
        }

        private class TreeItemElementHelper : IElementHelper
        {
            /// <summary>
            /// The tree item the helper was created for; root stays null when no ancestor, and not
            /// the item itself, is an IAdapterPlugin.
            /// </summary>
            readonly ITreeItem element;
            readonly IAdapterPlugin root;

            internal TreeItemElementHelper(ITreeItem element)
            {
                this.element = element;
                root = GetRoot(element);
            }

            object IElementHelper.Element
            {
                get { return element; }
            }

            IAdapterPlugin IElementHelper.Root
            {
                get { return root; }
            }

            IEnumerable<object> IElementHelper.GetObjects()
            {
                // A null root means no plugin was found above the item, so there is nothing to
                // enumerate.
                if (root == null)
                {
                    return Enumerable.Empty<object>();
                }

                return GetWithSubElements((ITreeItem)root);
            }

            bool IElementHelper.TryGetPreSelectionId(object element, out string preSelectId)
            {
                // The root itself and a missing root have no pre-selection id. Any other plugin
                // reports its own PreSelectionId. Only non-plugin items are delegated to the root.
                if (root == null)
                {
                    preSelectId = null;
                    return false;
                }
                else if (root == element)
                {
                    preSelectId = null;
                    return false;
                }
                else if (element is IAdapterPlugin)
                {
                    preSelectId = ((IAdapterPlugin)element).PreSelectionId;
                    return true;
                }

                return root.TryGetPreSelectionId(element, out preSelectId);
            }

            IConsistentNode IElementHelper.LocalRoot
            {
                get { return element.Properties; }
            }

            /// <summary>
            /// Starts at the item if it is a plugin, otherwise at its nearest plugin ancestor, then
            /// climbs plugin by plugin while the next plugin up shares the same layout. If no
            /// plugin exists, pair.Second is null and root ends up null.
            /// </summary>
            private static IAdapterPlugin GetRoot(ITreeItem element)
            {
                Pair<ITreeItem, IAdapterPlugin> pair = Tuple.GetPair(element, element as IAdapterPlugin);
                if (pair.Second == null)
                {
                    pair = GetParent(element);
                }

                while (IsRoot(pair) == false)
                {
                    pair = GetParent(pair.First);
                }

                return pair.Second;
            }

            /// <summary>
            /// Walks Parent links until an IAdapterPlugin is met and returns it with its plugin
            /// view. If none is found, it returns the topmost item with a null plugin, which IsRoot
            /// treats as the end of the climb.
            /// </summary>
            private static Pair<ITreeItem, IAdapterPlugin> GetParent(ITreeItem treeItem)
            {
                IAdapterPlugin parentItem = null;
                while (treeItem.Parent != null)
                {
                    treeItem = treeItem.Parent;

                    parentItem = treeItem as IAdapterPlugin;
                    if (parentItem != null)
                    {
                        break;
                    }
                }

                return Tuple.GetPair(treeItem, parentItem);
            }

            /// <summary>
            /// A plugin is a root when no plugin lies above it, or when its first layout differs in
            /// FileName or TreeName from that ancestor's first layout. Both plugins then need at
            /// least one layout, since First throws on an empty sequence.
            /// </summary>
            private static bool IsRoot(Pair<ITreeItem, IAdapterPlugin> pair)
            {
                Pair<ITreeItem, IAdapterPlugin> parent = GetParent(pair.First);
                if (parent.First == null || parent.Second == null)
                {
                    return true;
                }

                LayoutStruct layout =  pair.Second.Layouts.First();
                LayoutStruct parentLayout = parent.Second.Layouts.First();
                if (layout.FileName == parentLayout.FileName &&
                    layout.TreeName == parentLayout.TreeName)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Pre-order walk like the signal chain version. It skips any sub-item that is a plugin
            /// forming its own root, together with its whole subtree. Nested plugins sharing the
            /// outer layout are included.
            /// </summary>
            private IEnumerable<object> GetWithSubElements(ITreeItem treeItem)
            {
                // add block
                List<object> enumerationElements = new List<object>(new object[] { treeItem });

                // add with sub elements
                if (treeItem.SubTreeItems != null)
                {
                    foreach (ITreeItem subTreeItem in treeItem.SubTreeItems)
                    {
                        if (subTreeItem is IAdapterPlugin &&
                            IsRoot(Tuple.GetPair(subTreeItem, (IAdapterPlugin)subTreeItem)))
                        {
                            continue;
                        }

                        enumerationElements.AddRange(GetWithSubElements(subTreeItem));
                    }
                }

                return enumerationElements;
            }
        }
    }
}
