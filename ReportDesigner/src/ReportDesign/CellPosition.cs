/*
 * Pairs a row and a column, with a static read-only Empty property.
 */
namespace ReportDesign
{
    class CellPosition
    {
        internal static CellPosition Empty { get; }
        internal int Column { get; set; }
        internal int Row { get; set; }

        public CellPosition(int v1, int v2)
        {
        }
    }
}
