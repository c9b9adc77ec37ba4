/*
 * Converts print-queue paper sizes into the spreadsheet's own paper-size values, each paired with
 * a label for display. A single static switch does the whole job. It reads no state and writes
 * none, so any caller may use it in any order. When an input has no match, the method returns null
 * rather than throwing. Callers must therefore check for null before reading the pair, and can
 * treat null as a sign to leave that paper size out.
 */
using System;
using System.ComponentModel;
using System.Printing;
using GrapeCity.Spreadsheet.Printing;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// EditorBrowsableState.Never hides the type from editor completion lists, but the type stays
    /// public and can still be called.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PageSetupHelper
    {
        /// <summary>
        /// Returns the matching PaperSize in Item1 and a fixed English label in Item2; for example
        /// ISOA4 gives (PaperA4, "A4"). The labels are literals and are never looked up in
        /// resources, so they do not change with the UI culture.
        /// </summary>
        public static Tuple<PaperSize, string> GetPaperSize(PageMediaSizeName pageMediaSizeName)
        {
            // Each case returns at once, so the order of the cases does not affect the result; a
            // new size needs only one more case.
            switch (pageMediaSizeName)
            {
                case PageMediaSizeName.NorthAmerica10x14:
                    return new Tuple<PaperSize, string>(PaperSize.Paper10x14, "10 x 14");
                case PageMediaSizeName.NorthAmerica11x17:
                    return new Tuple<PaperSize, string>(PaperSize.Paper11x17, "11 x 17");
                case PageMediaSizeName.ISOA3:
                    return new Tuple<PaperSize, string>(PaperSize.PaperA3, "A3");
                case PageMediaSizeName.ISOA4:
                    return new Tuple<PaperSize, string>(PaperSize.PaperA4, "A4");
                case PageMediaSizeName.ISOA5:
                    return new Tuple<PaperSize, string>(PaperSize.PaperA5, "A5");
                case PageMediaSizeName.ISOB4:
                    return new Tuple<PaperSize, string>(PaperSize.PaperB4, "B4");
                case PageMediaSizeName.NorthAmericaCSheet:
                    return new Tuple<PaperSize, string>(PaperSize.PaperCsheet, "Sheet C");
                case PageMediaSizeName.NorthAmericaDSheet:
                    return new Tuple<PaperSize, string>(PaperSize.PaperDsheet, "Sheet D");
                case PageMediaSizeName.NorthAmericaESheet:
                    return new Tuple<PaperSize, string>(PaperSize.PaperEsheet, "Sheet E");
                case PageMediaSizeName.NorthAmericaNumber10Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeNumber10, "Envelope #10");
                case PageMediaSizeName.NorthAmericaNumber11Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeNumber11, "Envelope #11");
                case PageMediaSizeName.NorthAmericaNumber12Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeNumber12, "Envelope #12");
                case PageMediaSizeName.NorthAmericaNumber14Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeNumber14, "Envelope #14");
                case PageMediaSizeName.NorthAmericaNumber9Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeNumber9, "Envelope #9");
                case PageMediaSizeName.ISOB4Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeB4, "Envelope B4");
                case PageMediaSizeName.ISOB5Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeB5, "Envelope B5");
                case PageMediaSizeName.ISOC3Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeC3, "Envelope C3");
                case PageMediaSizeName.ISOC4Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeC4, "Envelope C4");
                case PageMediaSizeName.ISOC5Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeC5, "Envelope C5");
                case PageMediaSizeName.ISOC6Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeC6, "Envelope C6");
                // The enum member and the label spell this size differently (EnvelopeC65 against
                // "Envelope C6C5"), so a search on one spelling will not find the other.
                case PageMediaSizeName.ISOC6C5Envelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeC65, "Envelope C6C5");
                case PageMediaSizeName.ISODLEnvelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeDL, "Envelope DL");
                case PageMediaSizeName.OtherMetricItalianEnvelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeItaly, "Envelope Italian");
                case PageMediaSizeName.NorthAmericaMonarchEnvelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopeMonarch, "Envelope Monarch");
                case PageMediaSizeName.NorthAmericaPersonalEnvelope:
                    return new Tuple<PaperSize, string>(PaperSize.EnvelopePersonal, "Envelope Personal");
                case PageMediaSizeName.NorthAmericaExecutive:
                    return new Tuple<PaperSize, string>(PaperSize.PaperExecutive, "Executive");
                case PageMediaSizeName.NorthAmericaGermanLegalFanfold:
                    return new Tuple<PaperSize, string>(PaperSize.PaperGermanLegalFanfold, "German Legal Fanfold");
                case PageMediaSizeName.NorthAmericaGermanStandardFanfold:
                    return new Tuple<PaperSize, string>(PaperSize.PaperGermanStandardFanfold, "German Standard Fanfold");
                case PageMediaSizeName.OtherMetricFolio:
                    return new Tuple<PaperSize, string>(PaperSize.PaperFolio, "Folio");
                case PageMediaSizeName.NorthAmericaLegal:
                    return new Tuple<PaperSize, string>(PaperSize.PaperLegal, "Legal");
                case PageMediaSizeName.NorthAmericaLetter:
                    return new Tuple<PaperSize, string>(PaperSize.PaperLetter, "Letter");
                case PageMediaSizeName.NorthAmericaNote:
                    return new Tuple<PaperSize, string>(PaperSize.PaperNote, "Note");
                case PageMediaSizeName.NorthAmericaQuarto:
                    return new Tuple<PaperSize, string>(PaperSize.PaperQuarto, "Quarto");
                case PageMediaSizeName.NorthAmericaStatement:
                    return new Tuple<PaperSize, string>(PaperSize.PaperStatement, "Statement");
                case PageMediaSizeName.NorthAmericaTabloid:
                    return new Tuple<PaperSize, string>(PaperSize.PaperTabloid, "Tabloid");
                // Every size without a case, including any the printer lists but this switch does
                // not know, returns null.
                default:
                    return null;
            }

        }
    }
}
