/*
 * Kinds of file the suite recognises when dropped, and the contract for grid cell editors. The
 * host forwards mouse input to an editor and reloads it with a new value.
 */
using Fast.Wpf;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using SearchOption = System.IO.SearchOption;

namespace Valrebex.WPF.Views.Suite
{
    public enum DroppedFileKind
    {
        Unknown,
        Method,
        Batch,
        Layout,
        License
    }

    internal interface IFastChartCellEditor
    {
        FrameworkElement Element { get; }
        void ForwardMouseDown( MouseButtonEventArgs e );
        /// <summary>
        /// Move gets a position already in host coordinates plus the Ctrl state, unlike down and
        /// up, which receive the raw event.
        /// </summary>
        void ForwardMouseMove( Point posOnHost, bool ctrl );
        void ForwardMouseButtonUp( MouseButtonEventArgs e );
        void Reload( object value );
    }
}
