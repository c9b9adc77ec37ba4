/*
 * Turns a (source, property) pair naming a navigator property into help text for the Names and
 * Description panels. Two frozen tables hold the content: Summaries maps pairs to one-line plain
 * text, and HtmlBodies maps a smaller set of pairs to full HTML pages that BuildHtmlBodies
 * assembles through Doc and the Prop, Fn, Rel and Ex helpers. FormatHelp is the main path. It
 * tries the curated HTML body first, then the summary, then the caller's fallback text, and wraps
 * the last two with a generated usage formula. It then hands the dotted name and the body to
 * FunctionDescriptions.WithFunctionTitleHeader. Both tables are built once, when the class is
 * first used, and match keys through PropertyKeyComparer, which compares source and property
 * ordinally but ignoring case.
 */
using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
using Spreado.Functions.Metadata;

#nullable enable

namespace Spreado.Design
{
    /// <summary>
    /// Built-in descriptions for common Valrebex navigator properties (Source + Name), shown in Names / Description panels.
    /// Curated for day-to-day use; not a complete property dump.
    /// </summary>
    public static class ValrebexNameDescriptions
    {
        /// <summary>
        /// Builds the dotted display name used as link text in Prop and as the page title in
        /// FormatHelp. The source must be non-null because it is trimmed unconditionally. A null,
        /// empty or whitespace property returns only the trimmed source. For example, (" Result ",
        /// " KeySelected") gives "Result.KeySelected", while ("Sample", "") gives "Sample". The
        /// table lookups do not trim their arguments, so this trimming affects only what is
        /// displayed.
        /// </summary>
        public static string FormatQualifiedName(string source, string property) =>
            string.IsNullOrWhiteSpace(property)
                ? source.Trim()
                : source.Trim() + "." + property.Trim();

        /// <summary>
        /// Returns the one-line plain-text summary for the pair, or string.Empty when no candidate
        /// key matches. It never returns null, which lets FormatHelp test the result with
        /// IsNullOrWhiteSpace and lets other callers concatenate it directly. The result is plain
        /// table text with no Usage section or header added.
        /// </summary>
        public static string GetSummary(string source, string property)
        {
            // Walks the candidate keys in priority order and stops at the first hit, so an earlier
            // key shadows any later one that also has a summary.
            foreach (var key in LookupKeys(source, property))
            {
                // The table's comparer makes this match ignore case, so ("sample", "smpkey")
                // returns the Sample.SmpKey summary.
                if (Summaries.TryGetValue(key, out var summary))
                    return summary;
            }

            // An empty string stands for "no summary". FormatHelp then substitutes its fallback
            // text.
            return string.Empty;
        }

        /// <summary>
        /// Try-pattern lookup of a curated HTML body. It returns false when no candidate key is in
        /// HtmlBodies. On success, html is the raw body without the title header that FormatHelp
        /// adds.
        /// </summary>
        public static bool TryGetHtml(string source, string property, out string html)
        {
            // Uses the same candidate order as GetSummary, so both lookups agree on which key wins
            // for a given pair.
            foreach (var key in LookupKeys(source, property))
            {
                // The null-forgiving operator lets TryGetValue write into the non-nullable out
                // parameter. On a miss, the loop simply moves on to the next candidate key.
                if (HtmlBodies.TryGetValue(key, out html!))
                    return true;
            }

            // On a miss, html holds null despite its non-nullable type, so callers must read it
            // only after a true return.
            html = null!;
            // A false result sends FormatHelp down the summary and BuildDefaultHtml path.
            return false;
        }

        /// <summary>
        /// Produces the sequence of keys that GetSummary and TryGetHtml probe, in priority order.
        /// Both lookups share it, so any key added here changes both lookups in the same way.
        /// </summary>
        private static IEnumerable<(string Source, string Property)> LookupKeys(string source, string property)
        {
            // Yields the pair exactly as passed, with no trimming or prefix stripping; only the
            // comparer's case-insensitive match applies. For example, ("result", "keyselected")
            // finds the ("Result", "KeySelected") entry, but " Result" with a leading space does
            // not.
            yield return (source, property);
        }

        /// <summary>
        /// Builds the complete help page for a pair. The order of preference is the curated HTML
        /// body, then the table summary, then fallbackSummary, and only the first path skips
        /// BuildDefaultHtml. For example, ("Batch", "Name") has no curated body, so the page is its
        /// table summary in a paragraph plus a Usage section showing =Q.Batch("Name"). ("Result",
        /// "KeyRejected") has a curated body, which is used unchanged under the header.
        /// </summary>
        public static string FormatHelp(string source, string property, string fallbackSummary)
        {
            // The title uses the trimmed dotted form, even though the lookups below use the
            // untrimmed arguments.
            var name = FormatQualifiedName(source, property);

            // A curated body is already complete, with its own Usage, Related and Examples
            // sections, so it is wrapped unchanged and the summary table is not consulted at all.
            if (TryGetHtml(source, property, out var html))
                return FunctionDescriptions.WithFunctionTitleHeader(name, html);

            // Reached only for pairs without a curated body. Keys that exist in both tables never
            // get here through FormatHelp, so their Summaries text is not shown by this method.
            var summary = GetSummary(source, property);
            // A null or blank fallback becomes empty, so BuildDefaultHtml then omits the summary
            // paragraph instead of writing an empty one.
            if (string.IsNullOrWhiteSpace(summary))
                summary = fallbackSummary ?? string.Empty;

            // A non-blank property still yields a Usage section even when no summary exists. Only
            // a blank property combined with no summary and no fallback gives an empty body under
            // the header.
            return FunctionDescriptions.WithFunctionTitleHeader(name, BuildDefaultHtml(source, property, summary));
        }

