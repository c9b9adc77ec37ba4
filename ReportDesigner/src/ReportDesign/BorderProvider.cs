/*
 * Holds a constructor taking a rectangle and four untyped border arguments.
 */
using System.Windows;

namespace ReportDesign
{
    class BorderProvider
    {
        public BorderProvider(Rect rect, object p1, object p2, object p3, object p4)
        {
        }
    }
}
