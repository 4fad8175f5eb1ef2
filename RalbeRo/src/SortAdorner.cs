/*
 * Draws a small black triangle near the right edge of the adorned element, pointing up for
 * ascending and down for descending sort; Direction is fixed when the adorner is built.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;


namespace RalbeRo
{
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// Ten units wide and five high with the apex at the top, so the ascending marker points
        /// up.
        /// </summary>
        private static readonly Geometry _AscGeometry =
            Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

        private static readonly Geometry _DescGeometry =
            Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir) 
            : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Elements narrower than 20 units get no arrow at all.
            if (this.AdornedElement.RenderSize.Width < 20)
                return;

            // Example: a 100 by 25 header shifts the origin to (85, 10), so the triangle spans x
            // 85 to 95 and y 10 to 15, centred vertically.
            drawingContext.PushTransform(
                new TranslateTransform(
                    this.AdornedElement.RenderSize.Width - 15,
                    (this.AdornedElement.RenderSize.Height - 5) / 2));
            drawingContext.DrawGeometry(Brushes.Black,
                null,
                this.Direction == ListSortDirection.Ascending ? _AscGeometry : _DescGeometry);

            drawingContext.Pop();
        }

    }
}