        /// <summary>
        /// Assembles the curated HTML pages into a mutable dictionary, one Doc call per key, which
        /// the HtmlBodies initializer then freezes. It runs once per process, during type
        /// initialization, so an exception thrown here would surface as a
        /// TypeInitializationException on first use of any member. Entries are written with the
        /// indexer, so assigning the same key twice silently keeps the later body.
        /// </summary>
        private static Dictionary<(string Source, string Property), string> BuildHtmlBodies()
        {
            // Holds the Related rows shared by the sample-key pages. Doc only reads the array
            // while rendering each page's string, so one instance serves all those entries. Pages
            // that use it list their own property among the rows; for example, the KeyRejected
            // page includes Result.KeyRejected.
            var sampleKeyRelated = new[]
            {
                Rel("Result", "IsIneligibleForSmpKeyAuto", "Reject gate used by auto-pick and KeySource."),
                Rel("Result", "KeyRejected", "Per-result sample-key reject."),
                Rel("Result", "AutoSelectedForSmpKey", "Automatic winner flag."),
                Rel("Result", "IsManualSelectedForSmpKey", "User pin for the sample-key group."),
                Rel("Result", "KeySelected", "Effective reported result for the key."),
                Rel("Result", "PassesIdentityCheck", "Separate identity gate; not part of IsIneligibleForSmpKeyAuto."),
                Rel("Sample", "SampleRejected", "Rejects every result on the sample."),
                Rel("Sample", "SmpKey", "Group that competes for one reported result."),
            };

            // Uses the same case-insensitive comparer as the frozen copy, so keys that differ only
            // in case overwrite one another during building exactly as they would collide at
            // lookup.
            var dict = new Dictionary<(string Source, string Property), string>(PropertyKeyComparer.Instance);

            // This is the largest page in the table. Doc always emits summary, remarks, extraHtml,
            // Usage, Related and Examples in that order, whatever order the named arguments are
            // written in. The h3 subsections in extraHtml therefore land between the remarks
            // paragraph and Doc's own h2 Usage heading. Every Prop and Fn call is evaluated as the
            // string is concatenated, so all links in the page are fixed at type initialization.
            dict[("Result", "IsIneligibleForSmpKeyAuto")] = Doc(
                summary:
                    "True when this result cannot be chosen by <b>automatic</b> sample-key reporting, because a reject is in effect.",
                remarks:
                    "This is a computed flag, not a stored TSV field. It is the reject half of sample-key selection.",
                extraHtml:
                    "<p><code>IsIneligibleForSmpKeyAuto = KeyRejected OR Sample.SampleRejected</code></p>" +
                    "<p>Sample-key reporting (Key Review / SuperCell / " + Fn("Q.KeyCompound") + ") picks <b>one</b> result per analyte name " +
                    "inside each " + Prop("Sample", "SmpKey") + " group. Replicates that share a key compete; only the winner is reported.</p>" +
                    "<h3>When it is TRUE</h3>" +
                    "<ul>" +
                    "<li>This result is key-rejected (" + Prop("Result", "KeyRejected") + ").</li>" +
                    "<li>Or the owning sample is rejected (" + Prop("Sample", "IsRejected") + "). That blocks <i>every</i> result on that sample, for every analyte.</li>" +
                    "</ul>" +
                    "<h3>What happens when it is TRUE</h3>" +
                    "<ul>" +
                    "<li>Auto ranking never assigns " + Prop("Result", "AutoSelectedForSmpKey") + " to this result.</li>" +
                    "<li>" + Prop("Result", "KeySelected") + " is false, even if a stale auto or manual flag is still set.</li>" +
                    "<li>The Results grid <b>Key src</b> column is blank (not <code>A</code> or <code>M</code>).</li>" +
                    "<li>" + Fn("Q.KeyCompound") + " will not report this result as the chosen value for the key.</li>" +
                    "</ul>" +
                    "<h3>What this flag is <i>not</i></h3>" +
                    "<ul>" +
                    "<li>It is <b>not</b> the peak-candidate reject (" + Prop("Result", "IsRejected") + " / " + Prop("Candidate", "IsRejected") + "). " +
                    "Those control which peak/result is active <i>inside one sample</i>.</li>" +
                    "<li>It is <b>not</b> an identity failure. Results that fail " + Prop("Result", "PassesIdentityCheck") +
                    " (qualifier ratio outside tolerance <i>and</i> Q below the effective threshold) are also skipped by auto-pick, but " +
                    "<code>IsIneligibleForSmpKeyAuto</code> stays false. Use " + Prop("Result", "QualifierMatch") + " / " + Prop("Result", "QF") + " for that.</li>" +
                    "</ul>" +
                    "<h3>How to clear it</h3>" +
                    "<ul>" +
                    "<li>Uncheck Key <b>rej</b> on the result, or uncheck Sample <b>rej</b>.</li>" +
                    "<li>Pinning this result (Key <b>sel</b>) clears both this result’s key-reject and the sample reject, then marks " +
                    Prop("Result", "IsManualSelectedForSmpKey") + ".</li>" +
                    "</ul>" +
                    "<p>After a reject is cleared, auto-pick runs again among remaining eligible SuperCells: identity must pass, then ranking prefers not-above-curve, " +
                    "then lowest dilution exponent, then lowest " + Prop("Result", "FinalConcentration") + ", then earliest acquisition time.</p>",
                usage: CompoundUsage("Result.IsIneligibleForSmpKeyAuto"),
                related: sampleKeyRelated,
                examples: new[]
                {
                    Ex(CompoundUsage("Result.IsIneligibleForSmpKeyAuto"), "TRUE when this current result is blocked from sample-key auto-pick."),
                    Ex("=Q.KeyCompound(\"Result.FinalConcentration\", Q.SmpKeys(), Q.CurrentCompound)",
                       "Reported concentration for the chosen (eligible) result of each sample key."),
                    Ex("=Q.Compound(\"Result.KeyRejected\", Q.CurrentSample, Q.CurrentCompound)",
                       "The per-result reject that, with Sample.SampleRejected, drives this flag."),
                });

            // Like the other sample-key pages, it reuses sampleKeyRelated. Its single example is
            // the same formula that its Usage section shows, built by CompoundUsage as
            // =Q.Compound("Result.KeyRejected", Q.CurrentSample, Q.CurrentCompound).
            dict[("Result", "KeyRejected")] = Doc(
                summary:
                    "Stored per-result reject for sample-key reporting. When true, auto-pick never chooses this result until it is un-rejected.",
                remarks:
                    "This is the result-level half of " + Prop("Result", "IsIneligibleForSmpKeyAuto") +
                    ". The other half is " + Prop("Sample", "IsRejected") + ".",
                extraHtml:
                    "<p>Checking Key <b>rej</b> sets this flag, clears " + Prop("Result", "IsManualSelectedForSmpKey") +
                    " and " + Prop("Result", "AutoSelectedForSmpKey") + ", then recomputes the winner among remaining eligible " +
                    "results in the same " + Prop("Sample", "SmpKey") + " × analyte-name group.</p>" +
                    "<p>Unchecking Key <b>rej</b> returns the result to the auto pool. It does <b>not</b> pin the result.</p>" +
                    "<p>Pinning this result (Key <b>sel</b>) clears this flag.</p>",
                usage: CompoundUsage("Result.KeyRejected"),
                related: sampleKeyRelated,
                examples: new[]
                {
                    Ex(CompoundUsage("Result.KeyRejected"), "TRUE when this SuperCell was rejected for sample-key reporting."),
                });

            // The ranking order described here (above-curve, dilution exponent, final
            // concentration, acquisition time) is restated as separate plain text on the
            // IsIneligibleForSmpKeyAuto, FinalConcentration and DilutionExponent pages. Nothing
            // ties these texts together, so editing one leaves the others unchanged.
            dict[("Result", "AutoSelectedForSmpKey")] = Doc(
                summary:
                    "True when automatic sample-key ranking chose this result as the reported winner for the analyte × key group.",
                remarks:
                    "Recalculated on every sample-key recompute. Stale flags on sibling quants are cleared first.",
                extraHtml:
                    "<p>Auto-pick runs only when no valid manual pin exists in the group. A result is considered only when:</p>" +
                    "<ul>" +
                    "<li>" + Prop("Result", "IsIneligibleForSmpKeyAuto") + " is false (not key-rejected, sample not rejected).</li>" +
                    "<li>It sits on the compound’s selected candidate.</li>" +
                    "<li>" + Prop("Result", "PassesIdentityCheck") + " is true.</li>" +
                    "</ul>" +
                    "<p>Among those SuperCells, ranking is: not above the highest curve response, then lowest " +
                    Prop("Sample", "DilutionExponent") + ", then lowest " + Prop("Result", "FinalConcentration") +
                    ", then earliest " + Prop("Sample", "Acquired") + ".</p>" +
                    "<p>A manual pin (" + Prop("Result", "IsManualSelectedForSmpKey") +
                    ") wins over this flag. " + Prop("Result", "KeySelected") +
                    " is the effective “this is the reported result” value to use in formulas.</p>",
                usage: CompoundUsage("Result.AutoSelectedForSmpKey"),
                related: sampleKeyRelated,
                examples: new[]
                {
                    Ex(CompoundUsage("Result.AutoSelectedForSmpKey"), "TRUE when auto ranking currently points at this result."),
                });

            // The Key src letters mentioned here are also described in the Summaries entry for
            // Result.KeySource. That key has no curated page, so its help comes from
            // BuildDefaultHtml.
            dict[("Result", "IsManualSelectedForSmpKey")] = Doc(
                summary:
                    "True when the user pinned this result as the reported choice for the sample-key × analyte group.",
                remarks:
                    "Manual pin wins over auto as long as the result and its sample are not rejected.",
                extraHtml:
                    "<p>Checking Key <b>sel</b> pins this result: it clears " + Prop("Sample", "IsRejected") + " and " +
                    Prop("Result", "KeyRejected") + " on this path, clears sibling pins in the same key × analyte group, " +
                    "then recomputes auto for everyone else.</p>" +
                    "<p>Unchecking Key <b>sel</b> clears the pin and lets auto-pick choose again. It does not reject the result.</p>" +
                    "<p>The Results grid <b>Key src</b> column shows <code>M</code> when this flag is set and the result is not ineligible.</p>",
                usage: CompoundUsage("Result.IsManualSelectedForSmpKey"),
                related: sampleKeyRelated,
                examples: new[]
                {
                    Ex(CompoundUsage("Result.IsManualSelectedForSmpKey"), "TRUE when this SuperCell is the user pin."),
                });

            // Its second example repeats the Q.KeyCompound formula used on the
            // IsIneligibleForSmpKeyAuto, FinalConcentration and SmpKey pages, each time with a
            // different explanation line.
            dict[("Result", "KeySelected")] = Doc(
                summary:
                    "Effective sample-key selection: this is the result " + Fn("Q.KeyCompound") + " reports for the analyte inside the sample-key group.",
                remarks:
                    "Prefer this flag over the raw auto/manual bits when a formula needs “the reported result”.",
                extraHtml:
                    "<p>True only when:</p>" +
                    "<ul>" +
                    "<li>" + Prop("Result", "KeyRejected") + " is false, and</li>" +
                    "<li>the owning " + Prop("Sample", "IsRejected") + " is false, and</li>" +
                    "<li>" + Prop("Result", "IsManualSelectedForSmpKey") + " or " + Prop("Result", "AutoSelectedForSmpKey") + " is true.</li>" +
                    "</ul>" +
                    "<p>At most one result per analyte name stays selected inside a key group.</p>",
                usage: CompoundUsage("Result.KeySelected"),
                related: sampleKeyRelated,
                examples: new[]
                {
                    Ex(CompoundUsage("Result.KeySelected"), "TRUE on the SuperCell that Key Review paints as chosen."),
                    Ex("=Q.KeyCompound(\"Result.FinalConcentration\", Q.SmpKeys(), Q.CurrentCompound)",
                       "Same winner’s final concentration for every sample key."),
                });

            // Uses its own Related array instead of sampleKeyRelated. Doc renders rows in array
            // order, so the Q value, failure count and threshold rows come first and the
            // reject-gate row last.
            dict[("Result", "PassesIdentityCheck")] = Doc(
                summary:
                    "Identity gate used by sample-key auto-pick and SuperCell eligibility.",
                remarks:
                    "This is independent of " + Prop("Result", "IsIneligibleForSmpKeyAuto") +
                    ". A result can fail identity without being key-rejected.",
                extraHtml:
                    "<p>Returns true when any of these hold:</p>" +
                    "<ul>" +
                    "<li>The result has no active (non-deleted) qualifier rows.</li>" +
                    "<li>Every qualifier ratio is inside the applied tolerance (" + Prop("Result", "QF") + " = 0).</li>" +
                    "<li>Or Q (" + Prop("Result", "QualifierMatch") + ") is at or above the analyte’s " +
                    Prop("Analyte", "EffectiveQValueConfirmationThreshold") + " (method general, default 90).</li>" +
                    "</ul>" +
                    "<p>Failed identity keeps the result out of auto-pick. It does not set " +
                    Prop("Result", "IsIneligibleForSmpKeyAuto") + ". The user can still pin the result if the sample/result are not rejected.</p>",
                usage: CompoundUsage("Result.PassesIdentityCheck"),
                related: new[]
                {
                    Rel("Result", "QualifierMatch", "Q value (0–100)."),
                    Rel("Result", "QF", "How many qualifier ratios failed."),
                    Rel("Analyte", "EffectiveQValueConfirmationThreshold", "Applied Q threshold."),
                    Rel("Result", "IsIneligibleForSmpKeyAuto", "Reject gate — different from identity."),
                },
                examples: new[]
                {
                    Ex(CompoundUsage("Result.PassesIdentityCheck"), "TRUE when SuperCell identity is OK."),
                    Ex(CompoundUsage("Result.QualifierMatch"), "Numeric Q used when a ratio fails."),
                });

            // The Q1.Percent and Q1.Qualifier.Percent paths appear as literal example strings and
            // literal code in extraHtml, not as Prop links. Neither path is a key in either table.
            dict[("Result", "QualifierMatch")] = Doc(
                summary:
                    "Q value (integer 0–100) computed from qualifier ion ratios.",
                remarks:
                    "Confirm identity when Q is at or above the effective threshold (method general, default 90). " +
                    "0 means there are no usable qualifiers, a qualifier peak is missing, or the concentration must not be used.",
                extraHtml:
                    "<p>Used by " + Prop("Result", "PassesIdentityCheck") + " when at least one qualifier ratio is outside tolerance. " +
                    Prop("Result", "QP") + " / " + Prop("Result", "QF") + " count ratios; Q is the combined score.</p>" +
                    "<p>In formulas, <code>Q1.Percent</code> is the first qualifier’s <i>measured</i> percent; " +
                    "<code>Q1.Qualifier.Percent</code> is the <i>expected</i> method percent.</p>",
                usage: CompoundUsage("Result.QualifierMatch"),
                related: new[]
                {
                    Rel("Result", "PassesIdentityCheck", "True when ratios pass or Q confirms identity."),
                    Rel("Result", "QP", "Qualifiers that passed."),
                    Rel("Result", "QF", "Qualifiers that failed."),
                    Rel("Analyte", "EffectiveQValueConfirmationThreshold", "Applied confirmation threshold."),
                },
                examples: new[]
                {
                    Ex(CompoundUsage("Result.QualifierMatch"), "Q for the current sample and compound."),
                    Ex("=Q.Compound(\"Q1.Percent\", Q.CurrentSample, Q.CurrentCompound)", "First qualifier measured percent."),
                    Ex("=Q.Compound(\"Q1.Qualifier.Percent\", Q.CurrentSample, Q.CurrentCompound)", "First qualifier expected percent from the method."),
                });

            // Points to its in-sample siblings through Related rows. ResultSelected,
            // IsAutoSelected, IsManualSelected, ResultRejectReason and ResultApproved all have
            // curated pages in this builder.
            dict[("Result", "ResultRejected")] = Doc(
                summary:
                    "When true, automatic <i>result</i> selection on this peak candidate never picks this result until it is un-rejected.",
                remarks:
                    "This is the peak-candidate result reject — not the sample-key reject.",
                extraHtml:
                    "<p>Use " + Prop("Result", "KeyRejected") +
                    " to exclude a SuperCell from Key Review / " + Fn("Q.KeyCompound") +
                    ". Use this flag to stop the candidate from choosing this quant result inside one sample.</p>" +
                    "<p>" + Prop("Result", "ResultSelected") + " is the effective in-sample result. " +
                    Prop("Result", "KeySelected") + " is the effective across-sample reported result.</p>",
                usage: CompoundUsage("Result.IsRejected"),
                related: new[]
                {
                    Rel("Result", "ResultSelected", "Effective in-sample result."),
                    Rel("Result", "IsAutoSelected", "Automatic in-sample pick."),
                    Rel("Result", "IsManualSelected", "Manual in-sample pin."),
                    Rel("Result", "KeyRejected", "Sample-key reject (different level)."),
                    Rel("Result", "ResultRejectReason", "Free-text reason for this reject."),
                    Rel("Result", "ResultApproved", "Separate review-approved flag."),
                });

            // No extraHtml or examples are passed, so Doc's output is just the summary, remarks,
            // Usage and Related sections.
            dict[("Result", "ResultApproved")] = Doc(
                summary: "Review flag: this quant result is approved.",
                remarks:
                    "Stored on the result. Independent of " + Prop("Result", "ResultRejected") + " and of " +
                    Prop("Compound", "Approved") + " (compound identification).",
                usage: CompoundUsage("Result.ResultApproved"),
                related: new[]
                {
                    Rel("Result", "ResultRejected", "Separate reject used by automatic result selection."),
                    Rel("Result", "ResultRejectReason", "Optional reason when the result is rejected."),
                    Rel("Compound", "Approved", "Compound identification approval."),
                });

            // The extraHtml here is a single raw paragraph. Doc adds it without a wrapper, so it
            // has to carry its own p tags, as it does.
            dict[("Result", "ResultReinject")] = Doc(
                summary: "Review flag: this quant result should be reinjected.",
                remarks:
                    "Stored on the result. Does not change selection or concentration by itself.",
                extraHtml:
                    "<p>" + Prop("Result", "ResultReinjectDilution") + " is the dilution to use for that reinjection.</p>",
                usage: CompoundUsage("Result.ResultReinject"),
                related: new[]
                {
                    Rel("Result", "ResultReinjectDilution", "Dilution planned for the reinjection."),
                    Rel("Sample", "SampleReinject", "Sample-level reinject flag."),
                });

            // The summary matches the Summaries entry word for word. FormatHelp shows only this
            // page, so the Summaries text for this key is reached only through direct GetSummary
            // calls.
            dict[("Result", "ResultRejectReason")] = Doc(
                summary: "Free-text reason for rejecting this quant result.",
                remarks:
                    "Stored on the result. Independent of the " + Prop("Result", "ResultRejected") +
                    " selection flag — fill this in when you want the reason visible in grids and reports.",
                usage: CompoundUsage("Result.ResultRejectReason"),
                related: new[]
                {
                    Rel("Result", "ResultRejected", "Selection reject that blocks auto-pick."),
                    Rel("Sample", "SampleRejectReason", "Sample-level reject reason."),
                });

            // Mirrors the sample-level SampleReinjectDilution page and links to it, and that page
            // links back, so the two reinject dilutions reference each other.
            dict[("Result", "ResultReinjectDilution")] = Doc(
                summary:
                    "Dilution factor to use when this quant result is reinjected. Default 1.",
                remarks:
                    "Stored on the result. Does not change " + Prop("Result", "FinalConcentration") +
                    "; that still uses " + Prop("Sample", "Dil") + ".",
                usage: CompoundUsage("Result.ResultReinjectDilution"),
                related: new[]
                {
                    Rel("Result", "ResultReinject", "Whether a reinjection is requested."),
                    Rel("Sample", "SampleReinjectDilution", "Sample-level reinject dilution."),
                    Rel("Sample", "Dil", "Current sample dilution used in FinalConcentration."),
                });

            // Passes no related or examples, so the sibling flags appear only as inline links
            // inside extraHtml and no Related table is emitted.
            dict[("Result", "ResultSelected")] = Doc(
                summary:
                    "Effective quant result on the peak candidate: the manual pin if set, otherwise the auto pick.",
                remarks:
                    "This is the in-sample choice. Sample-key reporting then chooses among these selected results across replicates.",
                extraHtml:
                    "<p>Related: " + Prop("Result", "IsAutoSelected") + " / " + Prop("Result", "IsManualSelected") +
                    " / " + Prop("Result", "IsRejected") + ". For the Key Review winner use " + Prop("Result", "KeySelected") + ".</p>",
                usage: CompoundUsage("Result.ResultSelected"));

            // The Related rows include AutoSelectedForSmpKey, which links the in-sample automatic
            // flag to its sample-key counterpart.
            dict[("Result", "IsAutoSelected")] = Doc(
                summary: "True when this result is the automatic quant pick on its peak candidate.",
                remarks:
                    "Cleared and recomputed when result selection runs. A manual pin (" +
                    Prop("Result", "IsManualSelected") + ") wins over this flag.",
                usage: CompoundUsage("Result.IsAutoSelected"),
                related: new[]
                {
                    Rel("Result", "ResultSelected", "Effective in-sample result."),
                    Rel("Result", "IsManualSelected", "Manual in-sample pin."),
                    Rel("Result", "ResultRejected", "In-sample result reject."),
                    Rel("Result", "AutoSelectedForSmpKey", "Sample-key auto winner (different level)."),
                });

            // Passes only summary, remarks and usage, so the page is two paragraphs followed by
            // the Usage section.
            dict[("Result", "IsManualSelected")] = Doc(
                summary: "True when this result is the manual quant pin on its peak candidate.",
                remarks:
                    "This is the in-sample pin. The sample-key pin is " +
                    Prop("Result", "IsManualSelectedForSmpKey") + ".",
                usage: CompoundUsage("Result.IsManualSelected"));

            // Result.FinalConcentration appears in several example formulas and ranking texts.
            // This page is where the Concentration × Dil relationship is spelled out, next to
            // Related rows for both inputs.
            dict[("Result", "FinalConcentration")] = Doc(
                summary:
                    "Reported concentration after applying the sample dilution: Concentration × Dilution.",
                remarks:
                    "Use this in reports unless you specifically want the undiluted curve concentration.",
                extraHtml:
                    "<p>" + Prop("Result", "Concentration") + " is the value read from the calibration curve. " +
                    Prop("Sample", "Dil") + " (default 1) scales it for the prepared sample.</p>" +
                    "<p>Sample-key auto ranking uses this value (lower reported concentration wins after the above-curve and dilution-exponent tests).</p>",
                usage: CompoundUsage("Result.FinalConcentration"),
                related: new[]
                {
                    Rel("Result", "Concentration", "Undiluted curve concentration."),
                    Rel("Sample", "Dil", "Multiplier applied here."),
                    Rel("Result", "Dose", "Nominal dose, when the sample has one."),
                    Rel("Result", "KeySelected", "Whether this is the reported SuperCell."),
                },
                examples: new[]
                {
                    Ex(CompoundUsage("Result.FinalConcentration"), "Final concentration for the current sample and compound."),
                    Ex("=Q.KeyCompound(\"Result.FinalConcentration\", Q.SmpKeys(), Q.CurrentCompound)",
                       "Reported final concentration for each sample key."),
                });

            // A short page. Its remarks link Sample.Dil and Result.FinalConcentration, and both of
            // those have curated pages of their own.
            dict[("Result", "Concentration")] = Doc(
                summary:
                    "Concentration calculated from the calibration curve, before sample dilution.",
                remarks:
                    "Multiply by " + Prop("Sample", "Dil") + " to get " + Prop("Result", "FinalConcentration") + ".",
                usage: CompoundUsage("Result.Concentration"));

            // Of the two links in the remarks, Level.Resp has a curated page, while Peak.Response
            // exists only in Summaries. Following that second link therefore shows a page built by
            // BuildDefaultHtml from the summary.
            dict[("Result", "Response")] = Doc(
                summary:
                    "Quantitation response for this result: peak area, or height when the analyte quantitates by height. ISTD-normalized when an ISTD is configured.",
                remarks:
                    "Do not confuse with " + Prop("Level", "Resp") + " (a calibration-curve dose point) or " +
                    Prop("Peak", "Response") + " (the peak-level response before this result row).",
                usage: CompoundUsage("Result.Response"),
                related: new[]
                {
                    Rel("Peak", "Response", "Peak response used to build this result."),
                    Rel("Level", "Resp", "Calibration point response."),
                    Rel("Result", "Concentration", "Curve concentration from this response."),
                });

            // The flag names and bar glyphs sit in remarks as plain text. They contain no angle
            // brackets or ampersands, so they render as written inside Doc's paragraph without
            // escaping.
            dict[("Result", "ConcentrationFlag")] = Doc(
                summary:
                    "How the calculated concentration sits relative to method limits and the curve.",
                remarks:
                    "TooLow (|____) below the lower limit; Low (_|___) at/above the lower limit; None (__|__) in range; " +
                    "High (___|_) at/above the high-side warning; TooHigh (____|) at/above the high limit, above the highest curve response, or above curve YMax.",
                usage: CompoundUsage("Result.ConcentrationFlag"));

            // UnexpectedQuantYTime and UnexpectedQuantYFlag, linked from the remarks, and
            // Analyte.UseHighestCalUnexpectedQuantY, linked from extraHtml, have only Summaries
            // entries. Their pages therefore come from the default builder.
            dict[("Result", "UnexpectedQuantY")] = Doc(
                summary:
                    "Highest Y on the extracted Quant signal that is <i>not</i> inside the accepted peak.",
                remarks:
                    "Used with " + Prop("Result", "UnexpectedQuantYTime") + " and " + Prop("Result", "UnexpectedQuantYFlag") +
                    " to flag a larger unexpected peak on the same transition.",
                extraHtml:
                    "<p>" + Prop("Analyte", "UseHighestCalUnexpectedQuantY") + " controls whether the unexpected-Y limit follows the highest calibration response when a curve exists.</p>",
                usage: CompoundUsage("Result.UnexpectedQuantY"));

            // The Related rows include Analyte.CarryOverFactor, whose curated page follows shortly
            // after, so the three carry-over pages link to one another.
            dict[("Result", "PreviousResponse")] = Doc(
                summary:
                    "Response of the same Quant on the previous sample in acquisition-time order.",
                remarks:
                    "Taken from " + Prop("Result", "Response") + " on that Quant for " +
                    Prop("Sample", "Acquired") + " immediately before the current sample. Empty when this is the first sample or the previous sample has no result for this Quant.",
                usage: CompoundUsage("Result.PreviousResponse"),
                related: new[]
                {
                    Rel("Result", "Response", "Current-sample response."),
                    Rel("Result", "CarryOverFlag", "TooHigh when previous response exceeds COFactor × current."),
                    Rel("Analyte", "CarryOverFactor", "COFactor multiplier (default 10)."),
                });

            // The greater-than sign in the formula is written as &gt; because Doc inserts
            // extraHtml as raw HTML.
            dict[("Result", "CarryOverFlag")] = Doc(
                summary:
                    "TooHigh when the previous sample's response for this Quant is above analyte COFactor × this result's response.",
                remarks:
                    "The flag is computed (not stored). COFactor 0, missing previous sample, or missing previous response → None. Default COFactor is 10.",
                extraHtml:
                    "<p><code>CarryOverFlag = TooHigh if PreviousResponse &gt; CarryOverFactor × Response</code></p>",
                usage: CompoundUsage("Result.CarryOverFlag"),
                related: new[]
                {
                    Rel("Result", "PreviousResponse", "Previous-sample response for this Quant."),
                    Rel("Result", "Response", "Current response."),
                    Rel("Analyte", "CarryOverFactor", "COFactor. Default 10. 0 = do not flag."),
                });

            // Its Related rows point back to PreviousResponse and CarryOverFlag, which closes the
            // loop of carry-over pages.
            dict[("Analyte", "CarryOverFactor")] = Doc(
                summary:
                    "COFactor on the analyte. Default 10. 0 = do not flag carry-over.",
                remarks:
                    "A result is flagged TooHigh when the previous sample's response for the same Quant is above this factor times the current response.",
                usage: CompoundUsage("Analyte.CarryOverFactor"),
                related: new[]
                {
                    Rel("Result", "PreviousResponse", "Previous-sample Quant response."),
                    Rel("Result", "CarryOverFlag", "Computed review flag."),
                });

            // SampleUsage receives the bare property name, giving =Q.Sample("SampleRejected",
            // Q.CurrentSample). This matches what DefaultUsage builds for Sample keys, which also
            // drop the Sample. prefix.
            dict[("Sample", "SampleRejected")] = Doc(
                summary:
                    "Rejects the entire sample from sample-key reporting: no result from this sample is auto-selected (or effectively selected) for any analyte.",
                remarks:
                    "This is one of the two inputs to " + Prop("Result", "IsIneligibleForSmpKeyAuto") + " on every result of the sample.",
                extraHtml:
                    "<p>Checking Sample <b>rej</b> sets this flag, clears auto and manual sample-key flags on every result of the sample, " +
                    "then recomputes winners in each " + Prop("Sample", "SmpKey") + " group from the remaining samples.</p>" +
                    "<p>Pinning any result on this sample (Key <b>sel</b>) clears this flag.</p>" +
                    "<p>Unchecking Sample <b>rej</b> returns the sample to the auto pool. It does not pin any result.</p>",
                usage: SampleUsage("SampleRejected"),
                related: sampleKeyRelated,
                examples: new[]
                {
                    Ex(SampleUsage("SampleRejected"), "TRUE when the current sample is excluded from Key Review auto-pick."),
                    Ex(CompoundUsage("Result.IsIneligibleForSmpKeyAuto"), "TRUE on every result of a rejected sample."),
                });

            // Like the result-level ResultApproved page, it ends with a Related table and has no
            // examples.
            dict[("Sample", "SampleApproved")] = Doc(
                summary: "Review flag: this sample is approved.",
                remarks:
                    "Stored on the sample. Independent of " + Prop("Sample", "SampleRejected") + " (the sample-key reporting reject).",
                usage: SampleUsage("SampleApproved"),
                related: new[]
                {
                    Rel("Sample", "SampleRejected", "Separate reject used by sample-key reporting."),
                    Rel("Sample", "SampleRejectReason", "Optional reason when the sample is rejected."),
                    Rel("Result", "ResultApproved", "Result-level review-approved flag."),
                });

            // The extraHtml links the two companion properties inline, and the Related table lists
            // them again along with the result-level flag.
            dict[("Sample", "SampleReinject")] = Doc(
                summary: "Review flag: this sample should be reinjected.",
                remarks:
                    "Stored on the sample. Does not change selection or concentration by itself.",
                extraHtml:
                    "<p>" + Prop("Sample", "SampleReinjectReason") + " and " + Prop("Sample", "SampleReinjectDilution") +
                    " record why and at which dilution.</p>",
                usage: SampleUsage("SampleReinject"),
                related: new[]
                {
                    Rel("Sample", "SampleReinjectReason", "Free-text reason for the reinjection."),
                    Rel("Sample", "SampleReinjectDilution", "Dilution planned for the reinjection."),
                    Rel("Result", "ResultReinject", "Result-level reinject flag."),
                });

            // The Related rows pair the sample-level reason with the result-level one, matching
            // the ResultRejectReason page.
            dict[("Sample", "SampleRejectReason")] = Doc(
                summary: "Free-text reason for rejecting this sample.",
                remarks:
                    "Stored on the sample. Independent of the " + Prop("Sample", "SampleRejected") +
                    " selection flag — fill this in when you want the reason visible in grids and reports.",
                usage: SampleUsage("SampleRejectReason"),
                related: new[]
                {
                    Rel("Sample", "SampleRejected", "Selection reject that drops the sample from Key Review auto-pick."),
                    Rel("Result", "ResultRejectReason", "Result-level reject reason."),
                });

            // A short page that points to the reinject flag and the planned dilution on the same
            // sample.
            dict[("Sample", "SampleReinjectReason")] = Doc(
                summary: "Free-text reason for requesting a reinjection of this sample.",
                remarks:
                    "Stored on the sample. Pair with " + Prop("Sample", "SampleReinject") + ".",
                usage: SampleUsage("SampleReinjectReason"),
                related: new[]
                {
                    Rel("Sample", "SampleReinject", "Whether a reinjection is requested."),
                    Rel("Sample", "SampleReinjectDilution", "Dilution planned for the reinjection."),
                });

            // The Related rows cover the sample reinject flag, the current dilution and the
            // result-level counterpart.
            dict[("Sample", "SampleReinjectDilution")] = Doc(
                summary:
                    "Dilution factor to use when this sample is reinjected. Default 1.",
                remarks:
                    "Stored on the sample. Does not change " + Prop("Result", "FinalConcentration") +
                    "; that still uses " + Prop("Sample", "Dil") + ".",
                usage: SampleUsage("SampleReinjectDilution"),
                related: new[]
                {
                    Rel("Sample", "SampleReinject", "Whether a reinjection is requested."),
                    Rel("Sample", "Dil", "Current sample dilution used in FinalConcentration."),
                    Rel("Result", "ResultReinjectDilution", "Result-level reinject dilution."),
                });

            // The examples mix one usage-built formula with two literal formulas. Fn in extraHtml
            // links Q.SmpKeys and Q.KeyCompound to reference pages through
            // ValrebexReferenceDescriptions.BuildInAppReferenceUrl.
            dict[("Sample", "SmpKey")] = Doc(
                summary:
                    "Reporting key actually used for this sample: a non-empty ManualSmpKey override, otherwise the auto key from the method extraction table.",
                remarks:
                    "All samples that share this key compete for one reported result per analyte name.",
                extraHtml:
                    "<p>Edit the Samples-grid SmpKey cell to set the override. Clearing that cell restores the auto key from the method extraction table (usually the relative file path).</p>" +
                    "<p>" + Fn("Q.SmpKeys") + " lists the distinct keys. Pair it with " + Fn("Q.KeyCompound") + " to spill the chosen result of each key.</p>",
                usage: SampleUsage("SmpKey"),
                related: new[]
                {
                    Rel("Sample", "SampleRejected", "Drops this sample from every key group."),
                    Rel("Result", "KeySelected", "Winner inside this key."),
                },
                examples: new[]
                {
                    Ex(SampleUsage("SmpKey"), "Key of the current sample."),
                    Ex("=Q.SmpKeys()", "Distinct keys in batch order."),
                    Ex("=Q.KeyCompound(\"Result.FinalConcentration\", Q.SmpKeys(), Q.CurrentCompound)",
                       "Chosen concentration per key."),
                });

            // The summary is assembled from Prop links, so the FinalConcentration formula renders
            // as linked property names rather than plain text.
            dict[("Sample", "Dil")] = Doc(
                summary:
                    "Sample dilution factor. " + Prop("Result", "FinalConcentration") + " = " +
                    Prop("Result", "Concentration") + " × Dil.",
                remarks:
                    Prop("Sample", "DilutionExponent") + " is the log10 band of this value (1→0, 10→1, 100→2) and is the second ranking key for sample-key auto-pick.",
                usage: SampleUsage("Dil"));

            // The summary uses a sub tag for the log base. It renders as markup only because Doc
            // wraps the summary in a paragraph without encoding.
            dict[("Sample", "DilutionExponent")] = Doc(
                summary:
                    "log<sub>10</sub> banding of " + Prop("Sample", "Dil") +
                    " for Key Review column grouping and sample-key ranking (1→0, 10→1, 100→2). " +
                    "Non-positive or non-finite dilution maps to 0.",
                remarks:
                    "Auto-pick prefers the lower exponent after the above-curve test, so an undiluted passing result wins over a 10× dilution of the same key.",
                usage: SampleUsage("DilutionExponent"));

            // Candidate paths go through CompoundUsage with their Candidate. prefix, which is what
            // DefaultUsage does for any source other than Batch, Sample, Level, SmpKeySumGroup and
            // Compound.
            dict[("Candidate", "IsRejected")] = Doc(
                summary:
                    "When true, automatic peak selection never picks this candidate until it is un-rejected.",
                remarks:
                    "This is the peak-cluster reject. It is not " + Prop("Result", "KeyRejected") + ".",
                extraHtml:
                    "<p>" + Prop("Candidate", "IsSelected") + " is the effective peak (manual pin if set, otherwise auto). Rejected candidates stay out of the auto pool.</p>",
                usage: CompoundUsage("Candidate.IsRejected"),
                related: new[]
                {
                    Rel("Candidate", "IsSelected", "Effective peak cluster."),
                    Rel("Candidate", "IsAutoSelected", "Automatic peak pick."),
                    Rel("Candidate", "IsManualSelected", "Manual peak pin."),
                    Rel("Result", "KeyRejected", "Sample-key reject (different level)."),
                });

            // A short page. Its remark ties candidate selection to the sample-key eligibility
            // rules given on the AutoSelectedForSmpKey page.
            dict[("Candidate", "IsSelected")] = Doc(
                summary:
                    "Effective peak / candidate on the compound: the manual pin if set, otherwise the auto pick.",
                remarks:
                    "Sample-key reporting only considers results that sit on this selected candidate.",
                usage: CompoundUsage("Candidate.IsSelected"));

            // Passes "Approved" without the Compound. prefix, which is also what DefaultUsage
            // produces for Compound keys, so the curated and default usage forms agree.
            dict[("Compound", "Approved")] = Doc(
                summary:
                    "Whether the compound identification is approved.",
                remarks:
                    "This is an identification/review flag on the compound, not a sample-key selection flag.",
                usage: CompoundUsage("Approved"));

            // Its examples use the Peak.AutoInt and Peak.ManInt sub-paths. The remarks write these
            // as literal code rather than Prop links because they are not keys in either table.
            dict[("Peak", "Area")] = Doc(
                summary:
                    "Area of the current integration: manual if a manual integration exists, otherwise the original automated integration.",
                remarks:
                    "Use <code>Peak.AutoInt.Area</code> for the original automated area and <code>Peak.ManInt.Area</code> for the manual area only (blank when there is no manual integration).",
                extraHtml:
                    "<p>The same pattern applies to Time, Height, and the other integration metrics. " +
                    Prop("Peak", "IsManualIntegrated") + " is true when <code>Peak.ManInt.*</code> is populated.</p>",
                usage: CompoundUsage("Peak.Area"),
                related: new[]
                {
                    Rel("Peak", "IsManualIntegrated", "True when ManInt exists."),
                    Rel("Peak", "Response", "Response used for quantitation."),
                    Rel("Integration", "Area", "Area on a specific integration object."),
                },
                examples: new[]
                {
                    Ex(CompoundUsage("Peak.Area"), "Current area (manual preferred)."),
                    Ex(CompoundUsage("Peak.AutoInt.Area"), "Original automated area."),
                    Ex(CompoundUsage("Peak.ManInt.Area"), "Manual area; blank if none."),
                });

            // The remarks link Peak.Area, which has a curated page, and Peak.ActRt, which has only
            // a Summaries entry.
            dict[("Peak", "IsManualIntegrated")] = Doc(
                summary:
                    "True when a manual integration exists on this peak.",
                remarks:
                    "Current metrics (" + Prop("Peak", "Area") + ", " + Prop("Peak", "ActRt") +
                    ", …) then come from <code>Peak.ManInt</code>. The original automated values remain on " +
                    "<code>Peak.AutoInt</code>.",
                usage: CompoundUsage("Peak.IsManualIntegrated"));

            // The usage is a bare path rather than a formula, matching what DefaultUsage returns
            // for SmpKeySumGroup. The Usage section therefore shows SmpKeySumGroup.Selected in
            // code type.
            dict[("SmpKeySumGroup", "Selected")] = Doc(
                summary:
                    "Whether this analyte SumGroup is included in the Key Review group sum for this sample key.",
                remarks:
                    "Stored on the batch (not the method) as one SmpKeySumGroup row per " +
                    Prop("SmpKeySumGroup", "SmpKey") + " × " + Prop("SmpKeySumGroup", "SumGroup") + ".",
                extraHtml:
                    "<p>" + Prop("SmpKeySumGroup", "Reject") + " excludes the group from the sum. Selected/Reject here are Key Review covering choices, not the SuperCell sample-key winner (" +
                    Prop("Result", "KeySelected") + ").</p>",
                usage: "SmpKeySumGroup.Selected");

            // Uses the same bare-path usage as Selected. The two pages link to each other: Reject
            // links through its remarks and Selected through its extraHtml.
            dict[("SmpKeySumGroup", "Reject")] = Doc(
                summary:
                    "Exclude this analyte SumGroup from the Key Review group sum for this sample key.",
                remarks:
                    "Opposite covering choice from " + Prop("SmpKeySumGroup", "Selected") +
                    ". Does not reject the SuperCell itself; use " + Prop("Result", "KeyRejected") + " for that.",
                usage: "SmpKeySumGroup.Reject");

            // Links both inputs of the choice in the summary. The same rule is stated more briefly
            // in the Summaries table for this key, but FormatHelp shows only this page.
            dict[("Analyte", "EffectiveQValueConfirmationThreshold")] = Doc(
                summary:
                    "Q-value confirmation threshold actually applied for identity: the method general threshold when " +
                    Prop("Analyte", "UseGeneralQValueThreshold") + " is true, otherwise " +
                    Prop("Analyte", "QValueConfirmationThreshold") + ".",
                remarks:
                    "Default 90. " + Prop("Result", "PassesIdentityCheck") + " uses this when at least one qualifier ratio failed.",
                extraHtml:
                    "<p>A non-positive or non-finite analyte threshold means “do not confirm identity from Q” when the general checkbox is off.</p>",
                usage: CompoundUsage("Analyte.EffectiveQValueConfirmationThreshold"));

            // Doc's remarks parameter has no default, so a page with nothing to add must pass null
            // explicitly. IsNullOrWhiteSpace then skips that paragraph.
            dict[("Analyte", "UseGeneralQValueThreshold")] = Doc(
                summary:
                    "When true (default), identity confirmation uses the method general Q-value threshold instead of this analyte’s " +
                    Prop("Analyte", "QValueConfirmationThreshold") + ".",
                remarks: null,
                usage: CompoundUsage("Analyte.UseGeneralQValueThreshold"));

            // The remarks link back to EffectiveQValueConfirmationThreshold, so the three
            // threshold pages all reference one another.
            dict[("Analyte", "QValueConfirmationThreshold")] = Doc(
                summary:
                    "Analyte-specific Q-value threshold (0–100) used when " +
                    Prop("Analyte", "UseGeneralQValueThreshold") + " is off.",
                remarks:
                    "Non-positive or non-finite = do not confirm identity from Q. See " +
                    Prop("Analyte", "EffectiveQValueConfirmationThreshold") + " for the value actually applied.",
                usage: CompoundUsage("Analyte.QValueConfirmationThreshold"));

            // The usage path goes through the Q1.Qualifier role prefix rather than the key's own
            // Source.Property form. It therefore differs from what DefaultUsage would build for
            // ("Qualifier", "EffectiveTolerance").
            dict[("Qualifier", "EffectiveTolerance")] = Doc(
                summary:
                    "Qualifier percent tolerance actually applied: the method general expected-percent table when " +
                    Prop("Qualifier", "UseGeneralTolerance") + " is true, otherwise " +
                    Prop("Qualifier", "Tolerance") + ".",
                remarks:
                    "Compare the measured " + Prop("Qualified", "ActualPercent") + " to " + Prop("Qualifier", "Percent") +
                    " using this tolerance.",
                extraHtml:
                    "<p>In formulas: <code>Q1.Qualifier.EffectiveTolerance</code>, <code>Q1.Qualifier.Percent</code> (expected), <code>Q1.Percent</code> (measured).</p>",
                usage: CompoundUsage("Q1.Qualifier.EffectiveTolerance"));

            // The usage and the remarks both use the Q1 prefix. The Related rows link the expected
            // percent, the deviation and the combined Q value.
            dict[("Qualified", "ActualPercent")] = Doc(
                summary:
                    "Actual measured qualifier percent for this qualifier result.",
                remarks:
                    "<code>Q1.Percent</code> is the same idea as <code>Q1.Qualified.ActualPercent</code>. " +
                    "<code>Q1.Qualifier.Percent</code> is the <i>expected</i> method percent.",
                usage: CompoundUsage("Q1.Qualified.ActualPercent"),
                related: new[]
                {
                    Rel("Qualifier", "Percent", "Expected percent from the method."),
                    Rel("Qualified", "PercentDeviation", "Measured − expected."),
                    Rel("Result", "QualifierMatch", "Combined Q from all qualifier ratios."),
                });

            // LevelUsage yields =Q.Level("Concentration", , Q.CurrentCompound, $B$4#). The first
            // example repeats that formula literally, and the second shows the Q.Compound form
            // with the Level. prefix.
            dict[("Level", "Concentration")] = Doc(
                summary:
                    "Nominal calibration dose concentration for this curve point.",
                remarks:
                    "This is a Level / Response property, not " + Prop("Result", "Concentration") +
                    ". Use the <code>Level.</code> prefix (or " + Fn("Q.Level") + ") for curve points and <code>Result.</code> for sample quantitation.",
                usage: LevelUsage("Concentration"),
                related: new[]
                {
                    Rel("Level", "Resp", "Calibration response at this dose."),
                    Rel("Level", "ActualConcentration", "Concentration read back from the fit."),
                    Rel("Result", "Concentration", "Sample concentration from the curve."),
                },
                examples: new[]
                {
                    Ex("=Q.Level(\"Concentration\", , Q.CurrentCompound, $B$4#)", "Nominal dose for the level key in B4."),
                    Ex("=Q.Compound(\"Level.Concentration\", Q.CurrentSample, Q.CurrentCompound)", "Same value via the compound Level. prefix."),
                });

            // A short curve-point page. Its remark names Result.Response twice, once as a Prop
            // link and once as plain text.
            dict[("Level", "Resp")] = Doc(
                summary:
                    "Calibration response value at this dose point.",
                remarks:
                    "Not " + Prop("Result", "Response") + ". Result.Response is the sample quantitation response; Level.Resp is a curve point.",
                usage: LevelUsage("Resp"));

            // Returns the mutable dictionary. Only the frozen copy made by the HtmlBodies
            // initializer is kept, so nothing can change the pages after type initialization.
            return dict;
        }

