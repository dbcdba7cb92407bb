/*
 * Wraps one sqlite-net connection with typed queries, inserts, updates, deletes and raw SQL for
 * the table mapped to T. Every data method runs in try/finally and calls SetConnectionState, so
 * under CloseOnMethodCall the connection is disposed after the first call and the instance serves
 * one data call; under KeepOpen it lives until Dispose. The connection comes from
 * ConnectionManager or from the caller, and Dispose disposes it in both cases. Transactions run on
 * that same connection, and Dispose rolls back any still open.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace WinWELNEFENDataLibrary.DataLayer
{
    internal class EntityManager<T> : IDisposable where T:new()
    {
        public enum ConnectionBehavior
        {
            //Use this value for methods that are called often(for example scrolling conversation history) 
            CloseOnMethodCall,
            //Default option. Use this value for methods that are called for example once in form lifetime(for example in constructor)
            KeepOpen
        }

        /// <summary>
        /// Null only after Dispose; SetConnectionState disposes the connection but leaves this
        /// field set.
        /// </summary>
        SQLiteConnection _SQLiteConnection;
        ConnectionBehavior _ConnectionBehavior;

        public EntityManager(ConnectionBehavior connectionBehavior = ConnectionBehavior.KeepOpen)        
        {
            _ConnectionBehavior = connectionBehavior;
            _SQLiteConnection = ConnectionManager.GetConnection();
        }

        /// <summary>
        /// The caller's connection is always kept open between calls, and this instance takes
        /// ownership: Dispose closes it.
        /// </summary>
        public EntityManager(SQLiteConnection connection)
        {
            _ConnectionBehavior = ConnectionBehavior.KeepOpen;
            _SQLiteConnection = connection;
        }

        private static Object _ExecCommandObject = new Object();

        /// <summary>
        /// Called from every data method's finally block, so it runs whether the query succeeds or
        /// throws.
        /// </summary>
        private void SetConnectionState()
        {
            if (_ConnectionBehavior == ConnectionBehavior.CloseOnMethodCall)
            {
                _SQLiteConnection.Dispose();
            }
        }

        public T GetOne(Expression<Func<T, bool>> whereExpression)
        {
            try
            {
                // The predicate is translated to SQL by sqlite-net; FirstOrDefault yields
                // default(T), null for class types, when no row matches.
                return _SQLiteConnection.Table<T>().Where(whereExpression).FirstOrDefault();
            }
            finally
            {
                SetConnectionState();
            }
        }

        public List<T> GetAll()
        {
            try
            {
                return _SQLiteConnection.Table<T>().ToList<T>();
            }
            finally
            {
                SetConnectionState();
            }
        }

        public List<T> GetAllWhere(Expression<Func<T, bool>> whereExpression)
        {
            try
            {
                return _SQLiteConnection.Table<T>().Where(whereExpression).ToList<T>();
            }
            finally
            {
                SetConnectionState();
            }
        }

        public List<TResult> SelectAll<TResult>(Expression<Func<T, TResult>> selectExpression)
            where TResult : new()
        {
            try
            {
                // Compiling the selector turns this into a LINQ-to-objects Select, so every row is
                // read with all its columns and the projection runs in memory.
                return _SQLiteConnection.Table<T>().Select(selectExpression.Compile()).ToList();
            }
            finally
            {
                SetConnectionState();
            }
        }

        public List<TResult> SelectAllWhere<TResult>(Expression<Func<T, bool>> whereExpression, Expression<Func<T, TResult>> selectExpression) where TResult:new()
        {
            try
            {
                // Only the predicate reaches SQL; the projection is applied in memory to the
                // filtered rows.
                return _SQLiteConnection.Table<T>().Where(whereExpression).Select(selectExpression.Compile()).ToList();
            }
            finally
            {
                SetConnectionState();
            }
        }

        /// <summary>
        /// Copies the stored row with obj's primary key back into obj; false when there is none.
        /// </summary>
        public bool Reload(T obj)
        {
            try
            {
                var mapping = _SQLiteConnection.GetMapping<T>();
                // Looks up by the current primary key value of obj, so the key must already be set
                // on obj.
                var stored = _SQLiteConnection.Find<T>(mapping.PK.GetValue(obj));
                if (stored == null)
                {
                    return false;
                }

                foreach (var column in mapping.Columns)
                {
                    // Copies every mapped column, key included, overwriting any unsaved changes on
                    // obj.
                    column.SetValue(obj, column.GetValue(stored));
                }

                return true;
            }
            finally
            {
                SetConnectionState();
            }
        }

        public TResult ExecuteScalar<TResult>(string sql, params object[] args) where TResult:new()
        {
            try
            {
                // Each args entry binds to the next ? placeholder in sql, in order.
                var cmd = _SQLiteConnection.CreateCommand(sql, args);
                // Returns the first column of the first result row.
                return cmd.ExecuteScalar<TResult>();
            }
            finally
            {
                SetConnectionState();
            }
        }      

        public int ExecuteNonQuery(string sql, params object[] args)
        {
            try
            {
                var cmd = _SQLiteConnection.CreateCommand(sql, args);
                // Returns the number of rows the statement changed.
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                SetConnectionState();
            }
        }

        public int Delete(T obj)
        {
            try
            {
                // Deletes by primary key and returns the number of rows removed, 0 when none
                // matched.
                return _SQLiteConnection.Delete(obj);
            }
            finally
            {
                SetConnectionState();
            }            
        }

        public List<TResult> ExecuteCommand<TResult>(string sql, params object[] args) where TResult:new()
        {
            try
            {
                var cmd = _SQLiteConnection.CreateCommand(sql, args);
                // Result columns are matched to TResult properties by name.
                return cmd.ExecuteQuery<TResult>();
            }
            finally
            {
                SetConnectionState();
            }
        }

        public int GetMaxValue(Func<T, int> selectExpression)
        {
            try
            {
                // Runs in memory over every row; on an empty table Max over int throws
                // InvalidOperationException.
                return _SQLiteConnection.Table<T>().Max(selectExpression);
            }
            finally
            {
                SetConnectionState();
            }
        }

        public string GetMaxValue(Func<T, string> selectExpression)
        {
            try
            {
                // On an empty table this overload returns null instead of throwing.
                return _SQLiteConnection.Table<T>().Max(selectExpression);
            }
            finally
            {
                SetConnectionState();
            }
        }

        public void Insert(T obj)
        {
            try
            {
                // The row count returned by Insert is discarded.
                _SQLiteConnection.Insert(obj);
            }
            finally
            {
                SetConnectionState();
            }
        }

        public int Update(T obj)
        {
            try
            {
                // Matches the row by primary key and returns how many rows were updated.
                return _SQLiteConnection.Update(obj, typeof(T));
            }
            finally
            {
                SetConnectionState();
            }
        }


        /// <summary>
        /// The transaction methods skip SetConnectionState, but under CloseOnMethodCall the first
        /// data call in between disposes the connection.
        /// </summary>
        public void BeginTransaction()
        {
            _SQLiteConnection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            _SQLiteConnection.Commit();
        }

        public void RollbackTransaction()
        {
            _SQLiteConnection.Rollback();
        }

        public void Dispose()
        {
            if (_SQLiteConnection != null)
            {
                // Uncommitted work is rolled back before closing, so a forgotten Commit loses the
                // changes.
                if (_SQLiteConnection.IsInTransaction)
                    _SQLiteConnection.Rollback();
                _SQLiteConnection.Dispose();
                // Clearing the field makes a second Dispose a no-op.
                _SQLiteConnection = null;
            }
        }
    }
}
