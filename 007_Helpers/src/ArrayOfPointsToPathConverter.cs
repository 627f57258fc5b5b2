using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Helpers
{
    /// <summary>
    /// Converts the binded array of points to data for the path object
    /// </summary>
    /// <remarks>
    /// Signal-Diagram everywhere in Software...
    /// </remarks>
    [ValueConversionAttribute(typeof(Point[]), typeof(System.Windows.Media.Geometry))]
    public class ArrayOfPointsToPathConverter : IValueConverter
    {
        /// <summary>
        /// The parameter sets whether the figure is filled and must be a boxed bool when given; it
        /// defaults to true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Grab the overriding-parameter for path-output
            bool bDocket = true;

            // A string such as "False" from XAML would throw on this cast.
            if (parameter != null)
                bDocket = ((bool)parameter);

            // Cast the array
            var points = (Point[])value;
            // A null value throws on Length; an empty array returns null, so no geometry is drawn.
            if (points.Length > 0)
            {
                // Bind the array to the path-output
                var pathfigure = new PathFigure(points[0], new List<PathSegment>(), bDocket);
                // Each later point adds a stroked straight segment.
                for (int i = 1; i < points.Length; i++)
                    pathfigure.Segments.Add(new LineSegment(points[i], true));
                PathGeometry g = new PathGeometry();
                g.Figures.Add(pathfigure);
                return g;
            }
            else
                return null;
        }

        /// <summary>
        /// Geometry cannot be turned back into points.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
