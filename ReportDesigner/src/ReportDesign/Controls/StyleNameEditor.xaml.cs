/*
 * A style-name picker control that exposes SelectedName and MyParent as dependency properties.
 * Changing SelectedName, or the control becoming visible, passes a NamedStyleInfoDictionary from
 * MyNamedStyleInfoDictionary to Refresh. Hiding the control lifts any width limit on _popup. The
 * mouse handlers for belnoRex skip their work while _isResizeHitTestInfo is set, and leaving the
 * element resets the background with index -1.
 */
using GrapeCity.Wpf.SpreadSheet;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace ReportDesign.Controls
{
    [DesignTimeVisible(false)]
    internal partial class StyleNameEditor : UserControl
    {
        #region Fileds

        /// <summary>
        /// The change callback runs on every new SelectedName value; no default is given, so the
        /// property starts as null.
        /// </summary>
        public static readonly DependencyProperty SelectedNameProperty = DependencyProperty.
            Register("SelectedName", typeof(string), typeof(StyleNameEditor), new PropertyMetadata(SelectedNameChanged));

        /// <summary>
        /// Registered without metadata, so its default is null and no callback runs when it
        /// changes.
        /// </summary>
        public static readonly DependencyProperty MyParentProperty = DependencyProperty.
            Register("MyParent", typeof(object), typeof(StyleNameEditor));

        Popup _popup;
        #endregion

        /// <summary>
        /// Each read constructs a new dictionary rather than returning a stored one, so two reads
        /// give two different instances.
        /// </summary>
        internal NamedStyleInfoDictionary MyNamedStyleInfoDictionary
        {
            get
            {
                return new NamedStyleInfoDictionary();
            }
        }

        public string SelectedName
        {
            get { return (string)GetValue(SelectedNameProperty); }
            set { SetValue(SelectedNameProperty, value); }
        }

        /// <summary>
        /// Reads MyNamedStyleInfoDictionary twice, so the null test and the Refresh argument are
        /// separate instances. The as cast guards against the callback running on an object that is
        /// not a StyleNameEditor.
        /// </summary>
        private static void SelectedNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StyleNameEditor styleNameEditor = d as StyleNameEditor;
            if (styleNameEditor == null)
            {
                return;
            }

            if (styleNameEditor.MyNamedStyleInfoDictionary != null)
            {
                styleNameEditor.Refresh(styleNameEditor.MyNamedStyleInfoDictionary);
            }
        }

        public object MyParent
        {
            get { return GetValue(MyParentProperty); }
            set { SetValue(MyParentProperty, value); }
        }

        private bool _isResizeHitTestInfo;

        int SelectedIndex { get { return _selectedIndex; } }

        /// <summary>
        /// Fixed opaque colors (alpha 255) for the selected, hover and header backgrounds and
        /// borders.
        /// </summary>
        System.Windows.Media.Color _selectedBorder = new System.Windows.Media.Color() { A = 255, R = 194, G = 119, B = 43 };
        System.Windows.Media.Color _selectedColor = new System.Windows.Media.Color() { A = 255, R = 248, G = 210, B = 115 };
        System.Windows.Media.Color _hoverBorder = new System.Windows.Media.Color() { A = 255, R = 241, G = 203, B = 86 };
        System.Windows.Media.Color _hoverColor = new System.Windows.Media.Color() { A = 255, R = 250, G = 227, B = 139 };
        System.Windows.Media.Color _headerColor = new System.Windows.Media.Color() { A = 255, R = 240, G = 242, B = 245 };
        System.Windows.Media.Color _headerBorder = new System.Windows.Media.Color() { A = 255, R = 211, G = 211, B = 211 };
        /// <summary>
        /// -1 means no item is selected; SelectedIndex exposes this value read-only.
        /// </summary>
        int _selectedIndex = -1;


        public StyleNameEditor()
        {
            this.InitializeComponent();
            this.InitResources();
        }

        void InitResources()
        {
        }

        private void belnoRex_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isResizeHitTestInfo)
            {
                return;
            }
        }
        /// <summary>
        /// Passes -1, the same no-selection value that _selectedIndex uses, unless
        /// _isResizeHitTestInfo is set.
        /// </summary>
        private void belnoRex_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_isResizeHitTestInfo)
            {
                return;
            }

            ReFreshBackground(-1);
        }

        /// <summary>
        /// NewValue holds the new IsVisible boolean. On hide, _popup's MaxWidth goes back to
        /// PositiveInfinity, which removes any width cap; a null _popup is skipped.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                Refresh(this.MyNamedStyleInfoDictionary);
            }
            else
            {
                if (_popup != null)
                    _popup.MaxWidth = double.PositiveInfinity;
            }

        }

        private void belnoRex_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void belnoRex_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {


        }

        private void belnoRex_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ReFreshBackground(int index)
        {

        }

        private void Refresh(NamedStyleInfoDictionary styleInfos)
        {

        }

    }
}
