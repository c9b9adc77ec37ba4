namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// When attached to a BelnoRex, AutoFormatting reads and writes the workbook setting;
    /// otherwise it uses a local value.
    /// </summary>
    public sealed class FeaturesInfo
    {
        internal FeaturesInfo(BelnoRex spread)
        {
            Spread = spread;
        }
        bool _autoFormatting;
        internal BelnoRex Spread { get; set; }

        public bool AutoFormatting
        {
            get
            {
                if (Spread != null)
                {
                    return Spread.Workbook.Features.AutoFormatting;
                }
                return _autoFormatting;
            }
            set
            {
                if (Spread != null)
                {
                    Spread.Workbook.Features.AutoFormatting = value;
                }
                _autoFormatting = value;
            }

        }

        bool _autoFormatNumericValue;

        public FeaturesInfo()
        {
            // Automatic formatting is on by default when not attached.
            _autoFormatting = true;
        }
    }
}
