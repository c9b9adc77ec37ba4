using System.Data;
using System.Globalization;

namespace AgilentMHData;

/// <summary>
/// The sample details of a MassHunter sample (AcqData/sample_info.xml): a list of Field elements,
/// each with a Name, a Value and a FieldType ("SystemDefined" or "UserDefined"). Fields are found
/// by name without regard to case or spaces, so "Sample Name" answers <see cref="SampleName"/>.
/// </summary>
public sealed class SampleInfoDataSet : DataSet
{
    private readonly DataTable _fields = new("Field");

    public SampleInfoDataSet()
    {
        DataSetName = "SampleInfo";
        _fields.Columns.Add("Name", typeof(string));
        _fields.Columns.Add("Value", typeof(string));
        _fields.Columns.Add("FieldType", typeof(string));
        Tables.Add(_fields);
    }

    public string SampleName => Get("SampleName");
    public string SampleGroup => Get("SampleGroup");
    public string LevelName => Get("LevelName");
    public string SampleType => Get("SampleType");
    public string Comment => Get("Comment");
    public string OperatorName => Get("OperatorName", "Operator");
    public string InstrumentName => Get("InstrumentName");
    public string SamplePosition => Get("SamplePosition");
    public string Method => Get("Method", "AcqMethod");

    /// <summary>The user-defined fields that carry a value, in file order.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> UserDefined =>
        _fields.Rows.Cast<DataRow>()
            .Where(r => Normalize(Text(r, "FieldType")) == "userdefined" && Text(r, "Value").Trim().Length > 0)
            .Select(r => new KeyValuePair<string, string>(Text(r, "Name").Trim(), Text(r, "Value").Trim()))
            .ToList();

    public bool TryGetAcqTime(out DateTime acqTime) =>
        DateTime.TryParse(Get("AcqTime", "AcquisitionTime"), CultureInfo.InvariantCulture,
            DateTimeStyles.AllowWhiteSpaces, out acqTime);

    public bool TryGetDilution(out double dilution) => TryGetNumber(out dilution, "Dilution");

    public bool TryGetSampleAmount(out double amount) => TryGetNumber(out amount, "SampleAmount", "Amount");

    private bool TryGetNumber(out double value, params string[] names) =>
        double.TryParse(Get(names), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>The trimmed value of the first field that bears one of the names; empty when none does.</summary>
    private string Get(params string[] names)
    {
        foreach (string name in names)
        {
            string key = Normalize(name);
            DataRow? row = _fields.Rows.Cast<DataRow>().FirstOrDefault(r => Normalize(Text(r, "Name")) == key);
            if (row is not null)
                return Text(row, "Value").Trim();
        }
        return string.Empty;
    }

    private static string Text(DataRow row, string column) => row[column] as string ?? string.Empty;

    private static string Normalize(string name) =>
        new string(name.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
}
