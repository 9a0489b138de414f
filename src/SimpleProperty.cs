/*
 * Property grid entry bound to a data-model source whose context and path are fixed at
 * construction. It carries a settable display value, help id and info bar id. Its variable and
 * display rule lists start empty rather than null, but a setter can replace either of them.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.DataModel;

namespace torneTec.HostCoreServer.LayoutEngine
{
	internal class SimpleProperty : PropertyGridEntryBase
	{
		private readonly DataModelSource dataModelSource;
		private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();
		private IList<DisplayRule> displayRules = new List<DisplayRule>();
		private DisplayValue displayValue;
		private string infoBarId;
		private ComplexDataModelString helpId;

		public SimpleProperty(string context, string path)
		{
			this.dataModelSource = new DataModelSource(context, path);
		}

		public DataModelSource DataModelSource
		{
			get { return dataModelSource; }
		}

		public DisplayValue DisplayValue
		{
			get { return displayValue; }
			set { displayValue = value; }
		}

		public IList<VariableDefinitionBase> Variables
		{
			get { return variables; }
			set { variables = value; }
		}

		public ComplexDataModelString HelpId
		{
			get { return helpId; }
			set { helpId = value; }
		}

		public IList<DisplayRule> DisplayRules
		{
			get { return displayRules; }
			set { displayRules = value; }
		}

		public string InfoBarId
		{
			get { return infoBarId; }
			set { infoBarId = value; }
		}
	}
}
