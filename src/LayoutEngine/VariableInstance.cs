namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// Manages the value of a VariableDefinitionBase
    /// Set on creation with the initial value or null
    /// </summary>
    internal class VariableInstance
    {
        #region Internal Variables

        private readonly VariableDefinitionBase variable;
        /// <summary>
        /// This is protected so subclasses can write the value directly, bypassing the virtual
        /// setter.
        /// </summary>
        protected string value;

        #endregion //Internal

        #region Constructors

        /// <summary>
        /// The variable is fixed here. The value may be null and can be set later.
        /// </summary>
        public VariableInstance(VariableDefinitionBase variable, string value)
        {
            this.variable = variable;
            this.value = value;
        }

        #endregion //Constructors

        #region Properties

        public VariableDefinitionBase Variable
        {
            get
            {
                return variable;
            }
        }

        /// <summary>
        /// Value is set after creation.
        /// </summary>
        public virtual string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        #endregion //Properties
    }
}
