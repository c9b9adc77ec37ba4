/*
 * A font-size combo box that steps through its list of sizes and reads the size from typed text,
 * backup text or the selection. It handles Tab, Enter and Escape itself. Items are treated as
 * boxed doubles throughout, and _backUpText holds the last accepted text, which Escape and an
 * empty Tab fall back to.
 */
using System;
using System.Windows.Input;

namespace ReportDesign.Views
{
    internal class FontSizeCombobox : BaseComboBox
    {
        /// <summary>
        /// Works from the typed text, not the selection. Below 8 or above 72 it jumps to the
        /// nearest end only when moving inward; otherwise it clears the selection with -1.
        /// Unparsable text selects index 0.
        /// </summary>
        public void ChangeFontSize(bool increase)
        {
            int newSelectedIndex = 0;
            double value;
            if (double.TryParse(this.Text, out value))
            {
                if (value < 8)
                {
                    newSelectedIndex = increase ? 0 : -1;
                }
                else if (value > 72)
                {
                    newSelectedIndex = !increase ? Items.Count - 1 : -1;
                }
                else if ((newSelectedIndex = Items.IndexOf(value)) != -1)
                {
                    // Changing with button and existing in list
                    newSelectedIndex = increase ? Math.Min(newSelectedIndex + 1, Items.Count - 1) : Math.Max(newSelectedIndex - 1, 0);
                }
                else
                {
                    // not in list
                    for (int i = 0; i < Items.Count; i++)
                    {
                        // Finds the gap holding the value. With items 8, 9, 10, 11 and text 10.5,
                        // i = 2 matches, giving index 3 (11) when increasing and 2 (10) when
                        // decreasing. When no gap matches, the -1 from IndexOf stays.
                        if (value > (double)Items[i] && value < (double)Items[Math.Min(Items.Count - 1, i + 1)])
                        {
                            newSelectedIndex = increase ? i + 1 : i;
                        }
                    }
                }
            }
            SelectedIndex = newSelectedIndex;
        }

        public double GetFontSize()
        {
            double size;
            // Typed text wins, with the backup text standing in while the box is empty; the
            // selected value is used only after that, and -1 means no size is known.
            if (double.TryParse(string.IsNullOrEmpty(Text) ? _backUpText : Text, out size))
            {
                return size;
            }
            if (SelectedValue == null)
            {
                return -1;
            }
            return (double)SelectedValue;
        }

        protected override object Parameter
        {
            get
            {
                return GetFontSize();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    // IsChanging brackets the commit, and Tab returns without calling the base
                    // handler.
                    IsChanging = true;
                    if (SelectedIndex == -1 && string.IsNullOrEmpty(this.Text))
                    {
                        Text = _backUpText;
                    }
                    else
                    {
                        _backUpText = Text;
                        double value;
                        if (double.TryParse(Text, out value))
                        {
                            SelectedValue = value;
                        }
                    }
                    this.Command.Execute(Parameter);
                    IsChanging = false;
                    return;
                case Key.Enter:
                    {
                        double size;
                        // Only parsable text becomes the new backup and selection; Enter then
                        // continues on to base handling.
                        if (double.TryParse(this.Text, out size))
                        {
                            _backUpText = this.Text;
                            SelectedValue = size;
                        }
                    }
                    break;
                case Key.Escape:
                    InSilentMode = true;
                    // Silent mode stays on while the backup text and its matching item are
                    // restored, and the key is not passed to the base handler.
                    Text = _backUpText;
                    double restoredSize;
                    if (double.TryParse(Text, out restoredSize))
                    {
                        this.SelectedValue = restoredSize;
                    }
                    InSilentMode = false;
                    return;
                default:
                    break;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
