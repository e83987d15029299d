using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace FenvoRo
{
    /// <summary>
    /// Draws the eraser's circle at the pointer that erases.
    /// </summary>
    internal class EraserAdorner : Adorner
    {
        private Point _currentPoint;

        public EraserAdorner(UIElement adornedElement, int pointId) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public int EraserWidth { get; set; }

        public Point CurrentPoint
        {
            get { return _currentPoint; }
            set
            {
                _currentPoint = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawEllipse(null, new Pen(Brushes.DimGray, 1), _currentPoint, EraserWidth / 2.0, EraserWidth / 2.0);
        }
    }
}
