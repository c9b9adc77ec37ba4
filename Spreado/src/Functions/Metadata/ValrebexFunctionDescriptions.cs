/*
 * Holds the help text for the Q.* worksheet functions in two frozen lookups that ignore case: a
 * one-line plain-text summary per function, and an HTML help page per function. The HTML pages are
 * built once, during static initialization, by BuildHtmlBodies. It describes each function as a
 * summary, a syntax string and a list of tagged section strings made by Arg, Remarks and Example.
 * Doc decodes those tags and assembles the headings, an argument table and the examples into one
 * string. Callers use only GetSummary and TryGetHtml, which return an empty string or false for
 * names that are not listed.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;

namespace Spreado.Functions.Metadata
{
    /// <summary>
    /// Summaries and BuildHtmlBodies list the same 37 function names. A new function needs an entry
    /// in both places to get both a summary and an HTML page. Nothing in this class checks that the
    /// two key sets stay in step.
    /// </summary>
    public static class ValrebexFunctionDescriptions
    {
        /// <summary>
        /// The lookup ignores case, so "q.batch" and "Q.BATCH" both return the Q.Batch summary. A
        /// name that is not listed yields string.Empty rather than an error. Every listed summary
        /// is non-empty, so an empty result means the name is unknown.
        /// </summary>
        public static string GetSummary(string name) =>
            Summaries.TryGetValue(name, out var summary) ? summary : string.Empty;

        /// <summary>
        /// Uses the same case-insensitive lookup, over the generated HTML pages. For an unknown
        /// name the method returns false and leaves html at its default, null. The null-forgiving
        /// operator only silences the nullable warning on the out argument and supplies no value,
        /// so callers must test the return value before using html.
        /// </summary>
        public static bool TryGetHtml(string name, out string html) =>
            HtmlBodies.TryGetValue(name, out html!);

        /// <summary>
        /// Appended to the filter-triplet argument description of Q.Samples, Q.Compounds,
        /// Q.AllCompounds, Q.Levels and Q.AllLevels. Doc inserts it verbatim, so the comparison
        /// operators are written as HTML entities to show up as literal angle brackets.
        /// </summary>
        private const string CriteriaFilterNote =
            "Optional filter criteria are specified in repeating triplets: <em>field</em>, <em>operator</em>, <em>value</em>. "
            + "Operators include <code>=</code>, <code>&gt;</code>, <code>&gt;=</code>, <code>&lt;</code>, <code>&lt;=</code>, <code>contains</code>, <code>in</code>, <code>regex</code>, and negated forms such as <code>!=</code> or <code>!contains</code>. "
            + "Prefix the operator with <code>i</code> for case-insensitive string comparisons.";

        /// <summary>
        /// Appended after "Optional. " to the sort argument of the same five list functions that
        /// use CriteriaFilterNote.
        /// </summary>
        private const string SortNote =
            "Optional sort is a comma-separated list of fields. Append <code>DESC</code> after a field name for descending order.";

        /// <summary>
        /// Concatenated into the Remarks of Q.Sample, Q.Compound, Q.KeyCompound, Q.Compounds,
        /// Q.Level and Q.Levels, the entries whose arguments accept arrays.
        /// </summary>
        private const string ArrayContextNote =
            "When a sample, compound, or field argument is a spilled array, blank-cell fallback is not applied and each array element is resolved independently.";

        /// <summary>
        /// Arg, Remarks and Example prepend one of these tags so Doc can tell section kinds apart
        /// inside a single params array. Each tag ends with the separator character, so splitting a
        /// section puts the bare tag name in element 0.
        /// </summary>
        private const string ArgPrefix = "ARG|";
        private const string RemarksPrefix = "REMARK|";
        private const string ExamplePrefix = "EXAMPLE|";
        /// <summary>
        /// Doc splits Arg and Example sections on this character, but Arg and Example join their
        /// fields with the literal string "|". The two must stay equal, or Doc would no longer find
        /// the name and the description.
        /// </summary>
        private const char Separator = '|';

        /// <summary>
        /// The source Dictionary is filled through the indexer, so a repeated key would keep the
        /// last value instead of throwing. The ignore-case comparer is passed again to
        /// ToFrozenDictionary so the frozen copy also matches names without regard to case.
        /// </summary>
        private static readonly FrozenDictionary<string, string> Summaries = new Dictionary<string, string>(
            StringComparer.OrdinalIgnoreCase)
        {
            ["Q.Batch"] = "Batch field value (Name, DataPath, LastSaved, …).",
            ["Q.Method"] = "Method field value (Name, CalibrationMode, AreaThresholdPercent, …).",
            ["Q.Sample"] = "Sample field values for one or more relative paths.",
            ["Q.Samples"] = "Vertical list of sample paths, with optional sort and filter.",
            ["Q.SmpKeys"] = "Distinct sample keys in batch order.",
            ["Q.Analytes"] = "Method analyte names in method order.",
            ["Q.Doses"] = "Method dose names in method order.",
            ["Q.AcqKeys"] = "Method acquisition-set names in method order.",
            ["Q.Quants"] = "Distinct quant keys from the loaded method, in method order.",
            ["Q.SampleTypes"] = "Method sample-type names in method order.",
            ["Q.AnalyteGroups"] = "Method analyte-group names in method order.",
            ["Q.SumGroups"] = "Method analyte sum-group names in method order.",
            ["Q.AnalyteTypes"] = "Method analyte-type names in method order.",
            ["Q.SampleGroups"] = "Method sample-group names in method order.",
            ["Q.Compound"] = "Compound field values for sample paths and compound names.",
            ["Q.KeyCompound"] = "Compound values for the chosen result in a sample-key group.",
            ["Q.Compounds"] = "Compound names for samples, with optional sort and filter.",
            ["Q.AllCompounds"] = "Sample/compound columns across the batch, with sort and filter.",
            ["Q.Level"] = "Calibration level field values for compounds and level keys.",
            ["Q.Levels"] = "Calibration level keys for sample/compound context.",
            ["Q.AllLevels"] = "Calibration level matrix, or analyte/level-key lists.",
            ["Q.SheetName"] = "Name of the worksheet that contains the formula.",
            ["Q.TemplateName"] = "Current report template file name (no extension).",
            ["Q.RepeatCells"] = "Tile a source range across rows and columns.",
            ["Q.ByRowAndColumn"] = "Evaluate a LAMBDA for each row × column combination.",
            ["Q.VSearch"] = "Find text on worksheets and return matching locations.",
            ["Q.HideIfError"] = "Hide rows/columns when values are errors.",
            ["Q.HideIfBlank"] = "Hide rows/columns when values are blank.",
            ["Q.HideIfFalse"] = "Hide rows/columns when values are FALSE.",
            ["Q.ShowIfTrue"] = "Show rows/columns only when values are TRUE.",
            ["Q.VSample"] = "Interactive sample TIC plot in the cell.",
            ["Q.VCompound"] = "Interactive compound chromatogram plot.",
            ["Q.VCalibration"] = "Interactive calibration curve plot.",
            ["Q.VQualifier"] = "Interactive qualifier overlay plot.",
            ["Q.CurrentSample"] = "Current sample relative path.",
            ["Q.CurrentCompound"] = "Current compound name.",
            ["Q.CurrentSmpKey"] = "Current sample key from Sample keys view."
        }.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Built the first time the class is used. BuildHtmlBodies reads only const strings from
        /// this class, which are compile-time values, so calling it from this initializer does not
        /// depend on the textual order of the static fields. If building throws, the type
        /// initializer fails and every later use of this class throws TypeInitializationException.
        /// </summary>
        private static readonly FrozenDictionary<string, string> HtmlBodies = BuildHtmlBodies()
            .ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Produces one HTML page per function name. Most entries go through Doc with a summary, a
        /// syntax string and tagged sections. The four visibility functions go through HideShowDoc,
        /// and the three Current* names go through NameDoc, which has no syntax or argument parts.
        /// </summary>
        private static Dictionary<string, string> BuildHtmlBodies()
        {
            // The ignore-case comparer here only affects how keys collide while building:
            // "Q.batch" would overwrite "Q.Batch" silently. Lookups use the comparer passed to
            // ToFrozenDictionary on HtmlBodies.
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Traced through Doc, this renders the summary paragraph, then the Syntax heading with
            // the code line. Next comes an Arguments table with one row for field, then a Remarks
            // heading. Last is a single Examples heading followed by the two formula/description
            // pairs.
            map["Q.Batch"] = Doc(
                "Returns a batch-level field value from the loaded batch.",
                "=Q.Batch(field)",
                Arg("field", "Batch property path such as <code>Name</code>, <code>DataPath</code>, <code>LastSaved</code>, or <code>LastUser</code>."),
                Remarks("Volatile. Returns an empty result when no batch is loaded."),
                Example("=Q.Batch(\"Name\")", "Returns the batch name."),
                Example("=Q.Batch(\"LastSaved\")", "Returns the batch save timestamp."));

            map["Q.Method"] = Doc(
                "Returns a method-level field value from the loaded analytical method.",
                "=Q.Method(field)",
                Arg("field", "Method property path such as <code>Name</code>, <code>CalibrationMode</code>, <code>AreaThresholdPercent</code>, or <code>QValueConfirmationThreshold</code>."),
                Remarks("Volatile. Returns an empty result when no method is loaded. Same names as the Method grid."),
                Example("=Q.Method(\"Name\")", "Returns the method file name."),
                Example("=Q.Method(\"CalibrationMode\")", "Returns Bracketing or Initial."));

            // Sections arrive here in Arg, Remarks, Example order, but Doc does not depend on that
            // order for arguments: all Arg rows go into the table first. The Remarks section is
            // the single string "Volatile. " plus ArrayContextNote.
            map["Q.Sample"] = Doc(
                "Returns sample field values. Supports scalar or array fields and sample paths.",
                "=Q.Sample(field, [sample])",
                Arg("field", "Sample property path such as <code>SampleName</code>, <code>Type</code>, <code>Acquired</code>, or <code>Comment</code>. May be a scalar or spilled array."),
                Arg("sample", "Optional sample relative file path, array of paths, or <code>Q.CurrentSample</code>. When omitted, the current sample is used."),
                Remarks("Volatile. " + ArrayContextNote),
                Example("=Q.Sample(\"SampleName\", Q.CurrentSample)", "Returns the current sample name."),
                Example("=Q.Sample(\"Acquired\", Q.Samples(\"Acquired\"))", "Returns acquisition times for all samples."));

            map["Q.Samples"] = Doc(
                "Returns a vertical spilled list of sample relative file paths.",
                "=Q.Samples([sort], [field, operator, value, ...])",
                Arg("sort", "Optional. " + SortNote),
                Arg("field, operator, value", "Optional repeating filter triplets. " + CriteriaFilterNote),
                Remarks("Volatile. Registers navigation targets for each returned path."),
                Example("=Q.Samples()", "Lists all sample paths in batch order."),
                Example("=Q.Samples(\"Acquired\", \"Type\", \"=\", \"Sample\")", "Lists sample paths filtered to sample type Sample."));

            // No Arg sections are passed, so Doc emits no Arguments heading or table and the page
            // goes straight from Syntax to Remarks. The other parameterless list functions below
            // render the same way.
            map["Q.SmpKeys"] = Doc(
                "Returns the distinct sample keys in the batch (in sample order).",
                "=Q.SmpKeys()",
                Remarks("Volatile. Pair with Q.KeyCompound and a compound name to report the chosen result for each sample key."),
                Example("=Q.SmpKeys()", "Spills the list of unique sample keys."));

            map["Q.Analytes"] = Doc(
                "Returns method analyte names in method order.",
                "=Q.Analytes()",
                Remarks("Volatile. Pair with Q.Compound or Q.KeyCompound. Unlike Q.Compounds, this lists the method table rather than compounds found in a sample."),
                Example("=Q.Analytes()", "Spills analyte names from the loaded method."));

            map["Q.Doses"] = Doc(
                "Returns method dose names in method order.",
                "=Q.Doses()",
                Remarks("Volatile. Includes blank dose names. Pair with sample or level Dose fields."),
                Example("=Q.Doses()", "Spills dose names from the loaded method."));

            map["Q.AcqKeys"] = Doc(
                "Returns method acquisition-set names in method order.",
                "=Q.AcqKeys()",
                Remarks("Volatile. The default acquisition set is an empty name. Pair with Analyte.AcqKey or Quant.AcqKey."),
                Example("=Q.AcqKeys()", "Spills AcqKey names from the loaded method."));

            map["Q.Quants"] = Doc(
                "Returns distinct quant keys from the loaded method, in method order.",
                "=Q.Quants()",
                Remarks("Volatile. Empty string is the default QntKey. Pair with Quant.QntKey or Result.Quant."),
                Example("=Q.Quants()", "Spills distinct QntKey values from the loaded method."));

            map["Q.SampleTypes"] = Doc(
                "Returns method sample-type names in method order.",
                "=Q.SampleTypes()",
                Remarks("Volatile. Pair with Sample.Type or Sample.MethodSampleTypeName."),
                Example("=Q.SampleTypes()", "Spills sample-type names from the loaded method."));

            map["Q.AnalyteGroups"] = Doc(
                "Returns method analyte-group names in method order.",
                "=Q.AnalyteGroups()",
                Remarks("Volatile. Pair with Analyte.Groups. Distinct from SumGroup."),
                Example("=Q.AnalyteGroups()", "Spills analyte-group names from the loaded method."));

            map["Q.SumGroups"] = Doc(
                "Returns method analyte sum-group names in method order.",
                "=Q.SumGroups()",
                Remarks("Volatile. Pair with Analyte.SumGroup or AnalyteName.SumGroup. Distinct from Analyte.Groups."),
                Example("=Q.SumGroups()", "Spills sum-group names from the loaded method."));

            map["Q.AnalyteTypes"] = Doc(
                "Returns method analyte-type names in method order.",
                "=Q.AnalyteTypes()",
                Remarks("Volatile. Pair with Analyte.Type or AnalyteType.TypeName. Distinct from Analyte.Groups."),
                Example("=Q.AnalyteTypes()", "Spills analyte-type names from the loaded method."));

            map["Q.SampleGroups"] = Doc(
                "Returns method sample-group names in method order.",
                "=Q.SampleGroups()",
                Remarks("Volatile. Pair with Sample.Groups."),
                Example("=Q.SampleGroups()", "Spills sample-group names from the loaded method."));

            // The long propertyPath text is one Arg section, so it becomes a single table cell.
            // The fifteen Example sections share one Examples heading, because Doc adds that
            // heading only before the first example.
            map["Q.Compound"] = Doc(
                "Returns compound-related values for combinations of property paths, samples, and compounds.",
                "=Q.Compound(propertyPath, [sample], [compound])",
                Arg("propertyPath", "Compound property path. Supports prefixes such as <code>Sample.</code>, <code>Peak.</code>, <code>Result.</code>, <code>ISTD.</code>, <code>Blank.</code>, <code>QC.</code>, <code>Prev.</code>, and <code>Level.</code>. Use <code>Result.</code> for sample quantitation (e.g. <code>Result.FinalConcentration</code>) and <code>Level.</code> for calibration-curve dose points (e.g. <code>Level.Concentration</code>). Peak integration paths include <code>Peak.Area</code> (current integration), <code>Peak.AutoInt.</code> (original automated integration), and <code>Peak.ManInt.</code> (manual integration only). Qualifier paths use <code>Q1.</code>, <code>Q2.</code>, and so on. The shorthand <code>Q1.Percent</code> is similar to <code>Q1.Qualified.Percent</code> (actual measured percent); <code>Q1.Qualifier.Percent</code> is the expected percent from the method. Other qualifier result fields include <code>Q1.PercentDeviation</code>, <code>Q1.CoelutionScore</code>, and <code>Q1.ReviewPercent</code>. Use <code>Q1.Qualifier.Tolerance</code> for the qualifier-specified method tolerance, <code>Q1.Qualifier.UseGeneralTolerance</code> for the general-table checkbox, and <code>Q1.Qualifier.EffectiveTolerance</code> for the tolerance actually applied. Use <code>Q1.Peak.</code> for the qualifier peak (e.g. <code>Q1.Peak.Area</code>, <code>Q1.Peak.AutoInt.Area</code>). May be a scalar or array."),
                Arg("sample", "Optional sample relative path, array, or <code>Q.CurrentSample</code>."),
                Arg("compound", "Optional compound name, array, or <code>Q.CurrentCompound</code>."),
                Remarks("Volatile. Spills when any dimension is an array. " + ArrayContextNote),
                Example("=Q.Compound(\"Result.FinalConcentration\", Q.CurrentSample, Q.CurrentCompound)", "Returns the final concentration for the current sample and compound."),
                Example("=Q.Compound(\"Peak.ActRt\", Q.Samples(), Q.Compounds())", "Builds a sample × compound RT matrix."),
                Example("=Q.Compound(\"Peak.Area\", Q.CurrentSample, Q.CurrentCompound)", "Returns the current integration area (manual if present, otherwise automated)."),
                Example("=Q.Compound(\"Peak.AutoInt.Area\", Q.CurrentSample, Q.CurrentCompound)", "Returns the original automated integration area."),
                Example("=Q.Compound(\"Peak.ManInt.Area\", Q.CurrentSample, Q.CurrentCompound)", "Returns the manual integration area; blank when no manual integration exists."),
                Example("=Q.Compound(\"Peak.AutoInt.Time\", Q.CurrentSample, Q.CurrentCompound)", "Returns the original automated retention time."),
                Example("=Q.Compound(\"Q1.Percent\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier actual measured percent (same as Q1.Qualified.Percent)."),
                Example("=Q.Compound(\"Q1.Qualified.Percent\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier actual measured percent."),
                Example("=Q.Compound(\"Q1.Qualifier.Percent\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier expected percent from the method."),
                Example("=Q.Compound(\"Q1.Qualifier.Tolerance\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier tolerance from the method."),
                Example("=Q.Compound(\"Q1.PercentDeviation\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier percent deviation."),
                Example("=Q.Compound(\"Q1.ReviewPercent\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier review flag."),
                Example("=Q.Compound(\"Q1.CoelutionScore\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier co-elution score."),
                Example("=Q.Compound(\"Q1.Peak.ActRt\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier peak retention time."),
                Example("=Q.Compound(\"Q1.Peak.Area\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier peak area."));

            map["Q.KeyCompound"] = Doc(
                "Returns compound values for the chosen analyte result within a sample-key group.",
                "=Q.KeyCompound(propertyPath, sampleKey, [compound])",
                Arg("propertyPath", "Compound property path, using the same prefixes as Q.Compound. May be a scalar or array."),
                Arg("sampleKey", "Sample key, array, <code>Q.CurrentSmpKey</code>, or a reference to a Q.SmpKeys() spill. When omitted, the current sample key is used."),
                Arg("compound", "Optional compound name, array, or Q.CurrentCompound."),
                Remarks("Volatile. Spills when any dimension is an array. " + ArrayContextNote),
                Example("=Q.KeyCompound(\"Result.FinalConcentration\", Q.CurrentSmpKey, Q.CurrentCompound)", "Returns the reported final concentration for the current compound within the current sample-key group."),
                Example("=Q.KeyCompound(\"Result.FinalConcentration\", \"MyKey\", Q.CurrentCompound)", "Returns the reported final concentration for the current compound within the sample-key group."),
                Example("=Q.KeyCompound(\"Result.FinalConcentration\", Q.SmpKeys(), Q.CurrentCompound)", "Builds a sample-key × compound result list for the current compound."));

            map["Q.Compounds"] = Doc(
                "Returns compound names for one or more samples.",
                "=Q.Compounds([sort], [sample], [field, operator, value, ...])",
                Arg("sort", "Optional. " + SortNote),
                Arg("sample", "Optional sample relative path, array, or <code>Q.CurrentSample</code>."),
                Arg("field, operator, value", "Optional repeating filter triplets applied to compound fields. " + CriteriaFilterNote),
                Remarks("Volatile. " + ArrayContextNote),
                Example("=Q.Compounds(, Q.CurrentSample)", "Lists compound names for the current sample."),
                Example("=Q.Compounds(, Q.CurrentSample, \"Result.Concentration\", \">\", 0)", "Lists compounds with concentration above zero."));

            // The optional columns and sort arguments come before the filter triplets. The second
            // example therefore leaves both empty with two commas before the first triplet.
            map["Q.AllCompounds"] = Doc(
                "Returns columns of sample/compound data across the entire batch.",
                "=Q.AllCompounds([columns], [sort], [field, operator, value, ...])",
                Arg("columns", "Optional comma-separated output columns. Default is <code>Sample.RelativePath,Analyte.Name</code>."),
                Arg("sort", "Optional. " + SortNote),
                Arg("field, operator, value", "Optional repeating filter triplets. " + CriteriaFilterNote),
                Remarks("Volatile. Each output row represents a unique combination of the requested columns after filtering."),
                Example("=Q.AllCompounds()", "Returns sample path and compound name for all compounds."),
                Example("=Q.AllCompounds(,,\"Result.Concentration\",\">\",50)", "Returns default columns for compounds with concentration above 50."));

            map["Q.Level"] = Doc(
                "Returns calibration level field values.",
                "=Q.Level(field, [sample], [compound], [levelKey])",
                Arg("field", "Level property path such as <code>Concentration</code>, <code>Resp</code>, or <code>AccuracyPercent</code>. May be a scalar or array."),
                Arg("sample", "Optional sample relative path used to locate the compound. When omitted, the compound is resolved batch-wide."),
                Arg("compound", "Optional compound name, array, or <code>Q.CurrentCompound</code>."),
                Arg("levelKey", "Optional calibration level key or array of keys."),
                Remarks("Volatile. " + ArrayContextNote),
                Example("=Q.Level(\"Concentration\", , Q.CurrentCompound, $B$4#)", "Returns level concentrations for keys in column B."));

            map["Q.Levels"] = Doc(
                "Returns calibration level keys for one or more compounds.",
                "=Q.Levels([sort], [sample], [compound], [field, operator, value, ...])",
                Arg("sort", "Optional. " + SortNote),
                Arg("sample", "Optional sample relative path or <code>Q.CurrentSample</code>."),
                Arg("compound", "Optional compound name, array, or <code>Q.CurrentCompound</code>."),
                Arg("field, operator, value", "Optional repeating filter triplets applied to level fields. " + CriteriaFilterNote),
                Remarks("Volatile. " + ArrayContextNote),
                Example("=Q.Levels(, Q.CurrentSample, Q.CurrentCompound)", "Lists calibration level keys for the current sample/compound."));

            map["Q.AllLevels"] = Doc(
                "Returns calibration level data across all compounds.",
                "=Q.AllLevels(field, [sort], [field, operator, value, ...])",
                Arg("field", "Level property path, or special values <code>ANALYTE.NAME</code> or <code>LEVELID</code> to return compound names or level keys respectively."),
                Arg("sort", "Optional. " + SortNote),
                Arg("field, operator, value", "Optional repeating filter triplets. " + CriteriaFilterNote),
                Remarks("Volatile. For normal field paths, returns a matrix with level keys across columns and compounds down rows."),
                Example("=Q.AllLevels(\"Result.Concentration\")", "Returns a compound × level concentration matrix."),
                Example("=Q.AllLevels(\"ANALYTE.NAME\")", "Returns a horizontal list of compound names."));

            map["Q.SheetName"] = Doc(
                "Returns the name of the worksheet that contains the formula.",
                "=Q.SheetName()",
                Remarks("Volatile."),
                Example("=Q.SheetName()", "Returns the active sheet name."));

            map["Q.TemplateName"] = Doc(
                "Returns the report template file name without extension.",
                "=Q.TemplateName()",
                Remarks("Volatile."),
                Example("=Q.TemplateName()", "Returns the current template name."));

            map["Q.RepeatCells"] = Doc(
                "Tiles the values from a source range over a larger area.",
                "=Q.RepeatCells(source, rowRepeat, columnRepeat)",
                Arg("source", "Source range or array to repeat."),
                Arg("rowRepeat", "Number of times to repeat vertically. Values less than 1 are treated as 1."),
                Arg("columnRepeat", "Number of times to repeat horizontally. Values less than 1 are treated as 1."),
                Remarks("Volatile."),
                Example("=Q.RepeatCells(A1:B2, 2, 3)", "Repeats A1:B2 two rows high and three columns wide."));

            map["Q.ByRowAndColumn"] = Doc(
                "Evaluates a LAMBDA for each combination of values from a row vector and column vector.",
                "=Q.ByRowAndColumn(rows, columns, lambda)",
                Arg("rows", "Single-row reference whose values are passed as the first LAMBDA argument."),
                Arg("columns", "Single-column reference whose values are passed as the second LAMBDA argument."),
                Arg("lambda", "LAMBDA function with two parameters, for example <code>LAMBDA(r,c, r*c)</code>."),
                Remarks("Volatile. Both references must be valid cell references. Returns #REF! or #CALC! on invalid input."),
                Example("=Q.ByRowAndColumn(A1:D1, A2:A5, LAMBDA(r,c,r&\"-\"&c))", "Builds combinations of row and column labels."));

            map["Q.VSearch"] = Doc(
                "Searches visible worksheet cells for text and returns worksheet names plus values from relative locations.",
                "=Q.VSearch(sheets, searchText, returnLocations)",
                Arg("sheets", "Worksheet name or array of worksheet names to search."),
                Arg("searchText", "Text or array of texts to find. Matching is case-insensitive."),
                Arg("returnLocations", "R1C1 relative location(s) from each match, such as <code>R0C1</code> for the cell to the right."),
                Remarks("Volatile. The first result column contains the worksheet name of each match."),
                Example("=Q.VSearch({\"Results\"}, {\"Limit\"}, {\"R0C1\"})", "Finds Limit and returns the value one column to the right."));

            // The four visibility pages take their summary text from HideShowFunctionDescriptions
            // and share everything else through HideShowDoc. Only the function name changes
            // between them.
            map["Q.HideIfError"] = HideShowDoc("Q.HideIfError",
                Spreado.Functions.Visibility.HideShowFunctionDescriptions.HideIfError);
            map["Q.HideIfBlank"] = HideShowDoc("Q.HideIfBlank",
                Spreado.Functions.Visibility.HideShowFunctionDescriptions.HideIfBlank);
            map["Q.HideIfFalse"] = HideShowDoc("Q.HideIfFalse",
                Spreado.Functions.Visibility.HideShowFunctionDescriptions.HideIfFalse);
            map["Q.ShowIfTrue"] = HideShowDoc("Q.ShowIfTrue",
                Spreado.Functions.Visibility.HideShowFunctionDescriptions.ShowIfTrue);

            // Each of the four plot entries has a Remarks section and at least one Example.
            // Q.VCompound's third argument is the only optional one among them.
            map["Q.VSample"] = Doc(
                "Embeds an interactive sample plot in the cell.",
                "=Q.VSample(sample)",
                Arg("sample", "Sample relative file path or <code>Q.CurrentSample</code>."),
                Remarks("Volatile visual function. The plot is baked into pictures during report export."),
                Example("=Q.VSample(Q.CurrentSample)", "Shows the current sample plot."));

            map["Q.VCompound"] = Doc(
                "Embeds an interactive compound chromatogram plot.",
                "=Q.VCompound(sample, compound, [useOriginalIntegration])",
                Arg("sample", "Sample relative file path or <code>Q.CurrentSample</code>."),
                Arg("compound", "Compound name or <code>Q.CurrentCompound</code>."),
                Arg("useOriginalIntegration", "Optional logical value. When TRUE, shows the original integration instead of the current one."),
                Remarks("Volatile visual function."),
                Example("=Q.VCompound(Q.CurrentSample, Q.CurrentCompound)", "Shows the compound plot for the current context."),
                Example("=Q.VCompound(Q.CurrentSample, Q.CurrentCompound, TRUE)", "Shows the original integration."));

            map["Q.VCalibration"] = Doc(
                "Embeds an interactive calibration curve plot.",
                "=Q.VCalibration(sample, compound)",
                Arg("sample", "Sample relative file path or <code>Q.CurrentSample</code>."),
                Arg("compound", "Compound name or <code>Q.CurrentCompound</code>."),
                Remarks("Volatile visual function."),
                Example("=Q.VCalibration(Q.CurrentSample, Q.CurrentCompound)", "Shows the calibration plot for the current compound."));

            map["Q.VQualifier"] = Doc(
                "Embeds an interactive qualifier plot.",
                "=Q.VQualifier(sample, compound, overlay)",
                Arg("sample", "Sample relative file path or <code>Q.CurrentSample</code>."),
                Arg("compound", "Compound name or <code>Q.CurrentCompound</code>."),
                Arg("overlay", "Qualifier overlay index. Use 0 for the quant signal, 1 for all qualifiers, or 2+ for a specific qualifier."),
                Remarks("Volatile visual function. Axis and label display are configured from the workbook plot settings dialog. Qualifier data fields such as <code>Q1.Percent</code> and <code>Q1.Peak.ActRt</code> are available through <code>Q.Compound</code>."),
                Example("=Q.VQualifier(Q.CurrentSample, Q.CurrentCompound, 1)", "Shows all qualifier overlays."),
                Example("=Q.Compound(\"Q1.Peak.ActRt\", Q.CurrentSample, Q.CurrentCompound)", "Returns the first qualifier peak retention time in a data cell."));

            // NameDoc pages contain only a summary paragraph and a Usage section, with no Syntax,
            // Arguments, Remarks or Examples headings.
            map["Q.CurrentSample"] = NameDoc(
                "Resolves to the current sample relative file path.",
                "Use in formulas anywhere a sample path is expected, for example <code>=Q.Sample(\"Name\", Q.CurrentSample)</code>.");

            map["Q.CurrentCompound"] = NameDoc(
                "Resolves to the current compound name.",
                "Use in formulas anywhere a compound name is expected, for example <code>=Q.Compound(\"Peak.ActRt\", Q.CurrentSample, Q.CurrentCompound)</code>.");

            map["Q.CurrentSmpKey"] = NameDoc(
                "Resolves to the current sample key from the Sample keys view.",
                "Use in formulas anywhere a sample key is expected, for example <code>=Q.KeyCompound(\"Result.FinalConcentration\", Q.CurrentSmpKey, Q.CurrentCompound)</code>.");

            // The mutable map is returned only to be frozen by the HtmlBodies initializer; no
            // other reference to it is kept.
            return map;
        }

        /// <summary>
        /// Builds a standard Doc page in which functionName fills the syntax and both examples. For
        /// "Q.HideIfBlank" the syntax becomes "=Q.HideIfBlank(condition)" and the first example
        /// "=Q.HideIfBlank(--I5#&gt;10)". The description becomes the summary paragraph, and the
        /// argument and remark text is the same on all four pages.
        /// </summary>
        private static string HideShowDoc(string functionName, string description) =>
            Doc(description, $"={functionName}(condition)",
                Arg("condition", "Logical test or comparison. Use double negation on spilled references so blank text becomes numeric zero, for example <code>--A1#&gt;0</code>."),
                Remarks("Place the formula in column A to hide rows or in row 1 to hide columns. The worksheet must contain <code>HIDE</code> in cell A1 to enable visibility processing. When the argument is a comparison or may return an empty cell for blank inputs, apply double negation to the cell reference (--cell#) so empty text becomes numeric 0, e.g. =Q.ShowIfTrue(--I5#>10) or =Q.HideIfFalse(--A1#>0)."),
                Example($"={functionName}(--I5#>10)", "Hides unless the spilled comparison is TRUE."),
                Example($"={functionName}(--A1#)", "Hides when the spilled range is blank or zero."));

        /// <summary>
        /// Assembles a help page by concatenating fragments with nothing between them. The order is
        /// fixed: summary, then Syntax, then the Arguments table if any Arg sections exist, then
        /// Remarks and Examples in the order the caller listed them. Sections carrying none of the
        /// three tags are ignored. Text is inserted without HTML encoding, so the tags and entities
        /// inside descriptions pass through unchanged.
        /// </summary>
        private static string Doc(string summary, string syntax, params string[] sections)
        {
            // The summary and syntax are always emitted, so even an empty sections array produces
            // a page with those two parts.
            var parts = new List<string>
            {
                $"<p>{summary}</p>",
                "<h2>Syntax</h2>",
                $"<p><code>{syntax}</code></p>"
            };

            // The first pass collects only Arg sections, so argument rows end up in one table even
            // if they were interleaved with remarks or examples. The ordinal comparison matches
            // tags exactly and is culture-independent; a lower-case "arg|" would not count.
            var argumentRows = sections.Where(s => s.StartsWith(ArgPrefix, StringComparison.Ordinal)).ToArray();
            // Skips the Arguments heading and table entirely for functions that take no
            // parameters, such as Q.SmpKeys.
            if (argumentRows.Length > 0)
            {
                parts.Add("<h2>Arguments</h2>");
                parts.Add("<table><thead><tr><th><strong>Argument</strong></th><th><strong>Description</strong></th></tr></thead><tbody>");
                foreach (var row in argumentRows)
                {
                    // With a limit of 3 the split happens only at the first two separators.
                    // "ARG|sample|Optional ..." gives "ARG", "sample" and the whole description,
                    // so a description may itself contain the separator. An argument name
                    // containing it would push the rest of the name into the description cell.
                    // Element 0 is the tag and is not used.
                    var payload = row.Split(Separator, 3);
                    // The argument name goes into an italic first cell, and the description is
                    // placed unencoded in the second cell.
                    parts.Add($"<tr><td><em>{payload[1]}</em></td><td>{payload[2]}</td></tr>");
                }
                parts.Add("</tbody></table>");
            }

            // The second pass walks all sections in caller order. Arg sections match neither check
            // below and are skipped, since the first pass already rendered them.
            foreach (var section in sections)
            {
                if (section.StartsWith(RemarksPrefix, StringComparison.Ordinal))
                {
                    // The range slice drops the tag by its length instead of splitting, so remark
                    // text may contain the separator freely. Each Remarks section gets its own
                    // heading, so two Remarks sections would produce two Remarks headings.
                    parts.Add($"<h2>Remarks</h2><p>{section[RemarksPrefix.Length..]}</p>");
                    // Prevents a remark from also being tested against the Example tag.
                    continue;
                }

                if (section.StartsWith(ExamplePrefix, StringComparison.Ordinal))
                {
                    // Uses the same three-way split as the argument rows.
                    // Example("=Q.Batch(\"Name\")", "Returns the batch name.") yields the tag, the
                    // formula and the description. A formula containing the separator would be cut
                    // at that point.
                    var payload = section.Split(Separator, 3);
                    // Scans every fragment gathered so far for the Examples heading, so the
                    // heading is added only before the first example. No other fragment can match:
                    // Remarks fragments begin with their own heading and example fragments begin
                    // with a paragraph. A Remarks section placed between two examples would be
                    // rendered between them, and the later examples would get no new heading.
                    if (parts.All(p => !p.StartsWith("<h2>Examples</h2>", StringComparison.Ordinal)))
                        parts.Add("<h2>Examples</h2>");
                    // Each example becomes two paragraphs: the formula in a code element, then its
                    // description.
                    parts.Add($"<p><code>{payload[1]}</code></p><p>{payload[2]}</p>");
                }
            }

            // Joining with no separator yields the whole page as one continuous HTML string.
            return string.Concat(parts);
        }

        /// <summary>
        /// Encodes an argument as tag, name and description joined by the separator; Doc reverses
        /// this with its three-way split.
        /// </summary>
        private static string Arg(string name, string description) => ArgPrefix + name + "|" + description;
        /// <summary>
        /// Remarks carry one field, so no separator is added and Doc strips the tag by length.
        /// </summary>
        private static string Remarks(string text) => RemarksPrefix + text;
        /// <summary>
        /// Uses the same layout as Arg, so the formula must not contain the separator while the
        /// description may.
        /// </summary>
        private static string Example(string formula, string description) => ExamplePrefix + formula + "|" + description;
        /// <summary>
        /// Builds a short page without going through Doc: a summary paragraph plus a Usage heading
        /// and paragraph. Both texts are inserted unencoded, which keeps the code elements in the
        /// usage strings.
        /// </summary>
        private static string NameDoc(string summary, string usage) =>
            $"<p>{summary}</p><h2>Usage</h2><p>{usage}</p>";
    }
}
