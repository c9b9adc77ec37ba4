/*
 * Builds the IME settings panel: labels are filled from resource strings, and two context menus
 * get pattern items. Choosing a pattern sets the IsSelected flags of the conversion-mode and
 * sentence-mode lists. The lists hold FlagEnumItem entries made by FlagEnums.Create. Each pattern
 * handler maps the clicked header text to an enum combination. SetImeConversionMode or
 * SetImeSentenceMode then expands that combination into member names and selects the items whose
 * Name matches. Each arrange pass fixes both lists at seven rows of the first item's height.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Controls.Primitives;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    [DesignTimeVisible(false)]
    public partial class ImeManagerDialog : UserControl
    {
        /// <summary>
        /// Each string is used both as a menu header and as the text the click handlers compare
        /// against, so a header and its matching branch always agree.
        /// </summary>
        readonly string strHinagana = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_Hinagana");
        readonly string strFWKatakana = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_FWKatakana");
        readonly string strFWAlphanumeric = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_FWAlphanumeric");
        readonly string strHWKatakana = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_HWKatakana");
        readonly string strHWAlphanumeric = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_HWAlphanumeric");
        readonly string strGeneral = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_General");
        readonly string strBiasForNamesPattern = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_BiasForNamesPattern");
        readonly string strBiasForSpeechPattern = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_BiasForSpeechPattern");
        readonly string strNoConversionPattern = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_NoConversionPattern");

        /// <summary>
        /// Both backup fields are reset to null whenever a pattern is applied through
        /// SetImeConversionMode or SetImeSentenceMode.
        /// </summary>
        ImeConversionModeValues? _backupImeConversionMode;
        ImeSentenceModeValues? _backupImeSentenceMode;

        // コンストラクター

        public ImeManagerDialog()
        {
            // Must run first, because the text, menu and list setup below use the named elements
            // and XAML resources it creates.
            this.InitializeComponent();
            this.InitializeText();
            this.InitializeToggleButtonMenu();

            // The combo box gets the raw enum values, while the two mode lists get FlagEnumItem
            // lists that the Set methods later match by item Name.
            this.inputScopeCombo.ItemsSource = Enum.GetValues(typeof(InputScopeNameValue));
            this.conversionModeList.ItemsSource = FlagEnums.Create(typeof(ImeConversionModeValues));
            this.sentenceModeList.ItemsSource = FlagEnums.Create(typeof(ImeSentenceModeValues));
        }

        // プライベートメソッド

        private void InitializeText()
        {
            this.IsInputMethodEnabledLabel.Content = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_IsInputMethodEnabledLabel_Text");
            
            this.InputMethodEnableButton.Content = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_InputMethodEnableButton_Text");
            this.InputMehtodDisableButton.Content = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_InputMehtodDisableButton_Text");

            this.inputScopeLabel.Content = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_InputScopeLabel_Text");

            this.ImeStateDoNotCareButton.Content = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_ImeStateDoNotCareButton_Text");
            this.ImeStateOnButton.Content = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_ImeStateOnButton_Text");
            this.ImeStateOffButton.Content = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_ImeStateOffButton_Text");

            this.ImeStateGroupBox.Header = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_ImeStateGroupBox_Text");
            this.ImeConversionGroupBox.Header = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_ImeConversionGroupBox_Text");
            this.ImeSentenceModeGroupBox.Header = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_ImeSentenceModeGroupBox_Text");

            // Both pattern buttons show the same resource text; the menus attached to them hold
            // the differing items.
            this.conversionModeButton.Content = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_SetByPattern");
            this.sentenceModeButton.Content = Editors.SR.GetString("CellTypeDialog_ImeManagerDialog_SetByPattern");
        }

        private void InitializeToggleButtonMenu()
        {
            // If the resource is missing or is not a ContextMenu, the cast yields null and no
            // conversion pattern items are built.
            ContextMenu _cmnuIMEConversionMode = this.FindResource("cmnuImeConversionMode") as ContextMenu;
            if (_cmnuIMEConversionMode != null)
            {
                // All five items share one handler, which tells them apart only by Header text, so
                // the headers must be distinct.
                MenuItem menu = new MenuItem();
                menu.Header = this.strHinagana;
                menu.Click += new RoutedEventHandler(ImeConversionPattern_Click);
                _cmnuIMEConversionMode.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = this.strFWKatakana;
                menu.Click += new RoutedEventHandler(ImeConversionPattern_Click);
                _cmnuIMEConversionMode.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = this.strFWAlphanumeric;
                menu.Click += new RoutedEventHandler(ImeConversionPattern_Click);
                _cmnuIMEConversionMode.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = this.strHWKatakana;
                menu.Click += new RoutedEventHandler(ImeConversionPattern_Click);
                _cmnuIMEConversionMode.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = this.strHWAlphanumeric;
                menu.Click += new RoutedEventHandler(ImeConversionPattern_Click);
                _cmnuIMEConversionMode.Items.Add(menu);

                // Anchors the menu to the button that opens it.
                _cmnuIMEConversionMode.PlacementTarget = this.conversionModeButton;
            }

            // Same construction as above, for sentence-mode patterns; a missing resource again
            // leaves the menu unbuilt.
            ContextMenu _cmnuImeSentenceMode = this.FindResource("cmnuImeSentenceMode") as ContextMenu;
            if (_cmnuImeSentenceMode != null)
            {
                MenuItem menu = new MenuItem();
                menu.Header = this.strGeneral;
                menu.Click += new RoutedEventHandler(ImeSentencePattern_Click);
                _cmnuImeSentenceMode.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = this.strBiasForNamesPattern;
                menu.Click += new RoutedEventHandler(ImeSentencePattern_Click);
                _cmnuImeSentenceMode.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = this.strBiasForSpeechPattern;
                menu.Click += new RoutedEventHandler(ImeSentencePattern_Click);
                _cmnuImeSentenceMode.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = this.strNoConversionPattern;
                menu.Click += new RoutedEventHandler(ImeSentencePattern_Click);
                _cmnuImeSentenceMode.Items.Add(menu);

                _cmnuImeSentenceMode.PlacementTarget = this.sentenceModeButton;
            }
        }

        /// <summary>
        /// Matches the clicked header with a case-sensitive comparison in the current culture,
        /// where 0 means equal. A header that is not a string becomes null and matches no branch,
        /// so nothing changes.
        /// </summary>
        private void ImeConversionPattern_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            if (menu != null)
            {
                string selectedItem = menu.Header as string;

                // Each conversion pattern also checks ImeStateOnButton before applying its flags.
                // For example, this first header applies Native | FullShape.
                if (string.Compare(selectedItem, this.strHinagana, false, System.Threading.Thread.CurrentThread.CurrentCulture) == 0)
                {
                    this.ImeStateOnButton.IsChecked = true;
                    this.SetImeConversionMode(ImeConversionModeValues.Native | ImeConversionModeValues.FullShape);
                }
                else if (string.Compare(selectedItem, this.strFWKatakana, false, System.Threading.Thread.CurrentThread.CurrentCulture) == 0)
                {
                    this.ImeStateOnButton.IsChecked = true;
                    this.SetImeConversionMode(ImeConversionModeValues.Native | ImeConversionModeValues.Katakana | ImeConversionModeValues.FullShape);
                }
                else if (string.Compare(selectedItem, this.strFWAlphanumeric, false, System.Threading.Thread.CurrentThread.CurrentCulture) == 0)
                {
                    this.ImeStateOnButton.IsChecked = true;
                    this.SetImeConversionMode(ImeConversionModeValues.FullShape);
                }
                else if (string.Compare(selectedItem, this.strHWKatakana, false, System.Threading.Thread.CurrentThread.CurrentCulture) == 0)
                {
                    this.ImeStateOnButton.IsChecked = true;
                    this.SetImeConversionMode(ImeConversionModeValues.Native | ImeConversionModeValues.Katakana);
                }
                else if (string.Compare(selectedItem, this.strHWAlphanumeric, false, System.Threading.Thread.CurrentThread.CurrentCulture) == 0)
                {
                    this.ImeStateOnButton.IsChecked = true;
                    this.SetImeConversionMode(ImeConversionModeValues.Alphanumeric);
                }
            }
        }

        /// <summary>
        /// Expands the flag combination into member names, then syncs the list to exactly that set.
        /// </summary>
        private void SetImeConversionMode(ImeConversionModeValues mode)
        {
            List<string> imeConversionModeItems = new List<string>();

            Array array = Enum.GetValues(typeof(ImeConversionModeValues));
            foreach (object o in array)
            {
                ImeConversionModeValues modeValue = (ImeConversionModeValues)o;
                // A member counts only when all of its bits are in mode. For Native | FullShape,
                // Native and FullShape pass, but Katakana fails because mode & Katakana is zero. A
                // zero-valued member would always pass this test.
                if ((mode & modeValue) == modeValue)
                {
                    imeConversionModeItems.Add(modeValue.ToString());
                }
            }

            // Items outside the set are deselected, so the pattern replaces the previous selection
            // instead of adding to it.
            foreach (FlagEnumItem item in this.conversionModeList.Items)
            {
                if (imeConversionModeItems.Contains(item.Name))
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }

            // Once a pattern has been applied, the stored conversion-mode backup no longer
            // applies.
            this._backupImeConversionMode = null;
        }

        /// <summary>
        /// Same header-matching scheme as the conversion handler, but sentence patterns leave the
        /// IME state buttons untouched.
        /// </summary>
        private void ImeSentencePattern_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            if (menu != null)
            {
                string selectedItem = menu.Header as string;

                if (string.Compare(selectedItem, this.strGeneral, false, System.Threading.Thread.CurrentThread.CurrentCulture) == 0)
                {
                    this.SetImeSentenceMode(ImeSentenceModeValues.PhrasePrediction);
                }
                else if (string.Compare(selectedItem, this.strBiasForNamesPattern, false, System.Threading.Thread.CurrentThread.CurrentCulture) == 0)
                {
                    this.SetImeSentenceMode(ImeSentenceModeValues.PluralClause);
                }
                else if (string.Compare(selectedItem, this.strBiasForSpeechPattern, false, System.Threading.Thread.CurrentThread.CurrentCulture) == 0)
                {
                    this.SetImeSentenceMode(ImeSentenceModeValues.Conversation);
                }
                else if (string.Compare(selectedItem, this.strNoConversionPattern, false, System.Threading.Thread.CurrentThread.CurrentCulture) == 0)
                {
                    this.SetImeSentenceMode(ImeSentenceModeValues.None);
                }
            }
        }

        /// <summary>
        /// Works like SetImeConversionMode, except for the zero-valued None member, which is
        /// handled separately.
        /// </summary>
        private void SetImeSentenceMode(ImeSentenceModeValues mode)
        {
            List<string> imeSentenceItems = new List<string>();

            Array array = Enum.GetValues(typeof(ImeSentenceModeValues));
            foreach (object o in array)
            {
                ImeSentenceModeValues modeValue = (ImeSentenceModeValues)o;
                // None is zero, so mode & None == None would hold for every mode. Instead, None is
                // selected only when mode is exactly None.
                if (modeValue == ImeSentenceModeValues.None)
                {
                    if (mode == modeValue)
                    {
                        imeSentenceItems.Add(modeValue.ToString());
                        // Stops the scan so that only None is collected when mode is None.
                        // Otherwise, for Conversation, None is skipped and only Conversation
                        // matches.
                        break;
                    }
                }
                else if ((mode & modeValue) == modeValue)
                {
                    imeSentenceItems.Add(modeValue.ToString());
                }
            }

            // Every item ends up selected or deselected, so stale selections are cleared.
            foreach (FlagEnumItem item in this.sentenceModeList.Items)
            {
                if (imeSentenceItems.Contains(item.Name))
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }

            // Once a pattern has been applied, the stored sentence-mode backup no longer applies.
            this._backupImeSentenceMode = null;
        }

        /// <summary>
        /// The list heights are set before the base arrange so that this pass already uses them.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            SetHeight(this.conversionModeList);
            SetHeight(this.sentenceModeList);
            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// The height is the first generated item's desired height times seven, plus 4. For a
        /// 20-unit item this gives 20 * 7 + 4 = 144. The list shows that many rows whatever its
        /// item count.
        /// </summary>
        private void SetHeight(ListBox list)
        {
            int count = 7;
            // This relies on the first item container already being generated by the time arrange
            // runs.
            UIElement uiElement = (UIElement)list.ItemContainerGenerator.ContainerFromIndex(0);
            double itemHeight = uiElement.DesiredSize.Height;
            list.Height = itemHeight * count + 4;
        }
    }

        /// <summary>
        /// A list of FlagEnumItem, one per enum member, that can pack the selected members into a
        /// single int and unpack an int back into selections.
        /// </summary>
        internal class FlagEnums : List<FlagEnumItem>
    {
        public static FlagEnums Create(Type enumType)
        {
            FlagEnums instance = new FlagEnums();

            // The cast to int[] requires an enum whose underlying type is int.
            int[] values = (int[])Enum.GetValues(enumType);
            foreach (int value in values)
            {
                // Name comes from Enum.GetName, which is the same text as modeValue.ToString() in
                // the Set methods, so name matching lines up.
                instance.Add(new FlagEnumItem { Value = value, Name = Enum.GetName(enumType, value) });
            }
            return instance;
        }

        /// <summary>
        /// The getter ORs together the values of the selected items. With items of value 1, 2 and 4
        /// where 1 and 4 are selected, it returns 5.
        /// </summary>
        public int Value
        {
            get
            {
                int ret = 0;
                foreach (FlagEnumItem flag in this)
                {
                    // Unselected items leave the accumulated value unchanged, and a selected
                    // zero-valued item adds no bits.
                    ret = flag.IsSelected ? (flag.Value | ret) : ret;
                }
                return ret;
            }
            set
            {
                // The setter selects each item whose bits are all present in the value; with value
                // 5, items 1 and 4 become selected and item 2 does not.
                foreach (FlagEnumItem flag in this)
                {
                    // A zero-valued item would match any value, so it is always deselected here.
                    if (flag.Value == 0)
                    {
                        flag.IsSelected = false;
                    }
                    else
                    {
                        flag.IsSelected = ((flag.Value & value) == flag.Value);
                    }
                }
            }
        }
    }
}
