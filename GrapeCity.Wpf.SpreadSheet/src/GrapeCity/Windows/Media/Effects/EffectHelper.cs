/*
 * Applies an effect to an element without changing the element itself: it wraps the element in a
 * new Border that carries the effect, and the caller displays that Border instead.
 */
namespace GrapeCity.Windows.Media.Effects
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;

    internal static class EffectHelper
    {
        public static FrameworkElement GetEffectPresenter(UIElement element, Effect effect)
        {
            var newElement = new Border
            {
                Child = element,
                Effect = effect
            };
            return newElement;
        }
    }
}