        /// <summary>
        /// Builds the fallback page body for pairs with no curated entry: an optional summary
        /// paragraph followed by an optional Usage section. For example, ("Peak", "Response") with
        /// its table summary gives that summary in a paragraph, then =Q.Compound("Peak.Response",
        /// Q.CurrentSample, Q.CurrentCompound). A blank property together with a blank summary
        /// gives an empty string.
        /// </summary>
        private static string BuildDefaultHtml(string source, string property, string summary)
        {
            // Collects the parts in display order and joins them once at the end.
            var parts = new List<string>();
            // Drops whitespace-only summaries instead of rendering them as an empty paragraph.
            if (!string.IsNullOrWhiteSpace(summary))
                parts.Add("<p>" + summary + "</p>");

            // DefaultUsage returns empty for a blank property, which suppresses the whole Usage
            // section below.
            var usage = DefaultUsage(source, property);
            // The heading, formula and hint are added together, so a Usage heading never appears
            // without a formula.
            if (!string.IsNullOrWhiteSpace(usage))
            {
                parts.Add("<h2>Usage</h2>");
                parts.Add("<p><code>" + usage + "</code></p>");
                // This hint mentions the Source column, unlike the one Doc adds to curated pages,
                // which names the Q functions instead.
                parts.Add("<p>Double-click or press Enter in the Names list to insert the property. Click the Source column first if the formula needs the <code>Source.Property</code> prefix.</p>");
            }

            // string.Concat joins the parts with no separators, and an empty list yields an empty
            // string.
            return string.Concat(parts);
        }

