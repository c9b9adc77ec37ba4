/*
 * Shows a fixed localized era label as a date editor's text, looked up through SR, whenever the
 * editor holds a date. With no date it shows PromptChar repeated MinDigits times instead. Its XML
 * form records only PromptChar.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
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
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors{[DesignTimeVisible(false)]public class DateADDisplayField:DateInputDisplayField{
public DateADDisplayField(){
}
private int?Value{
get{
if((object)EditorModel==null){
return null;
}
if(!EditorModel.Value.HasValue){
return null;
}
// The caller tests only HasValue, so the 0 itself is never read: the label appears only when
// EditorModel holds a value and p_lk is false.
if(!DateEditor.p_lk)return 0;
return null;
}
}
static DateADDisplayField(){
DateInputDisplayField.DoNothing();
FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DateADDisplayField),new FrameworkPropertyMetadata(typeof(DateADDisplayField)));
}
internal override void OnEditorAttached(){
int?value=Value;
// A null lookup from SR becomes an empty string, so TextContent is never set to null here.
TextContent=(value.HasValue?SR.GetString("DateADDisplayField.ADExpression")??string.Empty:new string(PromptChar,MinDigits));
}
internal override void WriteXmlContent(XmlWriter xmlWriter){
xmlWriter.WriteStartElement("DateADDisplayField");
xmlWriter.WriteAttributeString("PromptChar",PromptChar.ToString(CultureInfo.InvariantCulture));
xmlWriter.WriteEndElement();
}
/// <summary>
/// Attributes other than PromptChar are skipped, and PromptChar takes only the first character of
/// the stored text.
/// </summary>
internal override void ReadXmlContent(XmlReader reader){
if(!reader.MoveToFirstAttribute())return;
do{
string name=reader.Name;
if(!(name=="PromptChar"))continue;
PromptChar=reader.Value[0];
}while(reader.MoveToNextAttribute());
}
}}
