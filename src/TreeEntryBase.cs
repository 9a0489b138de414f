/*
 * Empty abstract base that can only be constructed by derived tree entries such as TreeItemType.
 */
using torneTec.HostCoreServer.DataModel;

namespace torneTec.HostCoreServer.LayoutEngine
{
	internal abstract class TreeEntryBase
	{
		protected TreeEntryBase()
		{
		}
	}
}
