using System.Windows.Input;

namespace SMARTInkBase.SBSDK
{
    public enum InputType
    {
        Mouse,
        Pen,
        Touch,
        Eraser
    }

    public static class HIDHelper
    {
        public static InputType GetInputTypeFromMouseEventArgs(MouseEventArgs e)
        {
            return GetInputType(e.StylusDevice);
        }

        public static InputType GetInputTypeFromStylusDown(StylusDownEventArgs e)
        {
            return GetInputType(e.StylusDevice);
        }

        /// <summary>
        /// No stylus is the mouse, a touch tablet is touch, an inverted stylus is the eraser, else the pen.
        /// </summary>
        private static InputType GetInputType(StylusDevice stylusDevice)
        {
            if (stylusDevice == null)
                return InputType.Mouse;
            if (stylusDevice.TabletDevice != null && stylusDevice.TabletDevice.Type == TabletDeviceType.Touch)
                return InputType.Touch;
            return stylusDevice.Inverted ? InputType.Eraser : InputType.Pen;
        }
    }
}
