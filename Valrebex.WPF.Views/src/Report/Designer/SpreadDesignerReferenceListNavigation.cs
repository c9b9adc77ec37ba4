/*
 * Keeps a browser-style back/forward history of string keys. RecordNavigation pushes the previous
 * current key onto the back list and clears the forward list. TryGoBack and TryGoForward move the
 * current key between the two lists. While a scope from BeginProgrammaticNavigation is open,
 * RecordNavigation does nothing, so navigations made under it add no entries. Each change of state
 * raises NavigationStateChanged.
 */
using System;
using System.Collections.Generic;

namespace Valrebex.WPF.Views.Report.Designer
{
	internal sealed class SpreadDesignerReferenceListNavigation
	{
		private readonly List<string> _back = new List<string>();
		private readonly List<string> _forward = new List<string>();
		private string _current;
		private int _programmaticDepth;

		public event Action NavigationStateChanged;

		public bool CanGoBack => _back.Count > 0;

		public bool CanGoForward => _forward.Count > 0;

		public bool IsProgrammatic => _programmaticDepth > 0;

		public void RecordNavigation(string key)
		{
			if (_programmaticDepth > 0 || string.IsNullOrWhiteSpace(key))
			{
				return;
			}

			string normalized = key.Trim();
			// The key is trimmed and compared case-insensitively, so recording "SUM " while at
			// "Sum" adds no entry.
			if (_current != null && string.Equals(_current, normalized, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			if (_current != null)
			{
				_back.Add(_current);
			}

			_current = normalized;
			// A new navigation discards the forward history, as in a browser.
			_forward.Clear();
			RaiseNavigationStateChanged();
		}

		public bool TryGoBack(out string key)
		{
			if (_back.Count == 0)
			{
				key = string.Empty;
				return false;
			}

			if (_current != null)
			{
				_forward.Add(_current);
			}

			// Both lists act as stacks whose top is the last element.
			_current = _back[_back.Count - 1];
			_back.RemoveAt(_back.Count - 1);
			key = _current;
			RaiseNavigationStateChanged();
			return true;
		}

		public bool TryGoForward(out string key)
		{
			if (_forward.Count == 0)
			{
				key = string.Empty;
				return false;
			}

			if (_current != null)
			{
				_back.Add(_current);
			}

			_current = _forward[_forward.Count - 1];
			_forward.RemoveAt(_forward.Count - 1);
			key = _current;
			RaiseNavigationStateChanged();
			return true;
		}

		public IDisposable BeginProgrammaticNavigation()
		{
			return new ProgrammaticScope(this);
		}

		private void EnterProgrammatic()
		{
			_programmaticDepth++;
		}

		private void ExitProgrammatic()
		{
			// Clamped at zero so that extra exits never leave the depth negative.
			_programmaticDepth = Math.Max(0, _programmaticDepth - 1);
		}

		private void RaiseNavigationStateChanged()
		{
			NavigationStateChanged?.Invoke();
		}

		private sealed class ProgrammaticScope : IDisposable
		{
			private readonly SpreadDesignerReferenceListNavigation _owner;
			private bool _disposed;

			public ProgrammaticScope(SpreadDesignerReferenceListNavigation owner)
			{
				_owner = owner;
				_owner.EnterProgrammatic();
			}

			public void Dispose()
			{
				// This makes a repeated Dispose decrement the depth only once.
				if (_disposed)
				{
					return;
				}

				_disposed = true;
				_owner.ExitProgrammatic();
			}
		}
	}
}
