/*
 * Opens a fresh SQLite connection to DBManager.DBPath, waiting up to 30 seconds on a locked
 * database.
 */
using SQLite;
using System;

namespace WinWELNEFENDataLibrary.DataLayer
{
    public class ConnectionManager
    {
        public static SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(DBManager.DBPath, false) { BusyTimeout = TimeSpan.FromSeconds(30.0) };
        }
    }
}
