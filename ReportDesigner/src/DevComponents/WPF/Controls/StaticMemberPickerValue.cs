/*
 * A selectable list entry that pairs a value with its member and display names, and reports
 * IsSelected changes through PropertyChanged.
 */
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
	public class StaticMemberPickerValue : INotifyPropertyChanged
	{
		#region Private Fields


		private bool _IsSelected;

		#endregion Private Fields

		#region Public Properties

		public object Value { get; set; }

		public string DisplayName { get; set; }

		public string Name { get; set; }

		public bool IsSelected
		{
			get { return _IsSelected; }
			set
			{
				// Setting the same value again raises no notification, so listeners only see real
				// selection changes.
				if (value == _IsSelected) return;
				_IsSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		#endregion Public Properties

		#region Events


		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events
		#region Methods (1)

		// Private Methods (1) 
		private void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;

			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}
