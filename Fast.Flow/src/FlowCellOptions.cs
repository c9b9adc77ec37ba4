/*
 * Holds switches and a zoom factor for drawing one chromatogram cell.
 */
namespace Fast.Flow {
    /// <summary>
    /// Per-cell rendering options for a chromatogram with the standard overlays.
    /// </summary>
    public sealed class FlowCellOptions {
        public bool ShowAxes { get; set; }
        public bool ShowPeakLabels { get; set; }
        public bool ShowExpectedRtLine { get; set; }
        public bool ShowRtRecognitionWindow { get; set; }
        /// <summary>
        /// Fills, integration, axis titles and overlap avoidance start on; the other switches start
        /// off.
        /// </summary>
        public bool ShowPeakFills { get; set; } = true;
        public bool FlowLayout { get; set; }
        public bool TitleOnOneLine { get; set; }
        public bool ShowIntegration { get; set; } = true;
        public bool ShowAxisTitles { get; set; } = true;
        public bool AvoidPeakLabelOverlap { get; set; } = true;
        public double UiZoom { get; set; } = 1.0;

        /// <summary>
        /// One instance, created once and shared, so changes made through it reach every user.
        /// </summary>
        public static FlowCellOptions Default { get; } = new FlowCellOptions();
    }
}
