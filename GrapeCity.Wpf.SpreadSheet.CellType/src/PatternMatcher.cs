/*
 * Splits a string into a chain of matches using an ordered list of rules. FindFirst seeds an empty
 * match at index 0, and each NextMatch scans on from the previous end. At each position, the first
 * rule in list order that matches and passes IsAllowed yields a rule match, and any text before it
 * becomes a ContinuedMatch that remembers the pending rule. Each match links to the one before it,
 * and IsAllowed walks that chain against the Forward and Backward relations. A match whose start
 * equals the text length ends the chain.
 */
using System;
using System.Collections;
using System.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class PatternMatcher
{
    public const char DefaultEscape = '\\';
    /// <summary>
    /// Compared by identity; it is the RuleId of text no rule covers unless the constructor
    /// supplies another value.
    /// </summary>
    public static readonly object DefaultMatchValue = new object();
    public static readonly object SentinelValue = new object();
    private char _escape = '\\';
    /// <summary>
    /// Starts at int.MinValue and rises only in Add; Remove and the indexer setter leave it
    /// unchanged, so a ContinuedMatch can only detect added rules.
    /// </summary>
    private int _version = -2147483648;
    /// <summary>
    /// List order is match priority: at each position the first matching rule wins, not the
    /// longest.
    /// </summary>
    private IList _rules = new ArrayList();

    private object _defaultValue = DefaultMatchValue;

    private RelationCollection _forward = new RelationCollection();
    private RelationCollection _backward = new RelationCollection();

    public PatternMatcher()
    {
    }

    public PatternMatcher(char escape, object defaultValue)
    {
        _escape = escape;
        _defaultValue = defaultValue;
    }

    public PatternRule this[int index]
    {
        get
        {
            return (PatternRule)_rules[index];
        }
        set
        {
            _rules[index] = value;
        }
    }

    public int Count
    {
        get
        {
            return _rules.Count;
        }
    }

    public void Add(PatternRule item)
    {
        _version++;
        _rules.Add(item);
    }

    public void Remove(PatternRule item)
    {
        _rules.Remove(item);
    }

    public PatternMatch FindFirst(string text)
    {
        // The seed has start 0 and length 0, so it is never Success; it only heads the chain and
        // makes scanning begin at 0.
        PatternMatch result = new PatternMatch(this, text);
        return result.NextMatch();
    }

    public RelationCollection Forward
    {
        get
        {
            return _forward;
        }
    }

    public RelationCollection Backward
    {
        get
        {
            return _backward;
        }
    }

    public PatternMatchCollection FindAll(string text)
    {
        // For example, with one LiteralPattern "ab" rule and text "xxab", the result holds "xx" as
        // a ContinuedMatch and then "ab" as the rule match; empty text gives an empty collection.
        ArrayList result = new ArrayList();
        for (PatternMatch match = FindFirst(text); match.Success; match = match.NextMatch())
        {
            result.Add(match);
        }
        return new PatternMatchCollection(result);
    }

    internal class PatternMatch
    {
        private PatternMatcher _owner;
        private int _start;
        private int _length;
        private PatternRule _rule;

        private PatternMatch _previous;
        private string _text;

        public PatternMatch(PatternMatcher owner, string text)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner", "Match Must have a valid owner.");
            }

            this._owner = owner;
            this._text = text;
        }

        public virtual bool Success
        {
            get
            {
                // Zero length or a start at the text end is unsuccessful; for "abc", start 3 with
                // length 0 marks the end.
                return _start >= 0 && _start < this._text.Length && _length > 0 && !(_start + _length > this._text.Length);
            }
        }

        public virtual object RuleId
        {
            get
            {
                if (!Success)
                {
                    return null;
                }

                if (_rule == null)
                {
                    return this._owner._defaultValue;
                }

                return _rule.Id;
            }
        }

        public virtual string Text
        {
            get
            {
                if (!Success)
                {
                    return string.Empty;
                }

                string result = this._text.Substring(_start, _length);

                // ContinuedMatch is excluded because its _rule is the rule after its text. A rule
                // match whose pattern is an IPatternMatcher returns its Unescape result, such as a
                // quoted span without its delimiters.
                if (!(this is ContinuedMatch) && _rule != null && _rule.Pattern is IPatternMatcher)
                {
                    result = (_rule.Pattern as IPatternMatcher).Unescape(result);
                }

                return result;
            }
        }

        public virtual PatternMatch NextMatch()
        {
            string text = this._text;
            int offset = _start + _length;
            bool hasEscape = false;

            // At or past the end, returns an unsuccessful match whose start is the text length,
            // still linked to this one.
            if (offset >= text.Length)
            {
                PatternMatch result = new PatternMatch(this._owner, text);
                result._start = text.Length;
                result._previous = this;

                return result;
            }

            int ruleCount = this._owner.Count;

            int i = offset;
            int matchLength = 0;
            PatternRule matchedRule = null;

            for (; i < text.Length; i++)
            {
                for (int j = 0; j < ruleCount; j++)
                {
                    PatternRule rule = this._owner[j];
                    // First pass: rules with any RuleFlags._ani bit set are tried even where the
                    // escape character stands.
                    if ((rule.Options & (RuleFlags._ani)) != 0)
                    {
                        int length = rule.Pattern.MatchLength(text, i);
                        // A matching rule that IsAllowed refuses is passed over, and later rules
                        // are still tried.
                        if (length > 0 && IsAllowed(rule.Id))
                        {
                            matchLength = length;
                            matchedRule = rule;
                            break;
                        }
                    }
                }

                if (matchedRule != null)
                {
                    break;
                }

                // An escape skips itself and the next character, so neither pass can start a match
                // on the escaped character; an escape at the very end throws.
                if (text[i] == this._owner._escape)
                {
                    hasEscape = true;
                    i++;
                    if (i == text.Length)
                    {
                        throw new FormatException(SR.GetString("FormatException.WouldHaveCharacterAfterEscape"));
                    }
                }
                else
                {
                    for (int j = 0; j < ruleCount; j++)
                    {
                        PatternRule rule = this._owner[j];
                        // Second pass: rules that lack at least one RuleFlags._ani bit.
                        if ((rule.Options & (RuleFlags._ani)) != (RuleFlags._ani))
                        {
                            int length = rule.Pattern.MatchLength(text, i);
                            if (length > 0 && IsAllowed(rule.Id))
                            {
                                matchLength = length;
                                matchedRule = rule;
                                break;
                            }
                        }
                    }

                    if (matchedRule != null)
                    {
                        break;
                    }
                }
            }

            if (i > text.Length)
            {
                i = text.Length;
            }

            if (matchedRule != null)
            {
                if (i == offset)
                {
                    PatternMatch result = new PatternMatch(this._owner, this._text);
                    result._start = offset;
                    result._length = matchLength;
                    result._rule = matchedRule;
                    result._previous = this;
                    return result;
                }
                else
                {
                    // The text from offset up to the rule match becomes a ContinuedMatch that
                    // keeps matchLength and the rule, so its NextMatch can return the rule match
                    // without scanning again.
                    ContinuedMatch match = new ContinuedMatch(this._owner, this._text, hasEscape, matchLength);

                    match._start = offset;
                    match._length = i - offset;
                    match._rule = matchedRule;
                    match._previous = this;
                    return match;
                }
            }
            else
            {
                // No rule matched, so the rest of the text becomes one ContinuedMatch with a null
                // _rule and no _previous; because it reaches the end, its NextMatch ends the
                // chain.
                ContinuedMatch result = new ContinuedMatch(this._owner, this._text, hasEscape, matchLength);
                result._start = offset;
                result._length = i - offset;
                result._rule = matchedRule;
                return result;
            }
        }

        /// <summary>
        /// A rule is rejected when this match, or any earlier match in the chain, has an id that
        /// the Forward relations list as a linked source of the rule's id. A rule is also rejected
        /// when the Backward relations list linked targets for its id and none of them occurs in
        /// the chain.
        /// </summary>
        private bool IsAllowed(object id)
        {
            // Example: a Forward Normal relation from A to B makes GetLinkedSources return A for
            // B, so B is refused once A appears in the chain.
            Object[] ids = this._owner.Forward.GetLinkedSources(new Object[] { id });
            if (ids.Length != 0)
            {
                for (PatternMatch match = this; match != null; match = match._previous)
                {
                    if (match.RuleId != null && ((IList)ids).Contains(match.RuleId))
                    {
                        return false;
                    }
                }
            }

            // Example: a Backward Normal relation from B to A makes B allowed only after a match
            // with id A.
            ids = this._owner.Backward.GetLinkedTargets(new Object[] { id });
            if (ids.Length != 0)
            {
                for (PatternMatch match = this; match != null; match = match._previous)
                {
                    if (match.RuleId != null && ((IList)ids).Contains(match.RuleId))
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plain text that precedes a pending rule match; its _rule is the rule that follows it.
        /// </summary>
        private class ContinuedMatch : PatternMatch
        {
            private int _matchLength;
            private bool _hasEscape;
            private int _version;

            public ContinuedMatch(PatternMatcher owner, string text, bool replace, int length) : base(owner, text)
            {
                this._owner = owner;
                _hasEscape = replace;
                // Captured so NextMatch can tell whether rules were added since this match was
                // built.
                _version = owner._version;
                _matchLength = length;
            }

            public override string Text
            {
                get
                {
                    if (!_hasEscape)
                    {
                        return base.Text;
                    }

                    if (!Success)
                    {
                        return string.Empty;
                    }

                    if (_length <= 0)
                    {
                        return string.Empty;
                    }

                    StringBuilder result = new StringBuilder();

                    string text = base.Text;

                    // Each escape is dropped and the character after it is kept, so with escape
                    // '\' the text a\*b reads a*b. A run never ends right after an escape, so
                    // text[i] after the skip is in range.
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (text[i] == this._owner._escape)
                        {
                            i++;
                        }

                        result.Append(text[i]);
                    }

                    return result.ToString();
                }
            }

            public override object RuleId
            {
                get
                {
                    if (!Success)
                    {
                        return null;
                    }

                    // Always the default value, even though _rule is set to the following rule.
                    return this._owner._defaultValue;
                }
            }

            public override PatternMatch NextMatch()
            {
                if (_start + _length >= this._text.Length)
                {
                    PatternMatch result = new PatternMatch(this._owner, this._text);
                    result._start = this._text.Length;
                    result._previous = this;

                    return result;
                }

                // When no rule has been added since, the pending rule is checked again at this
                // run's end and reused without a rescan; otherwise base.NextMatch scans anew from
                // there. _rule is not null here, since a null rule only occurs on runs that reach
                // the end.
                if (_version == this._owner._version
                    && _rule.Pattern.MatchLength(this._text, _start + _length) != 0)
                {
                    PatternMatch match = new PatternMatch(this._owner, this._text);

                    match._start = _start + _length;
                    match._length = _matchLength;
                    match._rule = _rule;
                    match._previous = this;

                    return match;
                }

                return base.NextMatch();
            }
        }

        public object cimoo { get; set; }
        public object MatchKind { get; set; }
    }

    internal class PatternMatchCollection : System.Collections.CollectionBase
    {
        public PatternMatchCollection(System.Collections.ICollection matches)
        {
            if (matches == null)
            {
                matches = new PatternMatch[0];
            }

            InnerList.AddRange(matches);
        }

        public PatternMatch this[int index]
        {
            get
            {
                return InnerList[index] as PatternMatch;
            }
        }
    }
}