        /// <summary>
        /// Renders one curated page in a fixed order: summary, remarks, extraHtml, Usage, Related,
        /// Examples. All text is inserted as HTML without encoding, so callers write tags and
        /// entities themselves. The remarks argument has no default and must always be supplied.
        /// Every other optional part is skipped when it is null, blank or empty.
        /// </summary>
        private static string Doc(
            string summary,
            string? remarks,
            string? extraHtml = null,
            string? usage = null,
            (string Source, string Property, string Why)[]? related = null,
            (string Formula, string Why)[]? examples = null)
        {
            // The summary paragraph is unconditional, so an empty summary still produces
            // "<p></p>".
            var parts = new List<string> { "<p>" + summary + "</p>" };

            // Remarks get their own paragraph only when they contain visible text.
            if (!string.IsNullOrWhiteSpace(remarks))
                parts.Add("<p>" + remarks + "</p>");

            // extraHtml is added as is, without a paragraph wrapper, because it carries its own
            // block tags. The null-forgiving operator only quiets the compiler after the blank
            // check.
            if (!string.IsNullOrWhiteSpace(extraHtml))
                parts.Add(extraHtml!);

            // A blank usage drops the Usage heading together with the instructions paragraph.
            if (!string.IsNullOrWhiteSpace(usage))
            {
                parts.Add("<h2>Usage</h2>");
                // The formula goes inside code tags unencoded. The double quotes it contains need
                // no escaping in element content.
                parts.Add("<p><code>" + usage + "</code></p>");
                // Fn links the three query functions to their reference pages, so every curated
                // page carries these three links.
                parts.Add("<p>Double-click or press Enter in the Names list to insert the property. Use " +
                          Fn("Q.Compound") + " / " + Fn("Q.Sample") + " / " + Fn("Q.KeyCompound") + " around the path.</p>");
            }

            // Both null and zero-length arrays skip the section, so passing an empty array never
            // leaves a bare heading.
            if (related is not null && related.Length > 0)
            {
                parts.Add("<h2>Related</h2>");
                // Writes the header row of the two-column table. One row per related entry
                // follows.
                parts.Add("<table><thead><tr><th><strong>Property</strong></th><th><strong>Role</strong></th></tr></thead><tbody>");
                // Rows keep the array's order. Each property cell becomes a link through Prop, and
                // the role text is inserted as HTML.
                foreach (var (source, property, why) in related)
                    parts.Add($"<tr><td>{Prop(source, property)}</td><td>{why}</td></tr>");
                // These closing tags match the opening string added before the loop, so the two
                // must be edited together.
                parts.Add("</tbody></table>");
            }

            // Applies the same null-or-empty rule as the Related section.
            if (examples is not null && examples.Length > 0)
            {
                parts.Add("<h2>Examples</h2>");
                // Each example becomes two paragraphs: the formula in code type, then its
                // explanation.
                foreach (var (formula, why) in examples)
                    parts.Add($"<p><code>{formula}</code></p><p>{why}</p>");
            }

            // Joins the parts without separators, as BuildDefaultHtml does.
            return string.Concat(parts);
        }

