/*
 * Element definition for one layout property: a working value fixed at construction, plus a
 * read-only flag, an update type, a help id and an in-place control. Getters are public but
 * setters are internal, so only code in this assembly can configure a definition after creating
 * it. Members that are never set stay null, false or their type's default.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
    /// <summary>
    /// Definition of a property in the layout file
    /// </summary>
    internal class PropertyDefinition : ElementDefinition, IPropertyDefintion
    {
        private readonly IWorkingValue workingValue;
        private bool readOnly;
        private string helpId;
        private DisplayValueUpdateType updateType;
        private Control inPlaceControl;

        internal PropertyDefinition(IWorkingValue workingValue)
        {
            this.workingValue = workingValue;
        }

        public IWorkingValue WorkingValue
        {
            get
            {
                return this.workingValue;
            }
        }

        /// <summary>
        /// Reads the readOnly field, which stays false until code in this assembly sets it.
        /// </summary>
        public bool ForceReadOnly
        {
            get
            {
                return this.readOnly;
            }
            internal set
            {
                this.readOnly = value;
            }
        }

        public DisplayValueUpdateType UpdateType
        {
            get
            {
                return updateType;
            }
            internal set
            {
                updateType = value;
            }
        }


        public string HelpId
        {
            get
            {
                return helpId;
            }
            internal set
            {
                helpId = value;
            }
        }

        public Control InPlaceControl
        {
            get
            {
                return inPlaceControl;
            }
            internal set
            {
                inPlaceControl = value;
            }
        }
    }
}
