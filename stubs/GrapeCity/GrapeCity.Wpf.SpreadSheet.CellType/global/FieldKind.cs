// Stand-in for FieldKind (enum), the range mode of the date-time spin fields: the fields name its three modes in three ways
// (Multiple/Single/None, DataSource/Editing/Entry, UseCurrentValue/IgnoreBoundStep/IgnoreCurrentValue), one value each.
#nullable disable
internal enum FieldKind
{
    Multiple,
    Single,
    None,
    _ftc,
    DataSource = Multiple,
    Editing = Single,
    Entry = None,
    UseCurrentValue = Multiple,
    IgnoreBoundStep = Single,
    IgnoreCurrentValue = None,
}
