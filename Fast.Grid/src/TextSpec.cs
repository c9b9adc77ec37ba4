using System.Windows.Media;

namespace Fast.Grid;

/// <summary>
/// Everything needed to draw one cell's text. <b>Record</b> (value equality):
/// two equal specs describe the same drawn text. The Typeface and size are
/// part of the equality, so a change of font or size makes specs differ.
/// </summary>
public readonly record struct TextSpec(
    string Text,
    Typeface Typeface,
    double FontSize,
    Brush Brush,
    HAlign HAlign,
    VAlign VAlign,
    double Rotation,
    bool Wrap,
    double PaddingX,
    double PaddingY,
    bool Underline = false);