        /// <summary>
        /// Tuple factory whose element names match the deconstruction in Doc's Related loop. It
        /// keeps the related arrays short.
        /// </summary>
        private static (string Source, string Property, string Why) Rel(string source, string property, string why) =>
            (source, property, why);

        /// <summary>
        /// Tuple factory for example rows, which Doc's Examples loop deconstructs into formula and
        /// explanation.
        /// </summary>
        private static (string Formula, string Why) Ex(string formula, string why) => (formula, why);

        /// <summary>
        /// Builds a link to another property's page. The href comes from
        /// ValrebexReferenceDescriptions.BuildInAppNameUrl, and the label is the trimmed dotted
        /// name; for example, Prop("Result", "KeyRejected") shows Result.KeyRejected in code type.
        /// </summary>
        private static string Prop(string source, string property) =>
            $"<a href=\"{ValrebexReferenceDescriptions.BuildInAppNameUrl(source, property)}\"><code>{FormatQualifiedName(source, property)}</code></a>";

        /// <summary>
        /// Builds a link to a function reference page. The label is the name exactly as passed, for
        /// example Q.KeyCompound.
        /// </summary>
        private static string Fn(string name) =>
            $"<a href=\"{ValrebexReferenceDescriptions.BuildInAppReferenceUrl(name)}\"><code>{name}</code></a>";

