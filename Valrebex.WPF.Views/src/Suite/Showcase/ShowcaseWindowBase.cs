/*
 * Base window for the showcase views: it initializes the app services and then sets the title, a
 * 1100×720 size centered on the owner, and the content, which must not be null.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Fast.Wpf;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Suite.Showcase;

public class ShowcaseWindowBase : Window
{
    protected ShowcaseWindowBase(string title, FrameworkElement content)
    {
        ArgumentNullException.ThrowIfNull(content);
        FastAppServices.Initialize();
        Title = title;
        Width = 1100;
        Height = 720;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Content = content;
    }
}
