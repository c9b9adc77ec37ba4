/*
 * Shapes a DataSet for the sequence file: the constructor adds one table of six string columns,
 * and the table's two overrides make each row it creates a SequenceRow with named accessors.
 */
using System.Data;

namespace AgilentMHData;

/// <summary>
/// The acquisition sequence stored with a MassHunter sample (AcqData/sequence.xml), typed for the
/// columns that the data provider reads: one <see cref="SequenceRow"/> a Sequence element.
/// </summary>
public sealed class SequenceDataSet : DataSet
{
    public SequenceDataSet()
    {
        DataSetName = "SequenceDataSet";
        Sequence = new SequenceDataTable();
        Tables.Add(Sequence);
    }

    public SequenceDataTable Sequence { get; }

    public sealed class SequenceDataTable : TypedTableBase<SequenceRow>
    {
        public SequenceDataTable()
        {
            // The table name must match the Sequence elements for XML reading to fill this table.
            TableName = "Sequence";
            foreach (string name in new[] { "SampleName", "SampleType", "LevelName", "SampleGroup", "SampleFile", "Comment" })
                Columns.Add(name, typeof(string));
        }

        protected override Type GetRowType() => typeof(SequenceRow);

        /// <summary>
        /// Together with GetRowType this makes the table create SequenceRow objects, and
        /// enumerating the typed table casts each row to SequenceRow.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new SequenceRow(builder);
    }

    public sealed class SequenceRow : DataRow
    {
        internal SequenceRow(DataRowBuilder builder) : base(builder)
        {
        }

        /// <summary>
        /// A column without a value holds DBNull, which this cast rejects, so callers check the
        /// matching IsNull method first.
        /// </summary>
        public string SampleName => (string)this["SampleName"];
        public string SampleType => (string)this["SampleType"];
        public string LevelName => (string)this["LevelName"];
        public string SampleGroup => (string)this["SampleGroup"];
        public string SampleFile => (string)this["SampleFile"];
        public string Comment => (string)this["Comment"];

        public bool IsSampleNameNull() => IsNull("SampleName");
        public bool IsSampleTypeNull() => IsNull("SampleType");
        public bool IsLevelNameNull() => IsNull("LevelName");
        public bool IsSampleGroupNull() => IsNull("SampleGroup");
        public bool IsSampleFileNull() => IsNull("SampleFile");
        public bool IsCommentNull() => IsNull("Comment");
    }
}
