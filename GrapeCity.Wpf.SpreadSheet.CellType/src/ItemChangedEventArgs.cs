using System;

/// <summary>
/// Provides the data of the notification raised before a collection is changed.
/// </summary>
internal class ItemChangedEventArgs : EventArgs
{
	#region Constructor

	/// <summary>
	/// Initialize a new instance of the <see cref="ItemChangedEventArgs"/> class.
	/// </summary>
	/// <param name="c">A member that represents the work to be carried out to the Collection in CollectionAction.</param>
	/// <param name="o">The contents of the appending, deleting, or replacing in the collection.</param>
	public ItemChangedEventArgs(CollectionAction c, object o)
	{
		this.Action = c;
		// Item may be one element, an array of cleared items, a whole added sequence, or an old
		// and new pair, depending on the action.
		this.Item = o;
	}

	#endregion

	#region Properties

	#region Action

	private CollectionAction _action;
	/// <summary>
	/// Gets the work that is executed in the collection that raised the notification.
	/// </summary>
	public CollectionAction Action
	{
		get
		{
			return this._action;
		}
		private set
		{
			this._action = value;
		}
	}

	#endregion

	#region Item

	private object _item;
	/// <summary>
	/// Gets the information on Item that is executed in the collection that raised the notification.
	/// </summary>
	public object Item
	{
		get
		{
			return this._item;
		}
		private set
		{
			this._item = value;
		}
	}

	#endregion

	#endregion
}
