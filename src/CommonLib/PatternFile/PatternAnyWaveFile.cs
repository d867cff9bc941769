using System.Data;

namespace CommonLib.PatternFile
{
    /// <summary>
    /// A pattern file's pin table: one row per pin, with its PG_PIN number and Name.
    /// </summary>
    public class PatternAnyWaveFile
    {
        public DataTable PatternTable { get; } = new DataTable();

        public PatternAnyWaveFile()
        {
            PatternTable.Columns.Add("PG_PIN");
            PatternTable.Columns.Add("Name");
        }
    }
}
