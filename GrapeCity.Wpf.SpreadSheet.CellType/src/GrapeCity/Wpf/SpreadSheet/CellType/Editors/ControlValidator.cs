using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// すべてのエディター検証クラスのベースとして使用される基本クラスです。
	/// </summary>
	public abstract class ControlValidator {
		/// <summary>
		/// <see cref="ControlValidator"/> のインスタンスを初期化します。
		/// </summary>
		public ControlValidator() { }

		/// <summary>
		/// エラーコンテンツを指定して、<see cref="ControlValidator"/> のインスタンスを初期化します。
		/// </summary>
		/// <param name="errorContent">検証エラーが発生したときにエディターに表示されるエラー コンテンツ。</param>
		public ControlValidator(object errorContent) {
			this.ErrorContent = errorContent;
		}

		#region Properies
		/// <summary>
		/// 検証エラーが発生したときに、エディタに表示されるエラーコンテンツを取得または設定します。
		/// </summary>
		[TypeConverter(typeof(StringConverter))]
		public object ErrorContent {
			get { return _errorContent; }
			set { _errorContent = value; }
		}
		private object _errorContent;
		#endregion

		#region Override for inheriting

		/// <summary>
		/// デフォルト エラー コンテンツ
		/// </summary>
		/// <returns>デフォルトのエラー コンテンツ</returns>
		internal virtual object GetDefaultErrorContent() {
			return null;
		}

		/// <summary>
		/// エラー コンテンツが設定されているかどうかを取得します。
		/// </summary>
		/// <returns>エラー コンテンツが設定されている場合は true。それ以外の場合は False。</returns>
		internal virtual bool HasErrorContent() {
			// Compares by reference, so content equal in value to the default but a different
			// instance still counts as set.
			return (ErrorContent != GetDefaultErrorContent());
		}

		/// <summary>
		/// エラー コンテンツをデフォルトで設定します。
		/// </summary>
		internal virtual void ResetErrorContent() {
			// For the base class the default is null, so resetting clears the content.
			ErrorContent = GetDefaultErrorContent();
		}

		#endregion 

		/// <summary>
		/// エディター検証の処理を行います。
		/// </summary>
		/// <param name="c">エディターのインスタンス。</param>
		internal virtual void ProcessValue(FieldsEditorControl c) {
		}

		/// <summary>
		/// エディター検証を行います。
		/// </summary>
		/// <param name="c">エディターのインスタンス。</param>
		/// <returns>
		/// 検証に成功すれば true、失敗すれば false。
		/// </returns>
		internal virtual bool IsValid(FieldsEditorControl c) {
			return true;
		}
	}

	/// <summary>
	/// エディターの値の範囲の検証を行うための <see cref="ControlValidator"/> クラスです。
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public sealed class RangeValidator : ControlValidator {

		/// <summary>
		/// <see cref="RangeValidator"/> のインスタンスを初期化します。
		/// </summary>
		public RangeValidator() {
			// The parameterless constructor starts with the localized default message, which
			// HasErrorContent then treats as not set.
			ErrorContent = this.GetDefaultErrorContent();
		}

		/// <summary>
		/// エラーコンテンツを指定して、<see cref="RangeValidator"/> のインスタンスを初期化します。
		/// </summary>
		/// <param name="errorContent">エラー コンテンツ。</param>
		public RangeValidator(object errorContent) : base(errorContent) { }


		#region Properties
		/// <summary>
		/// 値が範囲外になった時に、値をどのように処理するか <see cref="ValueProcessAction"/> を取得または設定します。
		/// </summary>
		public ValueProcessAction ValueProcessAction {
			get { return _valueProcessAction; }
			set {
				// Undefined enum values are rejected before storing or raising the change event.
				if (!Enum.IsDefined(typeof(ValueProcessAction), value))
					throw new InvalidEnumArgumentException("value", (int)value, typeof(ValueProcessAction));

				_valueProcessAction = value;
				if (ValueProcessActionChanged != null) {
					ValueProcessActionChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Out-of-range values are clamped unless another action is chosen.
		/// </summary>
		private ValueProcessAction _valueProcessAction = ValueProcessAction.AdjustToMinMax;

		///<summary>
		/// <see cref="AdjustValueOnFocus"/> プロパティの変更時に発生するイベント。
		///</summary>
		internal event EventHandler AdjustValueOnFocusChanged;

		/// <summary>
		/// フォーカスが抜けた時に値を検査するか
		/// </summary>
		public bool AdjustValueOnFocus {
			get { return m_AdjustValueOnFocus; }
			set {
				// The event fires only on an actual change.
				if (value != m_AdjustValueOnFocus) {
					m_AdjustValueOnFocus = value;
					if (AdjustValueOnFocusChanged != null) {
						AdjustValueOnFocusChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		private bool m_AdjustValueOnFocus;

		///<summary>
		/// <see cref="ValueProcessAction"/> プロパティの変更時に発生するイベント。
		///</summary>
		internal event EventHandler ValueProcessActionChanged;
		#endregion


		#region CellEditorValidator : ControlValidator Members

		/// <summary>
		/// デフォルト エラー コンテンツの取得
		/// </summary>
		/// <returns>デフォルトのエラー コンテンツ</returns>
		internal override object GetDefaultErrorContent() {
			return SR.GetString("RangeValidator.ErrorContent.DefaultValue");
		}

		/// <summary>
		/// エディターの値の範囲の検証を行います。
		/// </summary>
		/// <param name="c">エディターのインスタンス。</param>
		/// <returns>
		/// 範囲の検証に成功すれば true、失敗すれば false。
		/// </returns>
		internal override bool IsValid(FieldsEditorControl c) {
			var dt = c as GcDateTime;
			if (dt != null) {
				DateTime? value = dt.Value;
				// An empty value passes; range checking applies only when a value is present.
				if (!value.HasValue) return true;
				if (dt.MinDate > value ||
						value > dt.MaxDate)
					return false;
			} else {
				// Controls that are neither date nor number editors always pass.
				var nb = c as GcNumber;
				if (nb != null) {
					decimal? value = nb.Value;
					if (!value.HasValue) return true;
					// Bounds are inclusive: with 0 to 100, both 0 and 100 are valid and 101 is
					// not.
					if (nb.MinValue > value ||
							value > nb.MaxValue)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// エディターの値を調整、復元または、クリアします。
		/// 範囲の検証に使用されます。
		/// </summary>
		/// <param name="c">エディターのインスタンス。</param>
		internal override void ProcessValue(FieldsEditorControl c) {
			ValidationState et = ValidationState.GetState(c);
			// Without recorded validation state there is nothing to restore, so no action is taken
			// for any mode.
			if (et == null) return;

			switch (this.ValueProcessAction){
				case ValueProcessAction.Clear:
					var dtc = c as GcDateTime;
					if (dtc != null) {
						this.SetDateValue(dtc, default(DateTime?));
						return;
					}
					var nbc = c as GcNumber;
					if (nbc != null) {
						this.SetNumericValue(nbc, default(decimal?));
					}
					return;
				case ValueProcessAction.Restore:
					var dtr = c as GcDateTime;
					if (dtr != null){
						// Restores the value saved in the validation state; the cast assumes it
						// holds the matching type for this editor.
						this.SetDateValue(dtr, (DateTime?)et.OriginalValue);
						return;
					}
					var nbr = c as GcNumber;
					if (nbr != null){
						this.SetNumericValue(nbr, (decimal?)et.OriginalValue);
					}
					return;
				case ValueProcessAction.AdjustToMinMax:
					var dt = c as GcDateTime;
					if (dt != null) {
						var value = dt.Value;
						if (value.HasValue) {
							if (value < dt.MinDate) {
								this.SetDateValue(dt, dt.MinDate);
								return;
							} else if (value > dt.MaxDate) {
								this.SetDateValue(dt, dt.MaxDate);
								return;

							}
						}
					}
					// Reached for date editors within range too; the number check simply finds no
					// GcNumber and falls through.
					var nb = c as GcNumber;
					if (nb != null) {
						var value = nb.Value;
						if (value.HasValue) {
							// Clamping uses the editor's effective limits rather than MinValue and
							// MaxValue directly, so the stored value may differ from those
							// properties.
							var em = nb.Editor as NumberFieldsEditor;
							if (value < nb.MinValue) {
								this.SetNumericValue(nb, em.EffectiveMinValue);
								return;
							} else if (value > nb.MaxValue) {
								this.SetNumericValue(nb, em.EffectiveMaxValue);
								return;
							}
						}
					}
					return;
				default:
					return;
			}
		}

		/// <summary>
		/// GcNumber の値を設定する。
		/// </summary>
		/// <param name="gcNumber">gcNumber のインスタンス。</param>
		/// <param name="value">設定する値。</param>
		private void SetNumericValue(GcNumber gcNumber, decimal? value) {
			if (gcNumber == null) return;

			gcNumber.Value = value;
		}

		/// <summary>
		/// GcDateTime の値を設定する。
		/// </summary>
		/// <param name="gcDateTime">GcDateTime のインスタンス。</param>
		/// <param name="value">設定する値。</param>
		private void SetDateValue(GcDateTime gcDateTime, DateTime? value) {
			if (gcDateTime == null) return;
			gcDateTime.Value = value;
		}

		#endregion
	}

	/// <summary>
	/// セルのエディターの入力テキストの検証を行うための <see cref="ControlValidator"/> クラスです。
	/// </summary>
	public sealed class InputTextValidator : ControlValidator {

		/// <summary>
		/// <see cref="InputTextValidator"/> のインスタンスを初期化します。
		/// </summary>
		public InputTextValidator() { ErrorContent = GetDefaultErrorContent(); }

		/// <summary>
		/// エラーコンテンツを指定して、<see cref="InputTextValidator"/> のインスタンスを初期化します。
		/// </summary>
		/// <param name="errorContent">エラー コンテンツ。</param>
		public InputTextValidator(object errorContent) : base(errorContent) { }

		#region CellEditorValidator : ControlValidator Members

		/// <summary>
		/// デフォルト エラー コンテンツの取得
		/// </summary>
		/// <returns>デフォルトのエラー コンテンツ</returns>
		internal override object GetDefaultErrorContent() {
			return SR.GetString("InputTextValidator.ErrorContent.DefaultValue");
		}

		/// <summary>
		/// セルのエディターの入力テキストの検証を行います。
		/// </summary>
		/// <param name="c">エディターのインスタンス。</param>
		/// <returns>
		///  入力テキストの検証に成功すれば true、失敗すれば false。
		/// </returns>
		internal override bool IsValid(FieldsEditorControl c) {
			var gt = c as GcDateTime;
			if (gt != null) {
				// An empty date editor is valid; non-empty text is invalid when it could not be
				// parsed into a value.
				if (gt.IsEmpty) return true;

				return gt.Value != null;
			}
			return true;
		}

		#endregion
	}

}
