using System;
using System.IO;
using System.Linq;
using SQLite;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENDataLibrary.DataLayer
{
    public sealed class DBManager
    {
        /// <summary>
        /// One database file under the roaming application data folder, used by every connection in
        /// this class.
        /// </summary>
        internal static string DBPath =
          Path.Combine(
              Environment.GetFolderPath(
                  Environment.SpecialFolder.ApplicationData), Path.Combine("Dalradex\\WinWELNEFENClient\\Data", "Dalradex.dat"));

        /// <summary>
        /// Checks Whether DataBase is Created or Not.
        /// </summary>
        /// <returns></returns>
        public static bool IsDatabaseExists()
        {
            return File.Exists(DBPath);
        }

        /// <summary>
        /// Returns Database Path
        /// </summary>
        /// <returns></returns>
        public static string GetDbPath()
        {
            return DBPath;
        }

        /// <summary>
        /// This method Create all tables.
        /// </summary>
        private static void CreateTables()
        {
            
            // Creating a table that already exists is a no-op in sqlite-net, so this can run
            // against an existing database to add only missing tables. Running in a transaction
            // means either all of them are created or none are.
            var db = new SQLiteConnection(DBPath);

            db.RunInTransaction(() =>
                {
                db.CreateTable<Conversation>();
                db.CreateTable<Message>();
                db.CreateTable<Contact>();
                db.CreateTable<Address>();
                db.CreateTable<Attachment>();
                db.CreateTable<ConversationAddress>();
                db.CreateTable<Event>();
                db.CreateTable<SyncStatus>();
                db.CreateTable<Settings>();
                db.CreateTable<SchemaVersion>();
                db.CreateTable<SyncSnapshot>();
                db.CreateTable<ContactGroup>();
                db.CreateTable<ContactGroupAddress>();
                db.CreateTable<DeliveryStatus>();
            });

    

        }

        /// <summary>
        /// This method delete all records from all tables.
        /// </summary>
        public static void DeleteAllDataFromAllTables()
        {
            
            var db = new SQLiteConnection(DBPath);

           
            db.RunInTransaction(() =>
                {
                    // Link and child tables are cleared before the tables they reference. The
                    // single transaction means a failure leaves every table as it was.
                    db.DeleteAll<ConversationAddress>();
                    db.DeleteAll<ContactGroupAddress>();
                    db.DeleteAll<Attachment>();
                    db.DeleteAll<DeliveryStatus>();
                    db.DeleteAll<Event>();
                    db.DeleteAll<Message>();
                    db.DeleteAll<Conversation>();
                    db.DeleteAll<Address>();
                    db.DeleteAll<ContactGroup>();
                    db.DeleteAll<Contact>();
                    db.DeleteAll<SyncStatus>();
                    // Settings and SchemaVersion are cleared too, so UserSettings values cached in
                    // memory no longer match the database afterwards.
                    db.DeleteAll<Settings>();
                    db.DeleteAll<SchemaVersion>();
                    db.DeleteAll<SyncSnapshot>();
                });
        }

        /// <summary>
        /// This Method Created DataBase Folder.
        /// </summary>
        public static void CreateSchema()
        {
            var finfo = new FileInfo(DBPath);

            // SQLite creates the file but not its folders, so the directory must exist before the
            // connection opens.
            if (!finfo.Directory.Exists)
            {
                finfo.Directory.Create();
            }

            CreateTables();

            SetSchemaVersion();
        }

        /// <summary>
        /// This method updates schema version.
        /// </summary>
        private static void SetSchemaVersion()
        {
            var manager = new EntityManager<SchemaVersion>(EntityManager<SchemaVersion>.ConnectionBehavior.KeepOpen);
            var schema = manager.GetAll().FirstOrDefault();

            // Keeps a single version row: it is inserted the first time and updated afterwards,
            // never duplicated.
            if (schema == null)
            {
                schema = new SchemaVersion { Version = "4.7" };
                manager.Insert(schema);
            }
            else
            {
                schema.Version = "4.7";
                manager.Update(schema);
            }

            manager.Dispose();
        }

        /// <summary>
        /// This method checks whether DB schema is different or not
        /// </summary>
        /// <returns></returns>
        public static bool IsDBSchemaDifferent()
        {
            var manager = new EntityManager<SchemaVersion>(EntityManager<SchemaVersion>.ConnectionBehavior.KeepOpen);
            try
            {
                var schema = manager.GetAll().FirstOrDefault();
                // An empty SchemaVersion table counts as a different schema, so it gets updated.
                return schema == null || !schema.Version.Equals("4.7", StringComparison.CurrentCultureIgnoreCase);
            }
            finally
            {
                manager.Dispose();
            }
            
        }

        /// <summary>
        /// This method calls table creation function
        /// </summary>
        public static void UpdateSchema() // Won't delete anything in this function, only create missing tables.
        {
            // CreateTables adds only the missing tables, so existing data is kept. After that the
            // stored version is set to the current one.
            CreateTables();

            SetSchemaVersion();
        }

    }
}
