/*
 * Split button that holds a spreadsheet color and repaints its swatch through ColorHelper, passing
 * its Tag as the key.
 */
using Fluent;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using System.Windows.Media;
using Color = GrapeCity.Spreadsheet.Color;
using WColor = System.Windows.Media.Color;

namespace ReportDesign.Views
{
    internal class GrapecitySplitButton : SplitButton
    {
        private Color _selectedColor;

        public Color SelectedColor
        {
            get
            {
                return _selectedColor;
            }
            set
            {
                // Without a design spread the setter returns at once, so even the stored color
                // stays unchanged.
                var spread = SpreadUtility.GetDesignSpread(this);
                if (spread == null)
                    return;

                _selectedColor = value;
                // Auto color shows as black and empty as white; any other color is converted by
                // the spread's shared objects.
                if (value.IsAutoColor())
                {
                    ColorHelper.SetButtonColor(this, Tag.ToString(), Colors.Black);
                }
                else if (value.IsEmpty())
                {
                    ColorHelper.SetButtonColor(this, Tag.ToString(), Colors.White);
                }
                else
                {
                    ColorHelper.SetButtonColor(this, Tag.ToString(),
                        spread.SharedObjects.GetColor(ref value));
                }
            }
        }
    }
}
