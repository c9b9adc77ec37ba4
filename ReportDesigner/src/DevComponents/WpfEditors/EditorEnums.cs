/*
 * Declares editor delegates for free-text conversion and tab closing, plus enumerations for editor
 * visual styles, state animations, tab layout, colour parts, close-button visibility, tab state,
 * tab styles and watermark behaviour.
 */
using DevComponents.WpfEditors.Primitives;
namespace DevComponents.WpfEditors
{
    public delegate void FreeTextEntryConversionEventHandler(object sender, FreeTextEntryConversionEventArgs e);

    public delegate void TabClosingRoutedEventHandler(object sender, TabClosingRoutedEventArgs e);

    /// <summary>
    /// Office2007Blue is 0 and therefore the default; the Office 2010 members are ordered Silver,
    /// Blue, Black here but Blue, Silver, Black in Office2010SkinColor, so the two cannot be
    /// converted into each other by number.
    /// </summary>
    public enum eEditorsVisualStyle
    {
        Office2007Blue,
        Office2007Black,
        Office2007Silver,
        Office2010Silver,
        Office2010Blue,
        Office2010Black
    }

    public enum eStateAnimationType
    {
        ScrollFromRightToLeft,
        ScrollFromLeftToRight,
        ScrollUpwards,
        ScrollDownards,
        SlideFromRightToLeft,
        SlideFromLeftToRight,
        FadeIn,
        PushIn,
        PushOut
    }

    public enum eSuperTabControlLayoutType
    {
        SingleLine,
        SingleLineFit,
        Multiline
    }

    public enum eSuperTabItemColorPart
    {
        Background,
        Border,
        BorderInner,
        Foreground,
        ContentBackground,
        ContentBorder,
        ContentInnerBorder
    }

    /// <summary>
    /// Inherit is 0, so an unset value of this type is Inherit.
    /// </summary>
    public enum eTabCloseButtonVisibility
    {
        Inherit,
        Hidden,
        Visible,
        VisibleOnMouseOver
    }

    public enum eTabItemState
    {
        Normal,
        NormalMouseOver,
        Selected,
        SelectedMouseOver
    }

    public enum eTabStyle
    {
        OneNote2007,
        VisualStudio2008Dock,
        VisualStudio2008Document,
        Office2007,
        Office2010BackstageBlue,
        WinMediaPlayer12
    }

    public enum eWatermarkBehavior
    {
        HideOnFocus,
        HideNonEmpty
    }
}
