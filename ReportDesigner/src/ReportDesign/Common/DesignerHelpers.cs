using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ReportDesign.Views;

namespace ReportDesign
{
    /// <summary>
    /// Forwards an ICommand, such as one of the application's routed commands, to the ribbon.
    /// </summary>
    internal class CommandWrapper : ICommand
    {
        readonly ICommand _command;

        public CommandWrapper(ICommand command)
        {
            _command = command ?? throw new ArgumentNullException(nameof(command));
        }

        public event EventHandler CanExecuteChanged
        {
            add { _command.CanExecuteChanged += value; }
            remove { _command.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _command.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _command.Execute(parameter);
        }
    }

    /// <summary>
    /// The fonts that the font name box lists.
    /// </summary>
    internal static class FontHelper
    {
        static List<FontFamily> _fontFamilyList;

        /// <summary>
        /// The system's font families, sorted by name; built on first use.
        /// </summary>
        public static List<FontFamily> FontFamilyList
        {
            get
            {
                if (_fontFamilyList == null)
                {
                    _fontFamilyList = Fonts.SystemFontFamilies.ToList();
                    _fontFamilyList.Sort(new FontFamilyComparer());
                }
                return _fontFamilyList;
            }
        }

        /// <summary>
        /// The font the window uses under the Japanese UI culture.
        /// </summary>
        public static FontFamily DefaultFontforja
        {
            get { return new FontFamily("Meiryo UI"); }
        }
    }

    /// <summary>
    /// Gives a WPF window an owner window of another process by its handle.
    /// </summary>
    internal static class ModalWindowHelper
    {
        public static void SetOwner(IntPtr owner, Window window)
        {
            new WindowInteropHelper(window).Owner = owner;
        }

        public static void ClearOwner(Window window)
        {
            new WindowInteropHelper(window).Owner = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Walks up the element tree.
    /// </summary>
    internal static class ElementTreeHelper
    {
        /// <summary>
        /// The element itself when it is a T, else its nearest T ancestor (visual parent first,
        /// logical parent where there is no visual one), or null.
        /// </summary>
        public static T GetParentOrSelf<T>(DependencyObject element) where T : class
        {
            for (var current = element; current != null; current = GetParent(current))
            {
                if (current is T found)
                    return found;
            }
            return null;
        }

        static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                    return parent;
            }
            if (element is FrameworkContentElement contentElement)
                return contentElement.Parent;
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
