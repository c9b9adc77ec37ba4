// Stand-in for the DevComponents WPF controls' pack URI helper: written from its caller in the report designer's copy of the controls.
using System;

namespace DevComponents.WPF.Controls
{
    public static class UriExtensions
    {
        /// <summary>A pack URI of the resource at the relative path in the calling controls' assembly.</summary>
        public static Uri MakePackUri(this string relativePath)
        {
            var assembly = typeof(UriExtensions).Assembly.GetName().Name;
            return new Uri("pack://application:,,,/" + assembly + ";component/" + relativePath.TrimStart('/'), UriKind.Absolute);
        }
    }
}
