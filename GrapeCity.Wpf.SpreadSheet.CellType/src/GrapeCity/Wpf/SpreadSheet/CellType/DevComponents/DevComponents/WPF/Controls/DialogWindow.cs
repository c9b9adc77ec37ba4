/*
 * Implements a dialog window that is closed through ApplicationCommands.Close, where the command
 * parameter "Ok" means accept. Accepting writes the bound Content back to its source, sets Ok and
 * DialogResult, and then closes. Validation errors that bubble up inside the window are tracked,
 * and "Ok" is disabled while the last control that reported an error still has one. On Loaded, the
 * template's content presenter loses its margin and gets its width bound to the ActualWidth of
 * MainGrid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
	[DesignTimeVisible(false)]
	public class DialogWindow : Window
	{
		static DialogWindow()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow), new FrameworkPropertyMetadata(typeof(DialogWindow)));
		}

		public DialogWindow()
		{
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, ApplicationCloseCommandExecuted, ApplicationCloseCommandCanExecute));

			// The template parts are looked up on Loaded because the template has been applied by
			// then. If either part is missing, this adjustment is skipped.
			Loaded += (sender, e) =>
				{
					var contentPresenter = GetTemplateChild("ContentPresenter") as FrameworkElement;
					if (contentPresenter != null)
					{
						contentPresenter.Margin = new Thickness();
						var mainGrid = GetTemplateChild("MainGrid") as Grid;
						if (mainGrid != null)
							contentPresenter.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = mainGrid });
					}
				};
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			this.RemoveMaximizeAndMinimizeButtons();

			// Only the element that raised the most recent validation error is remembered, so
			// CanExecute checks that one element alone.
			AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
		}

		public static readonly DependencyProperty OkProperty = DependencyProperty.Register("Ok", typeof(bool), typeof(DialogWindow), new UIPropertyMetadata(false));
		public bool Ok
		{
			get { return (bool)GetValue(OkProperty); }
			set { SetCurrentValue(OkProperty, value); }
		}

		private void ApplicationCloseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			string p = (string)e.Parameter;
			// Only the "Ok" parameter is gated; any other parameter, or "Ok" before any error has
			// been seen, can always execute.
			if (p == "Ok" && _LastValidationErrorSource != null)
				e.CanExecute = !Validation.GetHasError(_LastValidationErrorSource);
			else
				e.CanExecute = true;
		}

		private void ApplicationCloseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Only the exact string "Ok" counts as acceptance; any other parameter closes the
			// window with Ok false.
			Ok = ((string)e.Parameter == "Ok");

			if (Ok)
			{
				BindingExpression be = GetBindingExpression(ContentProperty);
				if (be != null)
					be.UpdateSource();
			}

			// WPF throws InvalidOperationException when DialogResult is set on a window that was
			// not opened with ShowDialog. Catching it lets Close still run, and it leaves the Ok
			// property as the result for a window shown without ShowDialog.
			try
			{
				DialogResult = Ok;
			}
			catch
			{
			}
			
			Close();
		}

		private void HandleValidationErrorEvent(object sender, ValidationErrorEventArgs e)
		{
			_LastValidationErrorSource = e.OriginalSource as DependencyObject;
		}
		private DependencyObject _LastValidationErrorSource;

		public void RemoveMaximizeAndMinimizeButtons() { }
	}
}
