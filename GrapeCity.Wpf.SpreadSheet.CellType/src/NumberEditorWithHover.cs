/*
 * Number cell editor that shows its value in a TextBlock and highlights the cell background when
 * the mouse is over its own spin or drop-down buttons. OnApplyTemplate swaps the fields
 * presenter's content for ValueTextBlock and shows each button only when its visibility is
 * ShowAlways. OnMouseMove hit-tests the pointer and reports a hover to the manager set through
 * IBackgroundHoverSupport. The interface's Highlight and Clear calls do nothing here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class NumberEditorWithHover : GcNumber, IBackgroundHoverSupport
{
	internal override bool UsesCustomLayout
	{
		get
		{
			return false;
		}
	}
	public NumberEditorWithHover() => this.BorderThickness = new Thickness(0d);

	internal override InputContainer GetInputContainer()
	{
		return null;
	}

	/// <summary>
	/// ValueTextBlock must be assigned, and the template must supply the presenter, SpinButtonPanel
	/// and DropDownButton parts. Each part is used without a null check, so a missing one throws
	/// NullReferenceException.
	/// </summary>
	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		this.EditorPresenter = base.GetTemplateChild(editorPresenterPartName) as FieldsPresenter;
		this.EditorPresenter.Margin = new Thickness(3d, 1d, 3d, 1d);
		this.EditorPresenter.Content = this.ValueTextBlock;
		this.ValueTextBlock.UseLayoutRounding = false;
		this.ValueTextBlock.Foreground = this.ValueForeground;
		this.SpinButtonPanel = (base.GetTemplateChild("SpinButtonPanel") as Panel);
		// Any setting other than ShowAlways collapses the panel.
		if (this.SpinButtonVisibility == ButtonVisibility.ShowAlways)
		{
			this.SpinButtonPanel.Visibility = Visibility.Visible;
		}
		else
		{
			this.SpinButtonPanel.Visibility = Visibility.Collapsed;
		}
		this.SpinButtonPanel.UseLayoutRounding = false;
		this.DropDownButton = (base.GetTemplateChild("DropDownButton") as ToggleButton);
		if (this.DropDownButtonVisibility == ButtonVisibility.ShowAlways)
		{
			this.DropDownButton.Visibility = Visibility.Visible;
			return;
		}
		this.DropDownButton.Visibility = Visibility.Collapsed;
	}

	IBackgroundHoverManager IBackgroundHoverSupport.HoverManager
	{
		get
		{
			return this.hoverManager;
		}
		set
		{
			this.hoverManager = value;
		}
	}

	void IBackgroundHoverSupport.Highlight()
	{
	}

	void IBackgroundHoverSupport.Clear()
	{
	}

	/// <summary>
	/// The drop-down check runs first. If the hit lies under a DropDownButton that is not part of
	/// this editor, spin buttons are not checked. The hover manager must be set before the pointer
	/// reaches either button.
	/// </summary>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		var hitResult = VisualTreeHelper.HitTest(this, e.GetPosition(this));
		if (hitResult == null)
		{
			return;
		}
		var dropDownButton = TreeHelper.FindVisualParrent<DropDownButton>(hitResult.VisualHit);
		if (dropDownButton != null)
		{
			if (TreeHelper.IsBelongTo(this, dropDownButton))
			{
				this.hoverManager.Highlight(this);
				e.Handled = true;
			}
		}
		else
		{
			var spinButton = TreeHelper.FindVisualParrent<SpinButton>(hitResult.VisualHit);
			if (spinButton != null
				&& TreeHelper.IsBelongTo(this, spinButton))
			{
				this.hoverManager.Highlight(this);
				e.Handled = true;
			}
		}
	}

	internal TextBlock ValueTextBlock;
	internal FieldsPresenter EditorPresenter;
	internal Panel SpinButtonPanel;
	internal ToggleButton DropDownButton;
	private IBackgroundHoverManager hoverManager;

	public global::System.Windows.Media.Brush ValueForeground { get; set; }
	private object editorPresenterPartName;
}
