/*
 * Declares the viewer's shared vocabulary: annotation tools, page-fit modes, error kinds, and the
 * callback signatures that report page, zoom and error changes.
 */
namespace VellaNia.Model
{
    public enum AnnotType
    {
        Other,
        Pointer,
        Pen,
        Eraser
    }

    public enum ViewMode
    {
        FIT_PAGE,
        FIT_WIDTH
    }

    public enum ViewerErrors
    {
        ERROR_OPEN_FILE,
        ERROR_SECURITY
    }

    public delegate void PageChangeHandler(int currentPage, int pageCount);
    public delegate void ZoomChangeHandler(double zoom);
    public delegate void ErrorHandler(ViewerErrors error, string message);
}
