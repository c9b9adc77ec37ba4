/*
 * Base for formatters that turn a FormatContext into display text.
 */
#nullable disable

internal abstract class ValueFormatter
{
    public abstract string Format(FormatContext context);

    protected ValueFormatter()
    {
    }
}
