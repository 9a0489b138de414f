/*
 * Immutable reference to a custom action by id, with an optional type name. The one-argument
 * constructor leaves TypeName null, so callers must handle a null TypeName.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
    public class CustomActionSource
    {
        private readonly string actionId;
        private readonly string typeName;

        public CustomActionSource(string id)
        {
            actionId = id;
        }

        public CustomActionSource(string id, string typeName)
        {
            actionId = id;
            this.typeName = typeName;
        }

        public string TypeName
        {
            get
            {
                return typeName;
            }
        }

        public string ActionId
        {
            get
            {
                return actionId;
            }
        }
    }
}
