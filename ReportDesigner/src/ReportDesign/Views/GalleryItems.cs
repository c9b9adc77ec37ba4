using System.Windows.Input;

namespace ReportDesign.Views
{
    /// <summary>
    /// A conditional formatting preset shown in a ribbon gallery: its name (matched by the click
    /// handlers), image, text, group and tooltip, and the command its container runs.
    /// </summary>
    internal class ConditionalFormatingItem
    {
        public ConditionalFormatingItem(string name, string image, string text)
        {
            Name = name;
            Image = image;
            Text = text;
        }

        public string Name { get; }
        public string Image { get; }
        public string Text { get; }
        public string Category { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public string ToolTipTitle { get; set; }
        public string ToolTipBodyText { get; set; }
    }
}

namespace ReportDesign.Controls
{
    /// <summary>
    /// A shape in the shape gallery: its group caption, item name ("gl" plus the shape key) and
    /// image name.
    /// </summary>
    internal class CustomGalleryItem
    {
        public CustomGalleryItem(string group, string name, string imageName)
        {
            Group = group;
            Name = name;
            ImageName = imageName;
        }

        public string Group { get; }
        public string Name { get; }
        public string ImageName { get; }
    }
}
