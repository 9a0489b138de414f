/*
 * Declares a contract that lists an element's property names, checks whether a property is
 * read-only, reads one value, and writes several name-value pairs in one call.
 */
using System.Collections.Generic;

namespace torneTec.HostCoreServer.SignalChainAutomation
{
	public interface ISignalChainAutomationAdapter
	{
		IEnumerable<string/*Property name*/> GetPropertyNames(object element);

		bool IsReadOnly(object element, string propertyName);
		object GetValue(object element, string propertyName);
		bool SetValues(object element, IEnumerable<Common.Foundation.FundamentalTypes.Pair<string, object>> values);
	}
}
