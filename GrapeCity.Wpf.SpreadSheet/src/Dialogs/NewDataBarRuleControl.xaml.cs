namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// NewDataBarRuleControl.xaml 的交互逻辑
    /// </summary>
    internal partial class NewDataBarRuleControl : BaseEditRuleControl
    {
    }
}
