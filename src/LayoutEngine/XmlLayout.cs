/*
 * Holds a parsed layout as a whole: the help file name and dialog title strings, the global
 * variables, and registries of tree types, mappings, categories, info bars and property grid types
 * keyed by id.
 */
using System.Collections.Generic;

namespace torneTec.HostCoreServer.LayoutEngine
{
	class XmlLayout
	{
		#region Layout Info

		private string resource;
		private ComplexDataModelString helpFileName;

		public ComplexDataModelString HelpFileName
		{
			get { return helpFileName; }
			set { helpFileName = value; }
		}

		private ComplexDataModelString dialogTitle;

		public ComplexDataModelString DialogTitle
		{
			get { return dialogTitle; }
			set { dialogTitle = value; }
		}

		#endregion

		/// <summary>
		/// Each collection is created once and exposed without a setter, so callers fill the
		/// returned instances in place. Adding a duplicate id to a dictionary with Add throws
		/// ArgumentException.
		/// </summary>
		private IList<VariableDefinitionBase> globalVariables = new List<VariableDefinitionBase>();
		private IDictionary<string, TreeType> treeTypes = new Dictionary<string, TreeType>();
		private IDictionary<string, TreeTypeMapping> treeTypeMappings = new Dictionary<string, TreeTypeMapping>();
		private IDictionary<string, Category> categories = new Dictionary<string, Category>();
		private IDictionary<string, InfoBar> infoBars = new Dictionary<string, InfoBar>();
		private IDictionary<string, PropertyGridType> propertyGridTypes = new Dictionary<string, PropertyGridType>();


		public IList<VariableDefinitionBase> GlobalVariables
		{
			get { return globalVariables; }
		}

		public IDictionary<string, TreeType> TreeTypes
		{
			get { return treeTypes; }
		}

		public IDictionary<string, TreeTypeMapping> TreeTypeMappings
		{
			get { return treeTypeMappings; }
		}

		public IDictionary<string, Category> Categories
		{
			get { return categories; }
		}

		public IDictionary<string, InfoBar> InfoBars
		{
			get { return infoBars; }
		}

		public IDictionary<string, PropertyGridType> PropertyGridTypes
		{
			get { return propertyGridTypes; }
		}
	}
}
