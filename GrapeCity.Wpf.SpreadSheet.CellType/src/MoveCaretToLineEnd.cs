/*
 * Passes one position to target.m_hae as both arguments: GetLastPosition(target, true, false), or
 * the all-false position once SelectionEnd already reaches the first.
 */
using GrapeCity.Windows.Text;

internal class MoveCaretToLineEnd : EditAction2
{
    public MoveCaretToLineEnd()
    {
    }

    public void Execute(OperationTarget target, OperationContext context)
    {
        CharPosition s_cp = TextPositionHelper.GetLastPosition(target, true, false);
        if (target.SelectionEnd >= TextPositionHelper.m_amm(target, s_cp))
        {
            s_cp = TextPositionHelper.GetLastPosition(target, false, false);
        }
        target.m_hae(s_cp, s_cp);
    }
}
