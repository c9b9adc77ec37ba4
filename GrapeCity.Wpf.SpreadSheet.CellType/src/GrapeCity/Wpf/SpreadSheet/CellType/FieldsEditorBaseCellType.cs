/*
 * Base cell type for spin-and-watermark field editors. It keeps each setting in a keyed value
 * store through GetValue and SetValue, and pushes those settings onto editor elements using two
 * static maps from setting names to FieldsEditorControl dependency properties. Display styling
 * applies both maps, while edit styling applies only the editor map. HandleEditorKey rebinds the
 * Up and Down keys for the current navigation mode before deferring to the base type. The XML
 * methods write and read only the spin and text watermark settings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Wpf.SpreadSheet.CellType;

public abstract class FieldsEditorBaseCellType : EditBaseCellType
{
	/// <summary>
	/// Maps all four watermark settings to their control properties; used by ApplyDisplayStyle and
	/// ClearWatermarkBindings.
	/// </summary>
	private static Dictionary<string, DependencyProperty> s_watermarkProperties;

	/// <summary>
	/// Maps the spin settings plus WatermarkNull and its foreground. Only these watermark settings
	/// reach an element during edit styling.
	/// </summary>
	private static Dictionary<string, DependencyProperty> s_editorProperties;

	[Category("格式")]
	[DefaultValue(true)]
	public bool AllowSpin
	{
		get
		{
			return (bool)GetValue("AllowSpin", true);
		}
		set
		{
			SetValue("AllowSpin", value);
		}
	}

	[DefaultValue(true)]
	[Category("格式")]
	public bool SpinAllowWrap
	{
		get
		{
			return (bool)GetValue("SpinAllowWrap", true);
		}
		set
		{
			SetValue("SpinAllowWrap", value);
		}
	}

	[Category("格式")]
	[DefaultValue(1)]
	public int SpinIncrement
	{
		get
		{
			return (int)GetValue("SpinIncrement", 1);
		}
		set
		{
			// Checked against the 16-bit range -32768 to 32767 before it is stored.
			PropertyValidator.ValidateRange(value, -32768, 32767, "SpinIncrement");
			SetValue("SpinIncrement", value);
		}
	}

	[Category("格式")]
	[DefaultValue("")]
	public string WatermarkNull
	{
		get
		{
			return (string)GetValue("WatermarkNull", string.Empty);
		}
		set
		{
			DateTimeEditElement dateTimeEditElement = new DateTimeEditElement();
			dateTimeEditElement.WatermarkNull = value;
			SetValue("WatermarkNull", value);
		}
	}

	[DefaultValue(null)]
	[Category("格式")]
	public Brush WatermarkNullForeground
	{
		get
		{
			return (Brush)GetValue("WatermarkNullForeground", null);
		}
		set
		{
			SetValue("WatermarkNullForeground", value);
		}
	}

	[Category("格式")]
	[DefaultValue("")]
	public string WatermarkDisplayNull
	{
		get
		{
			return (string)GetValue("WatermarkDisplayNull", string.Empty);
		}
		set
		{
			DateTimeEditElement dateTimeEditElement = new DateTimeEditElement();
			dateTimeEditElement.WatermarkDisplayNull = value;
			SetValue("WatermarkDisplayNull", value);
		}
	}

	[Category("格式")]
	[DefaultValue(null)]
	public Brush WatermarkDisplayNullForeground
	{
		get
		{
			return (Brush)GetValue("WatermarkDisplayNullForeground", null);
		}
		set
		{
			SetValue("WatermarkDisplayNullForeground", value);
		}
	}

	/// <summary>
	/// The keys must match the names passed to GetValue and SetValue, or ApplyDependencyProperties
	/// cannot find a stored value for them.
	/// </summary>
	static FieldsEditorBaseCellType()
	{
		s_watermarkProperties = new Dictionary<string, DependencyProperty>();
		s_editorProperties = new Dictionary<string, DependencyProperty>();
		s_watermarkProperties.Add("WatermarkDisplayNull", FieldsEditorControl.WatermarkDisplayNullProperty);
		s_watermarkProperties.Add("WatermarkNull", FieldsEditorControl.WatermarkNullProperty);
		s_watermarkProperties.Add("WatermarkDisplayNullForeground", FieldsEditorControl.WatermarkDisplayNullForegroundProperty);
		s_watermarkProperties.Add("WatermarkNullForeground", FieldsEditorControl.WatermarkNullForegroundProperty);
		s_editorProperties.Add("AllowSpin", FieldsEditorControl.AllowSpinProperty);
		s_editorProperties.Add("SpinAllowWrap", FieldsEditorControl.SpinAllowWrapProperty);
		s_editorProperties.Add("SpinIncrement", FieldsEditorControl.SpinIncrementProperty);
		s_editorProperties.Add("WatermarkNull", FieldsEditorControl.WatermarkNullProperty);
		s_editorProperties.Add("WatermarkNullForeground", FieldsEditorControl.WatermarkNullForegroundProperty);
	}

	public FieldsEditorBaseCellType()
	{
	}

	/// <summary>
	/// Copy constructor; all stored settings are handled by the base type.
	/// </summary>
	private protected FieldsEditorBaseCellType(FieldsEditorBaseCellType source)
		: base(source)
	{
	}

	/// <summary>
	/// Pushes the four watermark settings from the watermark map onto the target.
	/// </summary>
	internal void ClearWatermarkBindings(DependencyObject target)
	{
		ApplyDependencyProperties(s_watermarkProperties, target);
	}

	/// <summary>
	/// Only FieldsEditorControl editors get spin key bindings; any other editor goes straight to
	/// the base handling.
	/// </summary>
	internal override void HandleEditorKey(FrameworkElement editor, EditTriggerContext context)
	{
		FieldsEditorControl fieldsEditorControl = editor as FieldsEditorControl;
		if (fieldsEditorControl != null)
		{
			BindSpinKeys(fieldsEditorControl, context.ProcessNavigationKeys);
		}
		base.HandleEditorKey(editor, context);
	}

	/// <summary>
	/// When navigation keys belong to the editor, Up and Down spin the focused field. Otherwise
	/// both keys map to NotACommand, so they do not spin inside the editor.
	/// </summary>
	internal static void BindSpinKeys(FieldsEditorControl editor, ProcessNavigationKeys processNavigationKeys)
	{
		InputBindingCollection inputBindings = editor.InputBindings;
		if (processNavigationKeys == ProcessNavigationKeys.Editor)
		{
			InputBindingExtensions.AddOrUpdateBinding(inputBindings, new KeyGesture(Key.Up), FieldsEditingCommands.SpinUp);
			InputBindingExtensions.AddOrUpdateBinding(inputBindings, new KeyGesture(Key.Down), FieldsEditingCommands.SpinDown);
		}
		else
		{
			InputBindingExtensions.AddOrUpdateBinding(inputBindings, new KeyGesture(Key.Up), ApplicationCommands.NotACommand);
			InputBindingExtensions.AddOrUpdateBinding(inputBindings, new KeyGesture(Key.Down), ApplicationCommands.NotACommand);
		}
	}

	/// <summary>
	/// The watermark map is applied first, then the editor map. As a result, WatermarkNull and its
	/// foreground are applied twice, and the base styling runs last.
	/// </summary>
	internal override void ApplyDisplayStyle(FrameworkElement element)
	{
		ApplyDependencyProperties(s_watermarkProperties, element);
		ApplyDependencyProperties(s_editorProperties, element);
		base.ApplyDisplayStyle(element);
	}

	/// <summary>
	/// The display-only watermark settings are not applied while editing.
	/// </summary>
	internal override void ApplyEditStyle(FrameworkElement element)
	{
		ApplyDependencyProperties(s_editorProperties, element);
		base.ApplyEditStyle(element);
	}

	/// <summary>
	/// Brush does not overload ==, so this compares references. It returns null when the alternate
	/// foreground is the same object as Foreground; otherwise it returns the alternate brush.
	/// </summary>
	internal Brush GetCustomForeground(FieldsEditorControl editor)
	{
		if (editor.AlternateForeground == editor.Foreground)
		{
			return null;
		}
		return editor.AlternateForeground;
	}

	/// <summary>
	/// Writes only settings that have a stored value. Booleans are written as "1" or "0", and the
	/// increment uses invariant culture, so 5 becomes "5".
	/// </summary>
	private protected override void WriteXmlAttributes(XmlWriter writer)
	{
		base.WriteXmlAttributes(writer);
		if (HasValue("AllowSpin"))
		{
			writer.WriteAttributeString("allowSpin", AllowSpin ? "1" : "0");
		}
		if (HasValue("SpinAllowWrap"))
		{
			writer.WriteAttributeString("spinAllowWrap", SpinAllowWrap ? "1" : "0");
		}
		if (HasValue("SpinIncrement"))
		{
			writer.WriteAttributeString("spinIncrement", SpinIncrement.ToString(CultureInfo.InvariantCulture));
		}
		if (HasValue("WatermarkDisplayNull"))
		{
			writer.WriteAttributeString("watermarkDisplayNull", WatermarkDisplayNull);
		}
		if (HasValue("WatermarkNull"))
		{
			writer.WriteAttributeString("watermarkNull", WatermarkNull);
		}
	}

	private protected override void ReadXmlAttribute(XmlReader reader)
	{
		switch (reader.Name)
		{
		case "allowSpin":
			AllowSpin = OpenXmlHelper.ReadAttributeAsBoolean(reader);
			break;
		case "spinAllowWrap":
			SpinAllowWrap = OpenXmlHelper.ReadAttributeAsBoolean(reader);
			break;
		case "spinIncrement":
			// Parsed with the current culture, and the value then passes through the setter's
			// range check.
			SpinIncrement = int.Parse(reader.Value);
			break;
		case "watermarkDisplayNull":
			WatermarkDisplayNull = reader.Value;
			break;
		case "watermarkNull":
			WatermarkNull = reader.Value;
			break;
		// Any other attribute name is read by the base type.
		default:
			base.ReadXmlAttribute(reader);
			break;
		}
	}
}
