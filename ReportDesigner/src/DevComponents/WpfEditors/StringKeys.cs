/*
 * Holds a fixed set of string keys, each equal to its own field name.
 */
namespace DevComponents.WpfEditors
{
    public static class StringKeys
    {
        /// <summary>
        /// These fields are public static and not readonly, so any code can reassign a key while
        /// the program runs, and later readers see the new value.
        /// </summary>
        public static string MoreColorsButton = "MoreColorsButton";
        public static string StandardColors = "StandardColors";
        public static string ThemeColors = "ThemeColors";

        public static string ColorDialogColorsLabel = "ColorDialogColorsLabel";
        public static string ColorDialogTabStandard = "ColorDialogTabStandard";
        public static string ColorDialogTabCustom = "ColorDialogTabCustom";
        public static string ColorDialogNewColor = "ColorDialogNewColor";
        public static string ColorDialogCurrentColor = "ColorDialogCurrentColor";
        public static string ColorDialogOKButton = "ColorDialogOKButton";
        public static string ColorDialogCancelButton = "ColorDialogCancelButton";
        public static string ColorDialogRedLabel = "ColorDialogRedLabel";
        public static string ColorDialogGreenLabel = "ColorDialogGreenLabel";
        public static string ColorDialogBlueLabel = "ColorDialogBlueLabel";
    }
}
