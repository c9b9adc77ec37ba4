using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Represents a transitioning selector control that allows to select different items and have UI transition nicely.
	/// </summary>
	[TemplatePart(Name = "SelectedContentItem", Type = typeof(Panel))]
    [System.ComponentModel.DesignTimeVisible(false)]
	public class TransitioningSelector : MultiSelector
	{
		#region Initialization

		static TransitioningSelector()
		{
			// Points the default style lookup at this type so its own theme template is applied.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitioningSelector), new FrameworkPropertyMetadata(typeof(TransitioningSelector)));
		}

		/// <summary>
		/// Initializes a new instance of the TransitioningSelector class.
		/// </summary>
		public TransitioningSelector()
			: base()
		{
			// Command binding
			CommandBinding bindingSelect = new CommandBinding(SelectCommand, SelectCommandExecuted, SelectCommandCanExecute);
			CommandBinding bindingUnselect = new CommandBinding(UnselectCommand, UnselectCommandExecuted, UnselectCommandCanExecute);
			CommandBindings.Add(bindingSelect);
			CommandBindings.Add(bindingUnselect);
			// Class bindings on Window make the commands work from any window, so selectors in all
			// open windows respond, as the command summaries warn. A class binding can never be
			// removed, so it reaches the selector through a weak reference and does nothing once the
			// selector is collected.
			WeakReference<TransitioningSelector> weakSelector = new WeakReference<TransitioningSelector>(this);
			CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(SelectCommand,
				(s, e) => { if (weakSelector.TryGetTarget(out var selector)) selector.SelectCommandExecuted(s, e); },
				(s, e) => { if (weakSelector.TryGetTarget(out var selector)) selector.SelectCommandCanExecute(s, e); }));
			CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(UnselectCommand,
				(s, e) => { if (weakSelector.TryGetTarget(out var selector)) selector.UnselectCommandExecuted(s, e); },
				(s, e) => { if (weakSelector.TryGetTarget(out var selector)) selector.UnselectCommandCanExecute(s, e); }));
		}

		#endregion

		#region Constants

		/// <summary>
		/// Gets the command that can be used to select item UI on the Selector. CommandParameter needs to be the index of the item to select.
		/// Command is executed on all windows, you can use IsActive property to see if selector is located in the active window and take
		/// the action only when IsActive = true, otherwise undesirable behavior may occur. This is to prevent selector in other opened windows
		/// to also switch.
		/// </summary>
		public static readonly RoutedCommand SelectCommand = new RoutedCommand("SelectCommand", typeof(TransitioningSelector));

		/// <summary>
		/// Gets the command that can be used to unselect item UI on the Selector. CommandParameter needs to be the index of the item to unselect.
		/// Command is executed on all windows, you can use IsActive property to see if selector is located in the active window and take
		/// the action only when IsActive = true, otherwise undesirable behavior may occur. This is to prevent selector in other opened windows
		/// to also switch.
		/// </summary>
		public static readonly RoutedCommand UnselectCommand = new RoutedCommand("UnselectCommand", typeof(TransitioningSelector));

		/// <summary>
		/// Identifies the TransitionIntoViewCompleted routed event.
		/// </summary>
		public static readonly RoutedEvent TransitionIntoViewCompletedEvent =
			EventManager.RegisterRoutedEvent("TransitionIntoViewCompleted", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(TransitioningSelector));

		/// <summary>
		/// Identifies the TransitionOutOfViewCompleted routed event.
		/// </summary>
		public static readonly RoutedEvent TransitionOutOfViewCompletedEvent =
			EventManager.RegisterRoutedEvent("TransitionOutOfViewCompleted", RoutingStrategy.Bubble,
			   typeof(RoutedEventHandler), typeof(TransitioningSelector));

		#endregion

		#region Dependency Properties

		/// <summary>
		/// Identifies AllowMultipleSelection dependency property.
		/// </summary>
		public static readonly DependencyProperty AllowMultipleSelectionProperty =
			DependencyProperty.Register("AllowMultipleSelection", typeof(bool), typeof(TransitioningSelector),
				new UIPropertyMetadata(true, (s, e) => (s as TransitioningSelector).CanSelectMultipleItems = (bool)e.NewValue));

		/// <summary>
		/// Property to get or set the duration of selective item transition.
		/// </summary>
		public static readonly DependencyProperty AnimationDurationProperty =
			DependencyProperty.Register("AnimationDuration", typeof(Duration), typeof(TransitioningSelector),
			   new UIPropertyMetadata(new Duration(TimeSpan.FromSeconds(0.2))));

		/// <summary>
		/// Property to get or set an TransitionAnimationProvider transitions animator.
		/// </summary>
		public static readonly DependencyProperty AnimatorProperty =
			DependencyProperty.Register("Animator", typeof(TransitionAnimationProvider), typeof(TransitioningSelector),
				new UIPropertyMetadata((null), (s, e) => (s as TransitioningSelector).HandleAnimatorChanged(e.OldValue as TransitionAnimationProvider, e.NewValue as TransitionAnimationProvider)));

		/// <summary>
		/// Property to get or set whether content is kept loaded (hidden) once its item has been selected.
		/// </summary>
		public static readonly DependencyProperty KeepContentLoadedOnceItemSelectedProperty =
			DependencyProperty.Register("KeepContentLoadedOnceItemSelected", typeof(bool), typeof(TransitioningSelector),
				new UIPropertyMetadata(false, null));

		/// <summary>
		/// Property to get or set the orientation/position of selector items.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty =
			DependencyProperty.Register("Orientation", typeof(Dock), typeof(TransitioningSelector),
				new UIPropertyMetadata(Dock.Bottom));

		/// <summary>
		/// Property to get or set the selector content background.
		/// </summary>
		public static readonly DependencyProperty SelectedContentBackgroundProperty =
			DependencyProperty.Register("SelectedContentBackground", typeof(Brush), typeof(TransitioningSelector), new UIPropertyMetadata());

		#endregion

		#region Variables

		/// <summary>
		/// Gets or sets whether multiple selection is allowed.
		/// </summary>
		public bool AllowMultipleSelection
		{
			get { return (bool)GetValue(AllowMultipleSelectionProperty); }
			set { SetCurrentValue(AllowMultipleSelectionProperty, value); }
		}

		/// <summary>
		/// Gets or sets the duration of selective item transition.
		/// </summary>
		public Duration AnimationDuration
		{
			get { return (Duration)GetValue(AnimationDurationProperty); }
			set { SetCurrentValue(AnimationDurationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the TransitionAnimationProvider transition animator.
		/// </summary>
		public TransitionAnimationProvider Animator
		{
			get { return (TransitionAnimationProvider)GetValue(AnimatorProperty); }
			set { SetCurrentValue(AnimatorProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether content is kept loaded (hidden) once its item has been selected.
		/// </summary>
		public bool KeepContentLoadedOnceItemSelected
		{
			get { return (bool)GetValue(KeepContentLoadedOnceItemSelectedProperty); }
			set { SetCurrentValue(KeepContentLoadedOnceItemSelectedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the orientation/position of selector items.
		/// </summary>
		public Dock Orientation
		{
			get { return (Dock)GetValue(OrientationProperty); }
			set { SetCurrentValue(OrientationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the selector content background.
		/// </summary>
		public Brush SelectedContentBackground
		{
			get { return (Brush)GetValue(SelectedContentBackgroundProperty); }
			set { SetCurrentValue(SelectedContentBackgroundProperty, value); }
		}

		private Panel _SelectedContentPanel;
		private object _LastSelectedItem;

		/// <summary>
		/// Occurs when item UI has transitioned into view.
		/// </summary>
		public event RoutedEventHandler TransitionIntoViewCompleted
		{
			add { AddHandler(TransitionIntoViewCompletedEvent, value); }
			remove { RemoveHandler(TransitionIntoViewCompletedEvent, value); }
		}

		/// <summary>
		/// Occurs when item UI has transitions out of view.
		/// </summary>
		public event RoutedEventHandler TransitionOutOfViewCompleted
		{
			add { AddHandler(TransitionOutOfViewCompletedEvent, value); }
			remove { RemoveHandler(TransitionOutOfViewCompletedEvent, value); }
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Applies the control template and sets up the content panel and animator.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			CanSelectMultipleItems = AllowMultipleSelection;
			// The template part name read here differs from the one declared in the TemplatePart
			// attribute, so the fallback below is often what finds the panel.
			_SelectedContentPanel = GetTemplateChild("SelectedContentPanel") as Panel;

			// If user didn't override default style and doesn't name panel then just try find first grid object in tree
			if (_SelectedContentPanel == null)
				_SelectedContentPanel = this.GetFirstDescendent<Grid>();

			// Animator may be set before the template exists; SetupAnimator skips it then, so it
			// is retried here once the panel is known.
			SetupAnimator(Animator);
		}

		/// <summary>
		/// Returns true if item is its own container.
		/// </summary>
		/// <param name="item">Item to check whether it is its own container</param>
		/// <returns>True if item is its own container otherwise false.</returns>
		protected override bool IsItemItsOwnContainerOverride(Object item)
		{
			// Items that are already TransitioningSelectorItem are used as their own containers
			// instead of being wrapped.
			return item is TransitioningSelectorItem;
		}

		/// <summary>
		/// Returns object used as item container.
		/// </summary>
		/// <returns>Item container.</returns>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new TransitioningSelectorItem();
		}

		/// <summary>
		/// Prepares the specified element to display the specified item.
		/// </summary>
		/// <param name="element">Item container item</param>
		/// <param name="item">Item to prepare container for</param>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			// Important! Must be called and before we fake the selection below
			base.PrepareContainerForItemOverride(element, item);

			// If container is marked as selected prepare it right away
			TransitioningSelectorItem mi = element as TransitioningSelectorItem;
			// Only containers already marked selected push their item into SelectedItem, which
			// starts its incoming transition.
			if (mi == null || mi.IsSelected == false)
				return;

			// Prepare the item and make it selected
			SelectedItem = item;
		}

		/// <summary>
		/// Raises the SelectionChanged event.
		/// </summary>
		/// <param name="e">Event data associated with the event.</param>
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);

			// A single swap of one item for another runs as one simultaneous transition; any other
			// change animates removals first, then additions, one by one.
			if (e.RemovedItems != null && e.RemovedItems.Count == 1 && e.AddedItems != null && e.AddedItems.Count == 1)
			{
				RunCombinedAnimation(
					ItemContainerGenerator.ContainerFromItem(e.RemovedItems[0]) as TransitioningSelectorItem,
					ItemContainerGenerator.ContainerFromItem(e.AddedItems[0]) as TransitioningSelectorItem);
				return;
			}

			if (e.RemovedItems != null)
			{
				foreach (object removedItem in e.RemovedItems)
				{
					RunOutgoingAnimation(removedItem);
				}
			}
			if (e.AddedItems != null)
			{
				foreach (object addedItem in e.AddedItems)
				{
					RunIncomingAnimation(addedItem);
				}
			}
		}

		/// <summary>
		/// Raises the TransitionIntoViewCompleted routed event.
		/// </summary>
		protected virtual void OnTransitionIntoViewCompleted()
		{
			RaiseEvent(new RoutedEventArgs(TransitionIntoViewCompletedEvent, this));
		}

		/// <summary>
		/// Raises the TransitionOutOfViewCompleted routed event.
		/// </summary>
		protected virtual void OnTransitionOutOfViewCompleted()
		{
			RaiseEvent(new RoutedEventArgs(TransitionOutOfViewCompletedEvent, this));
		}

		#endregion

		#region Command Handlers

		private void SelectCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			// The parameter must convert to int; a negative value passes this count check and
			// fails at the indexer.
			int i = (int)Convert.ChangeType(e.Parameter, typeof(int));
			// Out-of-range indexes are ignored instead of throwing.
			if (Items.Count <= i)
				return;

			// Handle multiselection
			if (AllowMultipleSelection && !SelectedItems.Contains(Items[i]))
				SelectedItems.Add(Items[i]);
			else
				SelectedItem = Items[i];
		}

		private void SelectCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			int i = (int)Convert.ChangeType(e.Parameter, typeof(int));
			if (Items.Count > i)
				e.CanExecute = SelectedItem != Items[i] && !SelectedItems.Contains(Items[i]);
			else
				e.CanExecute = false;
		}

		private void UnselectCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			int i = (int)Convert.ChangeType(e.Parameter, typeof(int));
			if (Items.Count <= i)
				return;

			// Handle multiselection
			if (AllowMultipleSelection && SelectedItems.Contains(Items[i]))
				SelectedItems.Remove(Items[i]);

			// Single selection is cleared only when the index names the currently selected item.
			if (SelectedItem != Items[i])
				return;

			SelectedItem = null;
		}

		private void UnselectCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			int i = (int)Convert.ChangeType(e.Parameter, typeof(int));
			if (Items.Count > i)
				e.CanExecute = SelectedItem == Items[i] || SelectedItems.Contains(Items[i]);
			else
				e.CanExecute = false;
		}

		#endregion

		#region Private Implementation

		private void HandleAnimatorChanged(TransitionAnimationProvider oldAnimator, TransitionAnimationProvider newAnimator)
		{
			SetupAnimator(newAnimator);
		}

		private void SetupAnimator(TransitionAnimationProvider animator)
		{
			if (animator == null || _SelectedContentPanel == null)
				return;

			// Keeps the animator's duration following this control's AnimationDuration.
			animator.Bind(TransitionAnimationProvider.DurationProperty, this, AnimationDurationProperty, BindingMode.OneWay);
			// Content transitions happen inside the selected content panel, so 3D providers place
			// their rectangle there.
			animator.Container = _SelectedContentPanel;
			animator.Initialize();
		}

		private void RunCombinedAnimation(TransitioningSelectorItem outgoingContainer, TransitioningSelectorItem incomingContainer)
		{
			if (_SelectedContentPanel == null)
				return;

			// If incoming is null then we just perform outgoing animation
			if (incomingContainer == null || incomingContainer.Content == null)
			{
				if (outgoingContainer != null)
					RunOutgoingAnimation(ItemContainerGenerator.ItemFromContainer(outgoingContainer));
				return;
			}
			if (outgoingContainer == null)
				return;

			FrameworkElement outgoingPresenter = GetExistingVisualForContent(outgoingContainer.Content);
			// Run incoming animation only when we do not have any outgoing
			if (outgoingPresenter == null)
			{
				RunIncomingAnimation(ItemContainerGenerator.ItemFromContainer(incomingContainer));
				return;
			}

			var incomingBorder = PrepareVisualForIncomingContent(incomingContainer);

			var animator = Animator;
			if (animator == null)
			{
				RemoveVisualForOutgoingContent(outgoingPresenter);
				return;
			}
			Storyboard storyboard = animator.PrepareSimultaneousStoryboard(incomingBorder, outgoingPresenter, TransitionAnimationFlags.None);
			if (storyboard == null)
				return;

			// The leaving visual is removed or hidden only after the whole combined animation
			// ends; neither transition-completed event is raised on this path.
			storyboard.Completed += (_param1, _param2) =>
			  {
				  RemoveVisualForOutgoingContent(outgoingPresenter);
			  };
			animator.Animate();
		}

		/// <summary>
		/// presenter may be passed in to skip the lookup; otherwise the visual is found by the
		/// container's content.
		/// </summary>
		private void RunOutgoingAnimation(object outGoingItem, FrameworkElement presenter = null)
		{
			TransitioningSelectorItem outgoingContainer = ItemContainerGenerator.ContainerFromItem(outGoingItem) as TransitioningSelectorItem;
			if (_SelectedContentPanel == null || outgoingContainer == null)
				return;
			if (presenter == null)
				presenter = GetExistingVisualForContent(outgoingContainer.Content);
			// Animating what doesn't exist
			if (presenter == null)
				return;

			var animator = Animator;
			if (animator == null)
			{
				// Without animator just remove from the view
				_SelectedContentPanel.Children.Remove(presenter);
				return;
			}

			animator.PrepareLeavingViewStoryboard(presenter, TransitionAnimationFlags.None);
			EventHandler handler = null;
			// Self-removing handler so this closure runs for one transition only, since the
			// animator is shared across transitions.
			handler = new EventHandler((_param1, _param2) =>
			  {
				  animator.AnimationComplete -= handler;
				  RemoveVisualForOutgoingContent(presenter);
				  OnTransitionOutOfViewCompleted();
			  });
			animator.AnimationComplete += handler;
			animator.Animate();
		}

		private void RunIncomingAnimation(object incomingItem, FrameworkElement presenter = null)
		{
			TransitioningSelectorItem incomingContainer = ItemContainerGenerator.ContainerFromItem(incomingItem) as TransitioningSelectorItem;
			if (_SelectedContentPanel == null || incomingContainer == null)
				return;
			if (presenter == null)
				presenter = PrepareVisualForIncomingContent(incomingContainer);
			var animator = Animator;
			if (animator == null)
				return;

			TransitionAnimationFlags flags = TransitionAnimationFlags.None;
			// Selecting the same item as the previous incoming transition sets SuccessiveRepeat so
			// the provider can vary the effect.
			if (incomingItem == _LastSelectedItem)
				flags = TransitionAnimationFlags.SuccessiveRepeat;
			_LastSelectedItem = incomingItem;

			animator.PrepareEnteringViewStoryboard(presenter, flags);
			EventHandler handler = null;
			handler = new EventHandler((_param1, _param2) =>
			   {
				   animator.AnimationComplete -= handler;
				   OnTransitionIntoViewCompleted();
			   });
			animator.AnimationComplete += handler;
			animator.Animate();
		}

		/// <summary>
		/// Finds the Border wrapping the presenter that shows the given content, by reference
		/// equality, or null.
		/// </summary>
		private FrameworkElement GetExistingVisualForContent(object content)
		{
			if (_SelectedContentPanel == null)
				return null;

			// Ideally we would use a dictionary <object content, FrameworkElement presenter>
			// but we cannot use object as a key as for example string object changes its 
			// reference when the fist change is made causing really hard to track the stored
			// values
			for (int i = 0; i < _SelectedContentPanel.Children.Count; i++)
			{
				Border border = _SelectedContentPanel.Children[i] as Border;
				// Any Border child of the panel is assumed to wrap a ContentPresenter; a Border
				// with a different child makes this throw.
				if (border != null && (border.Child as ContentPresenter).Content == content)
					return border;
			}

			return null;
		}

		private Border PrepareVisualForIncomingContent(TransitioningSelectorItem incomingContainer)
		{
			// Reuses a visual kept from earlier selection, so kept-loaded content is shown again
			// rather than rebuilt.
			Border border = GetExistingVisualForContent(incomingContainer.Content) as Border;
			if (border == null)
			{
				ContentPresenter presenter = new ContentPresenter();
				// Content and template are bound one-way so later changes to the item show in its
				// visual.
				presenter.Bind(ContentPresenter.ContentProperty, incomingContainer, ContentControl.ContentProperty, BindingMode.OneWay);
				presenter.Bind(ContentPresenter.ContentTemplateProperty, incomingContainer, ContentControl.ContentTemplateProperty, BindingMode.OneWay);
				border = new Border() { Child = presenter };
				border.Bind(Border.BackgroundProperty, this, SelectedContentBackgroundProperty, BindingMode.OneWay);
				_SelectedContentPanel.Children.Add(border);
			}
			else
			{
				border.Visibility = Visibility.Visible;
			}

			return border;
		}

		private void RemoveVisualForOutgoingContent(FrameworkElement visual)
		{
			// Kept-loaded content is only hidden so its visual can be reused by
			// PrepareVisualForIncomingContent.
			if (KeepContentLoadedOnceItemSelected)
				visual.Visibility = Visibility.Hidden;
			else
			{
				// The visual may already have been removed by another path, so a missing child is
				// ignored.
				if (!_SelectedContentPanel.Children.Contains(visual))
					return;
				_SelectedContentPanel.Children.Remove(visual);
			}
		}

		#endregion
	}
}
