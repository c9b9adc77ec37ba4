/*
 * Declares a resettable separator-based validity check and a by-reference text value setter.
 */
using GrapeCity.Windows.Text;

interface ITokenizer
{
    void Reset();
    char[] Separators { get; }

    bool IsValid();
}  
interface ITextValueSetter
{
    OperationResult SetValue(ref string text);
}
