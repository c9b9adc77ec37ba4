/*
 * Creates a DoubleAnimation that runs from one value to another over the given number of
 * milliseconds and repeats forever. It binds the animation to a property of the element, adds it
 * to the caller's storyboard and starts that storyboard on the element.
 */
using System.Windows.Media.Animation;

namespace GrapeCity.Wpf.SpreadSheet.Helpers
{
    internal static class AnimationManager
    {
        public static System.Windows.Media.Animation.Timeline Animate(Storyboard storyboard, System.Windows.FrameworkElement element, object propertyPath, double from, double to, int miliseconds)
        {
            var doubleAnimation = new System.Windows.Media.Animation.DoubleAnimation(from, to, new System.Windows.Duration(System.TimeSpan.FromMilliseconds(miliseconds)))
            {
                RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
            };
            Storyboard.SetTarget(doubleAnimation, element);
            Storyboard.SetTargetProperty(doubleAnimation, new System.Windows.PropertyPath(propertyPath));

            storyboard.Children.Add(doubleAnimation);
            // Begin runs every child the storyboard holds, not only the animation just added.
            storyboard.Begin(element);
            return doubleAnimation;
        }
    }
}
