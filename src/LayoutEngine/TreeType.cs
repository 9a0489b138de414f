using System;

namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// Definition of a TreeType in the layout file
    /// </summary>
	internal class TreeType
	{
		/// <summary>
		/// The id is fixed at construction. Root stays null until it is set.
		/// </summary>
		private readonly string id;
        /// <summary>
        /// Only a single root entry is held here.
        /// </summary>
        private TreeEntryBase root;

        /// <summary>
        /// Construtor for a TreeType
        /// </summary>
        /// <param name="id">Id of the TreeType</param>
		public TreeType(string id)
		{
			this.id = id;
		}

        /// <summary>
        /// Identifier of this TreeType
        /// </summary>
		public string Id
		{
			get
			{
				return this.id;
			}
		}

        /// <summary>
        /// Root of the TreeType
        /// </summary>
        public TreeEntryBase Root
        {
            get
            {
                return this.root;
            }
            set
            {
                this.root = value;
            }
        }

        /// <summary>
        /// Convert this instance to a string representation
        /// </summary>
        /// <returns>a string representation of this instance</returns>
        /// <seealso cref="System.Object.ToString"/>
		public override string ToString()
		{
			// This returns the id, which may be null.
			return this.id;
		}
	}
}
