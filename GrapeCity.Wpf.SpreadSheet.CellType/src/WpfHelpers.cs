/*
 * Static WPF helpers for fitting text, measuring a caret position and walking element trees.
 * TruncateToFit binary-searches for the longest prefix, counted in text elements, that a validator
 * accepts. MeasureMatchingLength compares the first line of a display string with an edit string
 * whose newline characters are removed. GetParentElement tries the logical parent, then the
 * templated parent, then the visual parent. IsRootElement and IsFocusWithinRoot both climb the
 * tree through that lookup.
 */
using GrapeCity.Spreadsheet;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
internal static class WpfHelpers
{
    internal static string TruncateToFit(string sr, TextValidator validator)
    {
        if (string.IsNullOrEmpty(sr))
        {
            return string.Empty;
        }

        if (validator == null)
        {
            return sr;
        }

        // Counting text elements rather than chars keeps surrogate pairs and combining sequences
        // whole.
        System.Globalization.StringInfo str = new System.Globalization.StringInfo(sr);
        int nStart = 0;
        int nEnd = str.LengthInTextElements;
        int nMid = (nStart + nEnd) / 2;
        string retVal = string.Empty;

        // A passing prefix of nMid elements moves nStart past it, and a failing one moves nEnd
        // below it. Example: five elements with a validator that accepts up to three. Mid 2
        // passes, so start becomes 3. Mid 4 fails, so end becomes 3 and the loop exits with nMid
        // still 4.
        while (nStart < nEnd)
        {
            nMid = (nStart + nEnd) / 2;
            if (validator != null && validator(str.SubstringByTextElements(0, nMid)))
            {
                nStart = nMid + 1;
            }
            else nEnd = nMid - 1;
        }

        // nStart stays 0 only when no tested prefix passed.
        if (nStart == 0)
        {
            retVal = string.Empty;
        }
        else
        {
            // Here the last tested prefix (nMid) passed, so try the longer prefix of nStart
            // elements and fall back to nMid.
            if (nMid < nStart)  // Move the mid to one of start or end.
            {
                if (!validator(str.SubstringByTextElements(0, nStart))) retVal = str.SubstringByTextElements(0, nMid);
                else retVal = str.SubstringByTextElements(0, nStart);
            }
            else
            {
                nMid = nMid > nStart ? nStart : nMid; // Make nMid inside the range [0, nStart]
                // In the example, nMid is clamped to 3, that prefix passes and three elements are
                // returned. If it failed, one element fewer is taken.
                if (!validator(str.SubstringByTextElements(0, nMid)))
                {
                    if (nMid > 1) retVal = str.SubstringByTextElements(0, nMid - 1);
                    else retVal = string.Empty;
                }
                else
                {
                    retVal = str.SubstringByTextElements(0, nMid);
                }
            }
        }

        return retVal;
    }

    public static Point TransformPoint(UIElement elementA, UIElement elementB, Point posAInElementA)
    {
        try
        {
            // TransformToVisual throws when the two elements share no visual ancestor, so the
            // origin (0,0) is returned instead.
            return elementA.TransformToVisual(elementB).Transform(posAInElementA);
        }
        catch
        {
            return new Point();
        }
    }

    public static int MeasureMatchingLength(string str1, string str2)
    {
        if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
        {
            return 0;
        }

        // Only text before the first newline counts, and a leading newline yields 0.
        int indexOfLineFeed = str1.IndexOfAny(NewLineFilter.NewLineChars.ToArray());
        if (indexOfLineFeed > 0)
        {
            str1 = str1.Substring(0, indexOfLineFeed);
        }
        else if (indexOfLineFeed == 0)
        {
            return 0;
        }

        str2 = string.Join(string.Empty, str2.Split(NewLineFilter.NewLineChars.ToArray()));

        System.Globalization.StringInfo displayString = new System.Globalization.StringInfo(str1);
        System.Globalization.StringInfo editString = new System.Globalization.StringInfo(str2);

        int caretpos = 0;
        // The result is in UTF-16 chars, found by matching text-element counts. Example: str1
        // "abc\ndef" and str2 "ab" trim str1 to "abc", and its first two elements give 2.
        if (displayString.LengthInTextElements <= editString.LengthInTextElements)
        {
            caretpos = str1.Length;
        }
        else
        {
            caretpos = displayString.SubstringByTextElements(0, editString.LengthInTextElements).Length;
        }

        return caretpos;
    }
    public static bool IsRootElement(DependencyObject element)
    {
        return GetParentElement(element) == null;
    }

    public static DependencyObject GetParentElement(DependencyObject element)
    {
        if (element is FrameworkElement || element is FrameworkContentElement)
        {
            DependencyObject dependencyObject = LogicalTreeHelper.GetParent(element);
            if (dependencyObject == null && element is FrameworkElement)
            {
                dependencyObject = ((FrameworkElement)element).TemplatedParent;
                if (dependencyObject == null && element is Visual)
                {
                    dependencyObject = System.Windows.Media.VisualTreeHelper.GetParent(element);
                }
            }

            return dependencyObject;
        }
        else if (element is Visual)
        {
            return System.Windows.Media.VisualTreeHelper.GetParent(element);
        }

        return null;
    }

    public static bool IsFocusWithinRoot(DependencyObject element)
    {
        DependencyObject dependencyObject = element;
        do
        {
            element = dependencyObject;
            dependencyObject = GetParentElement(element);
        } while (dependencyObject != null);

        // The topmost ancestor must be a UIElement, otherwise the result is false.
        return element is UIElement && ((UIElement)element).IsKeyboardFocusWithin;
    }
}
