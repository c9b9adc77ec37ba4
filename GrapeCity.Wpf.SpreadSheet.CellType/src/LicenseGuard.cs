/*
 * License checks that compare an assembly's trailing key token with a fixed list and walk type or
 * element trees to confirm an expected base type or host ancestor.
 */
using System;
using System.Windows;

internal static class LicenseGuard
{
    internal static void CheckAssemblyKey(System.Reflection.Assembly assembly)
    {
        var fullName = assembly.FullName;
        // Takes the last 16 characters of the full name; a full name shorter than that throws
        // ArgumentOutOfRangeException.
        var token = fullName.Substring(fullName.Length - 16);
        foreach (var knownToken in _publicKeyTokens)
        {
            if (string.Equals(token, knownToken, StringComparison.OrdinalIgnoreCase))
                return;
        }
    }

    internal static void CheckBaseTypeAssembly(object instance, Type baseType)
    {
        Type type = instance.GetType();
        // Stops at the type whose BaseType is baseType: for C : B : A with baseType A, B's
        // assembly is checked; no match throws.
        for (; type != null && type.BaseType != baseType; type = type.BaseType)
        {
        }
        if (type == null)
        {
            throw new InvalidOperationException();
        }
        CheckAssemblyKey(type.Assembly);
    }

    internal static void EnsureAncestorOfType(DependencyObject element, Type ancestorType)
    {
        DependencyObject current = element;
        // Returns at the first matching ancestor, throws on reaching a Window, Page or
        // AvalonAdapter first, and returns quietly if the parent chain ends.
        while ((current = VisualTreeFinder.GetVisualOrLogicalParent(current)) != null)
        {
            if (ancestorType.IsInstanceOfType(current))
                return;
            if (IsTopLevelContainer(current))
                throw new InvalidOperationException();
        }
    }

    static bool IsTopLevelContainer(DependencyObject element)
    {
        return element is Window || element is System.Windows.Controls.Page ||
            element.GetType().FullName == "System.Windows.Forms.Integration.AvalonAdapter";
    }

    static string[] _publicKeyTokens = { "5c5c8ff7a6858ccc" };
}
