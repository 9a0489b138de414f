namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// This class defines an layout VariableDefinition object.
    /// </summary>
    public abstract class VariableDefinitionBase
    {
        private string id;

        /// <summary>
        /// Constructor with initialization.
        /// </summary>
        public VariableDefinitionBase(string id)
        {
            // The id is stored as given, including null, and cannot change after construction.
            this.id = id;
        }

        // Properties

        public string Id
        {
            get { return id; }
        }
    }
}
