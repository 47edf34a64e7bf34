// Stand-in for the maker's framework: the brush that recolours a vector image.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorveVia.UI.Framework.UiKit.Controls.Properties
{
    /// <summary>SvgBrush recolours every shape of an Image's vector (DrawingImage) source.</summary>
    public static class ImageProps
    {
        public static readonly DependencyProperty SvgBrushProperty =
            DependencyProperty.RegisterAttached("SvgBrush", typeof(Brush), typeof(ImageProps), new PropertyMetadata(null, OnSvgBrushChanged));

        private static void OnSvgBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image { Source: DrawingImage drawingImage } image && e.NewValue is Brush brush)
            {
                var recoloured = drawingImage.Clone();
                Recolour(recoloured.Drawing, brush);
                image.SetCurrentValue(Image.SourceProperty, recoloured);
            }
        }

        private static void Recolour(Drawing drawing, Brush brush)
        {
            switch (drawing)
            {
                case GeometryDrawing geometryDrawing:
                    if (geometryDrawing.Brush != null)
                    {
                        geometryDrawing.Brush = brush;
                    }

                    if (geometryDrawing.Pen != null)
                    {
                        geometryDrawing.Pen.Brush = brush;
                    }

                    break;
                case DrawingGroup group:
                    foreach (var child in group.Children)
                    {
                        Recolour(child, brush);
                    }

                    break;
            }
        }
    }
}
