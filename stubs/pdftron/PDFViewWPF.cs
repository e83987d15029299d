// Stand-in for the PDFTron SDK's WPF viewer control: not the real SDK, and no renderer. Pages are
// laid out as blank sheets of their size at the zoom, one below the other (two side by side when
// facing), and the only content drawn on them is their ink annotations, as lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using pdftron.PDF.Annots;
using WinRect = System.Windows.Rect;

namespace pdftron.PDF
{
    public class PDFViewWPF : ScrollViewer
    {
        public enum PagePresentationMode
        {
            e_single_page,
            e_single_continuous,
            e_facing_continuous
        }

        public enum PageViewMode
        {
            e_fit_page,
            e_fit_width,
            e_zoom
        }

        public enum ToolMode
        {
            Pan,
            Annotation_Edit
        }

        private const double PageSpacing = 10;

        /// <summary>
        /// The Canvas the ink is drawn on; it draws the pages beneath its children.
        /// </summary>
        private sealed class PagesCanvas : Canvas
        {
            private readonly PDFViewWPF _view;

            public PagesCanvas(PDFViewWPF view)
            {
                _view = view;
            }

            protected override void OnRender(DrawingContext dc)
            {
                base.OnRender(dc);
                _view.RenderPages(dc);
            }
        }

        private readonly PagesCanvas _canvas;
        /// <summary>
        /// Where each page that is shown lies on the canvas (in content coordinates).
        /// </summary>
        private readonly SortedDictionary<int, WinRect> _pageRects = new SortedDictionary<int, WinRect>();
        private PDFDoc _doc = null;
        private PagePresentationMode _presentationMode = PagePresentationMode.e_single_continuous;
        private PageViewMode _viewMode = PageViewMode.e_fit_width;
        private ToolMode _toolMode = ToolMode.Pan;
        private double _zoom = 1.0;
        private double _raisedZoom = double.NaN;
        private int _currentPage = 0;
        private Point? _panStart = null;
        private Point _panStartOffset;

        public event RoutedEventHandler CurrentPageNumberChanged;
        public event RoutedEventHandler CurrentZoomChanged;

        public PDFViewWPF()
        {
            _canvas = new PagesCanvas(this) { Background = Brushes.Transparent };
            Content = _canvas;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            _canvas.MouseWheel += (sender, e) => OnContentMouseWheel(sender, e);
            _canvas.MouseLeftButtonDown += (sender, e) =>
            {
                OnContentMouseLeftButtonDown(sender, e);
                if (e.ClickCount == 2)
                    OnContentMouseDoubleClick(sender, e);
            };
            _canvas.MouseMove += (sender, e) => OnContentMouseMove(sender, e);
            _canvas.MouseLeftButtonUp += (sender, e) => OnContentMouseLeftButtonUp(sender, e);
            ScrollChanged += (sender, e) => UpdateCurrentPage();
        }

        public int CurrentPageNumber
        {
            get { return _currentPage; }
        }

        public int GetPageCount()
        {
            return _doc == null ? 0 : _doc.GetPageCount();
        }

        public PDFDoc GetDoc()
        {
            return _doc;
        }

        public void SetDoc(PDFDoc doc)
        {
            _doc = doc;
            _currentPage = 0;
            _raisedZoom = double.NaN;
            ScrollToHome();
            SetCurrentPage(GetPageCount() > 0 ? 1 : 0);
            UpdatePageLayout();
        }

        public void CloseDoc()
        {
            _doc = null;
            SetCurrentPage(0);
            UpdatePageLayout();
        }

        public void SetPagePresentationMode(PagePresentationMode mode)
        {
            _presentationMode = mode;
        }

        public void SetPageViewMode(PageViewMode mode)
        {
            _viewMode = mode;
        }

        public void SetBackgroundColor(Color color)
        {
            Background = _canvas.Background = new SolidColorBrush(color);
        }

        public void SetToolMode(ToolMode mode)
        {
            _toolMode = mode;
        }

        public Canvas GetCanvas()
        {
            return _canvas;
        }

        public double GetZoom()
        {
            return _zoom;
        }

