/*
 * Represents one headered field of a DataForm whose Content is expected to be bound, so that edits
 * can be written to the source with UpdateSource or thrown away with UpdateTarget. CommitChanges
 * is the same property identifier as DataForm.CommitChangesProperty. While it is true, every
 * content change is committed at once, and switching it to true flushes whatever is pending.
 * Editing goes through the template part named "Editor", so OnApplyTemplate has to run before a
 * click or BeginEdit can start an edit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
	[DesignTimeVisible(false)]
	public class DataFormField : HeaderedContentControl
	{
		static DataFormField()
		{
			// AddOwner reuses DataForm's property identifier rather than registering a new one,
			// and the metadata given here adds a per-instance callback that sends each change to
			// HandleCommitChangesChanged.
			CommitChangesProperty = DataForm.CommitChangesProperty.AddOwner(typeof(DataFormField), new FrameworkPropertyMetadata(
				new PropertyChangedCallback((s, e) => ((DataFormField)s).HandleCommitChangesChanged((bool)e.NewValue))));

			EditorSettingsProperty = DependencyProperty.Register("EditorSettings", typeof(EditorSettings), typeof(DataFormField), new UIPropertyMetadata(null));
			EditorStyleProperty = DependencyProperty.Register("EditorStyle", typeof(Style), typeof(DataFormField), new UIPropertyMetadata(null));

			// Overriding DefaultStyleKey makes WPF look up the theme style keyed by this type
			// rather than by HeaderedContentControl.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DataFormField), new FrameworkPropertyMetadata(typeof(DataFormField)));
		}

		public static readonly DependencyProperty CommitChangesProperty;
		public bool CommitChanges
		{
			get { return (bool)GetValue(CommitChangesProperty); }
			// SetCurrentValue changes the effective value but leaves any binding or style setter
			// on the property in place; the other setters here use it the same way.
			set { SetCurrentValue(CommitChangesProperty, value); }
		}

		public static readonly DependencyProperty EditorSettingsProperty;
		public EditorSettings EditorSettings
		{
			get { return (EditorSettings)GetValue(EditorSettingsProperty); }
			set { SetCurrentValue(EditorSettingsProperty, value); }
		}

		public static readonly DependencyProperty EditorStyleProperty;
		public Style EditorStyle
		{
			get { return (Style)GetValue(EditorStyleProperty); }
			set { SetCurrentValue(EditorStyleProperty, value); }
		}

		/// <summary>
		/// Returns NaN rather than 0 when there is no FrameworkElement named "Header", so a caller
		/// can tell a missing header apart from one whose measured width is zero.
		/// </summary>
		internal double GetHeaderDesiredWidth()
		{
			var headerPresenter = GetTemplateChild("Header") as FrameworkElement;
			return headerPresenter != null ? headerPresenter.DesiredSize.Width : double.NaN;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The editor is optional in the template; when it is absent, Enter-key navigation is
			// not wired, and BeginEdit does nothing.
			_Editor = GetTemplateChild("Editor") as EditingContentControl;
			// The handler does something only for commits whose CommittTriggeredByEnterKey is
			// true. It asks for the DataForm visual parent and, if one comes back, moves focus
			// downward in Continue mode; if none comes back, nothing happens.
			if (_Editor != null)
				_Editor.ChangeCommitted += new EditingContentControl.ChangeCommittedEventHandler(
					(s, e) => { if (e.CommittTriggeredByEnterKey) { var df = this.GetVisualParent<DataForm>(); if (df != null) df.NavigateNext(NavigationDirection.Down, System.Windows.Input.KeyboardNavigationMode.Continue); } });
		}

		protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			// When clicking on the field begin editing.
			BeginEdit(null);
		}

		protected override void OnContentChanged(object oldContent, object newContent)
		{
			base.OnContentChanged(oldContent, newContent);

			// With CommitChanges off, a change stays pending until CommitPendingChanges or
			// ClearPendingChanges is called.
			if (CommitChanges)
				CommitPendingChanges();
		}

		public void BeginEdit(string initialText)
		{
			if (_Editor == null)
				return;
			// InitialText is assigned before IsEditing, so the editor already holds the text when
			// editing switches on; a mouse click passes null.
			_Editor.InitialText = initialText;
			_Editor.IsEditing = true;
		}

		public void CommitPendingChanges()
		{
			// Without a binding on Content there is nothing to write back, and the call does
			// nothing.
			BindingExpression be = GetBindingExpression(ContentProperty);
			if (be != null)
				be.UpdateSource();
		}

		public void ClearPendingChanges()
		{
			// UpdateTarget reloads Content from the bound source, which overwrites edits that were
			// never committed.
			BindingExpression be = GetBindingExpression(ContentProperty);
			if (be != null)
				be.UpdateTarget();
		}

		private void HandleCommitChangesChanged(bool newCommitChanges)
		{
			// Only a change to true flushes pending edits; switching CommitChanges off leaves
			// pending edits as they are.
			if (newCommitChanges)
				CommitPendingChanges();
		}

		private EditingContentControl _Editor;

		public T GetVisualParent<T>() => default!;
	}
}
