/*
 * Immutable pair that maps an item type name to a property grid type name, both set at
 * construction.
 */
using torneTec.HostCoreServer.LayoutEngine;

namespace torneTec.HostCoreServer.LayoutEngine
{
	internal class ItemTypeMapping
	{
		private readonly string itemType;
		private readonly string propertyGridType;

		public ItemTypeMapping(string itemType, string propertyGridType)
		{
			this.itemType = itemType;
			this.propertyGridType = propertyGridType;
		}

		public string ItemType
		{
			get { return itemType; }
		}

		public string PropertyGridType
		{
			get { return propertyGridType; }
		}
	}
}
