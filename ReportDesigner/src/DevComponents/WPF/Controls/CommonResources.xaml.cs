/*
 * Exposes a resource dictionary built from XAML, along with static keys under which shared brushes
 * and text box styles are looked up. Each key pairs the CommonResources type with a string id, so
 * XAML and code can refer to the same entry through a ComponentResourceKey.
 */
using System.Windows;

#nullable enable

namespace DevComponents.WPF.Controls
{
  public partial class CommonResources : ResourceDictionary
  {
    public CommonResources()
    {
      // Loads the entries declared in the companion XAML markup into this dictionary.
      InitializeComponent();
    }

    /// <summary>
    /// ComponentResourceKeys are equal when both type and id match. Each id string here must
    /// therefore equal the ResourceId used where the resource is declared, and changing either side
    /// breaks the lookup.
    /// </summary>
    public static readonly ComponentResourceKey ForegroundKey = new ComponentResourceKey( typeof( CommonResources ), "ForegroundKey" );
    public static readonly ComponentResourceKey HighlightKey = new ComponentResourceKey( typeof( CommonResources ), "HighlightKey" );
    public static readonly ComponentResourceKey HighlightForegroundKey = new ComponentResourceKey( typeof( CommonResources ), "HighlightForegroundKey" );
    public static readonly ComponentResourceKey DisabledForegroundKey = new ComponentResourceKey( typeof( CommonResources ), "DisabledForegroundKey" );
    public static readonly ComponentResourceKey TextBoxStyleKey = new ComponentResourceKey( typeof( CommonResources ), "TextBoxStyleKey" );
    public static readonly ComponentResourceKey TextBoxBorderBrushKey = new ComponentResourceKey( typeof( CommonResources ), "TextBoxBorderBrushKey" );
    public static readonly ComponentResourceKey TextBoxBackgroundKey = new ComponentResourceKey( typeof( CommonResources ), "TextBoxBackgroundKey" );
    public static readonly ComponentResourceKey TextBoxMouseOverBorderBrushKey = new ComponentResourceKey( typeof( CommonResources ), "TextBoxMouseOverBorderBrushKey" );
    public static readonly ComponentResourceKey TextBoxMouseOverBackgroundKey = new ComponentResourceKey( typeof( CommonResources ), "TextBoxMouseOverBackgroundKey" );
    public static readonly ComponentResourceKey TextBoxFocusedBorderBrushKey = new ComponentResourceKey( typeof( CommonResources ), "TextBoxFocusedBorderBrushKey" );
    public static readonly ComponentResourceKey TextBoxFocusedBackgroundKey = new ComponentResourceKey( typeof( CommonResources ), "TextBoxFocusedBackgroundKey" );
  }
}
