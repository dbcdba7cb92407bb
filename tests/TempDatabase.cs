using System;
using System.IO;
using System.Reflection;
using WinWELNEFENDataLibrary.DataLayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// Points DBManager at a new database file in a temporary folder, created by the program's own
    /// CreateSchema, and removes it afterwards.
    /// </summary>
    public abstract class TempDatabase : IDisposable
    {
        private static readonly FieldInfo DbPathField = typeof(DBManager).GetField("DBPath", BindingFlags.Static | BindingFlags.NonPublic);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "welnefen-tests-" + Guid.NewGuid().ToString("N"));

        protected TempDatabase(bool createSchema = true)
        {
            DbPathField.SetValue(null, Path.Combine(_folder, "Data", "Dalradex.dat"));
            if (createSchema)
            {
                DBManager.CreateSchema();
            }
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
