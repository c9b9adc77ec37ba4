// Stand-in for GrapeCity.CalcEngine.ValueType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public enum ValueType
    {
        WebImage,
        Reference,
        UnionReference,
        Array,
        Range,
        String,
        Error,
        Sqref,
        Empty,
        MultipleReference,
        Text,
        Datasource,
        RangeReference,
        ExternalArea,
        MultipleArea,
        Blank,
        Scalar,
        ArrayConstant,
        ReferenceArea,
        SpecialReferenceArea,
        ReferenceArray,
        ValidReference,
        ValuesArray,
        DynamicArray,
        LinkedArray,
        LinkedDynamicArray,
        IntersectionReference,
        Function,
    }
}
