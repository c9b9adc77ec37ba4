/*
 * A WPF control type with no members of its own; it inherits all of its behavior from Control.
 */
using ReportDesign;
using ReportDesign.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace ReportDesign
{
    class BorderPresenter : Control
    {
    }
}
