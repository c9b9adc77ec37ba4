/*
 * Lets the user pick a color from known and used color grids, a color wheel or an ARGB editor, and
 * keeps a preview panel and the other editors showing the same SelectedColor. The _suppressSync
 * flag stops feedback loops: while the dialog pushes a color into its editors, their change events
 * return early instead of writing back. Show builds the dialog, runs it modally and returns the
 * formatted color text only when OK was pressed.
 */
using System.Windows;
using System.Windows.Media;
using Fast.Wpf;
using Valrebex.WPF.Views.Controls;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Dialog
{
    public partial class ColorSelectionDialog : Window
    {
        /// <summary>
        /// True only while the dialog itself is writing into the editors, so their change handlers
        /// do not re-enter and overwrite SelectedColor.
        /// </summary>
        private bool _suppressSync;

        public ColorSelectionDialog(string initialColor = null)
        {
            InitializeComponent();
            FastAppServices.Attach(FooterBar);
            FooterBar.AddOk(() =>
            {
                DialogResult = true;
                Close();
            }, isDefault: true);
            FooterBar.AddCancel(() =>
            {
                DialogResult = false;
                Close();
            });
            // Colors.White is passed as the fallback for the initial color.
            SelectedColor = ValrebexColorFormatter.ParseOrDefault(initialColor, Colors.White);
            WireEvents();
            // Runs after WireEvents so the editors start on the initial color; the change events
            // this raises return early because the flag is set.
            SyncAllFromSelectedColor();
            DialogKeyboard.EnableDefaultButtonEnter(this, true);
        }

        public Color SelectedColor { get; private set; }

        public string SelectedColorText => ValrebexColorFormatter.Format(SelectedColor);

        public static bool? Show(Window owner, string initialColor, out string selectedColor)
        {
            var dlg = new ColorSelectionDialog(initialColor);
            if (owner != null) dlg.Owner = owner;
            var result = dlg.ShowDialog();
            // Any result other than true, including null, gives a null color text.
            selectedColor = result == true ? dlg.SelectedColorText : null;
            return result;
        }

        private void WireEvents()
        {
            KnownColorGrid.ColorSelected += color => SetSelectedColor(color);
            UsedColorGrid.ColorSelected += color => SetSelectedColor(color);
            WheelControl.SelectedColorChanged += (_, _) => PullFromWheel();
            ArgbEditor.SelectedColorChanged += (_, _) => PullFromArgb();
            ColorTabs.SelectionChanged += (_, _) =>
            {
                // The used-colors grid reloads each time this tab becomes the selected one.
                if (ReferenceEquals(ColorTabs.SelectedItem, ValrebexTabItem))
                    UsedColorGrid.Reload();
            };
        }

        private void SetSelectedColor(Color color)
        {
            if (_suppressSync) return;
            SelectedColor = color;
            SyncAllFromSelectedColor();
        }

        private void SyncAllFromSelectedColor()
        {
            _suppressSync = true;
            try
            {
                PreviewPanel.SelectedColor = SelectedColor;
                WheelControl.SelectedColor = SelectedColor;
                ArgbEditor.SelectedColor = SelectedColor;
            }
            finally { _suppressSync = false; }
        }

        private void PullFromWheel()
        {
            // The wheel already holds the color, so only the preview and the ARGB editor are
            // updated.
            if (_suppressSync) return;
            SelectedColor = WheelControl.SelectedColor;
            _suppressSync = true;
            try
            {
                PreviewPanel.SelectedColor = SelectedColor;
                ArgbEditor.SelectedColor = SelectedColor;
            }
            finally { _suppressSync = false; }
        }

        private void PullFromArgb()
        {
            // Mirrors PullFromWheel, leaving the ARGB editor itself unchanged.
            if (_suppressSync) return;
            SelectedColor = ArgbEditor.SelectedColor;
            _suppressSync = true;
            try
            {
                PreviewPanel.SelectedColor = SelectedColor;
                WheelControl.SelectedColor = SelectedColor;
            }
            finally { _suppressSync = false; }
        }
    }
}
