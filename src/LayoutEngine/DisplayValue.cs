/*
 * Mutable holder for a display value's control, its update type and an optional
 * ICustomValueFormatter. No property validates its input, so members that are never set stay null
 * or keep their type's default.
 */
using torneTec.HostCoreServer.DataModelDisplay;

namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// Represents a display value with defined control
    /// (color, range)
    /// </summary>
    internal class DisplayValue
    {
        private Control control;
        private DisplayValueUpdateType updateType;
        /// <summary>
        /// Stays null unless assigned, so consumers must handle a missing formatter.
        /// </summary>
        private ICustomValueFormatter formatter;

        public Control Control
        {
            get
            {
                return this.control;
            }
            set
            {
                this.control = value;
            }
        }

        public DisplayValueUpdateType UpdateType
        {
            get
            {
                return updateType;
            }
            set
            {
                updateType = value;
            }
        }

        public ICustomValueFormatter ValueFormatter
        {
            get
            {
                return formatter;
            }
            set
            {
                formatter = value;
            }
        }
    }
}
