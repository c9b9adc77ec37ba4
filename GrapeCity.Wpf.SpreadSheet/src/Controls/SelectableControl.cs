/*
 * Gives a plain Control a selected state that a left click sets, announced through the standard
 * Selector routed events. IsSelected reuses Selector.IsSelectedProperty through AddOwner. Its
 * change callback raises Selector.SelectedEvent or Selector.UnselectedEvent from this control
 * through overridable hooks. ClickMode decides whether the press or the release of the left button
 * sets IsSelected. The mouse handlers only ever set it to true, so clearing it has to come from
 * outside them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    [DesignTimeVisible(false)]
    internal class SelectableControl : Control
    {
        public static readonly DependencyProperty IsSelectedProperty;

        [Category("Appearance"), Bindable(true)]
        public Boolean IsSelected
        {
            get { return (Boolean)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Plain CLR field, not a dependency property, so it cannot be styled or bound. Press is
        /// the default; Hover matches neither handler, so the mouse never selects.
        /// </summary>
        ClickMode _clickMode = ClickMode.Press;
        public ClickMode ClickMode
        {
            get { return _clickMode; }
            set { _clickMode = value; }
        }
        static SelectableControl()
        {
            // AddOwner shares the Selector property identity, so code reading
            // Selector.IsSelectedProperty sees this control's value. The default is false, it
            // binds two-way by default, a change asks the parent to remeasure, and Journal marks
            // it for navigation journaling.
            IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(typeof(SelectableControl), new FrameworkPropertyMetadata(
                        false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.Journal, OnIsSelectedChanged));

        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SelectableControl).OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Runs only when the value actually changes, so setting true on an already selected
        /// control raises nothing.
        /// </summary>
        protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                OnSelected(new RoutedEventArgs(Selector.SelectedEvent, this));
            }
            else
            {
                OnUnselected(new RoutedEventArgs(Selector.UnselectedEvent, this));
            }
        }

        protected virtual void OnSelected(RoutedEventArgs e)
        {
            this.RaiseSelectedEvents(true, e);
        }

        protected virtual void OnUnselected(RoutedEventArgs e)
        {
            this.RaiseSelectedEvents(false, e);
        }

        private void RaiseSelectedEvents(bool newValue, RoutedEventArgs e)
        {
            // The event in e names this control as its source and bubbles from here to ancestors
            // listening for Selector.Selected or Selector.Unselected.
            this.RaiseEvent(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // In Press mode the selection is set before the base handler runs.
            if (ClickMode.Press == this.ClickMode)
            {
                this.IsSelected = true;
            }
            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.ClickMode == ClickMode.Release)
            {
                this.IsSelected = true;
            }
            base.OnMouseLeftButtonUp(e);
        }
    }
}
