namespace FenvoRo
{
    /// <summary>
    /// Zoom values here are per-cent, so 100 means actual size.
    /// </summary>
    public class ViewerConstants
    {
        /// <summary>
        /// The default zoom factor value for the view in per-cent (%)
        /// </summary>
        public const double DefaultZoomValue = 100.0;
        /// <summary>
        /// Highlighter alpha value (0-255)
        /// </summary>
        public const int HighlighterAlpha = 80;
        /// <summary>
        /// The hightlighter opacity value 0.1 - 1
        /// </summary>
        public const double HighlighterOpacity = 0.3;
        /// <summary>
        /// All allowed zoom steps/factors
        /// </summary>
        public enum ZoomSteps
        {
            /// <summary>
            /// ZMin shares the value 25 with Z25, so Enum.ToString and Enum.GetName may yield
            /// either name for 25, and ZMax (50000) is not a step of its own.
            /// </summary>
            ZMin = 25,      // minimum zoom (hard coded!)
            Z25 = 25,
            Z50 = 50,
            Z75 = 75,
            Z100 = 100,
            Z125 = 125,
            Z150 = 150,
            Z200 = 200,
            Z300 = 300,
            Z400 = 400,
            Z500 = 500,
            Z1000 = 1000,
            Z2000 = 2000,
            Z3000 = 3000,
            Z4000 = 4000,
            Z8000 = 8000,
            Z16000 = 16000,
            Z32000 = 32000,
            ZMax = 50000    // maximum zoom (hard coded!)
        }

        /// <summary>
        /// Check if the zoom factor is allowed to use
        /// </summary>
        /// <param name="zoom">Zoom factor value to use</param>
        /// <returns>true if allowed</returns>
        public static bool AllowedZoom(double zoom)
        {
            // Both bounds are inclusive, so 25 and 50000 pass; values between steps also pass,
            // since only the range is checked.
            return (zoom >= (double)ZoomSteps.Z25 && zoom <= (double)ZoomSteps.ZMax);
        }
    }
}
