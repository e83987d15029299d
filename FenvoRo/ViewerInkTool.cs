using System.Windows.Media;

namespace ViewerSBSDKUtilities
{
    /// <summary>
    /// What the viewer draws and erases with.
    /// </summary>
    public class ViewerInkTool
    {
        public ViewerInkTool()
        {
            PenColor = Colors.Black;
            PenWidth = 3;
            EraserWidth = 30;
        }

        public Color PenColor { get; set; }
        public int PenWidth { get; set; }
        public int EraserWidth { get; set; }
    }
}
