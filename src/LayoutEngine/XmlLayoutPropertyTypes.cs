namespace torneTec.HostCoreServer.LayoutEngine
{
    #region Definitions based on property node

	/// <summary>
	/// Element types considered when resolving a data model wildcard.
	/// </summary>
	internal enum DataModelElementType
	{
		/// <summary>
		/// All covers both nodes and values; the other two limit a wildcard to one kind.
		/// </summary>
		NodesOnly,
		ValuesOnly,
		All
	}

	/// <summary>
	/// Getter to access the data model element.
	/// </summary>
	internal enum DataModelGetter
	{
		Name,
		DisplayName,
		Value,
		DisplayValue,
		MinRangeValue,
		MaxRangeValue,
		Unit,
		ChildrenCount,
		SortingValue
	}

    #endregion
}
