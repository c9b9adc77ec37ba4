using System;
using GrapeCity.Windows.Text;

delegate void ValueChangedHandler(object sender, _bf e);

delegate bool TextValidator(string text);

/// <summary>
/// An object bound to an owner. OwnerChanged is raised when Owner is replaced.
/// </summary>
interface IOwnable<TOwner>
{
    TOwner Owner { get; set; }
    void Run();
    event EventHandler OwnerChanged;
}
/// <summary>
/// Defines the ways the value may change after  operation.
/// </summary>
enum EditAction
{
    /// <summary>
    /// The value has not changed.
    /// </summary>
    Empty,
    /// <summary>
    /// The value changed by inserting.
    /// </summary>
    Insert,
    /// <summary>
    /// The value changed by deleting.
    /// </summary>
    Delete,
    /// <summary>
    /// The value changed by replacing.
    /// </summary>
    Replace,
    /// <summary>
    /// The value changed by pasting.
    /// </summary>
    Paste,
}
/// <summary>
/// Defines the various locations at which components may be inserted.
/// </summary>
enum ContentPosition
{
    /// <summary>
    /// Places this component after all other child components.
    /// </summary>
    AfterContent,
    /// <summary>
    /// Places this component before all other child components.
    /// </summary>
    BeforeContent,
    Inside,
    Above,
    Below,
    Overlay,
}

/// <summary>
/// Single-bit values, so they can be combined. For example, First | Third is 5.
/// </summary>
[Flags]
internal enum EditOptions
{
    None = 0,
    First = 1,
    Second = 2,
    Third = 4,
    Fourth = 8,
}

/// <summary>
/// Branding text used for product captions.
/// </summary>
internal static class BrandingInfo
{
    public const string DesignProductName = "Spread Design for WPF";
    public const string ProductName = "Spread for WPF";
    public const string CopyrightNotice = "Copyright © 2004-2026 SOLDENIX inc.";
}
