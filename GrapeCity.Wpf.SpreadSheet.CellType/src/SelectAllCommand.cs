/*
 * Passes to target.m_hae the position m_amf returns for flags false and true, and the position
 * GetLastPosition gives with both flags false.
 */
using GrapeCity.Windows.Text;

internal class SelectAllCommand : EditAction2
{
    public SelectAllCommand()
    {
    }

    public void Execute(OperationTarget target, OperationContext context)
    {
        target.m_hae(TextPositionHelper.m_amf(target, false, true), TextPositionHelper.GetLastPosition(target, false, false));
    }
}
