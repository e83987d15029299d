using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VellaNia
{
    public class InkPoint
    {
        public InkPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
    }

    /// <summary>
    /// One stroke of canvas points, drawn on a WPF Canvas. An erased point leaves a gap (a null
    /// entry), so what is left of the stroke falls into unbroken runs.
    /// </summary>
    public class InkBase
    {
        private readonly List<InkPoint> _points = new List<InkPoint>();
        private readonly Path _path;
        private bool _isComplete = false;

        public InkBase(Color color, double width)
        {
            _path = new Path
            {
                Stroke = new SolidColorBrush(color),
                StrokeThickness = width,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                IsHitTestVisible = false
            };
        }

        public double Width
        {
            get { return _path.StrokeThickness; }
            set { _path.StrokeThickness = value; }
        }

        public void AddToCanvas(Canvas canvas)
        {
            if (_path.Parent == canvas)
                return;
            RemoveFromCanvas();
            canvas.Children.Add(_path);
        }

        public void RemoveFromCanvas()
        {
            Canvas parent = _path.Parent as Canvas;
            if (parent != null)
                parent.Children.Remove(_path);
        }

        /// <summary>
        /// Adds a point to the stroke while it is drawn. Returns true when the stroke's visual is
        /// on no canvas and must be added again.
        /// </summary>
        public bool AddPoint(InkPoint point)
        {
            if (!_isComplete)
            {
                _points.Add(point);
                Redraw();
            }
            return _path.Parent == null;
        }

        /// <summary>
        /// Ends the stroke, at lastPoint when one is given and the stroke does not already end there.
        /// </summary>
        public void CompleteStroke(InkPoint lastPoint)
        {
            InkPoint end = _points.LastOrDefault();
            if (lastPoint != null && (end == null || end.X != lastPoint.X || end.Y != lastPoint.Y))
                AddPoint(lastPoint);
            _isComplete = true;
        }

        /// <summary>
        /// Puts these points in place of the stroke's own, e.g. after the view was zoomed.
        /// </summary>
        public void SetPoints(IEnumerable<InkPoint> points)
        {
            _points.Clear();
            _points.AddRange(points);
            Redraw();
        }

        /// <summary>
        /// Removes the points within radius of center; true when any was removed.
        /// </summary>
        public bool Erase(InkPoint center, double radius)
        {
            bool erased = false;
            for (int i = 0; i < _points.Count; i++)
            {
                InkPoint point = _points[i];
                if (point != null && (point.X - center.X) * (point.X - center.X) + (point.Y - center.Y) * (point.Y - center.Y) <= radius * radius)
                {
                    _points[i] = null;
                    erased = true;
                }
            }
            return erased;
        }

        /// <summary>
        /// What is left of the stroke, split into its unbroken runs; none when it was erased whole.
        /// </summary>
        public List<List<InkPoint>> GetRuns()
        {
            List<List<InkPoint>> runs = new List<List<InkPoint>>();
            List<InkPoint> run = null;
            foreach (InkPoint point in _points)
            {
                if (point == null)
                {
                    run = null;
                    continue;
                }
                if (run == null)
                {
                    run = new List<InkPoint>();
                    runs.Add(run);
                }
                run.Add(point);
            }
            return runs;
        }

        /// <summary>
        /// Draws each run as a line; a run of one point shows as a dot.
        /// </summary>
        public void Redraw()
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                foreach (List<InkPoint> run in GetRuns())
                {
                    context.BeginFigure(new Point(run[0].X, run[0].Y), false, false);
                    context.PolyLineTo(run.Select(p => new Point(p.X, p.Y)).ToList(), true, true);
                }
            }
            _path.Data = geometry;
        }
    }
}
