/*
 * Builds the paper-size choices for a page-setup combo box from the default printer's reported
 * media sizes, and converts standard paper kinds into display dimensions. GetList queries the
 * print queue once, maps each media size through PageSetupHelper.GetPaperSize, and keeps the
 * resulting items in a static list shared by every caller. Item captions are written in
 * centimetres or inches, depending on whether the current region is metric. GetPageSize does not
 * use the printer: it turns a PaperKind into a Size through FromInch or FromMM, which pick the
 * same metric or imperial unit by way of ToCM and ToInch.
 */
using GrapeCity.Spreadsheet.Printing;
using Res = ReportDesign.Common.ResourceHelper;
using UnitConverter = GrapeCity.Spreadsheet.IO.OpenXml.UnitConverter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using System.Globalization;

namespace ReportDesign.Views
{
    internal class PaperSizeCombBoxItem : ICommandGalleryItemParent
    {
        /// <summary>
        /// Shared cache filled by the first successful GetList call. It stays null when there is no
        /// print queue, when no capabilities are returned, or when the query throws, so a later
        /// call tries the printer again.
        /// </summary>
        private static List<PaperSizeCombBoxItem> _paperSizeItems;

        /// <summary>
        /// Returns the cached list and builds it on the first call. The result is null when there
        /// is no default print queue. Every caller gets the same list instance, so a change made to
        /// it or to its items is seen by all callers.
        /// </summary>
        public static List<PaperSizeCombBoxItem> GetList()
        {
            if (_paperSizeItems == null)
            {
                // The PrintDialog is created only to reach the default print queue and its ticket;
                // it is never shown.
                var printDialog = new PrintDialog();
                var printque = printDialog.PrintQueue;
                PrintCapabilities printcap = null;
                if (printque != null)
                {
                    var printTicket = printDialog.PrintTicket;
                    
                    // A failure while querying capabilities is reported to the user in a message
                    // box and then rethrown, which leaves the cache null.
                    try
                    {
                        printcap = printque.GetPrintCapabilities(printTicket);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Can not connect to the default printer" + Environment.NewLine + "Try setting Microsoft Print to PDF as the default printer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        throw;
                    }
                }
                if (printcap != null)
                {
                    _paperSizeItems = new List<PaperSizeCombBoxItem>();
                    // Items keep the order in which the printer reports its media sizes.
                    var sizes = printcap.PageMediaSizeCapability.ToList();
                    for (int i = 0, count = sizes.Count; i < count; i++)
                    {
                        // A media size with no name, or with a name that GetPaperSize maps to
                        // null, is skipped. Item1 of the result becomes the PaperSize and Item2
                        // the header.
                        var paperSize = sizes[i].PageMediaSizeName.HasValue ? PageSetupHelper.GetPaperSize(sizes[i].PageMediaSizeName.Value) : null;
                        if (paperSize != null)
                        {
                            var item = new PaperSizeCombBoxItem
                            {
                                Header = paperSize.Item2,
                                PaperSize = paperSize.Item1,
                            };
                            Size WHSize;
                            // The unit follows the current region, not the printer. Each dimension
                            // is rounded to two decimals with midpoints rounded away from zero.
                            // Width and Height are read with .Value, so every named media size is
                            // expected to report both.
                            if (RegionInfo.CurrentRegion.IsMetric)
                            {
                                WHSize = new Size(
                                    Math.Round(UnitConverter.PixelsToCentimeters(sizes[i].Width.Value), 2, MidpointRounding.AwayFromZero),
                                    Math.Round(UnitConverter.PixelsToCentimeters(sizes[i].Height.Value), 2, MidpointRounding.AwayFromZero)
                                    );
                                item.Content = $"{WHSize.Width} cm x {WHSize.Height} cm";
                            }
                            else
                            {
                                WHSize = new Size(
                                    Math.Round(UnitConverter.PixelsToInches(sizes[i].Width.Value), 2, MidpointRounding.AwayFromZero),
                                    Math.Round(UnitConverter.PixelsToInches(sizes[i].Height.Value), 2, MidpointRounding.AwayFromZero)
                                    );
                                // Inches are marked with a double-quote after each number, which
                                // gives text of the form 8.5 " x 11 ".
                                item.Content = $"{WHSize.Width} \" x {WHSize.Height} \"";
                            }
                            _paperSizeItems.Add(item);
                        }
                    }
                }
            }
            return _paperSizeItems;
        }

        /// <summary>
        /// Header holds the paper name from GetPaperSize; Content holds the formatted dimensions.
        /// </summary>
        public string Header { get; set; }

        public string Content { get; set; }

        public PaperSize PaperSize { get; set; }

