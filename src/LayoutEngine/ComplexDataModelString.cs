using System.Collections.Generic;

namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// A string loaded from a resource including references to variables
    /// like host service paths, enumeration vars, etc.
    /// </summary>
    /// <remarks>Class is internal as the datamodel display layout engine generates complex datamodel strings based on
    /// the XML layout structures. Referring the DataModelValue class in datamodel display project.
    /// Class is used by ComplexDataModelStringResolver</remarks>
    internal class ComplexDataModelString
    {
        /// <summary>
        /// Only the base string comes from the constructor. Resource and UpdateDependencies stay
        /// null until they are set.
        /// </summary>
        private string baseString;
        private string resource;
        /// <summary>
        /// This list has no initializer, so it is null until assigned. Callers must check for null
        /// before enumerating.
        /// </summary>
        private IList<DataModelSource> updateDependencies;
        /// <summary>
        /// Variables starts as an empty list, but its setter may later replace it with another list
        /// or with null.
        /// </summary>
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();

        /// <summary>
        /// Builds new instance of ComplexDataModelString
        /// </summary>
        /// <param name="baseStr">resource entry string</param>
        public ComplexDataModelString(string baseStr)
        {
            // The string is stored as given. A null or empty base string is accepted, and ToString
            // then returns it unchanged.
            this.baseString = baseStr;
        }

        /// <summary>
        /// Gets or sets resource entry string
        /// </summary>
        public string BaseString
        {
            get
            {
                return baseString;
            }
            set
            {
                baseString = value;
            }
        }

        /// <summary>
        /// Gets or sets resource (filename) of the resource entry string
        /// </summary>
        public string Resource
        {
            get
            {
                return resource;
            }
            set
            {
                resource = value;
            }
        }

        /// <summary>
        /// Gets or sets occurences of variables inside base string
        /// </summary>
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


        /// <summary>
        /// Gets or sets update dependency infos
        /// </summary>
        public IList<DataModelSource> UpdateDependencies
        {
            get
            {
                return updateDependencies;
            }
            set
            {
                updateDependencies = value;
            }
        }

        /// <summary>
        /// Convert this instance to a string representation
        /// </summary>
        /// <returns>a string representation of this instance</returns>
        /// <seealso cref="System.Object.ToString"/>
        public override string ToString()
        {
            // This returns the raw base string with no variables resolved in it.
            return baseString;
        }
    }
}
