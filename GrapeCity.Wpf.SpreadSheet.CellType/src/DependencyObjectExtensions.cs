using System.Windows;

/// <summary>
/// Provides the simple related service for DependencyObject.
/// </summary>
internal static class DependencyObjectExtensions
{
    /// <summary>
    /// Get dependency property value of this specific object.
    /// </summary>
    /// <param name="dependencyObject">Instance.</param>
    /// <param name="dependencyProperty">Specific dependency property.</param>
    /// <returns>Dependency property value of instance.</returns>
    public static object GetPropertyValue(this DependencyObject dependencyObject,
        DependencyProperty dependencyProperty)
    {
        // A null receiver raises NullReferenceException here, before GetValue is called.
        if (dependencyObject == null)
        {
            throw new System.NullReferenceException();
        }
        return dependencyObject.GetValue(dependencyProperty);
    }

}
