/*
 * Pairs a display context, fixed at construction, with a settable DisplaySwitches value exposed
 * under the name DislpaySwitches.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
	internal class DisplayRule
	{
		private readonly string displayContext;
		private DisplaySwitches displaySwitches;

		public DisplayRule(string displayContext)
		{
			this.displayContext = displayContext;
		}

		public string DisplayContext
		{
			get { return displayContext; }
		}

		public DisplaySwitches DislpaySwitches
		{
			get { return displaySwitches; }
			set { displaySwitches = value; }
		}
	}
}
