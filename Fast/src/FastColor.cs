namespace Fast;

/// <summary>
/// Platform-neutral ARGB color backing <see cref="IdentityColor"/>. Storage is
/// <b>ARGB</b> bytes — alpha first, exactly like <see cref="IdentityColor.Argb"/> — so
/// construction, hex parsing, and packing match the platform <c>Color</c> types. Lives here (not
/// in Fast.Grid) so the platform-neutral <see cref="IdentityColor"/> carries a real color and
/// still equals across consumers.
/// </summary>
public readonly record struct FastColor(byte A, byte R, byte G, byte B)
{
    /// <summary>ARGB construction — matches platform <c>FromArgb(a, r, g, b)</c>.</summary>
    public static FastColor FromArgb(byte a, byte r, byte g, byte b) => new(a, r, g, b);

    /// <summary>RGB construction with an opaque alpha.</summary>
    public static FastColor FromRgb(byte r, byte g, byte b) => new(255, r, g, b);

    /// <summary>
    /// Parse a <c>#RRGGBB</c> or <c>#AARRGGBB</c> hex string (leading <c>#</c> optional).
    /// </summary>
    public static FastColor FromHex(string hex)
    {
        // TrimStart drops every leading '#'. Non-hex digits make Convert.ToByte throw
        // FormatException, and a null string throws before that. "#FF8000" gives A 255, R 255, G
        // 128, B 0.
        hex = hex.TrimStart('#');
        if (hex.Length == 6)
            return new FastColor(255, Convert.ToByte(hex[0..2], 16), Convert.ToByte(hex[2..4], 16), Convert.ToByte(hex[4..6], 16));
        if (hex.Length == 8)
            return new FastColor(Convert.ToByte(hex[0..2], 16), Convert.ToByte(hex[2..4], 16), Convert.ToByte(hex[4..6], 16), Convert.ToByte(hex[6..8], 16));
        // Any other length is rejected, including three-digit shorthand. The message shows the
        // string without its '#'.
        throw new FormatException($"Invalid color hex string '{hex}'.");
    }

    /// <summary>Packed 0xAARRGGBB — matches the <see cref="IdentityColor.Argb"/> packing.</summary>
    public uint ToArgb() => ((uint)A << 24) | ((uint)R << 16) | ((uint)G << 8) | B;

    /// <summary><c>#AARRGGBB</c> hex string.</summary>
    public string ToHex() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";

    /// <summary>Copy with a new alpha — handy for overlay tints.</summary>
    public FastColor WithAlpha(byte alpha) => this with { A = alpha };

    /// <summary>
    /// Best readable <b>foreground</b> for this color as a fill, by perceived luminance
    /// (Rec. 601). Bright fills (yellow/cyan) get black; dark fills get white.
    /// </summary>
    public FastColor ContrastForeground()
    {
        // The weights sum to 1, so luminance falls in 0..1. Alpha is ignored.
        var luminance = (0.299 * R + 0.587 * G + 0.114 * B) / 255.0;
        // Yellow (255,255,0) gives 0.886, so black. Mid grey 128 gives 0.502 and pure red gives
        // 0.299, so both get white.
        return luminance > 0.55 ? FromRgb(0, 0, 0) : FromRgb(255, 255, 255);
    }

    /// <summary>Perceptual lighten: interpolate each channel toward 255 by <paramref name="factor"/> in 0..1 (0 = unchanged, 1 = white). Keeps hue and alpha; used for light background tints of an opaque identity color.</summary>
    public FastColor Lighten(double factor) => new(
        A,
        (byte)Math.Clamp(R + (255 - R) * factor, 0, 255),
        (byte)Math.Clamp(G + (255 - G) * factor, 0, 255),
        (byte)Math.Clamp(B + (255 - B) * factor, 0, 255));

    /// <summary>Perceptual darken: interpolate each channel toward 0 by <paramref name="factor"/> in 0..1. Keeps hue and alpha; used for dark background tints so auto-contrast type picks white (mirrors <see cref="Lighten"/> for a light tint → black type).</summary>
    public FastColor Darken(double factor) => new(
        A,
        (byte)Math.Clamp(R * (1 - factor), 0, 255),
        (byte)Math.Clamp(G * (1 - factor), 0, 255),
        (byte)Math.Clamp(B * (1 - factor), 0, 255));

    /// <summary>Same as <see cref="ToHex"/>.</summary>
    public override string ToString() => ToHex();
}
