/*
 * Layout holders for tree types. TreeTypeRef points to a tree type by id and carries the variables
 * to define where it is used. TreeTypeMapping names a tree type and keeps item type mappings keyed
 * by string.
 */
using System.Collections.Generic;

namespace torneTec.HostCoreServer.LayoutEngine
{
	class TreeTypeRef : TreeEntryBase
	{
		private readonly string treeTypeId;
		private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();

		public TreeTypeRef(string treeTypeId)
		{
			this.treeTypeId = treeTypeId;
		}

		public string Id
		{
			get
			{
				return treeTypeId;
			}
		}

		public IList<VariableDefinitionBase> Variables
		{
			get
			{
				return variables;
			}
			set
			{
				variables = value;
			}
		}
	}

	class TreeTypeMapping
	{
		private readonly string id;
		private readonly string treeType;
		private IDictionary<string, ItemTypeMapping> itemTypeMappings = new Dictionary<string, ItemTypeMapping>();

		public TreeTypeMapping (string id, string treeType)
		{
			this.id = id;
			this.treeType = treeType;
		}

		public string Id
		{
			get
			{
				return id;
			}
		}

		public string TreeType
		{
			get
			{
				return treeType;
			}
		}

		public IDictionary<string, ItemTypeMapping> ItemTypeMappings
		{
			get
			{
				return itemTypeMappings;
			}
			set
			{
				itemTypeMappings = value;
			}
		}

		/// <summary>
		/// Returns only the id, so lists and debuggers show a mapping by its id.
		/// </summary>
		public override string ToString()
		{
			return id;
		}
	}
}
