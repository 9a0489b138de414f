/*
 * Turns layout visit callbacks into a NodeElement tree. Each tree item or category opens a child
 * list on buildStack, and each property adds a translated string value to the list on top. Leaving
 * an item closes its list into a node with its translated label, and the outermost tree item
 * becomes Root.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.Collections;
using torneTec.HostCoreServer.Data;
using torneTec.HostCoreServer.LayoutEngine;
using torneTec.HostCoreServer.Translation;
using Element = torneTec.HostCoreServer.Data.Element;
using NodeElement = torneTec.HostCoreServer.Data.NodeElement;
using ValueElement = torneTec.HostCoreServer.Data.ValueElement<string>;

namespace torneTec.HostCoreServer.MicroDataModelAdapter
{
	internal class LayoutVisitor : ILayoutVisitor
	{
		private readonly Adapter adapter;
		private NodeElement root;
		/// <summary>
		/// The top list collects the children of the item or category currently open.
		/// </summary>
		private Stack<ICollection<Element>> buildStack = new Stack<ICollection<Element>>();

		internal LayoutVisitor(Adapter adapter)
		{
			this.adapter = adapter;
		}

		internal NodeElement Root
		{
			get { return root; }
		}

		public void VisitTreeItem(ITreeItemDefinition treeItemDef)
		{
			if (treeItemDef.Virtual)
				throw new System.InvalidOperationException("Virtual tree roots are currently not supported by MicroDataModelAdapter.");

			buildStack.Push(new SingleLinkedList<Element>());
		}

		public void LeaveTreeItem(ITreeItemDefinition treeItemDef)
		{
			string name = (string) adapter.Translate(treeItemDef, TranslatableProperty.Label);
			NodeElement node = new NodeElement(name, buildStack.Pop(), false);

			// If the stack is empty after the pop, this was the outermost tree item.
			if (buildStack.Count > 0)
			{
				buildStack.Peek().Add(node);
			}
			else
			{
				root = node;
			}
		}

		public void VisitCategory(ICategoryDefinition categoryDef)
		{
			buildStack.Push(new SingleLinkedList<Element>());
		}

		public void LeaveCategory(ICategoryDefinition categoryDef)
		{
			string name = (string) adapter.Translate(categoryDef, TranslatableProperty.Label);
			NodeElement node = new NodeElement(name, buildStack.Pop(), false);
			// Categories must sit inside a tree item, because Peek on an empty stack throws
			// InvalidOperationException.
			buildStack.Peek().Add(node);
		}

		public void VisitProperty(IPropertyDefintion propertyDef)
		{
			IWorkingValue workingValue = propertyDef.WorkingValue;
			object translation = adapter.Translate(workingValue, TranslatableProperty.Value);
			string name = (string) adapter.Translate(workingValue, TranslatableProperty.Label);
			// A translation that is not a string falls back to the raw Value.ToString().
			string valueString = translation as string;
			if (valueString == null)
				valueString = workingValue.Value.ToString();

			ValueElement value = new ValueElement(name, valueString);
			buildStack.Peek().Add(value);
		}
	}
}
