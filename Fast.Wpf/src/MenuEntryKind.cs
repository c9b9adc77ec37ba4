namespace Fast.Wpf
{
    /// <summary>Kind of a menu entry.</summary>
    public enum MenuEntryKind { Command, Check, Radio, Separator, Header }
}
