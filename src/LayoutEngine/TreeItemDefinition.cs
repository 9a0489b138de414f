using System.Collections.Generic;

namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// Tree item counterpart of CategoryDefinition. It adds a virtual flag, a preselection id and a
    /// context menu, but has no typed views over its children.
    /// </summary>
    internal class TreeItemDefinition : ElementDefinition, ITreeItemDefinition
    {
        #region member declarations

        private readonly string internalName;
        private readonly bool virtualItem;

        // OverWrite the UI_Contracts category definition.
        bool expand;

        // HelpContext.
        string helpId;

        // The preselection mapping, which is used for the preselection.
        string preSelectionId;

        /// <summary>
        /// Null until set. Nothing here creates a default dictionary.
        /// </summary>
        private Dictionary<string, CustomActionSource> contextMenu;

        private string resource;

        private string descriptionKey;

        private string iconKey;

        #endregion

        #region Ctor


        /// <summary>
        /// Initializes a new instance of the <see cref="TreeItemDefinition"/> class.
        /// </summary>
        /// <param name="internalName">The internal name.</param>
        internal TreeItemDefinition(string internalName, bool virtualItem)
        {
            this.internalName = internalName;
            // Fixed at construction, because the field is readonly and the property has no setter.
            this.virtualItem = virtualItem;
        }

        #endregion

        #region Properties

        public bool Virtual
        {
            get { return virtualItem; }
        }

        /// <summary>
        /// Gets the HelpId for the category.
        /// </summary>
        /// <value>The HelpID</value>
        public string HelpId
        {
            get { return helpId; }
            internal set { helpId = value; }
        }

        /// <summary>
        /// Gets the expand mode for the tree item.
        /// </summary>
        /// <value>The expand mode.</value>
        public bool Expand
        {
            get { return expand; }
            internal set { expand = value; }
        }

        /// <summary>
        /// Gets the id (key) that should be preselected.
        /// </summary>
        public string PreSelectionId
        {
            get { return preSelectionId; }
            // Null unless set, and only code in this assembly can assign it.
            internal set { preSelectionId = value; }
        }

        /// <summary>
        /// Gets the Context menu source.
        /// </summary>
        public Dictionary<string, CustomActionSource> ContextMenu
        {
            // Returns null when no menu has been assigned. Otherwise it returns the stored
            // dictionary itself, so callers can change its entries.
            get { return contextMenu; }
            // Keeps the caller's dictionary without copying it.
            internal set { contextMenu = value; }
        }

        /// <summary>
        /// Provides access to the internal name for the signal chain.
        /// </summary>
        internal string Name
        {
            get { return internalName; }
        }


        /// <summary>
        /// Gets the resource file name for translations of this category.
        /// </summary>
        /// <value>The resource file name.</value>
        internal string Resource
        {
            get { return resource; }
            set { resource = value; }
        }

        /// <summary>
        /// Gets the key for the description of the category.
        /// </summary>
        /// <value>The desciption key.</value>
        internal string DescriptionKey
        {
            get { return descriptionKey; }
            set { descriptionKey = value; }
        }

        /// <summary>
        /// Gets the key of the icon for the category.
        /// </summary>
        /// <value>The icon key.</value>
        internal string IconKey
        {
            get { return iconKey; }
            set { iconKey = value; }
        }

        #endregion
    }
}
