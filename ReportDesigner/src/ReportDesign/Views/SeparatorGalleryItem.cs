using System.Windows.Media;

namespace ReportDesign.Views;

/// <summary>
/// 創建分隔線
/// </summary>
class SeparatorGalleryItem : Fluent.GalleryItem
{
    /// <summary>
    /// 獲取設置分隔線 線條顏色
    /// </summary>
    public Brush LineColor { get; set; }

    /// <summary>
    /// 獲取設置分隔線 線條高度
    /// </summary>
    public int LineHeight { get; set; }

    /// <summary>
    /// 創建分隔線構造函數
    /// </summary>
    public SeparatorGalleryItem()
        : base(true)
    {
        // Height is fixed at 10 so every separator row takes the same space in the gallery,
        // whatever its contents.
        base.Height = 10.0;
        LineHeight = 1;
        LineColor = new SolidColorBrush(Color.FromRgb(209, 209, 209));
        // Disabled and not focusable so the separator can never be picked or reached by keyboard
        // as a gallery choice.
        base.IsEnabled = false;
        base.Focusable = false;
        base.IsHitTestVisible = true;
    }
}
