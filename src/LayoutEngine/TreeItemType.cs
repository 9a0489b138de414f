/*
 * Describes one node type of a layout tree: its id, how it expands, an optional pre-selection id,
 * data-model strings for label, icon, description and help id, variables, a context menu and
 * nested entries. The id-only constructor expands Always with no pre-selection. The constructor
 * taking a bool sets only the id and the virtual flag, and the other constructors leave the node
 * non-virtual. Variables starts as an empty list, but ContextMenu and SubTreeItemTypes stay null
 * until they are set, so readers must allow for null.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.DataModel;

namespace torneTec.HostCoreServer.LayoutEngine
{
	internal class TreeItemType : TreeEntryBase
	{
		private readonly string id;
		private readonly bool isVirtual;
		private ExpandedMode expand;
		private string preSelectId;
		private string resource;
		private ComplexDataModelString label;
		private ComplexDataModelString icon;
		private ComplexDataModelString description;
		private ComplexDataModelString helpId;
		/// <summary>
		/// Starts empty, so callers can add to it without a null check, unlike the two lists below.
		/// </summary>
		private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();
		private IList<ContextMenuEntry> contextMenu;
		private IList<TreeEntryBase> subTreeItemTypes;


		public TreeItemType(string id) : this(id, ExpandedMode.Always)
		{
		}

		/// <summary>
		/// Expand is left at the zero value of ExpandedMode rather than Always, and PreSelectId
		/// stays null.
		/// </summary>
		public TreeItemType(string id, bool isVirtual)
		{
			this.id = id;
			this.isVirtual = isVirtual;
		}

		public TreeItemType(string id, ExpandedMode expand) : this(id, expand, null)
		{

		}

		public TreeItemType(string id, ExpandedMode expand, string preSelectId)
		{
			this.id = id;
			this.expand = expand;
			this.preSelectId = preSelectId;
		}

		public string Id
		{
			get { return id; }
		}

		public bool IsVirtual
		{
			get { return isVirtual; }
		}

		public ExpandedMode Expand
		{
			get { return expand; }
			set { expand = value; }
		}

		public string PreSelectId
		{
			get { return preSelectId; }
			set { preSelectId = value; }
		}

		public string Resource
		{
			get { return resource; }
			set { resource = value; }
		}

		public ComplexDataModelString Label
		{
			get { return label; }
			set { label = value; }
		}

		public ComplexDataModelString Icon
		{
			get { return icon; }
			set { icon = value; }
		}

		public ComplexDataModelString Description
		{
			get { return description; }
			set { description = value; }
		}

		public ComplexDataModelString HelpId
		{
			get { return helpId; }
			set { helpId = value; }
		}

		public IList<VariableDefinitionBase> Variables
		{
			get { return variables; }
			set { variables = value; }
		}

		public IList<ContextMenuEntry> ContextMenu
		{
			get { return contextMenu; }
			set { contextMenu = value; }
		}

		public IList<TreeEntryBase> SubTreeItemTypes
		{
			get { return subTreeItemTypes; }
			set { subTreeItemTypes = value; }
		}

		/// <summary>
		/// The id alone is the text form, so two types with equal ids look the same in any text
		/// output.
		/// </summary>
		public override string ToString()
		{
			return id;
		}
	}
}