        /// <summary>
        /// Wraps a property path in the standard per-sample, per-compound query. The path goes
        /// between double quotes without escaping, so it must not itself contain a double quote.
        /// For example, CompoundUsage("Peak.Area") gives =Q.Compound("Peak.Area", Q.CurrentSample,
        /// Q.CurrentCompound).
        /// </summary>
        private static string CompoundUsage(string path) =>
            "=Q.Compound(\"" + path + "\", Q.CurrentSample, Q.CurrentCompound)";

        /// <summary>
        /// Builds a sample-level query from the bare property name, for example =Q.Sample("Dil",
        /// Q.CurrentSample).
        /// </summary>
        private static string SampleUsage(string path) =>
            "=Q.Sample(\"" + path + "\", Q.CurrentSample)";

        /// <summary>
        /// Builds a level query with an empty second argument and the level key taken from cell
        /// $B$4#, matching the Level examples.
        /// </summary>
        private static string LevelUsage(string path) =>
            "=Q.Level(\"" + path + "\", , Q.CurrentCompound, $B$4#)";

        /// <summary>
        /// Picks the usage formula for pairs without a curated page. Source matching ignores case
        /// but not surrounding spaces, and the source must be non-null because Equals is called on
        /// it. The branches are checked in order, and any source that matches none of them falls
        /// through to a Q.Compound formula.
        /// </summary>
        private static string DefaultUsage(string source, string property)
        {
            // A blank property yields no formula, which drops the Usage section from the default
            // page.
            if (string.IsNullOrWhiteSpace(property))
                return string.Empty;

            // Batch properties take only the property name, for example =Q.Batch("Name").
            if (source.Equals("Batch", StringComparison.OrdinalIgnoreCase))
                return "=Q.Batch(\"" + property + "\")";

            // Sample and Level formulas also take the bare property name, without the source
            // prefix.
            if (source.Equals("Sample", StringComparison.OrdinalIgnoreCase))
                return SampleUsage(property);

            if (source.Equals("Level", StringComparison.OrdinalIgnoreCase))
                return LevelUsage(property);

            // SmpKeySumGroup gets a plain dotted path rather than a formula, and it keeps the
            // source's casing as passed.
            if (source.Equals("SmpKeySumGroup", StringComparison.OrdinalIgnoreCase))
                return source + "." + property;

            // Compound properties are passed without a prefix, while every other source keeps its
            // prefix. For example, ("Compound", "Approved") gives =Q.Compound("Approved",
            // Q.CurrentSample, Q.CurrentCompound), and ("Candidate", "Time") gives
            // =Q.Compound("Candidate.Time", Q.CurrentSample, Q.CurrentCompound).
            return CompoundUsage(source.Equals("Compound", StringComparison.OrdinalIgnoreCase)
                ? property
                : source + "." + property);
        }

