/*
 * A Button that clips the image in its template part ItemImage to an ellipse once the template is
 * applied.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace TaldeNo.MainPage.Elements
{
    public class ImageButton : Button
    {
        public override void OnApplyTemplate()
        {
            Image imgItemImage = this.GetTemplateChild("ItemImage") as Image;
            if (imgItemImage != null)
            {
                GeometryDrawing geometrydrawing = new GeometryDrawing();
                // The 50/50/50 geometry only sets the shape. DrawingBrush stretches its drawing to
                // fill the masked image by default, so the mask is an ellipse fitted to the
                // image's bounds.
                geometrydrawing.Geometry = new EllipseGeometry(new Point(50, 50), 50, 50);
                geometrydrawing.Brush = Brushes.Black;
                geometrydrawing.Pen = new Pen(Brushes.Black, 0.1); ;
                DrawingBrush drawingBrush = new DrawingBrush(geometrydrawing);
                imgItemImage.OpacityMask = drawingBrush;
            }

            base.OnApplyTemplate();
        }
    }
}
