/*
 * Drives a Fluent split button and a color selector from one command, for either a font color
 * (flag "font") or a fill color (any other flag). The chosen color is kept in the button's Tag and
 * painted into the bottom of its 16-pixel icon. Clicking the button reapplies the last color,
 * while picking from the selector applies and remembers a new one. On CanExecuteChanged the
 * command is queried with an empty list that its handler may fill with the current color, which
 * the selector then shows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevComponents.WpfEditors;
using Fluent;

namespace ReportDesign.Views
{
    internal class ColorCommandConnector
    {
        private SplitButton _button;
        private ColorItemSelector _colorItemSelector;
        private System.Windows.Input.ICommand _command;
        private string _flag;
        private EventHandler _eventHandler;

        public ColorCommandConnector(SplitButton button, ColorItemSelector colorItemSelector, System.Windows.Input.ICommand command, string flag)
        {
            _button = button;
            _colorItemSelector = colorItemSelector;
            _command = command;
            _flag = flag;
            _button.Click += new RoutedEventHandler(OnColorButtonClick);
            _colorItemSelector.SelectedColorChanged += new RoutedEventHandler(_colorItemSelector_SelectedColorChanged);
            _eventHandler = new EventHandler(_command_CanExecuteChanged);
            _command.CanExecuteChanged += _eventHandler;
            // The font variant starts red and any other flag starts yellow; SetColor also stores
            // that color in Tag, so the first click has a color to send.
            if (flag == "font")
            {
                SetColor(System.Windows.Media.Colors.Red);
            }
            else
            {
                SetColor(System.Windows.Media.Colors.Yellow);
            }
        }

        private void OnColorButtonClick(object sender, RoutedEventArgs e)
        {
            CommandHelper.ExecuteCommand(_command, _button.Tag, _button);
        }

        private void _command_CanExecuteChanged(object sender, EventArgs e)
        {
            // The command handler can add the current color as the list's first item; an empty
            // list leaves o null and clears the selector's color.
            var parameter = new List<object>();
            if (CommandHelper.CanExecuteCommand(_command, parameter, _button))
            {
                _button.IsEnabled = true;
                // Detaching the handler while SelectedColor is set keeps this refresh from
                // executing the command again. A new delegate over the same method and target
                // removes the existing subscription.
                _colorItemSelector.SelectedColorChanged -= new RoutedEventHandler(_colorItemSelector_SelectedColorChanged);
                System.Windows.Media.Color? o;
                o = null;
                if (parameter.Count > 0)
                {
                    o = (System.Windows.Media.Color?)parameter[0];
                }
                _colorItemSelector.SelectedColor = o;
                _colorItemSelector.SelectedColorChanged += new RoutedEventHandler(_colorItemSelector_SelectedColorChanged);
            }
            else
            {
                _button.IsEnabled = false;
            }
        }

        private void _colorItemSelector_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            ColorItemSelector colorItemSelector = sender as ColorItemSelector;
            if (colorItemSelector != null)
            {
                SetColor(colorItemSelector.SelectedColor);
                _button.IsDropDownOpen = false;
            }
            // This runs even when sender is not a ColorItemSelector, and then uses the field's
            // current color.
            CommandHelper.ExecuteCommand(_command, _colorItemSelector.SelectedColor, _button);
        }

        private void SetColor(System.Windows.Media.Color? c)
        {

            System.Drawing.Bitmap icon;

            // Each call reloads the plain image from the application resources, so earlier
            // recoloring never carries over.
            if (_flag == "font")
            {
                icon = new System.Drawing.Bitmap(System.Windows.Application.GetResourceStream(new System.Uri(@"pack://application:,,,/ReportDesigner;component/Images/FontColor16.png", UriKind.RelativeOrAbsolute)).Stream);
            }
            else
            {
                icon = new System.Drawing.Bitmap(System.Windows.Application.GetResourceStream(new System.Uri(@"pack://application:,,,/ReportDesigner;component/Images/FillColor16.png", UriKind.RelativeOrAbsolute)).Stream);
            }

            // Recolors the 16x4 strip made of rows 12–15 across columns 0–15; a null color paints
            // Color.Empty there instead.
            for (int i = 0; i < 16; i++)
            {
                for (int j = 12; j < 16; j++)
                {
                    if (c.HasValue)
                    {
                        icon.SetPixel(i, j, System.Drawing.Color.FromArgb(c.Value.A, c.Value.R, c.Value.G, c.Value.B));
                    }
                    else
                    {
                        icon.SetPixel(i, j, System.Drawing.Color.Empty);
                    }
                }
            }
            _button.Icon = BitmapToSource(icon);
            _button.Tag = c;
            _button.IsDropDownOpen = false;
        }

        private BitmapSource BitmapToSource(System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap allocates a GDI bitmap the caller must release, hence DeleteObject once
            // the BitmapSource exists; Freeze then makes the result immutable.
            var handle = bitmap.GetHbitmap();
            var sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            var bitmapSource = System.Windows.Interop.Imaging.
            CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, sizeOptions);
            DeleteObject(handle);
            bitmapSource.Freeze();
            return bitmapSource;
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

    }
}
