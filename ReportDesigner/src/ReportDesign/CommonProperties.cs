using System;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace ReportDesign.CommonProperties
{
    /// <summary>
    /// {ResourceImage ResourceName=x.png}: the image of that name in the assembly's Images folder.
    /// </summary>
    [MarkupExtensionReturnType(typeof(BitmapImage))]
    internal class ResourceImage : MarkupExtension
    {
        public string ResourceName { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new BitmapImage(new Uri(Common.ResourceHelper.GetImageFullPath(ResourceName), UriKind.Absolute));
        }
    }
}
