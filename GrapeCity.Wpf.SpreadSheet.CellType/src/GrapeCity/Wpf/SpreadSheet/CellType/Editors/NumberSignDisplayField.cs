/*
 * Shows one of two fixed strings depending on the sign the host editor reports: PositivePattern
 * for SignState.Positive, NegativePattern for SignState.Negative, and empty text for
 * SignState.None. Both pattern properties share one validator, and each calls OnEditorAttached on
 * change; that method reads SignState and rewrites TextContent, so the shown text follows the
 * latest pattern. The field is not interactive, and both patterns round-trip through XML as
 * attributes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// 数字符号显示字段
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class NumberSignDisplayField : NumberDisplayField
	{
		#region 构造函数
		static NumberSignDisplayField()
		{
			// Calling a static member of NumberDisplayField forces its type initializer to run
			// before these properties are registered.
			NumberDisplayField.DoNothing();
			PositivePatternProperty = DependencyProperty.Register("PositivePattern", typeof(string), typeof(NumberSignDisplayField), new FrameworkPropertyMetadata(string.Empty, (FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender), OnPositivePatternChanged, CoercePositivePattern), ValidatePattern);
			// The default negative pattern is the current thread culture's NegativeSign at the
			// moment this type is initialized; later culture changes do not update it.
			NegativePatternProperty = DependencyProperty.Register("NegativePattern", typeof(string), typeof(NumberSignDisplayField), new FrameworkPropertyMetadata(Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign, (FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender), OnNegativePatternChanged, CoerceNegativePattern), ValidatePattern);
		}

		public NumberSignDisplayField()
		{
		}
		/// <summary>
		/// Both values pass through ValidatePattern, so null or a string with a newline character
		/// throws here.
		/// </summary>
		public NumberSignDisplayField(string positivePattern, string negativePattern)
		{
			this.PositivePattern = positivePattern;
			this.NegativePattern = negativePattern;
		}
		#endregion

		#region 依赖属性

		/// <summary>
		/// 标识 PositivePattern 依赖性属性
		/// </summary>
		public static readonly DependencyProperty PositivePatternProperty;

		/// <summary>
		/// 标识 NegativePattern 依赖性属性
		/// </summary>
		public static readonly DependencyProperty NegativePatternProperty;

		/// <summary>
		/// 获取当前的符号转态
		/// </summary>
		public SignState SignState
		{
			// Returns the host editor's p_rq only when a host exists and its Value is non-null;
			// otherwise it returns None, which OnEditorAttached shows as empty text.
			get
			{
				if(this.HostEditor != null && this.HostEditor.Value != null)
				{
					return this.HostEditor.p_rq;
				}
				return SignState.None;
			}
		}

		/// <summary>
		/// 指定为负时的样式
		/// </summary>
		public string NegativePattern
		{
			get
			{
				return (string)GetValue(NegativePatternProperty);
			}
			set
			{
				SetValue(NegativePatternProperty, value);
			}
		}

		/// <summary>
		/// 指定为正时的样式
		/// </summary>
		public string PositivePattern
		{
			get
			{
				return (string)GetValue(PositivePatternProperty);
			}
			set
			{
				SetValue(PositivePatternProperty, value);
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
		#endregion

		private static object CoercePositivePattern(DependencyObject dependencyObject, object value)
		{
			if(value == null)
			{
				return string.Empty;
			}
			return value;
		}

		private static void OnPositivePatternChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			NumberSignDisplayField field = dependencyObject as NumberSignDisplayField;
			if(field != null)
			{
				field.OnEditorAttached();
			}
		}
		private static object CoerceNegativePattern(DependencyObject dependencyObject, object value)
		{
			if(value == null)
			{
				return string.Empty;
			}
			return value;
		}

		private static void OnNegativePatternChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			NumberSignDisplayField field = dependencyObject as NumberSignDisplayField;
			if(field != null)
			{
				field.OnEditorAttached();
			}
		}

		private static bool ValidatePattern(object value)
		{
			// A pattern is rejected when it is null or holds any NewLineFilter.NewLineChars
			// character, so the sign text stays on one line; a rejected value makes SetValue throw
			// ArgumentException.
			if(value == null || ((string)value).IndexOfAny(NewLineFilter.NewLineChars.ToArray()) != -1)
			{
				return false;
			}
			return true;
		}

		internal override void OnEditorAttached()
		{
			// A SignState value outside the three listed cases leaves TextContent unchanged.
			switch(this.SignState)
			{
				case SignState.Positive:
					TextContent = this.PositivePattern;
					break;
				case SignState.Negative:
					TextContent = this.NegativePattern;
					break;
				case SignState.None:
					TextContent = string.Empty;
					break;
			}
		}

		internal override void WriteXmlContent(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("NumberSignDisplayField");
			// Both patterns are written on every call, even when they hold their defaults;
			// ReadXmlContent accepts them in either order and ignores other attributes.
			xmlWriter.WriteAttributeString("NegativePattern", this.NegativePattern);
			xmlWriter.WriteAttributeString("PositivePattern", this.PositivePattern);
			xmlWriter.WriteEndElement();
		}

		internal override void ReadXmlContent(XmlReader xmlReader)
		{
			if(xmlReader.MoveToFirstAttribute())
			{
				do
				{
					switch(xmlReader.Name)
					{
						case "NegativePattern":
							this.NegativePattern = xmlReader.Value;
							break;
						case "PositivePattern":
							this.PositivePattern = xmlReader.Value;
							break;
					}
				} while(xmlReader.MoveToNextAttribute());
			}
		}
	}
}
