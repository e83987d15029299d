using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using pdftron.PDF;
using pdftron.PDF.Annots;
using VellaNia;

namespace FenvoRo
{
    /// <summary>
    /// One ink stroke: its ink on the canvas, and its page points, which are written to the PDF.
    /// </summary>
    internal class AnnotStroke
    {
        public AnnotStroke(Color color, double width)
        {
            Color = color;
            Width = width;
            PagePoints = new List<Point>();
            InkComponent = new InkBase(color, width);
        }

        public InkBase InkComponent { get; private set; }
        public Color Color { get; private set; }
        /// <summary>
        /// The width on the canvas, at the view's current zoom.
        /// </summary>
        public double Width { get; set; }
        public List<Point> PagePoints { get; private set; }

        public void AddPagePoint(Point point)
        {
            PagePoints.Add(point);
        }

        /// <summary>
        /// Ends the stroke where it is, e.g. when the pen left its page.
        /// </summary>
        public void CompleteCurrentStroke()
        {
            InkComponent.CompleteStroke(null);
        }
    }

    /// <summary>
    /// The ink of one page: its strokes on the canvas, and the erasing of them.
    /// </summary>
    internal class FreeHandAnnot
    {
        private readonly Canvas _canvas;
        private readonly List<AnnotStroke> _strokes = new List<AnnotStroke>();
        private readonly Dictionary<int, AnnotStroke> _activeStrokes = new Dictionary<int, AnnotStroke>();
        private readonly HashSet<InkBase> _modifiedStrokes = new HashSet<InkBase>();
        private readonly Dictionary<InkBase, List<List<InkPoint>>> _splitStrokes = new Dictionary<InkBase, List<List<InkPoint>>>();
        private double _eraserRadius = 0;
        private Point _lastEraserPoint;

        public FreeHandAnnot(Canvas canvas)
        {
            _canvas = canvas;
        }

        public int PageNum { get; set; }

        /// <summary>
        /// Adds the stroke at the place of stroke number originalStrokeId, or after all (-1).
        /// </summary>
        public void AddStroke(AnnotStroke stroke, int originalStrokeId)
        {
            _strokes.Insert(originalStrokeId >= 0 && originalStrokeId <= _strokes.Count ? originalStrokeId : _strokes.Count, stroke);
        }

        public void AddActiveStroke(int pointId, AnnotStroke stroke)
        {
            _activeStrokes[pointId] = stroke;
        }

        public AnnotStroke GetActiveStroke(int pointId)
        {
            AnnotStroke stroke;
            return _activeStrokes.TryGetValue(pointId, out stroke) ? stroke : null;
        }

        public void RemoveActiveStroke(int pointId)
        {
            _activeStrokes.Remove(pointId);
        }

        public bool HasStrokes()
        {
            return _strokes.Count > 0;
        }

        /// <summary>
        /// Erases the ink within half the eraser's width of the point (canvas coordinates).
        /// </summary>
        public List<InkBase> StartErasing(Point point, int width)
        {
            _eraserRadius = width / 2.0;
            _lastEraserPoint = point;
            return EraseAt(point);
        }

        /// <summary>
        /// Erases along the way from the last eraser point, in steps of half the eraser's radius,
        /// so that a fast move leaves no ink between.
        /// </summary>
        public List<InkBase> ContinueErasing(Point point)
        {
            Vector way = point - _lastEraserPoint;
            int steps = Math.Max(1, (int)Math.Ceiling(way.Length / Math.Max(_eraserRadius / 2, 1)));
            List<InkBase> erased = new List<InkBase>();
            for (int i = 1; i <= steps; i++)
                erased.AddRange(EraseAt(_lastEraserPoint + way * i / steps));
            _lastEraserPoint = point;
            return erased.Distinct().ToList();
        }

        public List<InkBase> EndErasing(Point point)
        {
            return ContinueErasing(point);
        }