        public void SetZoom(double zoom)
        {
            _viewMode = PageViewMode.e_zoom;
            _zoom = zoom;
            UpdatePageLayout();
        }

        public double GetHScrollPos()
        {
            return HorizontalOffset;
        }

        public double GetVScrollPos()
        {
            return VerticalOffset;
        }

        /// <summary>
        /// Redraws the pages, e.g. after annotations were added to them.
        /// </summary>
        public void Update()
        {
            _canvas.InvalidateVisual();
        }

        /// <summary>
        /// Lays the pages out again; in a fit mode the zoom follows the control's size first.
        /// CurrentZoomChanged is raised when the zoom changed.
        /// </summary>
        public void UpdatePageLayout()
        {
            _pageRects.Clear();
            IEnumerable<int> shown = _presentationMode == PagePresentationMode.e_single_page
                ? Enumerable.Repeat(_currentPage, _currentPage > 0 ? 1 : 0)
                : Enumerable.Range(1, GetPageCount());
            int perRow = _presentationMode == PagePresentationMode.e_facing_continuous ? 2 : 1;
            List<List<int>> rows = shown.Select((page, i) => new { page, row = i / perRow })
                .GroupBy(p => p.row, p => p.page).Select(g => g.ToList()).ToList();
            double viewWidth = ActualWidth - SystemParameters.VerticalScrollBarWidth;

            if (_viewMode != PageViewMode.e_zoom && rows.Count > 0)
            {
                double zoom = double.MaxValue;
                foreach (List<int> row in rows)
                {
                    zoom = Math.Min(zoom, (viewWidth - (row.Count + 1) * PageSpacing) / row.Sum(page => PageBox(page).Width()));
                    if (_viewMode == PageViewMode.e_fit_page)
                        zoom = Math.Min(zoom, (ActualHeight - 2 * PageSpacing) / row.Max(page => PageBox(page).Height()));
                }
                if (zoom > 0)
                    _zoom = zoom;
            }

            Func<List<int>, double> rowWidth = row => row.Sum(page => PageBox(page).Width() * _zoom) + (row.Count + 1) * PageSpacing;
            double contentWidth = Math.Max(viewWidth, rows.Count == 0 ? 0 : rows.Max(rowWidth));
            double top = PageSpacing;
            foreach (List<int> row in rows)
            {
                double left = (contentWidth - rowWidth(row)) / 2 + PageSpacing;
                foreach (int page in row)
                {
                    _pageRects[page] = new WinRect(left, top, PageBox(page).Width() * _zoom, PageBox(page).Height() * _zoom);
                    left += _pageRects[page].Width + PageSpacing;
                }
                top += row.Max(page => _pageRects[page].Height) + PageSpacing;
            }
            _canvas.Width = Math.Max(0, contentWidth);
            _canvas.Height = top;
            _canvas.InvalidateVisual();

            if (_zoom != _raisedZoom)
            {
                _raisedZoom = _zoom;
                Raise(CurrentZoomChanged);
            }
        }

        /// <summary>
        /// The page at a point of the control; -1 where there is none.
        /// </summary>
        public int GetPageNumberFromScreenPt(double x, double y)
        {
            Point content = new Point(x + HorizontalOffset, y + VerticalOffset);
            foreach (KeyValuePair<int, WinRect> entry in _pageRects)
            {
                if (entry.Value.Contains(content))
                    return entry.Key;
            }
            return -1;
        }

        /// <summary>
        /// From a point of the control to page points (origin at the page's bottom left).
        /// </summary>
        public void ConvScreenPtToPagePt(ref double x, ref double y, int pageNumber)
        {
            WinRect rect;
            if (!_pageRects.TryGetValue(pageNumber, out rect))
                return;
            Rect box = PageBox(pageNumber);
            x = box.x1 + (x + HorizontalOffset - rect.Left) / _zoom;
            y = box.y2 - (y + VerticalOffset - rect.Top) / _zoom;
        }

