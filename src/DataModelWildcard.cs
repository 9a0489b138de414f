/*
 * Variable definition that binds its id to a data-model source built from a context and a path,
 * and carries a token and an element type. Only the element type can change after construction.
 */
using torneTec.HostCoreServer.DataModel;

namespace torneTec.HostCoreServer.LayoutEngine
{
	sealed class DataModelWildcard : VariableDefinitionBase
	{
		private readonly DataModelSource dataModelSource;
		private readonly string wildcardToken;
		private DataModelElementType elementType;

		public DataModelWildcard(string id, string context, string path, DataModelElementType elementType, string wildcardToken) : base(id)
		{
			this.dataModelSource = new DataModelSource(context, path);
			this.elementType = elementType;
			this.wildcardToken = wildcardToken;
		}

		public DataModelSource DataModelSource
		{
			get { return dataModelSource; }
		}

		public string WildcardToken
		{
			get { return wildcardToken; }
		}

		public DataModelElementType ElementType
		{
			get { return elementType; }
			set { elementType = value; }
		}
	}
}
