/*
 * Passes the position GetLastPosition gives with both flags false to target.m_hae as both
 * arguments.
 */
using GrapeCity.Windows.Text;

internal class MoveCaretToDocumentEnd : EditAction2
{
    public MoveCaretToDocumentEnd()
    {
    }

    public void Execute(OperationTarget target, OperationContext context)
    {
        CharPosition s_cp = TextPositionHelper.GetLastPosition(target, false, false);
        target.m_hae(s_cp, s_cp);
    }
}
