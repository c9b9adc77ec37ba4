/*
 * Passes the current SelectionStart to target.m_hae together with the position from
 * GetLastPosition(target, true, false).
 */
using GrapeCity.Windows.Text;

internal class ExtendSelectionToLineEnd : EditAction2
{
    public ExtendSelectionToLineEnd()
    {
    }

    public void Execute(OperationTarget target, OperationContext context)
    {
        CharPosition s_cp = TextPositionHelper.GetLastPosition(target, true, false);
        // Once SelectionEnd already reaches that point, the all-false position is used instead.
        if (target.SelectionEnd >= TextPositionHelper.m_amm(target, s_cp))
        {
            s_cp = TextPositionHelper.GetLastPosition(target, false, false);
        }
        target.m_hae(target.SelectionStart, s_cp);
    }
}
