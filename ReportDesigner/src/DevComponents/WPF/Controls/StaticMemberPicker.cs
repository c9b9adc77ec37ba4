using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Represents a ListBox containing a list of all static members that match the specified MemberType or ClassType.
	/// </summary>
	[DesignTimeVisible(false)]
	public class StaticMemberPicker : ListBox
	{
		#region Static Fields

		/// <summary>
		/// Gets a Dictionary mapping known member types to the classes that expose their static values.
		/// </summary>
		public static readonly Dictionary<Type, Type> KnownClassTypes = new Dictionary<Type, Type>()
		{
			{ typeof(FontStyle), typeof(FontStyles) },
			{ typeof(FontWeight), typeof(FontWeights) },
			{ typeof(System.Windows.FontStretch), typeof(System.Windows.FontStretches) },
			{ typeof(System.Windows.Media.Color), typeof(System.Windows.Media.Colors) },
			{ typeof(System.Windows.Media.Brush), typeof(System.Windows.Media.Brushes) }
		};

		/// <summary>
		/// Identifies the BindingFlags dependency property.
		/// </summary>
		public static readonly DependencyProperty BindingFlagsProperty = DependencyProperty.Register("BindingFlags", typeof(BindingFlags), typeof(StaticMemberPicker),
			new PropertyMetadata(BindingFlags.Static | BindingFlags.Public));

		/// <summary>
		/// Items are built only when ClassType or MemberType changes, and only while the list is
		/// still empty.
		/// </summary>
		public static readonly DependencyProperty ClassTypeProperty = DependencyProperty.Register("ClassType", typeof(Type), typeof(StaticMemberPicker),
			new PropertyMetadata(null, (s, e) => ((StaticMemberPicker)s).CreateItemsFromClassType()));

		public static readonly DependencyProperty MemberTypeProperty = DependencyProperty.Register("MemberType", typeof(Type), typeof(StaticMemberPicker),
			new PropertyMetadata(null, (s, e) => ((StaticMemberPicker)s).CreateItemsFromClassType()));

		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(StaticMemberPicker), new PropertyMetadata(null, (s, e) => ((StaticMemberPicker)s).HandleValueChanged(e.OldValue, e.NewValue)));

		public static readonly DependencyProperty ValueStringProperty = DependencyProperty.Register("ValueString", typeof(string), typeof(StaticMemberPicker), new UIPropertyMetadata(null));

		#endregion Static Fields

		#region Static Constructors


		static StaticMemberPicker()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(StaticMemberPicker),
				new FrameworkPropertyMetadata(typeof(StaticMemberPicker)));
		}

		#endregion Static Constructors

		#region Public Properties


		/// <summary>
		/// Gets or sets the binding flags used when looking for specific Static Members in a Static Class. By default this is set to BindingFlags.Static | BindingFlags.Public. This is a dependency property.
		/// </summary>
		public BindingFlags BindingFlags
		{
			get
			{
				return (BindingFlags)GetValue(BindingFlagsProperty);
			}
			set
			{
				SetValue(BindingFlagsProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the class type when using ClassType to specify the possible values. A Static Class should be used for ClassType value.
		/// </summary>
		public Type ClassType
		{
			get
			{
				return (Type)GetValue(ClassTypeProperty);
			}
			set
			{
				SetValue(ClassTypeProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the type used to show the items and filter the items for a particular type. This is a dependency property.
		/// </summary>
		public Type MemberType
		{
			get
			{
				return (Type)GetValue(MemberTypeProperty);
			}
			set
			{
				SetValue(MemberTypeProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the selected value. This is a dependency property.
		/// </summary>
		public object Value
		{
			get
			{
				return GetValue(ValueProperty);
			}
			set
			{
				SetValue(ValueProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the a string representing the selected value from the available Members in class specified by ClassType. This is a dependency property.
		/// </summary>
		public string ValueString
		{
			get
			{
				return (string)GetValue(ValueStringProperty);
			}
			set
			{
				SetCurrentValue(ValueStringProperty, value);
			}
		}

		#endregion Public Properties

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// Enter selects the focused item and raises Click from its container, so Enter behaves
			// like a mouse pick.
			if (e.Key == Key.Enter && Keyboard.FocusedElement is UIElement focused)
			{
				var item = ContainerFromElement(focused);

				if (item == null)
					return;

				var value = (StaticMemberPickerValue)ItemContainerGenerator.ItemFromContainer(item);

				if (!value.IsSelected)
					value.IsSelected = true;

				RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, item));

				e.Handled = true;
			}
		}

		private void HandleValueChanged(object oldValue, object newValue)
		{
			// Before any items exist, a non-string value can set MemberType. That in turn fills
			// the list from KnownClassTypes.
			if (!HasItems)
			{
				if (newValue != null)
				{
					if (MemberType == null)
					{
						if (!(newValue is string))
							MemberType = newValue.GetType();
					}
				}

				return;
			}

			StaticMemberPickerValue itemToSelect = null; ;

			// A string value is matched against each item value's ToString output rather than
			// against DisplayName.
			if (newValue is string)
			{
				var strValue = (string)newValue;

				foreach (StaticMemberPickerValue item in Items)
				{
					item.IsSelected = item.Value.ToString() == strValue;

					if (item.IsSelected)
					{
						itemToSelect = item;
					}
				}
			}
			else
			{
				foreach (StaticMemberPickerValue item in Items)
				{
					item.IsSelected = item.Value.Equals(newValue);

					if (item.IsSelected)
					{
						itemToSelect = item;
					}
				}
			}

			if (itemToSelect == null)
				return;

			ValueString = itemToSelect.DisplayName;

			if (!(ItemContainerGenerator.ContainerFromItem(itemToSelect) is UIElement container))
				return;

			FocusManager.SetFocusedElement(this, container);
		}

		private void CreateItemsFromClassType()
		{
			if (HasItems)
				return;

			var classType = ClassType;
			var memberType = MemberType;

			// When only MemberType is given, the static class is looked up in KnownClassTypes, so
			// for example Color maps to Colors.
			if (classType == null && memberType != null && KnownClassTypes.ContainsKey(memberType))
			{
				classType = KnownClassTypes[memberType];
			}

			if (classType == null)
				return;

			foreach (var property in classType.GetProperties(BindingFlags))
			{
				if (memberType != null && !memberType.IsAssignableFrom(property.PropertyType))
					continue;

				var value = property.GetValue(null, null);

				// Skips a value already in the list, so members that return equal values appear
				// only once, first one first.
				if (EquivalentValueExists(value))
				{
					continue;
				}

				var newItem = new StaticMemberPickerValue() { Value = value, Name = property.Name };
				// A DisplayNameAttribute on the property takes priority over the property name.
				newItem.DisplayName = (property.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), false).FirstOrDefault() is System.ComponentModel.DisplayNameAttribute displayName) ? displayName.DisplayName : newItem.Name;

				if (newItem.Value.Equals(Value))
				{
					newItem.IsSelected = true;
					ValueString = newItem.DisplayName;
				}

				newItem.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName != nameof(StaticMemberPickerValue.IsSelected))
						return;

					var item = (StaticMemberPickerValue)s;

					if (!item.IsSelected)
						return;

					// Selecting an item pushes its value to Value, which in turn updates the
					// selection of every other item.
					Value = item.Value;
				};

				Items.Add(newItem);
			}
		}

		private bool EquivalentValueExists(object value)
		{
			foreach (StaticMemberPickerValue item in Items)
			{
				if (item.Value.Equals(value))
					return true;
			}

			return false;
		}
	}
}
