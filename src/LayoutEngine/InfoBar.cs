using System.Collections.Generic;

namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// Represents an info bar, which consists of a number og info bar entries.
    /// Can be assigned to a dialog property.
    /// </summary>
    internal class InfoBar
    {
        #region member declarations

        private readonly string id;

        /// <summary>
        /// Starts as an empty list, but the setter can replace it with any list, null included.
        /// </summary>
        private IList<InfoBarEntry> infoBarEntries = new List<InfoBarEntry>();
        #endregion

        #region Ctor

        public InfoBar(string id)
        {
            this.id = id;
        }

        #endregion

        #region Properties

        public string Id
        {
            get { return id; }
        }

        public IList<InfoBarEntry> InfoBarEntries
        {
            get { return infoBarEntries; }
            // Stores the given list itself without copying it, so later changes by the caller show
            // up in this bar.
            set { infoBarEntries = value; }
        }

        #endregion
}

    /// <summary>
    /// Represents an entry of an info bar, which consists of a label and a value.
    /// </summary>
    internal class InfoBarEntry
    {
        #region member declarations

        // Label for the entry.
        private ComplexDataModelString label;

        // Value for the entry.
        private ComplexDataModelString value;

        #endregion

        #region Properties

        public ComplexDataModelString Label
        {
            get { return label; }
            set { label = value; }
        }

        public ComplexDataModelString Value
        {
            get
            {
                return value;
            }
            set
            {
                // Inside a setter, a bare "value" means the incoming argument, so "this." is
                // needed to reach the field.
                this.value = value;
            }
        }

        #endregion
    }
}
