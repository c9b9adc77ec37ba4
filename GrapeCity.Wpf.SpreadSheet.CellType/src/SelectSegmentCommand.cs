/*
 * Passes to target.m_hae the bounds of one segment chosen by index, or of the whole text when the
 * index is -1.
 */
using System;
using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class SelectSegmentCommand : EditAction2
{
    private int _segmentIndex = -1;

    public SelectSegmentCommand(int segmentIndex)
    {
        // Only values below -1 are rejected here.
        if (segmentIndex < -1)
        {
            throw new ArgumentOutOfRangeException("segmentIndex", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", "segmentIndex", segmentIndex.ToString(), -1));
        }
        else
        {
            _segmentIndex = segmentIndex;
        }
    }

    public void Execute(OperationTarget target, OperationContext context)
    {
        if (_segmentIndex == -1)
        {
            // Segment -1 with offsets 0 through target.Length covers the whole text.
            target.m_hae(new CharPosition(-1, 0), new CharPosition(-1, target.Length));
            return;
        }

        // The constructor cannot check the upper bound, so an index at or past SegmentList.Count is only
        // rejected here, when the command runs.
        if (_segmentIndex < target.SegmentList.Count)
        {
            // From offset 0 to the segment's Length: for example, index 2 with length 4 gives
            // (2,0) to (2,4).
            target.m_hae(new CharPosition(_segmentIndex, 0), new CharPosition(_segmentIndex, target.SegmentList[_segmentIndex].Length));
        }
        else
        {
            throw new ArgumentOutOfRangeException("segmentIndex");
        }
    }
}
