// Stand-in for NumericSegment (class) of the maker's input-control library: a segment holding a bounded whole number of a fixed width (a day, minute or year part).
#nullable disable
public class NumericSegment : global::DateDefaults
{
    public NumericSegment(int maximumLength, int minValue, int maxValue) => m_hab(maximumLength, minValue, maxValue);

    public bool IsRequired { get; set; }
    public bool p_ads { get; set; }
    public int MinValue { get; set; }
    public int MaxValue { get; set; }
    public int Value { get; set; }

    /// <summary>Sets the width and the bounds of the number.</summary>
    public void m_hab(int maximumLength, int minValue, int maxValue)
    {
        MaximumLength = maximumLength;
        MinValue = minValue;
        MaxValue = maxValue;
    }

    /// <summary>Sets the number, shown with leading zeros to the segment's width.</summary>
    public void m_haa(int value)
    {
        Value = value;
        Text = value < 0 ? string.Empty : value.ToString(new string('0', global::System.Math.Max(1, MaximumLength)), global::System.Globalization.CultureInfo.InvariantCulture);
        CurrentLength = Text.Length;
    }
}
