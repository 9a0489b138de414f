/*
 * Control that adds a step size, kept as an unparsed string; whoever creates it chooses the
 * ControlType passed to the base class.
 */
namespace torneTec.HostCoreServer.LayoutEngine
{
    public class RangeControl : Control
    {
        string stepSize;

        internal RangeControl(ControlType ctrlType)
            : base(ctrlType)
        { }

        public string StepSize
        {
            get
            {
                return this.stepSize;
            }
            set
            {
                this.stepSize = value;
            }
        }
    }
}
