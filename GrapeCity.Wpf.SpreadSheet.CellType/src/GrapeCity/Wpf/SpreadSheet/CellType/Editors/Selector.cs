/*
 * Provides condition-driven style selection for calendar parts. For a week title or a day button,
 * each SelectorCondition in Conditions is tested against the element's info object, and the
 * setters of every match are copied, in order, into one new Style targeting the element type. The
 * element's GcDropDownCalendar.MeetsAnyCondition property records whether anything matched, and
 * null is returned when nothing did. The two selectors differ only in element type and in the info
 * object tested.
 */
using System;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// XAML スタイルに対し、条件付きで Setter の値を変更します。
	/// </summary>
	/// <typeparam name="T">コントロールの使用されているスタイルセレクターのジェネリック型</typeparam>
	public abstract class StyleSelector<T> where T : FrameworkElement {
		/// <summary>
		/// 型<typeparamref name="T"/>の<see cref="StyleSelector{T}"/>を指定してインスタンスを初期化します。
		/// </summary>
		protected StyleSelector() {
		}

		/// <summary>
		///	スタイルを選択します。
		/// </summary>
		/// <param name="item">返されるスタイルに適用されるオブジェクト。</param>
		/// <returns>オブジェクトに適用するスタイル。</returns>
		public abstract Style SelectStyle(T item);

		/// <summary>
		/// Returns T from a static field; it becomes the TargetType of each Style the selectors
		/// build.
		/// </summary>
		internal Type ItemType {
			get { return _t; }
		}

		/// <summary>スタイルを選択する要素のデータ型を格納します。</summary>
		static readonly Type _t = typeof(T);


	}

	/// <summary>
	/// xaml スタイルに対して条件付きで Setter の値を変更する機能を提供します。
	/// </summary>
	[System.Windows.Markup.ContentPropertyAttribute("Conditions")]
	public class WeekTitleStyleSelector : StyleSelector<WeekTitle> {
		/// <summary>
		/// <see cref="WeekTitleStyleSelector"/> のインスタンスを初期化します。
		/// </summary>
		public WeekTitleStyleSelector() {
		}

		/// <summary>カレンダー スタイルを動的に選択するための条件のコレクションを表します。</summary>
		public ConditionCollection Conditions {
			// Created on first read, so XAML content can fill it directly.
			get {
				if (_conditions == null) {
					_conditions = new ConditionCollection();
				}
				return _conditions;
			}
		}
		private ConditionCollection _conditions;

		/// <summary>
		///	スタイルを選択します。
		/// </summary>
		/// <param name="item">返されるスタイルに適用されるオブジェクト。</param>
		/// <returns>オブジェクトに適用するスタイル。</returns>
		public override Style SelectStyle(WeekTitle item) {
			if(item != null){
				// A fresh Style is built on every call; MatchesStyle receives it along with the
				// info object.
				Style selectedStyle = new Style(this.ItemType);
        bool meetsAnyCondition = false;
        // Conditions are walked in order, so setters from later matches follow those of earlier
        // ones in the built style.
        for (int index = 0; index < this.Conditions.Count; index++) {
          SelectorCondition cond = this.Conditions[index];
          // Without WeekTitleInfo no condition is tested, so the result is null and
          // MeetsAnyCondition is set to false.
          if (item.WeekTitleInfo != null) {
            if (cond.MatchesStyle(item.WeekTitleInfo, selectedStyle)) {
              if (!meetsAnyCondition) {
                meetsAnyCondition = true;
              }
              if (cond.StyleSetters != null) {
                for (int j = 0; j < cond.StyleSetters.Count; j++) {
                  // Only Setter entries are copied, each into a new Setter, so the condition's own
                  // setter objects are not placed into the built style.
                  Setter setter = cond.StyleSetters[j] as Setter;
                  if (setter != null) {
                    selectedStyle.Setters.Add(new Setter(setter.Property, setter.Value));
                  }
                }
              }
            }
          }
				}
        // Set on both outcomes, so a true value left from an earlier selection is cleared when
        // nothing matches now.
        item.SetValue(GcDropDownCalendar.MeetsAnyConditionProperty, meetsAnyCondition);
        if (meetsAnyCondition) {
          return selectedStyle;
        }
				return null;
			}
			throw new ArgumentNullException("item");
		}

	}

	/// <summary>
	/// xaml スタイルに対して条件付きで Setter の値を変更する機能を提供します。
	/// </summary>
	[System.Windows.Markup.ContentPropertyAttribute("Conditions")]
	public class CalendarDayButtonStyleSelector : StyleSelector<CalendarDayButton> {
		/// <summary>
		/// <see cref="CalendarDayButtonStyleSelector"/> のインスタンスを初期化します。
		/// </summary>
		public CalendarDayButtonStyleSelector() {
		}

		/// <summary>カレンダー スタイルを動的に選択するための条件のコレクションを表します。</summary>
		public ConditionCollection Conditions {
			get {
				if (_conditions == null) {
					_conditions = new ConditionCollection();
				}
				return _conditions;
			}
		}
		private ConditionCollection _conditions;

		/// <summary>
		///	スタイルを選択します。
		/// </summary>
		/// <param name="item">返されるスタイルに適用されるオブジェクト。</param>
		/// <returns>オブジェクトに適用するスタイル。</returns>
		public override Style SelectStyle(CalendarDayButton item) {
			if (item != null) {
				Style selectedStyle = new Style(this.ItemType);
        bool meetsAnyCondition = false;
        for (int index = 0; index < this.Conditions.Count; index++) {
          SelectorCondition cond = this.Conditions[index];
          // Same path as the week title selector, with DayInfo as the object tested; a missing
          // DayInfo yields null.
          if (item.DayInfo != null) {
            if (cond.MatchesStyle(item.DayInfo, selectedStyle)) {
              if (!meetsAnyCondition) {
                meetsAnyCondition = true;
              }
              if (cond.StyleSetters != null) {
                for (int j = 0; j < cond.StyleSetters.Count; j++) {
                  Setter setter = cond.StyleSetters[j] as Setter;
                  if (setter != null) {
                    selectedStyle.Setters.Add(new Setter(setter.Property, setter.Value));
                  }
                }
              }
            }
          }
				}
        item.SetValue(GcDropDownCalendar.MeetsAnyConditionProperty, meetsAnyCondition);
        if (meetsAnyCondition) {
          return selectedStyle;
        }
				return null;
			}
			throw new ArgumentNullException("item");
		}
	}
}