        /// <summary>
        /// Holds one-line plain-text summaries for far more keys than have curated pages. It is
        /// built through a collection initializer that uses the indexer, so a repeated key replaces
        /// the earlier text instead of throwing. The comparer is given both to the builder and to
        /// ToFrozenDictionary, so lookups stay case-insensitive. When a key also has a curated
        /// page, FormatHelp shows the page and this text is reached only through GetSummary. The
        /// comment headings group entries for reading, and their order has no effect on lookup.
        /// </summary>
        private static readonly FrozenDictionary<(string Source, string Property), string> Summaries =
            new Dictionary<(string Source, string Property), string>(PropertyKeyComparer.Instance)
            {
                // Batch
                [("Batch", "Name")] = "Batch name (folder name of the .qtb, without extension).",
                [("Batch", "DataPath")] = "Root data folder that contains the ValrebexResults batch file.",
                [("Batch", "FilePath")] = "Full path of the batch file (.qtb).",
                [("Batch", "FileSize")] = "Batch file size in bytes at last read.",
                [("Batch", "LastUser")] = "Windows user who last saved the batch.",
                [("Batch", "LastSaved")] = "Local timestamp of the last batch save.",
                [("Batch", "Comment")] = "Comment stored when the batch was last saved.",
                [("Batch", "SampleCount")] = "Number of samples recorded in batch info.",
                [("Batch", "ProductVersion")] = "Valrebex version that last saved the batch.",
                [("Batch", "Method")] = "Path and name of the analytical method used by the batch.",
                [("Batch", "BatchAreaSum")] = "Sum of peak areas stored on the batch.",

                // Sample
                [("Sample", "SampleName")] = "Sample name from the data file / sequence.",
                [("Sample", "Type")] = "Free-text sample type label (Sample, Calibration, QC, Blank, …).",
                [("Sample", "MethodSampleTypeName")] = "Method sample-type name this sample was matched to.",
                [("Sample", "SmpKey")] = "Reporting key actually used: ManualSmpKey if set, otherwise auto SmpKey from the method extraction table.",
                [("Sample", "SampleAmount")] = "Sample amount (weight / volume) used in reporting.",
                [("Sample", "Groups")] = "Comma-separated sample group names from the Sample Groups master.",
                [("Sample", "Matrix")] = "Sample matrix label.",
                [("Sample", "DoseName")] = "Auto dose name from the data file / import (refreshed on Analyze).",
                [("Sample", "RelativePath")] = "Sample data path relative to the batch data folder.",
                [("Sample", "Comment")] = "Sample comment.",
                [("Sample", "Instrument")] = "Instrument name from the data file.",
                [("Sample", "Serial")] = "Mass-spectrometer serial number from the data file.",
                [("Sample", "Acquired")] = "Acquisition date and time.",
                [("Sample", "Dil")] = "Sample dilution factor. FinalConcentration = Concentration × Dilution.",
                [("Sample", "DilutionExponent")] = "log10 banding of Dilution for Key Review columns (1→0, 10→1, 100→2).",
                [("Sample", "DataProvider")] = "Add-in that loaded the sample (MassHunter, ChemStation, SCIEX, …).",
                [("Sample", "Error")] = "Sample load / analyze error text. Empty when the sample loaded cleanly.",
                [("Sample", "AcqMethod")] = "Acquisition method name stored on the sample.",
                [("Sample", "AcqKey")] = "Acquisition set name (linked AcqKeyRef name, otherwise the raw string).",
                [("Sample", "Position")] = "Autosampler / vial position.",
                [("Sample", "SampleRejected")] = "Rejects the whole sample from sample-key reporting for every analyte.",
                [("Sample", "SampleApproved")] = "Review flag: this sample is approved. Independent of SampleRejected.",
                [("Sample", "SampleReinject")] = "Review flag: this sample should be reinjected.",
                [("Sample", "SampleRejectReason")] = "Free-text reason for rejecting this sample.",
                [("Sample", "SampleReinjectReason")] = "Free-text reason for requesting a reinjection of this sample.",
                [("Sample", "SampleReinjectDilution")] = "Dilution factor to use when this sample is reinjected. Default 1.",
                [("Sample", "Operator")] = "Operator name from the data file.",
                [("Sample", "Info")] = "Free-text sample information from the data file.",
                [("Sample", "Overlay")] = "When true, this sample is drawn as an overlay on chromatogram plots.",
                [("Sample", "SerialLicensed")] = "True when the instrument serial number is licensed for this batch.",

                // Compound
                [("Compound", "CorrectedExpectedRetentionTime")] = "Corrected expected retention time (time-reference adjusted method RT).",
                [("Compound", "Approved")] = "Whether the compound identification is approved.",
                [("Compound", "IstdConcentration")] = "Per-sample ISTD / surrogate spike concentration. Empty inherits the method dose.",

                // Analyte (method grid — MethodEditor-ACQ)
                [("Analyte", "Name")] = "Analyte name from the AnalyteNames master.",
                [("Analyte", "SumGroup")] = "Reporting sum group from the AnalyteNames master (isomer / group id).",
                [("Analyte", "Code")] = "Short code / CAS / catalog identifier from the AnalyteNames master.",
                [("Analyte", "AlternativeNames")] = "Pipe-separated alternative names from the AnalyteNames master. Not used for matching.",
                [("Analyte", "AcqKey")] = "Acquisition set this analyte belongs to (from the linked AcqKeyName).",

                // AcqKeyName
                [("AcqKeyName", "Name")] = "Acquisition set name (incrementing number when imported).",
                [("AcqKeyName", "MethodName")] = "Method file that was imported into this acquisition set.",
                [("AcqKeyName", "Color")] = "Display color for the acquisition set.",
                [("AcqKeyName", "Default")] = "True when this is the default acquisition set for analytes without an AcqKey.",

                [("Analyte", "Groups")] = "Analyte groups from the AnalyteNames master, comma separated. Distinct from SumGroup.",
                [("Analyte", "Comment")] = "Analyte comment.",
                [("Analyte", "Units")] = "Concentration units for this analyte.",
                [("Analyte", "MthRt")] = "Method expected retention time.",
                [("Analyte", "AvgRt")] = "Average actual RT across the currently selected samples. Runtime only.",
                [("Analyte", "BeginOffset")] = "Start of the extraction window relative to expected RT (minutes).",
                [("Analyte", "EndOffset")] = "End of the extraction window relative to expected RT (minutes).",
                [("Analyte", "TimeWindow")] = "Identification time window around expected RT (minutes).",
                [("Analyte", "Type")] = "Analyte / ISTD / other type.",
                [("Analyte", "IdentificationMethod")] = "How the analyte is identified (RT, time reference, …).",
                [("Analyte", "TimeRef")] = "True when this analyte is a retention-time reference.",
                [("Analyte", "CorrWindow")] = "Peak-correlation window across signals (minutes).",
                [("Analyte", "UseHeight")] = "When true, response uses peak height instead of area.",
                [("Analyte", "OutlierIstdPctDev")] = "ISTD response-deviation limit (%). Empty = no ISTD-deviation flag.",
                [("Analyte", "CarryOverFactor")] = "COFactor (default 10). 0 = no carry-over flag. Flag when previous-sample response > factor × current response.",
                [("Analyte", "UseHighestCalUnexpectedQuantY")] = "When true, unexpected Quant Y is limited by the highest calibration response when a curve exists.",
                [("Analyte", "UseGeneralQValueThreshold")] = "When true, identity uses the method general Q-value confirmation threshold.",
                [("Analyte", "QValueConfirmationThreshold")] = "Analyte Q-value threshold (0–100) used when the general-threshold checkbox is off.",
                [("Analyte", "EffectiveQValueConfirmationThreshold")] = "Q-value threshold actually applied (method general or this analyte).",

                // AnalyteName master (Tools ▸ Analyte Names)
                [("AnalyteName", "Name")] = "Primary analyte name. Used for matching; alternatives are display-only.",
                [("AnalyteName", "SumGroup")] = "Reporting sum group (e.g. isomer group id) shared by analytes that should add together. An analyte name belongs to at most one.",
                [("AnalyteName", "Groups")] = "Analyte groups this name belongs to (comma-separated). An analyte name may belong to several. Distinct from SumGroup. Navigator Analyte groups checkboxes use these names.",
                [("AnalyteName", "Code")] = "Short code / CAS / catalog identifier.",
                [("AnalyteName", "AlternativeNames")] = "Pipe-separated alternative names (|). Not used for name matching.",

                // Method
                [("Method", "Name")] = "Method file name (without extension).",
                [("Method", "Path")] = "Directory that contains the method package.",
                [("Method", "PathAndName")] = "Full method path and file name.",
                [("Method", "MethodProvider")] = "Method importer / provider name.",
                [("Method", "CalibrationMode")] = "How calibration standards are applied: a single initial curve, or bracketing curves.",
                [("Method", "BorrowFromAdjacentBracket")] = "When true, a missing bracketing calibration point may be borrowed from an adjacent bracket.",
                [("Method", "AreaThresholdPercent")] = "General area threshold as a percent of the selected calibration point. Default 30.",
                [("Method", "AreaThresholdDose")] = "Calibration dose used as the general area-threshold reference. Lowest = the lowest calibration concentration.",
                [("Method", "QValueConfirmationThreshold")] = "General Q-value confirmation threshold (0–100). Default 90. Empty or 0 turns Q-value identity confirmation off.",
                [("Method", "UseResultConcentrationMax")] = "When true, results above the highest calibration point use the result concentration max instead of the extrapolated curve.",
                [("Method", "ResultConcentrationMax")] = "Concentration written when Conc max is on and the response is above the curve.",
                [("Method", "UseChannelCollisionEnergy")] = "When true, collision energy is used when loading signals from data files.",
                [("Method", "UseChannelFragmentorVoltage")] = "When true, fragmentor voltage is used when loading signals from data files.",

                [("SmpKeySumGroup", "SmpKey")] = "Sample key this Key Review Selected/Reject row applies to.",
                [("SmpKeySumGroup", "SumGroup")] = "Analyte SumGroup this Key Review Selected/Reject row applies to.",
                [("SmpKeySumGroup", "Selected")] = "Include this SumGroup in the Key Review group sum for this sample key.",
                [("SmpKeySumGroup", "Reject")] = "Exclude this SumGroup from the Key Review group sum for this sample key.",

                [("Peak", "Response")] = "Peak response used for quantitation (area, or height when the analyte quantitates by height).",
                [("Peak", "Area")] = "Current integration area (manual if present, otherwise automated).",
                [("Peak", "Height")] = "Current integration height.",
                [("Peak", "ActRt")] = "Current integration retention time (apex).",
                [("Peak", "MaxSignal")] = "Maximum signal value inside the current integration.",
                [("Peak", "FwAt50")] = "Full width at 50% of peak height.",
                [("Peak", "FwAt5")] = "Full width at 5% of peak height.",
                [("Peak", "Symmetry")] = "Peak symmetry of the current integration.",
                [("Peak", "BegR")] = "Retention time at the start of the current integration.",
                [("Peak", "EndR")] = "Retention time at the end of the current integration.",
                [("Peak", "BegX")] = "X (time) at the start baseline point.",
                [("Peak", "EndX")] = "X (time) at the end baseline point.",
                [("Peak", "BegB")] = "Baseline Y at the start of the current integration.",
                [("Peak", "EndB")] = "Baseline Y at the end of the current integration.",
                [("Peak", "IsManualIntegrated")] = "True when a manual integration exists (Peak.ManInt.* is populated).",
                [("Peak", "PeakSelected")] = "True when this peak belongs to the selected candidate on the selected result signal.",
                [("Integration", "IsAutoIntegration")] = "True for the original automated integration.",
                [("Integration", "IsManualIntegration")] = "True for a user-drawn / edited integration.",
                [("Integration", "BegX")] = "Start baseline X (time).",
                [("Integration", "BegB")] = "Start baseline Y.",
                [("Integration", "EndX")] = "End baseline X (time).",
                [("Integration", "EndB")] = "End baseline Y.",
                [("Integration", "Area")] = "Integrated area.",
                [("Integration", "Height")] = "Peak height above baseline.",
                [("Integration", "Time")] = "Apex retention time.",
                [("Integration", "BegR")] = "Start retention time of the integration.",
                [("Integration", "EndR")] = "End retention time of the integration.",
                [("Integration", "MaxSignal")] = "Maximum signal inside the integration.",
                [("Integration", "FwAt50")] = "Full width at 50% of height.",
                [("Integration", "FwAt5")] = "Full width at 5% of height.",
                [("Integration", "Symmetry")] = "Peak symmetry.",
                [("Integration", "ModifiedUtcTicks")] = "UTC ticks of the last integration edit.",

                [("Signal", "IntegratorSettings")] = "Serialized integrator settings for this extracted signal.",
                [("Signal", "Mass1")] = "First mass / precursor (or SIM mass).",
                [("Signal", "Mass2")] = "Second mass / product ion (MS/MS).",
                [("Signal", "CollisionEnergy")] = "Collision energy used to extract this signal.",
                [("Signal", "FragmentorVoltage")] = "Fragmentor / declustering voltage.",
                [("Signal", "IonPolarity")] = "Ion polarity of the extracted signal.",
                [("Signal", "HasDataPoints")] = "True when the signal has at least one chromatogram point.",

                // Channel (Tools ▸ Analytical Method)
                [("Channel", "Name")] = "Channel / transition display name.",
                [("Channel", "AnalyteName")] = "Parent analyte name for this channel.",
                [("Channel", "AcqKey")] = "Acquisition set of the parent analyte.",
                [("Channel", "Detector")] = "Detector mode (MS/MS, SIM, …).",
                [("Channel", "Mass1")] = "First mass / precursor.",
                [("Channel", "Mass2")] = "Second mass / product ion.",
                [("Channel", "IsTransition")] = "True when Detector is MS/MS (a precursor→product transition).",
                [("Channel", "Mass1BeginOffset")] = "Start of the Mass1 extraction window relative to Mass1, negative (u).",
                [("Channel", "Mass1EndOffset")] = "End of the Mass1 extraction window (u).",
                [("Channel", "Mass2BeginOffset")] = "Start of the Mass2 extraction window relative to Mass2, negative (u).",
                [("Channel", "Mass2EndOffset")] = "End of the Mass2 extraction window (u).",
                [("Channel", "CollisionEnergy")] = "Collision energy for this channel.",
                [("Channel", "FragmentorVoltage")] = "Fragmentor / declustering voltage.",
                [("Channel", "IonPolarity")] = "Ion polarity. Null / Unassigned / Mixed = no polarity filter.",
                [("Channel", "Integrator")] = "Integrator name used for this channel (default Valrebex).",
                [("Channel", "SavitzkyGolaySmoothPolynomialOrder")] = "Savitzky–Golay polynomial order for smoothing.",
                [("Channel", "SavitzkyGolaySmoothPeakPointCount")] = "Savitzky–Golay window size (odd point count).",
                [("Channel", "UseGeneralAreaThreshold")] = "When true, use the method general area threshold (percent of calibration) instead of AreaThreshold.",
                [("Channel", "AreaThreshold")] = "Absolute area (or height) threshold used when General is off.",
                [("Channel", "EffectiveAreaThreshold")] = "Area threshold actually applied (general calibration percent or specified).",

                // Candidate
                [("Candidate", "Time")] = "Candidate retention time (correlated peak cluster).",
                [("Candidate", "DeltaTime")] = "Candidate RT minus expected / corrected expected RT.",
                [("Candidate", "IsRejected")] = "When true, automatic peak selection never picks this candidate until un-rejected.",
                [("Candidate", "IsAutoSelected")] = "True when this candidate is the automatic peak pick for the compound.",
                [("Candidate", "IsManualSelected")] = "True when this candidate is the manual peak pin for the compound.",
                [("Candidate", "IsSelected")] = "Effective peak selection: manual pin if set, otherwise auto.",

                // Result
                [("Result", "QualifierMatch")] = "Q value (0–100) from qualifier ion ratios. Confirm identity when ≥ the effective threshold (default 90). 0 means do not use concentration.",
                [("Result", "QP")] = "Count of qualifier ratios that passed the applied tolerance.",
                [("Result", "QF")] = "Count of qualifier ratios that failed the applied tolerance.",
                [("Result", "QC")] = "Count of qualifier ratios (passed + failed).",
                [("Result", "Response")] = "Quantitation response for this result (area or height; ISTD-normalized when an ISTD is used).",
                [("Result", "PreviousResponse")] = "Response of the same Quant on the previous sample (by acquisition time).",
                [("Result", "CarryOverFlag")] = "TooHigh when PreviousResponse is above analyte COFactor × this Response. None when the factor is 0 or there is no previous sample.",
                [("Result", "Dose")] = "Nominal dose concentration for this sample/analyte (calibration / QC).",
                [("Result", "Concentration")] = "Concentration calculated from the curve (before dilution).",
                [("Result", "FinalConcentration")] = "Reported concentration = Concentration × sample Dilution.",
                [("Result", "Accuracy")] = "Accuracy % = 100 + (Concentration − Dose) / Dose × 100.",
                [("Result", "RelDev")] = "Relative deviation of the result versus the expected / paired value, %.",
                [("Result", "Comment")] = "Result comment.",
                [("Result", "ConcentrationFlag")] = "Concentration vs method limits: TooLow, Low, None, High, TooHigh (includes above-curve).",
                [("Result", "ConcPos")] = "True when the calculated concentration is positive.",
                [("Result", "UnexpectedQuantY")] = "Highest Y on the Quant signal that is not inside the accepted peak.",
                [("Result", "UnexpectedQuantYTime")] = "Retention time of UnexpectedQuantY.",
                [("Result", "UnexpectedQuantYFlag")] = "TooHigh when UnexpectedQuantY exceeds the method unexpected-Y limit.",
                [("Result", "PassesIdentityCheck")] = "True when qualifier ratios are inside tolerance, or Q is at/above the effective threshold. Required for sample-key auto-pick.",
                [("Result", "ResultRejected")] = "When true, automatic result selection on this peak candidate never picks this result.",
                [("Result", "ResultApproved")] = "Review flag: this quant result is approved. Independent of ResultRejected.",
                [("Result", "ResultReinject")] = "Review flag: this quant result should be reinjected.",
                [("Result", "ResultRejectReason")] = "Free-text reason for rejecting this quant result.",
                [("Result", "ResultReinjectDilution")] = "Dilution factor to use when this quant result is reinjected. Default 1.",
                [("Result", "KeyRejected")] = "When true, sample-key auto-pick never chooses this result until it is un-rejected.",
                [("Result", "KeySelected")] = "Effective sample-key winner: manual pin or auto, unless this result or its sample is rejected.",
                [("Result", "KeySource")] = "Key Review source: M for a user pin, A for auto-pick, blank when rejected.",
                [("Result", "IsIneligibleForSmpKeyAuto")] = "True when sample-key auto-pick is blocked by a reject: this result is key-rejected, or its sample is rejected.",
                [("Result", "IsAutoSelected")] = "True when this result is the automatic quant pick on its peak candidate.",
                [("Result", "IsManualSelected")] = "True when this result is the manual quant pin on its peak candidate.",
                [("Result", "ResultSelected")] = "Effective quant result on the peak candidate: manual pin if set, otherwise auto.",
                [("Result", "ResultSource")] = "Result source: M for a user pin, A for auto-pick, blank when rejected.",
                [("Qualified", "ActualPercent")] = "Measured qualifier percent (same idea as Q1.Percent / Q1.Qualified.Percent).",
                [("Qualified", "PercentDeviation")] = "Measured percent minus expected percent.",
                [("Qualified", "ReviewPercent")] = "Review flag on the qualifier percent.",
                [("Qualified", "CoelutionScore")] = "Qualifier co-elution score versus the quant peak.",
                [("Qualified", "ReviewCoelution")] = "Review flag on the qualifier co-elution score.",
                [("CalBracket", "Index")] = "Calibration bracket sequence number (0-based).",
                [("CalBracket", "SampleCount")] = "Number of samples quantitated with this bracket's curve.",
                [("CalBracket", "Formula")] = "Fitted calibration-curve formula for this bracket.",

                // Qualifier
                [("Qualifier", "Percent")] = "Expected qualifier percent from the method (Q1.Qualifier.Percent).",
                [("Qualifier", "Tolerance")] = "Qualifier-specified percent tolerance, used when General is off.",
                [("Qualifier", "UseGeneralTolerance")] = "When true, use the method general expected-percent tolerance table.",
                [("Qualifier", "EffectiveTolerance")] = "Tolerance actually applied (general table or specified).",
                [("Qualifier", "Signal")] = "Qualifier signal name (use as Q1.Qualifier.Signal).",
                [("Qualifier", "AnalyteName")] = "Parent analyte of this qualifier.",
                [("Qualifier", "QntKey")] = "Quant key of the parent quantifier.",
                [("Qualifier", "AcqKey")] = "Acquisition set of the parent analyte.",
                [("Qualifier", "Role")] = "Qualifier role on the parent quant (Q1, Q2, …).",

                // Level (Tools ▸ Calibration Curves / Response)
                [("Level", "Resp")] = "Calibration response value at this dose point (not Result.Response).",
                [("Level", "Use")] = "When true, this calibration point is used in the curve fit.",
                [("Level", "File")] = "Sample file of the calibration sample this point refers to.",
                [("Level", "Acquired")] = "Acquisition time of the calibration sample this point refers to.",
                [("Level", "CalType")] = "Calibration type of this response point.",
                [("Level", "Instrument")] = "Instrument on the calibration sample this point refers to.",
                [("Level", "ResidualPercent")] = "Relative residual of back-calculated vs nominal dose, %.",
                [("Level", "ActualConcentration")] = "Concentration back-calculated from the fitted curve.",
                [("Level", "Dilution")] = "Dilution stored on the calibration response.",
                [("Level", "Concentration")] = "Nominal calibration dose concentration.",
                [("Level", "DoseName")] = "Dose label shown in grids: SampleDoseName if set, otherwise Dose.Name.",
                [("CalibrationSample", "CalibrationTime")] = "When this sample was used to calibrate the bracket.",
                [("CalibrationSample", "CalibrationUser")] = "User who calibrated with this sample.",
                [("CalibrationSample", "ValrebexVersion")] = "Valrebex version used when this sample calibrated the bracket.",
                [("CalibrationSample", "File")] = "Calibration sample file name.",
                [("CalibrationSample", "RelativePath")] = "Sample data path relative to the batch data folder.",
                [("CalibrationSample", "Acquired")] = "Acquisition date and time of the calibration sample.",
                [("CalibrationSample", "Instrument")] = "Instrument that acquired the calibration sample.",
                [("CalibrationSample", "DoseNames")] = "Dose names of curve points from this sample.",
                [("CalibrationSample", "AnalyteCount")] = "Number of analytes that use this sample as a calibration point.",
                [("CalibrationSample", "AnalyteNames")] = "Analyte names that use this sample as a calibration point.",
                [("CalibrationSample", "QuantCount")] = "Number of quants that use this sample as a calibration point.",
                [("CalibrationSample", "BracketCount")] = "Number of brackets that include this sample.",
                [("CalibrationSample", "Brackets")] = "Brackets that include this sample (B1, B2, …).",
                [("CalibrationFile", "RelativeFilePath")] = "Unique calibration data path relative to the batch data folder.",
                [("CalibrationFile", "AcqDateTime")] = "Acquisition date and time of the calibration file.",
                [("CalibrationFile", "InstrumentName")] = "Instrument that acquired the calibration file.",
                [("CalibrationFile", "CalibrationTime")] = "When this file was used to calibrate.",
                [("CalibrationFile", "CalibrationUser")] = "User who calibrated with this file.",
                [("CalibrationFile", "ValrebexVersion")] = "Valrebex version used when this file calibrated.",
                [("Dose", "Name")] = "Dose name from the DoseNames master.",
                [("Dose", "AnalyteName")] = "Analyte this method dose belongs to.",
                [("Dose", "Concentration")] = "Nominal concentration of this method dose.",
                [("Dose", "Color")] = "Display color of this dose (from the DoseNames master).",
                [("AnalyteType", "Color")] = "Display color from the analyte-type palette.",

                // Import Samples (sample import rules)
                [("SampleImport", "ImportSource")] = "Text source matched by ImportRegex (None, DataFile, SampleName, SampleComment).",
                [("SampleImport", "ImportRegex")] = "Regular expression with a capture group for the imported field value.",
            }.ToFrozenDictionary(PropertyKeyComparer.Instance);

