/*
 * Passes the current SelectionStart and the position m_amf returns for flags false and true to
 * target.m_hae.
 */
using GrapeCity.Windows.Text;

internal class ExtendSelectionToLineStart : EditAction2
{
    public ExtendSelectionToLineStart()
    {
    }

    public void Execute(OperationTarget target, OperationContext context)
    {
        CharPosition s_cp = TextPositionHelper.m_amf(target, false, true);
        target.m_hae(target.SelectionStart, s_cp);
    }
}
