/*
 * Empty abstract base that can only be constructed by derived property grid entries such as
 * SimpleProperty.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
	internal abstract class PropertyGridEntryBase
	{
		protected PropertyGridEntryBase()
		{
		}
	}
}
