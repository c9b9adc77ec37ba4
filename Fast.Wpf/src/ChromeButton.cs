/*
 * Builds themed WPF buttons from a ThemePalette and one shared control template. Create gives a
 * button fixed sizing and the cached template, then calls Apply. Apply sets the colours and fills
 * the two attached overlay brushes, which the template reads through TemplatedParent bindings. On
 * first use, Template parses a XAML template driven by the VisualStateManager and falls back to a
 * trigger-based template built in code. In both templates the hover and pressed overlays start
 * transparent over the background and fade to full opacity, and the chrome drops to half opacity
 * when disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Fast.Wpf;

// Hand-rolled button chrome. This supplies a chrome template, theme-aware colours and
// uniform default/cancel metrics.
internal static class ChromeButton
{
    /// <summary>
    /// Attached brush for the hover overlay layer. It defaults to Transparent, so a button without
    /// Apply shows no hover tint.
    /// </summary>
    public static readonly DependencyProperty HoverOverlayProperty =
        DependencyProperty.RegisterAttached("HoverOverlay", typeof(Brush), typeof(ChromeButton),
            new FrameworkPropertyMetadata(Brushes.Transparent));

    /// <summary>
    /// Attached brush for the pressed overlay layer, which sits above the hover layer. Apply
    /// derives it from the palette's hover colour.
    /// </summary>
    public static readonly DependencyProperty PressedOverlayProperty =
        DependencyProperty.RegisterAttached("PressedOverlay", typeof(Brush), typeof(ChromeButton),
            new FrameworkPropertyMetadata(Brushes.Transparent));

    public static void SetHoverOverlay(DependencyObject element, Brush? value) =>
        element.SetValue(HoverOverlayProperty, value);

    public static Brush? GetHoverOverlay(DependencyObject element) =>
        (Brush?)element.GetValue(HoverOverlayProperty);

    public static void SetPressedOverlay(DependencyObject element, Brush? value) =>
        element.SetValue(PressedOverlayProperty, value);

    public static Brush? GetPressedOverlay(DependencyObject element) =>
        (Brush?)element.GetValue(PressedOverlayProperty);

    /// <summary>
    /// Cache for Template(). It is null until the first call and after that holds the one instance
    /// that every button shares.
    /// </summary>
    private static ControlTemplate? _template;

    // Built once and shared; colours resolve through bindings at apply time.
    private const string VisualStateXaml = """
        <ControlTemplate TargetType="{x:Type Button}">
          <Border x:Name="Chrome" CornerRadius="4" SnapsToDevicePixels="True"
                  Background="{TemplateBinding Background}"
                  BorderBrush="{TemplateBinding BorderBrush}"
                  BorderThickness="{TemplateBinding BorderThickness}">
            <VisualStateManager.VisualStateGroups>
              <VisualStateGroup x:Name="CommonStates">
                <VisualStateGroup.Transitions>
                  <VisualTransition GeneratedDuration="0:0:0.08"/>
                </VisualStateGroup.Transitions>
                <VisualState x:Name="Normal"/>
                <VisualState x:Name="MouseOver">
                  <Storyboard>
                    <DoubleAnimation Storyboard.TargetName="Hover" Storyboard.TargetProperty="Opacity"
                                     To="1" Duration="0:0:0.08"/>
                  </Storyboard>
                </VisualState>
                <VisualState x:Name="Pressed">
                  <Storyboard>
                    <DoubleAnimation Storyboard.TargetName="Hover" Storyboard.TargetProperty="Opacity"
                                     To="1" Duration="0:0:0.04"/>
                    <DoubleAnimation Storyboard.TargetName="PressedLayer" Storyboard.TargetProperty="Opacity"
                                     To="1" Duration="0:0:0.04"/>
                  </Storyboard>
                </VisualState>
                <VisualState x:Name="Disabled">
                  <Storyboard>
                    <DoubleAnimation Storyboard.TargetName="Chrome" Storyboard.TargetProperty="Opacity"
                                     To="0.5" Duration="0"/>
                  </Storyboard>
                </VisualState>
              </VisualStateGroup>
            </VisualStateManager.VisualStateGroups>
            <Grid>
              <Border x:Name="Hover" CornerRadius="4" IsHitTestVisible="False" Opacity="0"
                      Background="{Binding Path=(local:ChromeButton.HoverOverlay), RelativeSource={RelativeSource TemplatedParent}}"/>
              <Border x:Name="PressedLayer" CornerRadius="4" IsHitTestVisible="False" Opacity="0"
                      Background="{Binding Path=(local:ChromeButton.PressedOverlay), RelativeSource={RelativeSource TemplatedParent}}"/>
              <ContentPresenter HorizontalAlignment="Center" VerticalAlignment="Center"
                                Margin="{TemplateBinding Padding}"/>
            </Grid>
          </Border>
        </ControlTemplate>
        """;

    /// <summary>
    /// Default buttons always get accent colours, because isDefault is ORed into isAccent. isLast
    /// drops the 8px right margin so a row of buttons ends flush.
    /// </summary>
    public static System.Windows.Controls.Button Create(string content, ThemePalette palette, bool isAccent = false,
        bool isDefault = false, bool isCancel = false, bool isLast = false)
    {
        // MinHeight 28 here is only a starting value. Apply overwrites it from the palette font
        // size straight away.
        System.Windows.Controls.Button button = new()
        {
            Content = content,
            IsDefault = isDefault,
            IsCancel = isCancel,
            MinWidth = 88,
            MinHeight = 28,
            Padding = new Thickness(12, 4, 12, 4),
            Margin = new Thickness(0, 0, isLast ? 0 : 8, 0),
            VerticalContentAlignment = VerticalAlignment.Center,
            BorderThickness = new Thickness(1),
            Cursor = System.Windows.Input.Cursors.Hand,
            FontSize = palette.FontSize,
            Template = Template()
        };
        Apply(button, palette, isAccent || isDefault);
        return button;
    }

    /// <summary>
    /// Can be called again on an existing button to restyle it, for example after the palette
    /// changes. It resets font size, minimum height, all three colours and both overlay brushes.
    /// </summary>
    public static void Apply(System.Windows.Controls.Button button, ThemePalette palette, bool isAccent)
    {
        button.FontSize = palette.FontSize;
        // Height tracks the font but stays within 24..36. Font 12 gives 26, font 8 gives 22 and is
        // raised to 24, and font 24 gives 38 and is capped at 36.
        button.MinHeight = Math.Clamp(palette.FontSize + 14, 24, 36);
        // Accent buttons use the selection colour for both fill and border, so no border is
        // visible. The text colour comes from a contrast lookup against that colour.
        if (isAccent)
        {
            SolidColorBrush selectionBrush = palette.Brush("SelectionColor");
            button.Background = selectionBrush;
            button.BorderBrush = selectionBrush;
            button.Foreground = ChromeSystemColors.ContrastOf(palette, "SelectionColor");
        }
        else
        {
            button.Background = palette.Brush("Background");
            button.BorderBrush = InputChrome.BorderBrush(palette);
            button.Foreground = palette.Brush("Foreground");
        }
        // The hover colour is read as a raw Color so the pressed brush can be derived from it with
        // a higher alpha.
        Color hover = palette.ColorOf("HoverOverlay");
        SetHoverOverlay(button, palette.Brush("HoverOverlay"));
        // A hairline step further than the hover overlay so pressing reads distinctly.
        SolidColorBrush pressed = new(Color.FromArgb((byte)Math.Min(255, hover.A + 48),
            hover.R, hover.G, hover.B));
        // Freezing makes the brush read-only, which WPF lets it share across threads and skip
        // change tracking.
        pressed.Freeze();
        SetPressedOverlay(button, pressed);
    }

    public static ControlTemplate Template()
    {
        // Only the first call parses XAML. Later calls return the cached template, whether it was
        // parsed or is the fallback.
        if (_template != null)
        {
            return _template;
        }
        try
        {
            // The parser context supplies the default WPF namespace, the x: namespace, and local:
            // mapped to this assembly. The XAML string needs local: for its
            // (local:ChromeButton.HoverOverlay) binding paths.
            ParserContext context = new();
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            context.XmlnsDictionary.Add("local", "clr-namespace:Fast.Wpf;assembly=Fast.Wpf");
            _template = (ControlTemplate)XamlReader.Parse(VisualStateXaml, context);
        }
        catch (XamlParseException)
        {
            // Only XamlParseException is caught. Any other exception from parsing reaches the
            // caller, and _template stays null so the next call tries again.
            _template = FallbackTemplate();
        }
        return _template;
    }

    // Set-based fallback, used only if the XAML above fails to load.
    private static ControlTemplate FallbackTemplate()
    {
        // Mirrors the XAML layout: a rounded Border bound to the button's Background, BorderBrush
        // and BorderThickness, wrapping a Grid of two overlays and a centred ContentPresenter.
        ControlTemplate template = new(typeof(System.Windows.Controls.Button));
        FrameworkElementFactory chrome = new(typeof(Border)) { Name = "Chrome" };
        chrome.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        chrome.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        chrome.SetBinding(Border.BackgroundProperty, Templated("Background"));
        chrome.SetBinding(Border.BorderBrushProperty, Templated("BorderBrush"));
        chrome.SetBinding(Border.BorderThicknessProperty, Templated("BorderThickness"));

        FrameworkElementFactory grid = new(typeof(Grid));
        // The hover overlay is added before the pressed overlay, so when both are showing the
        // pressed one draws on top.
        grid.AppendChild(OverlayFactory("Hover", ChromeButton.HoverOverlayProperty));
        grid.AppendChild(OverlayFactory("Pressed", ChromeButton.PressedOverlayProperty));
        FrameworkElementFactory content = new(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        content.SetBinding(FrameworkElement.MarginProperty, Templated("Padding"));
        grid.AppendChild(content);
        chrome.AppendChild(grid);
        template.VisualTree = chrome;

        // Property triggers replace the visual states here. IsMouseOver fades in the hover layer
        // and IsPressed fades in the pressed layer.
        template.Triggers.Add(OpacityTrigger(UIElement.IsMouseOverProperty, "Hover"));
        template.Triggers.Add(OpacityTrigger(System.Windows.Controls.Button.IsPressedProperty, "Pressed"));
        // The disabled trigger sets Opacity on the "Chrome" border to 0.5, the same effect as the
        // XAML Disabled state.
        Trigger disabled = new() { Property = UIElement.IsEnabledProperty, Value = false };
        disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.5) { TargetName = "Chrome" });
        template.Triggers.Add(disabled);
        return template;
    }

    /// <summary>
    /// Binds a named property of the button the template is applied to, like a TemplateBinding but
    /// built in code.
    /// </summary>
    private static Binding Templated(string path) =>
        new(path) { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) };

    /// <summary>
    /// Builds a rounded overlay Border whose Background is bound to the given attached brush
    /// property on the templated button. It starts fully transparent.
    /// </summary>
    private static FrameworkElementFactory OverlayFactory(string name, DependencyProperty brushProperty)
    {
        FrameworkElementFactory factory = new(typeof(Border)) { Name = name };
        factory.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
        // Hit testing is off so the overlay never takes mouse input away from the button beneath
        // it.
        factory.SetValue(UIElement.IsHitTestVisibleProperty, false);
        factory.SetValue(UIElement.OpacityProperty, 0.0);
        factory.SetBinding(Border.BackgroundProperty, new Binding
        {
            Path = new PropertyPath(brushProperty),
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        return factory;
    }

    // Opacity is animated over ~80ms rather than set, so hovering and pressing ease in.
    private static Trigger OpacityTrigger(DependencyProperty property, string targetName)
    {
        // The Setter is the state the trigger settles on, and the enter and exit storyboards
        // animate towards it and back to 0.
        Trigger trigger = new() { Property = property, Value = true };
        trigger.Setters.Add(new Setter(UIElement.OpacityProperty, 1.0) { TargetName = targetName });
        DoubleAnimation on = new()
        {
            To = 1,
            Duration = TimeSpan.FromMilliseconds(80),
            FillBehavior = FillBehavior.HoldEnd
        };
        Storyboard.SetTargetName(on, targetName);
        Storyboard.SetTargetProperty(on, new PropertyPath(UIElement.OpacityProperty));
        // The exit animation takes opacity back to 0 when the trigger property turns false, so the
        // overlay fades out instead of vanishing.
        DoubleAnimation offAnimation = new()
        {
            To = 0,
            Duration = TimeSpan.FromMilliseconds(80),
            FillBehavior = FillBehavior.HoldEnd
        };
        Storyboard.SetTargetName(offAnimation, targetName);
        Storyboard.SetTargetProperty(offAnimation, new PropertyPath(UIElement.OpacityProperty));
        Storyboard onStoryboard = new();
        onStoryboard.Children.Add(on);
        Storyboard offStoryboard = new();
        offStoryboard.Children.Add(offAnimation);
        // SnapshotAndReplace starts each new storyboard from the current animated value, so a
        // quick hover on and off reverses smoothly instead of jumping.
        trigger.EnterActions.Add(new BeginStoryboard { Storyboard = onStoryboard, HandoffBehavior = HandoffBehavior.SnapshotAndReplace });
        trigger.ExitActions.Add(new BeginStoryboard { Storyboard = offStoryboard, HandoffBehavior = HandoffBehavior.SnapshotAndReplace });
        return trigger;
    }
}
