using System;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// エディター Text が変更されている最中に発生するイベント データを提供します。
	/// </summary>
	public class TextChangingEventArgs : EventArgs {
		/// <summary>
		/// Handlers set Cancel to true to reject the pending text.
		/// </summary>
		private bool _cancel;

		/// <summary>
		/// Text が変更されている最中の動作をキャンセルするかどうかを示す値を取得 / 設定（true：キャンセルする。false：キャンセルしない）
		/// </summary>
		public bool Cancel {
			get { return _cancel; }
			set { _cancel = value; }
		}

		/// <summary>
		/// Text が変更されている最中の Text を取得
		/// </summary>
		public string Result {
			get { return _result; }
		}
    /// <summary>
    /// Defaults to empty, but the constructor overwrites it, so a null passed in is kept as null.
    /// </summary>
    readonly private string _result = string.Empty;

		/// <summary>
		/// 状態 と変更文字列 を設定して初期化=> <see cref="TextChangingEventArgs"/>
		/// </summary>
		/// <param name="cancel">変更のキャンセルするかどうか（true：キャンセルする。false：キャンセルしない）</param>
		/// <param name="result">変更の文字列</param>
		public TextChangingEventArgs(bool cancel, string result) {
			this._cancel = cancel;
      this._result = result;
		}
	}
}
