/*
 * Deletes a selection, or, when the caret is collapsed, first extends the selection from its start
 * to a position that TextPositionHelper derives from the end, then removes it. The removal result
 * is OR-ed into the context.
 */
using System.Collections.Generic;

internal class DeleteKeyBehavior : EditAction2
{
    public DeleteKeyBehavior()
    {
    }

    public void ProcessDelete(OperationTarget target, GrapeCity.Windows.Text.OperationContext context)
    {
        if (target.SelectionStart == target.SelectionEnd)
        {
            var end = target.SelectionEnd;
            if (target.IsPlainTextMode)
            {
                // At offset 0 in plain-text mode nothing is removed and the context result stays
                // unchanged.
                if (end.Offset <= 0)
                    return;
            }
            else
            {
                // At the very start of the first segment nothing is removed.
                if (end.SegmentIndex == 0 && end.Offset == 0)
                    return;
                var segmentedText = (SegmentedText)(object)target;
                // In hidden mode a Full segment is treated as a unit: the end moves to offset 0 of
                // that segment before the helper runs.
                if (segmentedText.IsHidden)
                {
                    var segment = segmentedText.Segments[segmentedText.SelectionEnd.SegmentIndex];
                    if (segment != null && segment.Status == GrapeCity.Windows.Text.SegmentStatus.Full)
                        end = new GrapeCity.Windows.Text.CharPosition(target.SelectionEnd.SegmentIndex, 0);
                }
            }

            end = TextPositionHelper.m_amd(target, end);
            target.SetSelection(target.SelectionStart, end);
        }

        context.OperationResult |= target.Remove();
    }
}
