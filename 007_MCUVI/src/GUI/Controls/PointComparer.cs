using System.Collections.Generic;
using System.Windows;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// An additional class that is used for sorting points in a collection according 
    /// to the values of X 
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IComparer&lt;System.Windows.Point&gt;" />
    public class PointComparer : IComparer<Point>
    {
        /// <summary>
        /// Compares two points according to its x-coordinate
        /// </summary>
        /// <param name="x">first point</param>
        /// <param name="y">second point</param>
        /// <returns>returns an integer to indicate whether the first point is greater, equal or smaller to the second point</returns>
        public int Compare(Point x, Point y)
        {
            // Point equality compares both X and Y, so identical points return 0 at once.
            if (x == y)
            {
                return 0;
            }

            //x greater for the sorting index to be greater, too
            if (x.X > y.X)
            {
                // Points with the larger X sort after those with the smaller X.
                return 1;
            }

            //The x-values of both points are equal
            else if (x.X == y.X)
            {
                //The y-coordinates are equal, therefore, both points are equal
                if (x.Y == y.Y)
                {
                    return 0;
                }

                //x is greater
                else if (x.Y > y.Y)
                {
                    // When X is equal, Y decides, so points are ordered by X and then by Y, both
                    // ascending.
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            //x is smaller
            else
            {
                // Any point with a smaller X sorts first.
                return -1;
            }
        }
    }
}
