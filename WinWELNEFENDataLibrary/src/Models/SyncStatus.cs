/*
 * Holds the sync state: full-sync start and end times, whether a full sync finished, and two
 * mod-sequence counters. It has no primary-key property. Delete calls
 * CommandManager.DeleteSyncStatus without passing the instance. Reload skips EntityManager: it
 * fetches the stored row through QueryManager.GetSyncStatus and copies its fields onto this
 * object.
 */
using System;
using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// The one row that records the last full sync and the server's mod-sequences.
    /// </summary>
    public sealed class SyncStatus : ModelBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime FullSyncBeginTime { get; set; }

        public DateTime FullSyncEndTime { get; set; }

        [Column("FullSyncDone")]
        public bool IsFullSyncDone { get; set; }

        public long ModSequence { get; set; }

        public long SecondaryModSequence { get; set; }

        public bool Save()
        {
            return CommandManager.SaveSyncStatus(this);
        }

        public bool Insert()
        {
            return CommandManager.InsertSyncStatus(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteSyncStatus();
        }

        public bool Update()
        {
            return CommandManager.UpdateSyncStatus(this);
        }

        public bool Reload()
        {
            var stored = QueryManager.GetSyncStatus();
            // With no stored row, this instance keeps its current values and false is returned.
            if (stored == null)
            {
                return false;
            }

            // All five stored values are copied onto this instance rather than replacing it, so
            // every holder of this object sees the refreshed state.
            FullSyncBeginTime = stored.FullSyncBeginTime;
            FullSyncEndTime = stored.FullSyncEndTime;
            IsFullSyncDone = stored.IsFullSyncDone;
            ModSequence = stored.ModSequence;
            SecondaryModSequence = stored.SecondaryModSequence;
            return true;
        }
    }
}
