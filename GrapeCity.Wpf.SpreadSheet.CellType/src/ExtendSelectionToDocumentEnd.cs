/*
 * Passes the current SelectionStart and the position GetLastPosition gives with both flags false
 * to target.m_hae.
 */
using GrapeCity.Windows.Text;

internal class ExtendSelectionToDocumentEnd : EditAction2
{
    public ExtendSelectionToDocumentEnd()
    {
    }

    public void Execute(OperationTarget target, OperationContext context)
    {
        CharPosition s_cp = TextPositionHelper.GetLastPosition(target, false, false);
        target.m_hae(target.SelectionStart, s_cp);
    }
}
