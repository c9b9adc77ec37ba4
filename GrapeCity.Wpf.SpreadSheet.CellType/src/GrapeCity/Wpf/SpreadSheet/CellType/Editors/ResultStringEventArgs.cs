/*
 * Carries a string read back from text input as routed event data; the constructor binds the args
 * to ImeStateObserver.ResultStringEvent, so callers need not set RoutedEvent.
 */
using System;

using System.Diagnostics.CodeAnalysis;

using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
  using EventArgs = System.Windows.RoutedEventArgs;

	/// <summary>
	/// 読み取り文字列イベント引数を提供します。
	/// </summary>
	public class ResultStringEventArgs : EventArgs {
		internal ResultStringEventArgs(string result){
			this.RoutedEvent = ImeStateObserver.ResultStringEvent;
      _result = result;
		}


		/// <summary>
		/// 読み取った文字列を取得します。
		/// </summary>
		/// <returns>読み取った文字列</returns>
		public string ReadString {
			get { return _result; }
		}
    private string _result;
	}
}
