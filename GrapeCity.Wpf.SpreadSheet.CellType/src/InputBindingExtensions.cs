/*
 * Points every existing binding whose key gesture has the same key and modifiers at the given
 * command, and adds a new binding only when none matches.
 */
using System.Windows.Input;

internal static class InputBindingExtensions
{
	public static void AddOrUpdateBinding(this InputBindingCollection inputs, KeyGesture gesture, ICommand command)
	{
		var hasFound = false;
		for (var i = 0; i < inputs.Count; i++)
		{
			var item = inputs[i];
			if (item.Gesture is KeyGesture k)
			{
				// Matching ignores display strings, so Ctrl+S written two ways still counts as one
				// gesture; all matches are updated, not just the first.
				if (k.Key == gesture.Key && k.Modifiers == gesture.Modifiers)
				{
					inputs[i].Command = command;
					hasFound = true;
				}
			}
		}

		if (!hasFound)
		{
			inputs.Add(new InputBinding(command, gesture));
		}
	}
}
