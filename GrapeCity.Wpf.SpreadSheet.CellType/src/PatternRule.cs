/*
 * Binds an id and a pattern with option flags; PatternMatcher tries rules in list order and
 * reports the id of the rule that matched.
 */
using System;

internal class PatternRule
{
    private object _id;
    private PatternBase _pattern;
    private RuleFlags _options;

    /// <summary>
    /// Uses RuleFlags.None.
    /// </summary>
    public PatternRule(object id, PatternBase pattern) : this(id, pattern, RuleFlags.None)
    {
    }

    public PatternRule(object id, PatternBase pattern, RuleFlags option)
    {
        if (id == null || pattern == null)
        {
            // When both are null, the exception names id.
            throw new ArgumentNullException(id == null ? "id" : "pattern");
        }

        _id = id;
        _pattern = pattern;
        _options = option;
    }

    public object Id
    {
        get
        {
            return _id;
        }
    }

    public PatternBase Pattern
    {
        get
        {
            return _pattern;
        }
    }

    public RuleFlags Options
    {
        get
        {
            return _options;
        }
    }
}
