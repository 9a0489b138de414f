using System;
using System.Collections.Generic;

namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// Definition of a PropertyGridType in the layout file
    /// </summary>
	internal class PropertyGridType : PropertyGridEntryBase
	{
		/// <summary>
		/// The id is fixed at construction. Category stays null until it is set.
		/// </summary>
		private readonly string id;
        private string category;
        /// <summary>
        /// Both lists start empty, but their setters may replace them with null.
        /// </summary>
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();
        /// <summary>
        /// PropertyGridType itself derives from PropertyGridEntryBase, so entries may contain
        /// nested grid types.
        /// </summary>
        private IList<PropertyGridEntryBase> entries = new List<PropertyGridEntryBase>();

        /// <summary>
        /// Construtor for a PropertyGridType
        /// </summary>
        /// <param name="id">Id of the PropertyGridType</param>
		public PropertyGridType(string id)
		{
			this.id = id;
		}

        public string Category
        {
            get
            {
                return category;
            }
            set
            {
                category = value;
            }
        }

        /// <summary>
        /// Identifier of this PropertyGridType
        /// </summary>
		public string Id
		{
			get
			{
				return id;
			}
		}

        public IList<VariableDefinitionBase> Variables
        {
            get
            {
                return variables;
            }
            set
            {
                variables = value;
            }
        }

        public IList<PropertyGridEntryBase> Entries
        {
            get
            {
                return entries;
            }
            set
            {
                entries = value;
            }
        }

        /// <summary>
        /// Convert this instance to a string representation
        /// </summary>
        /// <returns>a string representation of this instance</returns>
        /// <seealso cref="System.Object.ToString"/>
		public override string ToString()
		{
            // This returns the id, which is null if the type was built with a null id.
            return id;
		}
	}
    
}
