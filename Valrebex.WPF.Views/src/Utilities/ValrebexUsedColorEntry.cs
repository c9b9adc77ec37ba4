/*
 * Immutable record holding a WPF Color and two strings, with equality by value.
 */
using System.Windows.Media;

namespace Valrebex.WPF.Views.Utilities;

public sealed record ValrebexUsedColorEntry(
    Color Color,
    string Source,
    string DisplayText);
