/*
 * Formats the host editor's decimal value as text through a MoneyPatternDetector built from
 * Pattern, and shows it as this field's non-interactive TextContent. The detector is created
 * lazily by Detector, or replaced whenever Pattern changes. The two separator properties are not
 * stored in the detector; they are pushed into it on each refresh. All three property callbacks
 * end in OnEditorAttached, the one place TextContent is recomputed, so a new Pattern,
 * DecimalSeparator or GroupSeparator shows at once. Only Pattern goes to and from XML.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// 按货币样式显示数字的字段
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class NumberMoneyPatternDisplayField : NumberDisplayField
	{
		private MoneyPatternDetector _detector;

		#region 构造函数
		static NumberMoneyPatternDisplayField()
		{
			Type type = typeof(NumberMoneyPatternDisplayField);
			// DependencyProperty.Register runs ValidatePattern on this default as well, so the
			// default must pass it or type initialization fails; AffectsMeasure and AffectsRender
			// make a new pattern relayout and redraw the field.
			PatternProperty = DependencyProperty.Register("Pattern", typeof(string), type, new FrameworkPropertyMetadata("###[####:万]", (FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender), new PropertyChangedCallback(OnPatternChanged)), new ValidateValueCallback(ValidatePattern));
			// The separator defaults take the first character of CurrentNumberFormat's separators
			// once, when the type is initialized, so a later culture change does not alter them.
			DecimalSeparatorProperty = DependencyProperty.Register("DecimalSeparator", typeof(char), type, new FrameworkPropertyMetadata(NumberDisplayField.CurrentNumberFormat.NumberDecimalSeparator[0], (FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender), new PropertyChangedCallback(OnDecimalSeparatorChanged)), new ValidateValueCallback(ValidateDecimalSeparator));
			GroupSeparatorProperty = DependencyProperty.Register("GroupSeparator", typeof(char), type, new FrameworkPropertyMetadata(NumberDisplayField.CurrentNumberFormat.NumberGroupSeparator[0], (FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender), new PropertyChangedCallback(OnGroupSeparatorChanged)), new ValidateValueCallback(ValidateGroupSeparator));
		}

		public NumberMoneyPatternDisplayField()
		{
		}

		/// <summary>
		/// The pattern goes through SetValue, so an invalid pattern throws here, and a pattern
		/// different from the default rebuilds the detector through OnPatternChanged.
		/// </summary>
		public NumberMoneyPatternDisplayField(string pattern)
		{
			this.Pattern = pattern;
		}
		#endregion

		#region 依赖属性

		/// <summary>
		/// 标识 Pattern 依赖性属性
		/// </summary>
		public static readonly DependencyProperty PatternProperty;

		/// <summary>
		/// 标识 DecimalSeparator 依赖性属性
		/// </summary>
		public static readonly DependencyProperty DecimalSeparatorProperty;

		/// <summary>
		/// 标识 GroupSeparator 依赖性属性
		/// </summary>
		public static readonly DependencyProperty GroupSeparatorProperty;

		/// <summary>
		/// 显示样式
		/// </summary>
		public string Pattern
		{
			get
			{
				return (string)GetValue(PatternProperty);
			}
			set
			{
				SetValue(PatternProperty, value);
			}
		}

		/// <summary>
		/// 小数分隔符
		/// </summary>
		public char DecimalSeparator
		{
			get
			{
				return (char)GetValue(DecimalSeparatorProperty);
			}
			set
			{
				SetValue(DecimalSeparatorProperty, value);
			}
		}

		/// <summary>
		/// 分组分隔符
		/// </summary>
		public char GroupSeparator
		{
			get
			{
				return (char)GetValue(GroupSeparatorProperty);
			}
			set
			{
				SetValue(GroupSeparatorProperty, value);
			}
		}
		#endregion

		#region Internal Properties

		internal override bool IsInteractive
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Builds the detector from the current Pattern when OnPatternChanged has not yet supplied
		/// one, which is the case while Pattern still holds its default.
		/// </summary>
		private MoneyPatternDetector Detector
		{
			get
			{
				if(_detector == null)
				{
					_detector = new MoneyPatternDetector(this.Pattern);
				}
				return _detector;
			}
		}
		#endregion

		private static void OnPatternChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			string pattern = e.NewValue as string;
			// NUL characters are removed from the text handed to the detector; the stored Pattern
			// value itself keeps them.
			MoneyPatternDetector detector = new MoneyPatternDetector(pattern.Replace("\0", string.Empty));
			NumberMoneyPatternDisplayField field = dependencyObject as NumberMoneyPatternDisplayField;
			if(field != null)
			{
				field._detector = detector;
				// Reformats at once so the displayed text follows the new pattern.
				field.OnEditorAttached();
			}
		}

		private static bool ValidatePattern(object value)
		{
			// A pattern is accepted only if the detector built from it reports p_acf, and its
			// p_bdg is empty or holds none of NewLineFilter.NewLineChars; a rejected value makes
			// SetValue throw ArgumentException and keeps the old pattern.
			MoneyPatternDetector detector = new MoneyPatternDetector((string)value);
			return detector.p_acf && (string.IsNullOrEmpty(detector.p_bdg) || detector.p_bdg.IndexOfAny(NewLineFilter.NewLineChars.ToArray()) == -1);
		}

		private static void OnDecimalSeparatorChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			NumberMoneyPatternDisplayField field = dependencyObject as NumberMoneyPatternDisplayField;
			if(field != null)
			{
				field.OnEditorAttached();
			}
		}

		private static bool ValidateDecimalSeparator(object value)
		{
			// Rejects null, any value containing a NewLineFilter.NewLineChars character and the
			// zero character, besides the DigitFormatter.ContainsOnly check.
			if(value == null || !DigitFormatter.ContainsOnly("0123456789+-", value.ToString()) || value.ToString().IndexOfAny(NewLineFilter.NewLineChars.ToArray()) != -1 || (char)value == 0)
			{
				return false;
			}
			return true;
		}

		private static void OnGroupSeparatorChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			NumberMoneyPatternDisplayField field = dependencyObject as NumberMoneyPatternDisplayField;
			if(field != null)
			{
				field.OnEditorAttached();
			}
		}

		private static bool ValidateGroupSeparator(object value)
		{
			// Same checks as ValidateDecimalSeparator, except that the zero character is not
			// rejected here.
			if(value == null || !DigitFormatter.ContainsOnly("0123456789+-", value.ToString()) || value.ToString().IndexOfAny(NewLineFilter.NewLineChars.ToArray()) != -1)
			{
				return false;
			}
			return true;
		}

		internal override void OnEditorAttached()
		{
			// A missing host editor is treated like a null value, so the field shows empty text.
			decimal? value = this.HostEditor == null ? null : this.HostEditor.Value;
			if(value.HasValue)
			{
				// Separators are copied into the detector before each format, so the latest
				// DecimalSeparator and GroupSeparator apply without rebuilding it.
				this.Detector.DecimalPoint = this.DecimalSeparator.ToString();
				this.Detector.p_bdf = this.GroupSeparator.ToString();
				// Only the magnitude is formatted: for a value of -1234.5 the detector receives
				// 1234.5, so no sign appears in this field's text.
				TextContent = this.Detector.m_bbc(Math.Abs(value.Value));
				return;
			}
			TextContent = string.Empty;
		}

		internal override void WriteXmlContent(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("NumberMoneyPatternDisplayField");
			// DecimalSeparator and GroupSeparator are not written, so after a read they keep their
			// defaults.
			xmlWriter.WriteAttributeString("Pattern", this.Pattern);
			xmlWriter.WriteEndElement();
		}

		internal override void ReadXmlContent(XmlReader xmlReader)
		{
			// Walks every attribute and ignores any whose name is not Pattern; setting Pattern
			// here runs the same validation and callback as any other set.
			if(xmlReader.MoveToFirstAttribute())
			{
				do
				{
					if(xmlReader.Name == "Pattern")
					{
						this.Pattern = xmlReader.Value;
					}
				} while(xmlReader.MoveToNextAttribute());
			}
		}
	}
}
