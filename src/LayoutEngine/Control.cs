/*
 * Base layout control that records only its ControlType, fixed at construction; the internal
 * constructor means only this assembly can create controls.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
    public class Control
    {
        private readonly ControlType controlType;

        internal Control(ControlType ctrlType)
        {
            controlType = ctrlType;
        }

        public ControlType ControlType
        {
            get
            {
                return controlType;
            }
        }
    }
}