        private List<InkBase> EraseAt(Point point)
        {
            List<InkBase> erased = new List<InkBase>();
            foreach (AnnotStroke stroke in _strokes)
            {
                if (stroke.InkComponent.Erase(new InkPoint(point.X, point.Y), _eraserRadius))
                    erased.Add(stroke.InkComponent);
            }
            return erased;
        }

        public void UpdateInkDislayElememts(List<InkBase> inks)
        {
            foreach (InkBase ink in inks)
                ink.Redraw();
        }

        public void AddToModifiedStrokes(List<InkBase> inks)
        {
            _modifiedStrokes.UnionWith(inks);
        }

        /// <summary>
        /// Breaks each erased stroke into the runs of ink that are left of it.
        /// </summary>
        public void SplitInkAnnotations()
        {
            foreach (InkBase ink in _modifiedStrokes)
                _splitStrokes[ink] = ink.GetRuns();
            _modifiedStrokes.Clear();
        }

        /// <summary>
        /// Puts one stroke for each run in place of the erased stroke, with its page points got
        /// through the viewer; a stroke erased whole is dropped.
        /// </summary>
        public void ConvertInkStrokesToAnnostrokes(PDFViewWPF viewer)
        {
            foreach (AnnotStroke stroke in _strokes.Where(s => _splitStrokes.ContainsKey(s.InkComponent)).ToList())
            {
                int index = _strokes.IndexOf(stroke);
                _strokes.RemoveAt(index);
                stroke.InkComponent.RemoveFromCanvas();
                foreach (List<InkPoint> run in _splitStrokes[stroke.InkComponent])
                {
                    AnnotStroke part = new AnnotStroke(stroke.Color, stroke.Width);
                    foreach (InkPoint point in run)
                    {
                        double x = point.X - viewer.GetHScrollPos();
                        double y = point.Y - viewer.GetVScrollPos();
                        viewer.ConvScreenPtToPagePt(ref x, ref y, PageNum);
                        part.AddPagePoint(new Point(x, y));
                    }
                    part.InkComponent.SetPoints(run);
                    part.CompleteCurrentStroke();
                    part.InkComponent.AddToCanvas(_canvas);
                    AddStroke(part, index++);
                }
            }
            _splitStrokes.Clear();
        }

        /// <summary>
        /// Places the strokes again from their page points, after a zoom or resize, and scales
        /// their widths by the zoom's ratio.
        /// </summary>
        public void DrawAnnots(PDFViewWPF viewer, int page, double zoomRatio)
        {
            foreach (AnnotStroke stroke in _strokes)
            {
                stroke.Width *= zoomRatio;
                stroke.InkComponent.Width = stroke.Width;
                stroke.InkComponent.SetPoints(stroke.PagePoints.Select(p =>
                {
                    double x = p.X;
                    double y = p.Y;
                    viewer.ConvPagePtToScreenPt(ref x, ref y, page);
                    return new InkPoint(x + viewer.GetHScrollPos(), y + viewer.GetVScrollPos());
                }).ToList());
            }
        }

        /// <summary>
        /// Writes each stroke on the page as an ink annotation (page points, width in page units);
        /// with removeFromCanvas, the strokes are then taken off the canvas.
        /// </summary>
        public void WriteAnnotsToPDFPage(PDFViewWPF viewer, pdftron.PDF.Page page, bool removeFromCanvas)
        {
            foreach (AnnotStroke stroke in _strokes.Where(s => s.PagePoints.Count > 0))
                page.AnnotPushBack(new Ink(new[] { stroke.PagePoints }, stroke.Color, stroke.Width / viewer.GetZoom()));
            if (removeFromCanvas)
                CleanAllDrawing();
        }

        public void CleanAllDrawing()
        {
            foreach (AnnotStroke stroke in _strokes)
                stroke.InkComponent.RemoveFromCanvas();
            _strokes.Clear();
            _activeStrokes.Clear();
        }
    }
}