        /// <summary>
        /// Built by running BuildHtmlBodies once, during type initialization. Static field
        /// initializers run in textual order, so Summaries is ready before this field, although
        /// BuildHtmlBodies does not read Summaries.
        /// </summary>
        private static readonly FrozenDictionary<(string Source, string Property), string> HtmlBodies =
            BuildHtmlBodies().ToFrozenDictionary(PropertyKeyComparer.Instance);

        /// <summary>
        /// Defines equality for (source, property) keys and is shared by both tables and by the
        /// dictionary that BuildHtmlBodies fills. Both parts compare ordinally, ignoring case, and
        /// a key matches only when both parts match.
        /// </summary>
        internal sealed class PropertyKeyComparer : IEqualityComparer<(string Source, string Property)>
        {
            /// <summary>
            /// The comparer holds no state, so one shared instance serves every dictionary.
            /// </summary>
            public static readonly PropertyKeyComparer Instance = new();

            /// <summary>
            /// Requires both parts to match: ("Result", "KeyRejected") equals ("RESULT",
            /// "keyrejected") but not ("Sample", "KeyRejected"). string.Equals accepts nulls and
            /// treats two nulls as equal.
            /// </summary>
            public bool Equals((string Source, string Property) x, (string Source, string Property) y) =>
                string.Equals(x.Source, y.Source, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(x.Property, y.Property, StringComparison.OrdinalIgnoreCase);

            /// <summary>
            /// Hashes each part with the same ignore-case comparer, so keys that Equals treats as
            /// equal always hash alike. StringComparer.GetHashCode throws ArgumentNullException for
            /// a null string, so a lookup whose source or property is null throws instead of
            /// missing.
            /// </summary>
            public int GetHashCode((string Source, string Property) obj) =>
                HashCode.Combine(
                    StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Source),
                    StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Property));
        }
    }
}