        public void ConvPagePtToScreenPt(ref double x, ref double y, int pageNumber)
        {
            WinRect rect;
            if (!_pageRects.TryGetValue(pageNumber, out rect))
                return;
            Rect box = PageBox(pageNumber);
            x = rect.Left + (x - box.x1) * _zoom - HorizontalOffset;
            y = rect.Top + (box.y2 - y) * _zoom - VerticalOffset;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdatePageLayout();
        }

        /// <summary>
        /// Ctrl and the wheel zoom; in single page mode the wheel alone turns the page.
        /// </summary>
        protected virtual void OnContentMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                SetZoom(_zoom * (e.Delta > 0 ? 1.25 : 0.8));
                e.Handled = true;
            }
            else if (_presentationMode == PagePresentationMode.e_single_page)
            {
                int page = _currentPage + (e.Delta < 0 ? 1 : -1);
                if (page >= 1 && page <= GetPageCount())
                {
                    SetCurrentPage(page);
                    UpdatePageLayout();
                }
                e.Handled = true;
            }
        }

        protected virtual void OnContentMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Takes the mouse until the button is released; with the Pan tool, a drag scrolls.
        /// </summary>
        protected virtual void OnContentMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _canvas.CaptureMouse();
            if (_toolMode == ToolMode.Pan)
            {
                _panStart = e.GetPosition(this);
                _panStartOffset = new Point(HorizontalOffset, VerticalOffset);
            }
        }

        protected virtual void OnContentMouseMove(object sender, MouseEventArgs e)
        {
            if (_panStart.HasValue)
            {
                Vector moved = e.GetPosition(this) - _panStart.Value;
                ScrollToHorizontalOffset(_panStartOffset.X - moved.X);
                ScrollToVerticalOffset(_panStartOffset.Y - moved.Y);
            }
        }

        protected virtual void OnContentMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _panStart = null;
            _canvas.ReleaseMouseCapture();
        }

        private Rect PageBox(int pageNumber)
        {
            return _doc.GetPage(pageNumber).CropBox;
        }

        private void SetCurrentPage(int page)
        {
            if (page == _currentPage)
                return;
            _currentPage = page;
            Raise(CurrentPageNumberChanged);
        }

        /// <summary>
        /// While scrolling, the current page is the one at the middle of the view.
        /// </summary>
        private void UpdateCurrentPage()
        {
            if (_presentationMode == PagePresentationMode.e_single_page)
                return;
            double middle = VerticalOffset + ViewportHeight / 2;
            foreach (KeyValuePair<int, WinRect> entry in _pageRects)
            {
                if (entry.Value.Bottom + PageSpacing >= middle)
                {
                    SetCurrentPage(entry.Key);
                    return;
                }
            }
        }

        private void Raise(RoutedEventHandler handler)
        {
            if (handler != null)
                handler(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Draws each page shown as a white sheet, and its ink annotations on it.
        /// </summary>
        private void RenderPages(DrawingContext dc)
        {
            foreach (KeyValuePair<int, WinRect> entry in _pageRects)
            {
                WinRect rect = entry.Value;
                Page page = _doc.GetPage(entry.Key);
                Rect box = page.CropBox;
                dc.DrawRectangle(Brushes.White, new Pen(Brushes.DimGray, 1), rect);
                // Only Ink annotations are drawn, from their paths, colour and width; the PDFTron
                // SDK draws each visible annotation from its appearance stream.
                foreach (Ink ink in page.Annots.OfType<Ink>())
                {
                    Pen pen = new Pen(new SolidColorBrush(ink.Color), ink.Width * _zoom)
                    {
                        StartLineCap = PenLineCap.Round,
                        EndLineCap = PenLineCap.Round,
                        LineJoin = PenLineJoin.Round
                    };
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext context = geometry.Open())
                    {
                        foreach (List<Point> path in ink.Paths.Where(path => path.Count > 0))
                        {
                            IList<Point> points = path.Select(p => new Point(rect.Left + (p.X - box.x1) * _zoom, rect.Top + (box.y2 - p.Y) * _zoom)).ToList();
                            context.BeginFigure(points[0], false, false);
                            context.PolyLineTo(points, true, true);
                        }
                    }
                    dc.DrawGeometry(null, pen, geometry);
                }
            }
        }
    }
}
