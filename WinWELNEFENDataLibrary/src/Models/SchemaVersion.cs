/*
 * SQLite row type storing a version string under an auto-increment id; CurrentSchemaVersion is
 * internal.
 */
using SQLite;

namespace WinWELNEFENDataLibrary.Models
{
    public sealed class SchemaVersion
    {
        internal const string CurrentSchemaVersion = "4.7";
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Version { get; set; }
    }
}