        /// <summary>
        /// Converts a length to centimetres: inches are multiplied by 2.54 and millimetres are
        /// divided by 10. Math.Round here rounds midpoints to even, unlike the away-from-zero
        /// rounding in GetList. For example, 8.5 in gives 21.59 and 297 mm gives 29.7.
        /// </summary>
        private static double ToCM(double length, bool isInch)
        {
            if (isInch)
            {
                return Math.Round(length * 2.54f, 2);
            }
            return Math.Round(length / 10, 2);
        }

        /// <summary>
        /// Converts a length to inches: an inch value is only rounded, and millimetres are divided
        /// by 25.4. For example, 210 mm gives 8.27 and 297 mm gives 11.69.
        /// </summary>
        private static double ToInch(double length, bool isInch)
        {
            if (isInch)
            {
                return Math.Round(length, 2);
            }
            return Math.Round(length / 25.4f, 2);
        }

        /// <summary>
        /// Takes dimensions in millimetres and returns them in the region's display unit, which is
        /// centimetres when the region is metric and inches otherwise. A4 (210, 297) becomes (21,
        /// 29.7) in a metric region and (8.27, 11.69) elsewhere.
        /// </summary>
        private static Size FromMM(double width, double height)
        {
            if (!RegionInfo.CurrentRegion.IsMetric)
            {
                return new Size(ToInch(width, false), ToInch(height, false));
            }
            return new Size(ToCM(width, false), ToCM(height, false));
        }

        /// <summary>
        /// Uses the same unit choice for dimensions given in inches. Letter (8.5, 11) becomes
        /// (21.59, 27.94) in a metric region and stays (8.5, 11) elsewhere.
        /// </summary>
        private static Size FromInch(double width, double height)
        {
            if (!RegionInfo.CurrentRegion.IsMetric)
            {
                return new Size(ToInch(width, true), ToInch(height, true));
            }
            return new Size(ToCM(width, true), ToCM(height, true));
        }

