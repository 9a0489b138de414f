using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.LayoutEngine;

namespace torneTec.HostCoreServer.DataModelDisplay.Xml
{
	class DoubleValueFormatter : ICustomValueFormatter
	{
		private readonly string format;
		private IDictionary<string, object> filterMap = new Dictionary<string, object>();

		public DoubleValueFormatter(int digits, string strNaN)
			: base() {
			// A digits value of -1 leaves the format null; any other value becomes a fixed-point
			// pattern, so 2 gives "F2".
			if (digits != -1)
				format = "F" + digits;
			// Without a NaN string the filter map stays empty; with one, that exact input string
			// maps to double.NaN.
			if(strNaN != null)
				filterMap.Add(strNaN, double.NaN);
		}

		/// <summary>
		/// Gets the layout specific string format.
		/// </summary>
		public string Format {
			get { return format; }
		}

		/// <summary>
		/// Gets the layout specific format provider.
		/// </summary>
		public IFormatProvider FormatProvider {
			get { return null; }
		}

		/// <summary>
		/// Gets the layout specific input string to data model value mapping.
		/// </summary>
		public IDictionary<string, object> FilterMap {
			get { return filterMap; }
		}
	}
}
