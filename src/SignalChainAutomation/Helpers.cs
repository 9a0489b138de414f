/*
 * Abstraction over one element and its plugin root, which lists the element's objects and looks up
 * preselection ids through a Try pattern.
 */
using System.Collections.Generic;

namespace torneTec.HostCoreServer.SignalChainAutomation
{
	internal interface IElementHelper
	{
		object Element { get; }
		IAdapterPlugin Root { get; }
		IEnumerable<object> GetObjects();
		bool TryGetPreSelectionId(object element, out string preSelectId);

		IConsistentNode LocalRoot { get; }
	}
}
