/*
 * Variable definition that holds a fixed string value next to the id passed to
 * VariableDefinitionBase; both are set only at construction.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
    internal sealed class SimpleValue : VariableDefinitionBase
    {
        private readonly string value;

        public SimpleValue(string id, string value)
            : base(id)
        {
            this.value = value;
        }

        public string Value
        {
            get
            {
                return this.value;
            }
        }
    }
}
