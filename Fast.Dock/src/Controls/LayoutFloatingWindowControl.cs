using System.ComponentModel;
using System.Windows;
using Fast.Dock.Layout;

namespace Fast.Dock.Controls;

/// <summary>The window that shows one floating window of a dock layout.</summary>
public sealed class LayoutFloatingWindowControl : Window
{
    internal LayoutFloatingWindowControl(DockControl owner, LayoutFloatingWindow model)
    {
        OwnerDock = owner;
        Model = model;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.Manual;

        // The placement comes from the window's root group, or else from its first content.
        var group = model.Children.OfType<ILayoutPositionableElement>().FirstOrDefault();
        var content = model.Descendents().OfType<LayoutContent>().FirstOrDefault();
        Left = group?.FloatingLeft is > 0 ? group.FloatingLeft : content?.FloatingLeft ?? 0;
        Top = group?.FloatingTop is > 0 ? group.FloatingTop : content?.FloatingTop ?? 0;
        Width = group?.FloatingWidth is > 0 ? group.FloatingWidth : content?.FloatingWidth is > 0 ? content.FloatingWidth : 300;
        Height = group?.FloatingHeight is > 0 ? group.FloatingHeight : content?.FloatingHeight is > 0 ? content.FloatingHeight : 200;
        if (group?.IsMaximized == true)
        {
            WindowState = WindowState.Maximized;
        }

        LocationChanged += (_, _) => StorePlacement();
        SizeChanged += (_, _) => StorePlacement();
    }

    public DockControl OwnerDock { get; }

    public LayoutFloatingWindow Model { get; }

    /// <summary>Set when the layout dropped the window, so closing it leaves the contents alone.</summary>
    internal bool ClosingFromModel { get; set; }

    /// <summary>Shows the title of the window's active (or else selected) content in the caption.</summary>
    public void RefreshActiveCaption()
    {
        var contents = Model.Descendents().OfType<LayoutContent>().ToList();
        var shown = contents.FirstOrDefault(c => c.IsActive) ?? contents.FirstOrDefault(c => c.IsSelected) ?? contents.FirstOrDefault();
        Title = shown?.Title ?? string.Empty;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        if (e.Cancel || ClosingFromModel)
        {
            return;
        }

        // Closing the window by hand hides its tools and closes its documents; a content that may
        // neither hide nor close keeps the window open.
        var contents = Model.Descendents().OfType<LayoutContent>().ToList();
        if (contents.Any(c => !c.CanClose && c is not LayoutTool { CanHide: true }))
        {
            e.Cancel = true;
            return;
        }

        foreach (var content in contents)
        {
            if (content is LayoutTool { CanHide: true } tool)
            {
                tool.Hide();
            }
            else
            {
                content.Close();
            }
        }

        Model.Root?.CollectGarbage();
    }

    private void StorePlacement()
    {
        if (Model.Children.OfType<ILayoutPositionableElement>().FirstOrDefault() is not { } group || WindowState != WindowState.Normal)
        {
            return;
        }

        group.FloatingLeft = Left;
        group.FloatingTop = Top;
        group.FloatingWidth = ActualWidth;
        group.FloatingHeight = ActualHeight;
    }
}
