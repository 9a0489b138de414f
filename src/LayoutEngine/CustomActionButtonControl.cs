/*
 * Button control whose type is always CustomActionButton. Its text is fixed at construction, while
 * the action is attached later through an internal setter, so ActionSource stays null until layout
 * code assigns it.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
    public class CustomActionButtonControl : Control
    {
        private readonly string buttonText;
        private CustomActionSource actionSource;

        internal CustomActionButtonControl(string buttonText)
            : base(ControlType.CustomActionButton)
        {
            this.buttonText = buttonText;
        }

        public string ButtonText
        {
            get
            {
                return buttonText;
            }
        }

        public CustomActionSource ActionSource
        {
            get
            {
                return actionSource;
            }
            internal set
            {
                actionSource = value;
            }
        }
    }
}
