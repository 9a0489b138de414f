/*
 * Property grid entry that adds a settable format string, which is null until it is assigned.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
	class GroupedProperty : PropertyGridEntryBase
	{
		private string formatString;

		public string FormatString
		{
			get { return formatString; }
			set { formatString = value; }
		}
	}
}
