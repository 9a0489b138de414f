using System.Collections;
using System.Collections.Generic;

namespace torneTec.HostCoreServer.LayoutEngine
{
    #region Defintions

    #region ElementDefintion

    /// <summary>
    /// Base node of the layout tree. Adding a child to SubElements does not set its Parent, so
    /// callers must set both links themselves.
    /// </summary>
    internal class ElementDefinition
    {
        private ElementDefinition parent;

        internal ElementDefinition Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// for grid -> return list of PropertyGridEntryBase
        /// for tree -> returns list of TreeEntryBase
        /// </summary>
        internal List<ElementDefinition> SubElements
        {
            // Returns the live list rather than a copy, so callers add and remove children here.
            // With no setter, the list instance is never replaced and never null.
            get { return subElements; }
        }

        List<ElementDefinition> subElements = new List<ElementDefinition>();
    }

    /// <summary>
    /// Defines hirarchy sructure for master tree.
    /// </summary>
    internal class CategoryDefinition : ElementDefinition, ICategoryDefinition
    {
        #region Member Declarations

        // Internal name.
        readonly string internalName;

        // OverWrite the UI_Contracts category definition.
        bool expand;

        // HelpContext.
        string helpId;

        // A list containing child categories of this category => tree structure
        List<CategoryDefinition> subCategories = new List<CategoryDefinition>();

        // A list containing properties of this category
        List<PropertyDefinition> properties = new List<PropertyDefinition>();

        private string resource;

        private string descriptionKey;

        private string iconKey;

        #endregion

        #region Ctor


        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryDefinition"/> class.
        /// </summary>
        /// <param name="internalName">The internal name.</param>
        internal CategoryDefinition(string internalName)
        {
            this.internalName = internalName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Provides access to the internal name for the signal chain.
        /// </summary>
        internal string Name
        {
            get { return internalName; }
        }

        /// <summary>
        /// Gets the expanded mode of the master grid item.
        /// </summary>
        /// <value>The expanded mode.</value>
        public bool Expand
        {
            get { return expand; }
            // Callers can read this through ICategoryDefinition, but only code in this assembly
            // can change it.
            internal set { expand = value; }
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

        /// <summary>
        /// Gets the sub category definitions.
        /// </summary>
        /// <value>The sub category definitions.</value>
        internal ICollection<CategoryDefinition> SubCategories
        {
            get 
            {
                // Built fresh from SubElements on every call, keeping their order. The result is a
                // snapshot, so later changes to SubElements do not show up in it.
                List<CategoryDefinition> subCategoryDefinitions = new List<CategoryDefinition>();
                foreach (ElementDefinition element in SubElements)
                {
                    // Skips entries of any other type, such as CategoryMapping or
                    // PropertyDefinition. A null entry also fails the cast and is skipped.
                    CategoryDefinition subCategoryDefinition = element as CategoryDefinition;
                    if (subCategoryDefinition != null)
                    {
                        subCategoryDefinitions.Add(subCategoryDefinition);
                    }
                }
                // The read-only wrapper makes Add or Remove on the result throw
                // NotSupportedException, so children must be changed through SubElements.
                return subCategoryDefinitions.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        internal ICollection<PropertyDefinition> Properties
        {
            get
            {
                // This local hides the field of the same name. The result comes only from
                // filtering SubElements.
                List<PropertyDefinition> properties = new List<PropertyDefinition>();
                foreach (ElementDefinition element in SubElements)
                {
                    // Only PropertyDefinition entries are kept, in SubElements order. Categories
                    // and mappings are left out.
                    PropertyDefinition property = element as PropertyDefinition;
                    if (property != null)
                    {
                        properties.Add(property);
                    }
                }
                return properties.AsReadOnly();
            }
        }

        #endregion
    }

    #endregion

    #region CategoryMapping

    /// <summary>
    /// Defines hirarchy sructure for master tree.
    /// </summary>
    internal class CategoryMapping : ElementDefinition, ICategoryDefinition
    {

        /// <summary>
        /// Gets the category reference.
        /// </summary>
        /// <value>The category reference.</value>
        private readonly IWorkingNode reference;


        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryMapping"/> class.
        /// </summary>
        /// <param name="reference">The reference.</param>
        internal CategoryMapping(IWorkingNode reference)
        {
            // Stored as given, without a null check, and fixed for the life of the mapping.
            this.reference = reference;
        }

        /// <summary>
        /// Gets a value indicating whether [expand].
        /// </summary>
        /// <value><c>true</c> if [expand]; otherwise, <c>false</c>.</value>
        public bool Expand
        {
            // Always true, and nothing can set it, so a mapped category always opens expanded.
            get { return true; }
        }

        /// <summary>
        /// Gets the help id.
        /// </summary>
        /// <value>The help id.</value>
        public string HelpId
        {
            // Always null, so a mapping never carries its own help context.
            get { return null; }
        }



        /// <summary>
        /// Gets the reference to a PropertyGridEntry instance.
        /// </summary>
        internal IWorkingNode Reference
        {
            get { return reference; }
        }

    }
    #endregion

    #endregion
}
