// Stand-in for EditTriggerContext (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class EditTriggerContext
{
    public global::GrapeCity.Wpf.SpreadSheet.CellType.ProcessNavigationKeys ProcessNavigationKeys { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditCaretPosition EditCaretPosition { get; set; }
    public global::System.Windows.Input.MouseEventArgs CellMouseEventArgs { get; set; }
    public global::System.Windows.Input.TouchEventArgs CellTouchEventArgs { get; set; }
    public string KeyDownText { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.ProcessNavigationKeys NavigationKeys { get; set; }
    public bool IsSpinUp { get; set; }
    public static global::EditTriggerContext FromDropDownButtonClick() => default!;
    public static global::EditTriggerContext FromDoubleClick(global::System.Windows.Input.MouseButtonEventArgs mouseButtonEventArgs) => default!;
    public static global::EditTriggerContext CreateDefault() => default!;
    public bool IsIncrement { get; set; }
    public static global::EditTriggerContext FromSpin(bool arg0) => default!;
    public static global::EditTriggerContext FromTextState(string text) => default!;
    public static global::EditTriggerContext Create() => default!;
    public static global::EditTriggerContext FromSpinButtonControl(bool arg0) => default!;
    public static global::EditTriggerContext FromLeftMouseDown(global::System.Windows.Input.MouseButtonEventArgs mouseButtonEventArgs) => default!;
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CellButtonActions KeyDown { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CellButtonActions InputKind { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditCaretPosition PreferredCaretPosition { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CellButtonActions TriggerCommandType { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CellButtonActions Action { get; set; }
}
