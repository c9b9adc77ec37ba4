/*
 * Describes a border line by a color and an untyped style, with static Empty and NoLine slots that
 * hold null until something assigns them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace ReportDesign
{
    class BorderLine
    {
        internal static BorderLine Empty { get; set; }
        internal static BorderLine NoLine { get; set; }
        internal Color Color { get; set; }
        internal object Style { get; set; }

        public BorderLine(Color darkRed, object thin)
        {
        }
    }
}
