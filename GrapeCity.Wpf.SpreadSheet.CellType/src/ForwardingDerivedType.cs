/*
 * Adds nothing to AlternateTextDisplay; the constructor hands both arguments straight to its base.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class ForwardingDerivedType : AlternateTextDisplay {
    public ForwardingDerivedType(DateTimeFieldsEditor editor, DisplayController2 controller) : base(editor, controller)
    {
    }
}
