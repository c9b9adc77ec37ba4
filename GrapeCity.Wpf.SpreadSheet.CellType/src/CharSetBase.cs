/// <summary>
/// Abstract base for a character set that exposes a current character, a character array and a
/// tokenizer, with static factories that pick a subclass by classifying the first character as
/// alphabet, hiragana or katakana (kana), or anything else (simple). Equality, hashing and the
/// operators all compare only Current.
/// </summary>
abstract class CharSetBase
{
    public abstract char[] Characters { get; }
    public abstract char Current { get; }
    public abstract ITokenizer CreateEnumerator();
    public override bool Equals(object other)
    {
        // Equal on Current alone, even across subclasses; GetHashCode matches this rule.
        return other is CharSetBase && Current == (other as CharSetBase).Current;
    }
    public override int GetHashCode()
    {
        return Current.GetHashCode();
    }
    /// <summary>
    /// Reference identity is checked first, so two nulls are equal; exactly one null gives false;
    /// otherwise Current decides, matching Equals.
    /// </summary>
    public static bool operator == (CharSetBase left, CharSetBase right)
    {
        if ((object)left == (object)right)
        {
            return true;
        }
        if ((object)left == null || (object)right == null)
        {
            return false;
        }
        return left.Current == right.Current;
    }
    public static bool operator != (CharSetBase left, CharSetBase right)
    {
        return !(left == right);
    }
    static public CharSetBase Create(char first)
    {
        if (CharClassifier.IsAlphabet(first))
        {
            return new AlphabetCharSet(first);
        }
        else if (CharClassifier.IsHiragana(first) || CharClassifier.IsKatakana(first))
        {
            return new KanaCharSet(first);
        }
        return new SimpleCharSet(first);
    }
    /// <summary>
    /// Only the kana set receives the second character; alphabet and simple sets ignore it, so
    /// Create('a','b') yields an AlphabetCharSet built from 'a' alone.
    /// </summary>
    static public CharSetBase Create(char first, char second)
    {
        if (CharClassifier.IsAlphabet(first))
        {
            return new AlphabetCharSet(first);
        }
        if (CharClassifier.IsHiragana(first) || CharClassifier.IsKatakana(first))
        {
            return new KanaCharSet(first, second);
        }
        return new SimpleCharSet(first);
    }
    /// <summary>
    /// At the last position (text "ab", index 1: Length 2 &lt;= 2) the one-character overload is
    /// used, so index+1 is never read; index itself must lie within text.
    /// </summary>
    static public CharSetBase Create(string text, int index)
    {
        if (text.Length <= index + 1)
        {
            return Create(text[index]);
        }
        return Create(text[index], text[index + 1]);
    }
    protected CharSetBase()
    {
    }

    public static global::CharSetBase m_adc(string source, int sourceIndex) => default!;
    public global::IP_hgo p_hgo { get; set; }
    public static global::IParse Parse(string source, int sourceIndex) => default!;
    public global::ITokenizer m_gzr() => default!;
}