        /// <summary>
        /// Maps a PaperKind to its width and height in the region's display unit, width first, so
        /// rotated kinds such as A4Rotated swap the pair. Each case states its size in the unit
        /// that kind is defined in, inches or millimetres, and converts it through FromInch or
        /// FromMM. The result is neither cached nor checked against the printer.
        /// </summary>
        internal static Size GetPageSize(PaperKind kind)
        {
            switch (kind)
            {
                // Custom has no fixed dimensions, so it yields Size.Empty, whose IsEmpty is true,
                // rather than a zero size.
                case PaperKind.Custom:
                    return Size.Empty;

                case PaperKind.Letter:
                    return FromInch(8.5, 11.0);

                case PaperKind.LetterSmall:
                    return FromInch(8.5, 11.0);

                case PaperKind.Tabloid:
                    return FromInch(11.0, 17.0);

                // Ledger is listed in landscape (17 x 11), while Tabloid lists the same dimensions
                // in portrait.
                case PaperKind.Ledger:
                    return FromInch(17.0, 11.0);

                case PaperKind.Legal:
                    return FromInch(8.5, 14.0);

                case PaperKind.Statement:
                    return FromInch(5.5, 8.5);

                case PaperKind.Executive:
                    return FromInch(7.25, 10.5);

                case PaperKind.A3:
                    return FromMM(297.0, 420.0);

                case PaperKind.A4:
                    return FromMM(210.0, 297.0);

                case PaperKind.A4Small:
                    return FromMM(210.0, 297.0);

                case PaperKind.A5:
                    return FromMM(148.0, 210.0);

                case PaperKind.B4:
                    return FromMM(250.0, 353.0);

                case PaperKind.B5:
                    return FromMM(176.0, 250.0);

                case PaperKind.Folio:
                    return FromInch(8.5, 13.0);

                case PaperKind.Quarto:
                    return FromMM(215.0, 275.0);

                case PaperKind.Standard10x14:
                    return FromInch(10.0, 14.0);

                case PaperKind.Standard11x17:
                    return FromInch(11.0, 17.0);

                case PaperKind.Note:
                    return FromInch(8.5, 11.0);

                case PaperKind.Number9Envelope:
                    return FromInch(3.875, 8.875);

                case PaperKind.Number10Envelope:
                    return FromInch(4.125, 9.5);

                case PaperKind.Number11Envelope:
                    return FromInch(4.5, 10.375);

                case PaperKind.Number12Envelope:
                    return FromInch(4.75, 11.0);

                case PaperKind.Number14Envelope:
                    return FromInch(5.0, 11.5);

                case PaperKind.CSheet:
                    return FromInch(17.0, 22.0);

                case PaperKind.DSheet:
                    return FromInch(22.0, 34.0);

                case PaperKind.ESheet:
                    return FromInch(34.0, 44.0);

                case PaperKind.DLEnvelope:
                    return FromMM(110.0, 220.0);

                case PaperKind.C5Envelope:
                    return FromMM(162.0, 229.0);

                case PaperKind.C3Envelope:
                    return FromMM(324.0, 458.0);

                case PaperKind.C4Envelope:
                    return FromMM(229.0, 324.0);

                case PaperKind.C6Envelope:
                    return FromMM(114.0, 162.0);

                case PaperKind.C65Envelope:
                    return FromMM(114.0, 229.0);

                case PaperKind.B4Envelope:
                    return FromMM(250.0, 353.0);

                case PaperKind.B5Envelope:
                    return FromMM(176.0, 250.0);

                case PaperKind.B6Envelope:
                    return FromMM(176.0, 125.0);

                case PaperKind.ItalyEnvelope:
                    return FromMM(110.0, 230.0);

                case PaperKind.MonarchEnvelope:
                    return FromInch(3.875, 7.5);

                case PaperKind.PersonalEnvelope:
                    return FromInch(3.625, 6.5);

                case PaperKind.USStandardFanfold:
                    return FromInch(14.875, 11.0);

                case PaperKind.GermanStandardFanfold:
                    return FromInch(8.5, 12.0);

                case PaperKind.GermanLegalFanfold:
                    return FromInch(8.5, 13.0);

                case PaperKind.IsoB4:
                    return FromMM(250.0, 353.0);

                case PaperKind.JapanesePostcard:
                    return FromMM(100.0, 148.0);

                case PaperKind.Standard9x11:
                    return FromInch(9.0, 11.0);

                case PaperKind.Standard10x11:
                    return FromInch(10.0, 11.0);

                case PaperKind.Standard15x11:
                    return FromInch(15.0, 11.0);

                case PaperKind.InviteEnvelope:
                    return FromMM(220.0, 220.0);

                case PaperKind.LetterExtra:
                    return FromInch(9.275, 12.0);

                case PaperKind.LegalExtra:
                    return FromInch(9.275, 15.0);

                case PaperKind.TabloidExtra:
                    return FromInch(11.69, 18.0);

                case PaperKind.A4Extra:
                    return FromMM(236.0, 322.0);

                case PaperKind.LetterTransverse:
                    return FromInch(8.275, 11.0);

                case PaperKind.A4Transverse:
                    return FromMM(210.0, 297.0);

                case PaperKind.LetterExtraTransverse:
                    return FromInch(9.275, 12.0);

                case PaperKind.APlus:
                    return FromMM(227.0, 356.0);

                case PaperKind.BPlus:
                    return FromMM(305.0, 487.0);

                case PaperKind.LetterPlus:
                    return FromInch(8.5, 12.69);

                case PaperKind.A4Plus:
                    return FromMM(210.0, 330.0);

                case PaperKind.A5Transverse:
                    return FromMM(148.0, 210.0);

                case PaperKind.B5Transverse:
                    return FromMM(182.0, 257.0);

                case PaperKind.A3Extra:
                    return FromMM(322.0, 445.0);

                case PaperKind.A5Extra:
                    return FromMM(174.0, 235.0);

                case PaperKind.B5Extra:
                    return FromMM(201.0, 276.0);

                case PaperKind.A2:
                    return FromMM(420.0, 594.0);

                case PaperKind.A3Transverse:
                    return FromMM(297.0, 420.0);

                case PaperKind.A3ExtraTransverse:
                    return FromMM(322.0, 445.0);

                case PaperKind.JapaneseDoublePostcard:
                    return FromMM(200.0, 148.0);

                case PaperKind.A6:
                    return FromMM(105.0, 148.0);

                case PaperKind.JapaneseEnvelopeKakuNumber2:
                    // These Japanese envelope kinds pass zero dimensions, so the result is a 0 x 0
                    // Size, which is not Size.Empty.
                    return FromMM(0.0, 0.0);

                case PaperKind.JapaneseEnvelopeKakuNumber3:
                    return FromMM(0.0, 0.0);

                case PaperKind.JapaneseEnvelopeChouNumber3:
                    return FromMM(0.0, 0.0);

                case PaperKind.JapaneseEnvelopeChouNumber4:
                    return FromMM(0.0, 0.0);

                case PaperKind.LetterRotated:
                    return FromInch(11.0, 8.5);

                case PaperKind.A3Rotated:
                    return FromMM(420.0, 297.0);

                case PaperKind.A4Rotated:
                    return FromMM(297.0, 210.0);

                case PaperKind.A5Rotated:
                    return FromMM(210.0, 148.0);

                case PaperKind.B4JisRotated:
                    return FromMM(364.0, 257.0);

                case PaperKind.B5JisRotated:
                    return FromMM(257.0, 182.0);

                case PaperKind.JapanesePostcardRotated:
                    return FromMM(148.0, 100.0);

                case PaperKind.JapaneseDoublePostcardRotated:
                    return FromMM(148.0, 200.0);

                case PaperKind.A6Rotated:
                    return FromMM(148.0, 105.0);

                case PaperKind.JapaneseEnvelopeKakuNumber2Rotated:
                    return FromMM(0.0, 0.0);

                case PaperKind.JapaneseEnvelopeKakuNumber3Rotated:
                    return FromMM(0.0, 0.0);

                case PaperKind.JapaneseEnvelopeChouNumber3Rotated:
                    return FromMM(0.0, 0.0);

                case PaperKind.JapaneseEnvelopeChouNumber4Rotated:
                    return FromMM(0.0, 0.0);

                case PaperKind.B6Jis:
                    return FromMM(128.0, 182.0);

                case PaperKind.B6JisRotated:
                    return FromMM(182.0, 128.0);

                case PaperKind.Standard12x11:
                    return FromInch(12.0, 11.0);

                case PaperKind.JapaneseEnvelopeYouNumber4:
                    return FromMM(0.0, 0.0);

                case PaperKind.JapaneseEnvelopeYouNumber4Rotated:
                    return FromMM(0.0, 0.0);

                case PaperKind.Prc16K:
                    return FromMM(146.0, 215.0);

                case PaperKind.Prc32K:
                    return FromMM(97.0, 151.0);

                case PaperKind.Prc32KBig:
                    return FromMM(97.0, 151.0);

                case PaperKind.PrcEnvelopeNumber1:
                    return FromMM(102.0, 165.0);

                case PaperKind.PrcEnvelopeNumber2:
                    return FromMM(102.0, 176.0);

                case PaperKind.PrcEnvelopeNumber3:
                    return FromMM(125.0, 176.0);

                case PaperKind.PrcEnvelopeNumber4:
                    return FromMM(110.0, 208.0);

                case PaperKind.PrcEnvelopeNumber5:
                    return FromMM(110.0, 220.0);

                case PaperKind.PrcEnvelopeNumber6:
                    return FromMM(120.0, 230.0);

                case PaperKind.PrcEnvelopeNumber7:
                    return FromMM(160.0, 230.0);

                case PaperKind.PrcEnvelopeNumber8:
                    return FromMM(120.0, 309.0);

                case PaperKind.PrcEnvelopeNumber9:
                    return FromMM(229.0, 324.0);

                case PaperKind.PrcEnvelopeNumber10:
                    return FromMM(324.0, 458.0);

                case PaperKind.Prc16KRotated:
                    return FromMM(146.0, 215.0);

                case PaperKind.Prc32KRotated:
                    return FromMM(97.0, 151.0);

                case PaperKind.Prc32KBigRotated:
                    return FromMM(97.0, 151.0);

                case PaperKind.PrcEnvelopeNumber1Rotated:
                    return FromMM(165.0, 102.0);

                case PaperKind.PrcEnvelopeNumber2Rotated:
                    return FromMM(176.0, 102.0);

                case PaperKind.PrcEnvelopeNumber3Rotated:
                    return FromMM(176.0, 125.0);

                case PaperKind.PrcEnvelopeNumber4Rotated:
                    return FromMM(208.0, 110.0);

                case PaperKind.PrcEnvelopeNumber5Rotated:
                    return FromMM(220.0, 110.0);

                case PaperKind.PrcEnvelopeNumber6Rotated:
                    return FromMM(230.0, 120.0);

                case PaperKind.PrcEnvelopeNumber7Rotated:
                    return FromMM(230.0, 160.0);

                case PaperKind.PrcEnvelopeNumber8Rotated:
                    return FromMM(309.0, 120.0);

                case PaperKind.PrcEnvelopeNumber9Rotated:
                    return FromMM(324.0, 229.0);

                case PaperKind.PrcEnvelopeNumber10Rotated:
                    return FromMM(458.0, 324.0);

                // Any kind not listed above, including a value outside the enum, throws
                // ArgumentOutOfRangeException naming the kind parameter.
                default:
                    throw new ArgumentOutOfRangeException("kind");
            }
        }

        /// <summary>
        /// GetList does not set Command or CommandParameter, so they stay null until a caller
        /// assigns them.
        /// </summary>
        public System.Windows.Input.ICommand Command { get; set; }

        public object CommandParameter { get; set; }
    }
}
