/*
 * Recognizes compound names that end in a quantitation slice suffix ("RA" or "Q" plus digits) and
 * folds those slice rows into their primary compound. Merge orders compounds so that each primary
 * is registered before its slices are met, attaches each slice to its primary, and records
 * slice-to-primary redirects. It then rewrites every internal-standard reference through those
 * redirects and returns only the compounds that were not absorbed. The name parsing, the slice
 * test and the sort key are shared by the public helpers and by Merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Valrebex.Shared.Core.Interfaces;

namespace TallaNor
{
    /// <summary>
    /// Merges additional quantitation slice rows (<c>NAME RA</c>, <c>NAME Q2</c>, ...) into their primary compound.
    /// </summary>
    public static class RaCompoundMerger
    {
        internal static bool IsRaName(string name) => TryParseQuantSlice(name, out _, out _);

        /// <summary>Sort order: internal standards before analytes, each primary before its additional slices.</summary>
        public static int GetImportSortOrder(Compound compound)
            => GetImportSortOrder(compound.IsIstd, IsAdditionalQuantSlice(compound));

        /// <summary>
        /// Produces 0 for an internal-standard primary, 1 for an internal-standard slice, 2 for an
        /// analyte primary and 3 for an analyte slice.
        /// </summary>
        public static int GetImportSortOrder(bool isIstd, bool isAdditionalQuantSlice)
            => (isIstd ? 0 : 2) + (isAdditionalQuantSlice ? 1 : 0);

        /// <summary>True when <paramref name="name"/> is an RA or slice row (e.g. <c>PSI Q6</c>).</summary>
        public static bool IsAdditionalQntKey(string name) => TryParseQuantSlice(name, out _, out _);

        /// <summary>Display name and whether the imported compound name carries a slice suffix.</summary>
        public static (string Name, bool IsAdditional) ParseImportedCompoundName(string? name)
        {
            var (n, q) = ParseImportedCompoundNameWithSlice(name);
            return (n, q != null);
        }

        /// <summary>
        /// Display name and optional slice suffix (<c>RA</c>, or <c>Q1</c>–<c>QN</c>).
        /// </summary>
        public static (string Name, string? SliceName) ParseImportedCompoundNameWithSlice(string? name)
        {
            string? n = name;
            // Null, empty or all-whitespace names become "Unknown" with no slice.
            if (string.IsNullOrWhiteSpace(n))
                return ("Unknown", null);

            if (TryParseQuantSlice(n, out string baseName, out string sliceName))
                return (baseName, sliceName);

            // A name without a recognized suffix keeps its leading whitespace and loses only
            // trailing whitespace.
            return (n.TrimEnd(), null);
        }

        /// <summary>
        /// Any one of three signs is enough to count as a slice: the RA-variant flag, a non-blank
        /// QntKey, or a suffix in the name itself.
        /// </summary>
        private static bool IsAdditionalQuantSlice(Compound compound)
            => compound.IsRaVariant
               || !string.IsNullOrWhiteSpace(compound.QntKey)
               || TryParseQuantSlice(compound.Name, out _, out _);

        internal static bool TryGetBaseName(string? name, out string baseName)
            => TryParseQuantSlice(name, out baseName, out _);

        internal static bool TryParseQuantSlice(string? name, out string baseName, out string sliceName)
        {
            baseName = string.Empty;
            sliceName = string.Empty;
            if (string.IsNullOrWhiteSpace(name))
                return false;

            // For example, "PSI q6 " trims to "PSI q6", the base group captures "PSI" and the
            // slice group captures "q6".
            string trimmed = name!.TrimEnd();
            Match m = QuantSliceSuffixPattern.Match(trimmed);
            if (!m.Success)
                return false;

            baseName = m.Groups["base"].Value.TrimEnd();
            sliceName = m.Groups["slice"].Value.Trim();
            // The suffix is normalized to upper case, so "ra" becomes "RA" and "q6" becomes "Q6".
            // The digits after "Q" are kept unchanged.
            if (sliceName.Equals("RA", StringComparison.OrdinalIgnoreCase))
                sliceName = "RA";
            else if (sliceName.Length >= 2 && (sliceName[0] == 'Q' || sliceName[0] == 'q'))
                sliceName = "Q" + sliceName[1..];

            return baseName.Length > 0 && sliceName.Length > 0;
        }

        /// <summary>
        /// The lazy base group with a required whitespace run means only the final token is taken
        /// as the suffix. "PSIQ6" does not match because there is no space, and "PSI Q" does not
        /// match because it has no digits.
        /// </summary>
        private static readonly Regex QuantSliceSuffixPattern = new(
            @"^(?<base>.+?)\s+(?<slice>RA|Q\d+)\s*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static void MergeSliceIntoPrimary(Compound primary, Compound slice)
        {
            primary.AdditionalQuantSlices.Add(slice);
            // The primary's own internal standard takes precedence. A slice's standard is used
            // only when the primary has none.
            if (primary.Istd == null && slice.Istd != null)
                primary.Istd = slice.Istd;
            // Calibration levels are combined only when the primary is an internal standard.
            if (primary.IsIstd)
                UnionLevels(primary, slice);
        }

        private static void UnionLevels(Compound primary, Compound slice)
        {
            foreach (ILevel level in slice.Levels)
            {
                string key = level.Name.Trim();
                // A level whose trimmed name already exists on the primary, compared
                // case-insensitively, is skipped. The primary's concentration wins in that case.
                if (primary.Levels.Any(l => string.Equals(l.Name.Trim(), key, StringComparison.OrdinalIgnoreCase)))
                    continue;
                // A new Level is added that carries only the slice level's name and concentration.
                primary.Levels.Add(new Level { Name = level.Name, Concentration = level.Concentration });
            }
        }

        private static void RemapIstdReferences(
            IReadOnlyList<ICompound> compounds,
            Dictionary<ICompound, ICompound> redirect)
        {
            foreach (ICompound compound in compounds)
            {
                RemapIstd(compound, redirect);
                if (compound is not Compound c)
                    continue;
                // Slices already attached to a primary are remapped as well, so their Istd is not
                // left pointing at an absorbed compound.
                foreach (ICompound slice in c.AdditionalQuantSlices)
                    RemapIstd(slice, redirect);
            }
        }

        private static void RemapIstd(ICompound compound, Dictionary<ICompound, ICompound> redirect)
        {
            if (compound.Istd == null)
                return;

            ICompound istd = compound.Istd;
            // Redirects are followed until the compound is not a key in the map. In practice that
            // is the primary a slice was folded into.
            while (redirect.TryGetValue(istd, out ICompound? next))
                istd = next;
            compound.Istd = istd;
        }

        /// <summary>
        /// Folds additional slice rows into their primary compound (matched by name and IS flag),
        /// redirects internal standard references to the primaries and returns the remaining compounds in import order.
        /// </summary>
        public static ICompound[] Merge(IReadOnlyCollection<ICompound> compounds)
        {
            List<ICompound> list = compounds.ToList();
            var primaries = new Dictionary<(string Name, bool IsIstd), Compound>();
            var redirect = new Dictionary<ICompound, ICompound>();
            var absorbed = new HashSet<ICompound>();

            // Primaries sort before their slices, so each slice finds its primary via the (Name, IsIstd) key.
            foreach (Compound compound in list.OfType<Compound>().OrderBy(c => GetImportSortOrder(c)))
            {
                if (!IsAdditionalQuantSlice(compound))
                {
                    // TryAdd keeps the first primary seen for a given trimmed name and flag, in
                    // sort order. Later duplicates stay in the output but never receive slices.
                    primaries.TryAdd((compound.Name.Trim(), compound.IsIstd), compound);
                    continue;
                }

                string baseName = compound.Name.Trim();
                // The key uses the slice's trimmed Name exactly as stored. The dictionary lookup
                // is case-sensitive, while the fallback search below ignores case.
                var key = (baseName, compound.IsIstd);
                if (!primaries.TryGetValue(key, out Compound? primary))
                {
                    primary = list.OfType<Compound>().FirstOrDefault(c =>
                        !absorbed.Contains(c)
                        && !IsAdditionalQuantSlice(c)
                        && string.Equals(c.Name.Trim(), baseName, StringComparison.OrdinalIgnoreCase)
                        && c.IsIstd == compound.IsIstd);
                    // A slice with no matching primary is not absorbed and stays in the result as
                    // a compound of its own.
                    if (primary == null)
                        continue;
                    primaries.TryAdd(key, primary);
                }

                MergeSliceIntoPrimary(primary, compound);
                redirect[compound] = primary;
                absorbed.Add(compound);
            }

            // This runs over the whole input list, absorbed slices included, so every reference to
            // a slice ends up pointing at its primary.
            RemapIstdReferences(list, redirect);

            // Only Compound instances are returned. The result is re-sorted so that internal
            // standards come before analytes, with any unabsorbed slices after their group's
            // primaries.
            return list
                .Where(c => !absorbed.Contains(c))
                .OfType<Compound>()
                .OrderBy(c => GetImportSortOrder(c))
                .Cast<ICompound>()
                .ToArray();
        }
    }
}
