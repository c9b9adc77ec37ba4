/*
 * Resolves localized strings from the ResourceString resources in this assembly through one lazily
 * created ResourceManager, and builds pack URIs for images.
 */
using DevComponents.WPF.Controls;
using GrapeCity.Spreadsheet.Charts;
using ReportDesign.Common;
using ReportDesign.Services;
using ReportDesign.ViewModels;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ReportDesign.Common
{
    internal class ResourceHelper
    {
        private static ResourceManager _rm;
        internal static string GetImageFullPath(string image)
        {
            // Example: "x.png" becomes the pack URI ending in /Images/x.png; the name is appended
            // as given.
            return @"pack://application:,,,/ReportDesigner;component/Images/" + image;
        }
        public static string GetString(string key, bool ignoreCase = false)
        {
            // IgnoreCase is set on the shared manager before every lookup, since the same manager
            // is reused across calls.
            RsManager.IgnoreCase = ignoreCase;
            string value = RsManager.GetString(key);
            // A missing resource yields null, so the key itself is returned as the display text.
            if (value != null)
                return value;
            return key;
        }
        private static ResourceManager RsManager
        {
            get
            {
                if (_rm == null)
                {
                    _rm = new ResourceManager("ReportDesign.Resources.ResourceString", typeof(ResourceHelper).Assembly);
                }
                return _rm;
            }
        }
    }
}
