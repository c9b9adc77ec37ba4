/*
 * Two sign fields built on NumberSignField: the prefix field works through the host container's
 * SignPrefixSegment and the suffix field through its SignSuffixSegment. When attached, each hands
 * an update callback to SegmentsExecutor.m_ajx. That callback copies a pattern into the segment
 * only when HasLocalValue reports it, and writes empty text otherwise. The prefix callback sets
 * only p_agg, while the suffix callback sets both p_agg and p_agf. The prefix field defaults
 * NegativePattern to "-" and falls back to the culture's NegativeSign when tags are absent. Both
 * fields write a pattern attribute to XML only when IsSetValue reports it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Xml;
using GrapeCity.Windows.Text;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// 正数与负数的前缀字段（例如+、-) 
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class NumberSignPrefixField : NumberSignField
	{
		#region 构造函数

		static NumberSignPrefixField()
		{
			// Calling EnsureTypeInitialized runs NumberSignField's type initializer first, so
			// NegativePatternProperty is registered before its metadata is overridden here.
			NumberSignField.EnsureTypeInitialized();
			Type type = typeof(NumberSignPrefixField);
			// The override keeps NumberSignField's change and coerce callbacks but gives this type
			// a default of "-" with BindsTwoWayByDefault and Journal.
			NumberSignField.NegativePatternProperty.OverrideMetadata(type, new FrameworkPropertyMetadata("-", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback(NumberSignField.NegativePatternChanged),new CoerceValueCallback(NumberSignField.CoerceNegativePattern)));
			DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
		}

		public NumberSignPrefixField()
		{}
		#endregion

		#region Internal Methods

		internal override void OnAttached()
		{
			base.OnAttached();
			// When the segment's p_agf differs from NegativePattern, the property is re-coerced,
			// with IsSegmentLocked raised only for the duration of CoerceValue.
			if(this.NegativePattern != this.SignSegment.p_agf)
			{
				IsSegmentLocked = true;
				CoerceValue(NumberSignField.NegativePatternProperty);
				IsSegmentLocked = false;
			}
			// Without a SegmentsExecutor the positive pattern is not pushed to the segment on
			// attach.
			if(this.SegmentsExecutor != null)
			{
				SegmentsExecutor.m_ajx(new global::OperationCallback(UpdatePositivePattern), false, true, false);
			}
		}

		/// <summary>
		/// With no tags, the segment's p_agf falls back to the current thread culture's
		/// NegativeSign, read at the time of this call.
		/// </summary>
		internal override void OnTagsAbsent()
		{
			base.OnTagsAbsent();
			if(SignSegment != null)
			{
				SignSegment.p_agf = Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign;
			}
		}

		/// <summary>
		/// Reapplies NegativePattern after the base refresh. A stored value that differs is set
		/// through SetValue, which raises the change callback. An equal value would raise nothing,
		/// so NegativePatternChanged is called directly. With no stored value, it is called as a
		/// change from empty to "-".
		/// </summary>
		internal override void RefreshPatternProperties()
		{
			base.RefreshPatternProperties();
			object storedPattern;
			if(this.TryGetStoredValue(NumberSignField.NegativePatternProperty, out storedPattern))
			{
				if((string)storedPattern != this.NegativePattern)
				{
					this.SetValue(NumberSignField.NegativePatternProperty, storedPattern);
					return;
				}
				NumberSignField.NegativePatternChanged(this, new DependencyPropertyChangedEventArgs(NumberSignField.NegativePatternProperty, this.NegativePattern, storedPattern));
				return;
			}
			NumberSignField.NegativePatternChanged(this, new DependencyPropertyChangedEventArgs(NumberSignField.NegativePatternProperty, string.Empty, "-"));

		}

		/// <summary>
		/// Null until an Editor is attached; otherwise the host container's SignPrefixSegment.
		/// </summary>
		internal override ISegment Segment
		{
			get
			{
				if(Editor != null)
					return HostContainer.SignPrefixSegment;
				return null;
			}
		}
		#endregion

		/// <summary>
		/// Only a PositivePattern that HasLocalValue reports reaches the segment; otherwise p_agg
		/// is set to empty.
		/// </summary>
		private void UpdatePositivePattern(global::OperationTarget target, OperationContext operationContext)
		{
			if(!this.HasLocalValue(NumberSignField.PositivePatternProperty))
			{
				this.SignSegment.p_agg = string.Empty;
				return;
			}
			this.SignSegment.p_agg = this.PositivePattern;
		}

		#region Xml

		internal override void WriteXmlContent(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("NumberSignPrefixField");
			// Each pattern is written only when IsSetValue reports it set, so a field left at its
			// defaults produces an element with no attributes.
			if(this.IsSetValue(NumberSignField.PositivePatternProperty))
			{
				xmlWriter.WriteAttributeString("PositivePattern", this.PositivePattern);
			}
			if(this.IsSetValue(NumberSignField.NegativePatternProperty))
			{
				xmlWriter.WriteAttributeString("NegativePattern", this.NegativePattern);
			}
			xmlWriter.WriteEndElement();
		}

		internal override void ReadXmlContent(XmlReader xmlReader)
		{
			// Attributes are read in any order and unknown names are ignored; each set goes
			// through the dependency property's validation and coercion.
			if(xmlReader.MoveToFirstAttribute())
			{
				do
				{
					switch(xmlReader.Name)
					{
						case "PositivePattern":
							this.PositivePattern = xmlReader.Value;
							break;
						case "NegativePattern":
							this.NegativePattern = xmlReader.Value;
							break;
					}
				} while(xmlReader.MoveToNextAttribute());
			}
		}
		#endregion

		public bool TryGetStoredValue(global::System.Windows.DependencyProperty negativePatternProperty, out object obj) { obj = default!; return default!; }
		public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState ParsedSignState { get; set; }
	}

	/// <summary>
	/// 正数与负数的后缀字段（如postive/negative）
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class NumberSignSuffixField : NumberSignField
	{
		public NumberSignSuffixField()
		{}
		
		/// <summary>
		/// The suffix field resets NegativePattern to an empty string, while the prefix field's
		/// metadata default is "-".
		/// </summary>
		internal override void ResetNegativePattern()
		{
			this.NegativePattern = string.Empty;
		}

		internal override void OnAttached()
		{
			base.OnAttached();
			if(this.SegmentsExecutor != null)
			{
				SegmentsExecutor.m_ajx(new global::OperationCallback(UpdateSignPatterns), false, true, false);
			}
		}
		
		/// <summary>
		/// Calling EnsureTypeInitialized runs NumberSignField's type initializer before this type
		/// overrides its default style key.
		/// </summary>
		static NumberSignSuffixField()
		{
			NumberSignField.EnsureTypeInitialized();
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberSignSuffixField), new FrameworkPropertyMetadata(typeof(NumberSignSuffixField)));
		}

		#region Properties

		/// <summary>
		/// Null until an Editor is attached; otherwise the host container's SignSuffixSegment.
		/// </summary>
		internal override ISegment Segment
		{
			get
			{
				if(Editor != null)
					return HostContainer.SignSuffixSegment;
				return null;
			}
		}
		#endregion

		#region Xml

		internal override void WriteXmlContent(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("NumberSignSuffixField");
			if(this.IsSetValue(NumberSignField.PositivePatternProperty))
			{
				xmlWriter.WriteAttributeString("PositivePattern", this.PositivePattern);
			}
			if(this.IsSetValue(NumberSignField.NegativePatternProperty))
			{
				xmlWriter.WriteAttributeString("NegativePattern", this.NegativePattern);
			}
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
						case "PositivePattern":
							this.PositivePattern = xmlReader.Value;
							break;
						case "NegativePattern":
							this.NegativePattern = xmlReader.Value;
							break;
					}
				} while(xmlReader.MoveToNextAttribute());
			}
		}
		#endregion

		/// <summary>
		/// Each segment property gets its pattern only when HasLocalValue reports it, and an empty
		/// string otherwise, so a suffix shows nothing unless a pattern is set locally.
		/// </summary>
		private void UpdateSignPatterns(global::OperationTarget target, OperationContext operationContext)
		{
			if(!this.HasLocalValue(NumberSignField.PositivePatternProperty))
			{
				this.SignSegment.p_agg = string.Empty;
			}
			else
			{
				this.SignSegment.p_agg = this.PositivePattern;
			}
			if(!this.HasLocalValue(NumberSignField.NegativePatternProperty))
			{
				this.SignSegment.p_agf = string.Empty;
				return;
			}
			this.SignSegment.p_agf = this.NegativePattern;
		}
	}
}
