/*
 * Shows the AM or PM designator of a date editor's time as the field's text. The pattern and both
 * designator strings are dependency properties, and each one's change callback re-runs
 * OnEditorAttached so the text stays current. Value picks index 0 or 1 from the hour, and that
 * index selects from a two-entry designator array. Coercion replaces empty designators with the
 * current culture's, and validation refuses strings holding special characters. WriteXmlContent
 * and ReadXmlContent round-trip the designators, pattern and PromptChar as attributes.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Resources;
using System.Xml;
using System.Runtime.CompilerServices;
using GrapeCity.Wpf.SpreadSheet.CellType.UndoActions;
using GrapeCity.Spreadsheet;
using IntPoint = System.Windows.Point;
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors{[DesignTimeVisible(false)]public class DateAmPmDisplayField:DateInputDisplayField{static string s_defaultAMDesignator=Thread.CurrentThread.CurrentCulture.DateTimeFormat.AMDesignator;static string s_defaultPMDesignator=Thread.CurrentThread.CurrentCulture.DateTimeFormat.PMDesignator;public static readonly DependencyProperty PatternProperty;public static readonly DependencyProperty AMDesignatorProperty,PMDesignatorProperty;public DateAmPmDisplayField(){
}
public DateAmPmDisplayField(AmPmPattern pattern){
this.Pattern=pattern;
}
public DateAmPmDisplayField(AmPmPattern pattern,string amDesignator,string pmDesignator){
this.Pattern=pattern;
AMDesignator=amDesignator;
PMDesignator=pmDesignator;
}
public AmPmPattern Pattern{
get{return(AmPmPattern)GetValue(PatternProperty);}
set{SetValue(PatternProperty,value);}
}
public string AMDesignator{
get{return(string)GetValue(AMDesignatorProperty);}
set{SetValue(AMDesignatorProperty,value);}
}
public string PMDesignator{
get{return(string)GetValue(PMDesignatorProperty);}
set{SetValue(PMDesignatorProperty,value);}
}
private int?Value{
get{
if((object)EditorModel==null){
return null;
}
if(!EditorModel.Value.HasValue){
return null;
}
// Also null when there is no DateEditor or its p_lk flag is set, which makes the field show prompt
// characters.
if(DateEditor==null||DateEditor.p_lk)return null;
// Hours run 0 to 23, so integer division gives 0 before noon and 1 from noon on; for example 9
// gives 0 (AM) and 15 gives 1 (PM).
return EditorModel.Value.Value.Hour/12;
}
}
static DateAmPmDisplayField(){
DateInputDisplayField.DoNothing();
Type type=typeof(DateAmPmDisplayField);
PatternProperty=DependencyProperty.Register("Pattern",typeof(AmPmPattern),type,new PropertyMetadata(AmPmPattern.AmPmDesignator,new PropertyChangedCallback(OnPatternChanged)),new ValidateValueCallback(IsValidPattern));
AMDesignatorProperty=DependencyProperty.Register("AMDesignator",typeof(string),type,new PropertyMetadata(s_defaultAMDesignator,new PropertyChangedCallback(OnAMDesignatorChanged),new CoerceValueCallback(CoerceAMDesignator)),new ValidateValueCallback(IsValidDesignator));
PMDesignatorProperty=DependencyProperty.Register("PMDesignator",typeof(string),type,new PropertyMetadata(s_defaultPMDesignator,new PropertyChangedCallback(OnPMDesignatorChanged),new CoerceValueCallback(CoercePMDesignator)),new ValidateValueCallback(IsValidDesignator));
FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type,new FrameworkPropertyMetadata(type));
}
private static void OnPatternChanged(DependencyObject d,DependencyPropertyChangedEventArgs e){
if(d is DateAmPmDisplayField dateAmPmDisplayField){
dateAmPmDisplayField.OnEditorAttached();
}
}
private static bool IsValidPattern(object value){
return ControlBase.IsValidEnumValue(typeof(AmPmPattern),value);
}
private static void OnAMDesignatorChanged(DependencyObject d,DependencyPropertyChangedEventArgs e){
if(d is DateAmPmDisplayField dateAmPmDisplayField){
dateAmPmDisplayField.OnEditorAttached();
}
}
/// <summary>
/// Coercion runs at set time, so an empty value takes the thread culture current at that moment,
/// not the cached static default.
/// </summary>
private static object CoerceAMDesignator(DependencyObject d,object value){
if(d is DateAmPmDisplayField&&string.IsNullOrEmpty(value as string)){
return Thread.CurrentThread.CurrentCulture.DateTimeFormat.AMDesignator;
}
return value;
}
private static void OnPMDesignatorChanged(DependencyObject d,DependencyPropertyChangedEventArgs e){
if(d is DateAmPmDisplayField dateAmPmDisplayField){
dateAmPmDisplayField.OnEditorAttached();
}
}
private static object CoercePMDesignator(DependencyObject d,object value){
if(d is DateAmPmDisplayField&&string.IsNullOrEmpty(value as string)){
return Thread.CurrentThread.CurrentCulture.DateTimeFormat.PMDesignator;
}
return value;
}
private static bool IsValidDesignator(object value){
string str=value as string;
// Null or empty passes here because coercion then replaces it with the culture's designator.
if(string.IsNullOrEmpty(str))return true;
return!DisplayField.ContainsSpecialCharacter(str);
}
internal override void OnEditorAttached(){
// The abbreviated pattern keeps only each designator's first character, so "AM" and "PM" become
// "A" and "P".
string[]designators=((Pattern!=AmPmPattern.AbbreviatedAmPmDesignator)?new string[2]{AMDesignator,PMDesignator}:new string[2]{string.IsNullOrEmpty(AMDesignator)?string.Empty:AMDesignator.Substring(0,1),string.IsNullOrEmpty(PMDesignator)?string.Empty:PMDesignator.Substring(0,1)});
int?value=Value;
if(value.HasValue){
int?designatorIndex=Value;
TextContent=designators[designatorIndex.Value];
return;
}
// With no value, the prompt is as wide as the shortest non-empty designator. "AM" and "PM" give 2,
// while two empty designators fall back to MinDigits.
int promptLength=int.MaxValue;
string[]array=designators;
foreach(string text in array){
if(!string.IsNullOrEmpty(text)&&promptLength>=text.Length){
promptLength=text.Length;
}
}
if(promptLength==int.MaxValue){
promptLength=MinDigits;
}
TextContent=new string(PromptChar,promptLength);
}
internal override void WriteXmlContent(XmlWriter xmlWriter){
xmlWriter.WriteStartElement("DateAmPmDisplayField");
xmlWriter.WriteAttributeString("AMDesignator",AMDesignator.ToString(CultureInfo.InvariantCulture));
xmlWriter.WriteAttributeString("PMDesignator",PMDesignator.ToString(CultureInfo.InvariantCulture));
// Pattern is stored as its integer value, which ReadXmlContent parses back and casts to the enum.
xmlWriter.WriteAttributeString("Pattern",((int)Pattern).ToString(CultureInfo.InvariantCulture));
xmlWriter.WriteAttributeString("PromptChar",PromptChar.ToString(CultureInfo.InvariantCulture));
xmlWriter.WriteEndElement();
}
/// <summary>
/// Each value is assigned through its property, so coercion, validation and the refresh callbacks
/// all run. A designator with special characters fails validation and throws, and unknown
/// attributes are ignored.
/// </summary>
internal override void ReadXmlContent(XmlReader reader){
if(!reader.MoveToFirstAttribute())return;
do{
switch(reader.Name){
case"AMDesignator":
AMDesignator=reader.Value;
break;
case"PMDesignator":
PMDesignator=reader.Value;
break;
case"Pattern":
Pattern=(AmPmPattern)int.Parse(reader.Value);
break;
case"PromptChar":
PromptChar=reader.Value[0];
break;
}
}while(reader.MoveToNextAttribute());
}
}}
