/*
 * Value converter that returns a recoloured copy of a DrawingImage, walking its drawing tree and
 * replacing brushes with Foreground while the source image stays as it was.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace galvadex.client.OL.OutlookToolbar.Wpf
{
    /// <summary>
    /// Recolours a vector image: every filled or stroked geometry of a copy of the drawing is
    /// painted with Foreground. Other image sources pass through unchanged.
    /// </summary>
    [ValueConversion(typeof(ImageSource), typeof(ImageSource))]
    public class DrawingImageBrushConverter : IValueConverter
    {
        public Brush Foreground { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or a missing Foreground also returns the input unchanged.
            if (!(value is DrawingImage image) || Foreground == null)
                return value;

            // Clone makes a deep, modifiable copy, so the image the binding supplies is not
            // changed, even when it is a frozen shared resource.
            var drawing = image.Drawing.Clone();
            Recolour(drawing);
            return new DrawingImage(drawing);
        }

        private void Recolour(Drawing drawing)
        {
            if (drawing is DrawingGroup group)
            {
                foreach (var child in group.Children)
                    Recolour(child);
            }
            else if (drawing is GeometryDrawing geometry)
            {
                // Only a geometry that already has a fill or pen gets the colour; an unfilled
                // shape stays unfilled, and other drawing kinds are left as they are.
                if (geometry.Brush != null)
                    geometry.Brush = Foreground;
                if (geometry.Pen != null)
                    geometry.Pen.Brush = Foreground;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
