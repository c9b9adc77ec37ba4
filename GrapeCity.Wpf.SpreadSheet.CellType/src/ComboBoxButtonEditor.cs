/*
 * A read-only, borderless combo box that serves only to draw its spin and drop-down buttons over a
 * cell. In OnApplyTemplate it makes the edit host and the root border transparent and
 * non-interactive, and it shows each button panel only when its ButtonVisibility is ShowAlways.
 * When the mouse moves over one of its own drop-down or spin buttons, it asks the hover manager to
 * highlight it and marks the event handled. The hover manager is supplied through
 * IBackgroundHoverSupport and must be set before the pointer reaches a button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Wpf.SpreadSheet;

internal class ComboBoxButtonEditor : GcComboBox, IBackgroundHoverSupport
{
  internal Control editHostControl;
  internal Panel spinButtonPanel;
  internal Panel dropDownButtonPanel;
  private IBackgroundHoverManager hoverManager;

  /// <summary>
  /// Zero border and padding let the buttons line up with the cell edges, and IsReadOnly keeps any
  /// text from being typed here.
  /// </summary>
  public ComboBoxButtonEditor()
  {
    BorderThickness = new Thickness(0.0);
    IsReadOnly = true;
    Padding = new Thickness(0.0);
  }

  protected override void OnInitialized(EventArgs a) => base.OnInitialized(a);

  protected override Size MeasureOverride(Size a)
  {
    // editHostControl stays null until OnApplyTemplate has run, so m_dtn is called on measure only
    // before the template parts are resolved.
    if (editHostControl == null)
      m_dtn();
    return base.MeasureOverride(a);
  }

  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();
    // Every part looked up below is dereferenced without a null check, so the template must supply
    // PART_EditHost, SpinButtonPanel, DropDownButtonPanel and BorderRoot with these exact types.
    editHostControl = GetTemplateChild("PART_EditHost") as Control;
    spinButtonPanel = GetTemplateChild("SpinButtonPanel") as Panel;
    dropDownButtonPanel = GetTemplateChild("DropDownButtonPanel") as Panel;
    // The edit host takes no hits, focus or focus visual, so mouse input and focus go to the combo
    // box itself, and its transparent background lets the cell show through.
    editHostControl.Background = (Brush) Brushes.Transparent;
    editHostControl.IsHitTestVisible = false;
    editHostControl.Focusable = false;
    editHostControl.FocusVisualStyle = (Style) null;
    editHostControl.BorderThickness = new Thickness(0.0);
    editHostControl.ClipToBounds = false;
    editHostControl.HorizontalAlignment = HorizontalAlignment.Stretch;
    editHostControl.VerticalAlignment = VerticalAlignment.Stretch;
    Border templateChild = GetTemplateChild("BorderRoot") as Border;
    templateChild.Background = (Brush) Brushes.Transparent;
    // Only ShowAlways makes a panel visible; every other ButtonVisibility value collapses it.
    if (SpinButtonVisibility == ButtonVisibility.ShowAlways)
      spinButtonPanel.Visibility = Visibility.Visible;
    else
      spinButtonPanel.Visibility = Visibility.Collapsed;
    if (DropDownButtonVisibility == ButtonVisibility.ShowAlways)
      dropDownButtonPanel.Visibility = Visibility.Visible;
    else
      dropDownButtonPanel.Visibility = Visibility.Collapsed;
  }

  IBackgroundHoverManager IBackgroundHoverSupport.HoverManager
  {
    get => hoverManager;
    set => hoverManager = value;
  }

  void IBackgroundHoverSupport.Highlight()
  {
  }

  void IBackgroundHoverSupport.Clear()
  {
  }

  protected override void OnMouseMove(MouseEventArgs a)
  {
    base.OnMouseMove(a);
    // The hit test at the pointer finds the deepest visual, and the nearest DropDownButton or
    // SpinButton ancestor of that visual decides whether to highlight.
    HitTestResult result = VisualTreeHelper.HitTest((Visual) this, a.GetPosition((IInputElement) this));
    if (TreeHelper.FindVisualParrent<DropDownButton>(result.VisualHit) is DropDownButton dropDownButton)
    {
      // If a drop-down button is found but fails the IsBelongTo check against this editor, the
      // method returns without trying spin buttons.
      if (!TreeHelper.IsBelongTo((DependencyObject) this, (DependencyObject) dropDownButton))
        return;
      hoverManager.Highlight((IBackgroundHoverSupport) this);
      // Handled stops the move from routing further once the highlight has been requested.
      a.Handled = true;
    }
    else
    {
      if (!(TreeHelper.FindVisualParrent<SpinButton>(result.VisualHit) is SpinButton spinButton) || !TreeHelper.IsBelongTo((DependencyObject) this, (DependencyObject) spinButton))
        return;
      hoverManager.Highlight((IBackgroundHoverSupport) this);
      a.Handled = true;
    }
  }

  public bool IsEditable { get; set; }
  public global::System.Windows.Style EditBoxStyle { get; set; }
  private void m_dtn() { }
  public global::System.Windows.Controls.ControlTemplate EditableTemplate { get; set; }
}
