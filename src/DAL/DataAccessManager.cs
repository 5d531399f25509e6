using System;
using System.Collections.Generic;
using System.IO;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;
using Microsoft.Data.Sqlite;

namespace CaltaTo.DAL
{
    /// <summary>
    /// The local cache database CaltaToCache.db: its file, its schema and the error hook that the
    /// accessers report failed statements to.
    /// </summary>
    public static class DataAccessManager
    {
        /// <summary>
        /// Called with the error text of every statement that fails (App.SetLog writes it to the log).
        /// </summary>
        public static Action<string> OnDBError;

        /// <summary>
        /// The database the accessers work on: the copy that App.SetDatabase makes in ProgramData.
        /// </summary>
        public static string DatabaseFile = Environment.GetEnvironmentVariable("systemdrive") + @"\ProgramData\CaltaToCache.db";

        /// <summary>
        /// Runs on the first use of this class, which is App.SetLog setting OnDBError before
        /// App.SetDatabase: makes CaltaToCache.db in the program's folder from the shipped schema
        /// when it is not there yet, so SetDatabase has a file to copy.
        /// </summary>
        static DataAccessManager()
        {
            try
            {
                string shippedFile = Path.Combine(EnvironmentHelper.GetRootDir(), "CaltaToCache.db");
                if (!File.Exists(shippedFile))
                {
                    CreateDatabase(shippedFile);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("创建缓存数据库失败 " + ex);
            }
        }

        /// <summary>
        /// Makes the database file <paramref name="file"/> with the tables of CaltaToCache.sql.
        /// </summary>
        private static void CreateDatabase(string file)
        {
            string schema;
            using (var stream = typeof(DataAccessManager).Assembly.GetManifestResourceStream("CaltaToCache.sql"))
            using (var reader = new StreamReader(stream))
            {
                schema = reader.ReadToEnd();
            }
            using (var connection = new SqliteConnection(ConnectionString(file)))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = schema;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the rows of a query. A failed query is reported to OnDBError and gives no rows.
        /// </summary>
        internal static List<T> Query<T>(string sql, Dictionary<string, object> values, Func<SqliteDataReader, T> read)
        {
            var rows = new List<T>();
            try
            {
                using (var connection = new SqliteConnection(ConnectionString(DatabaseFile)))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        AddValues(command, values);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                rows.Add(read(reader));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnDBError?.Invoke(ex.Message);
                rows.Clear();
            }
            return rows;
        }

        /// <summary>
        /// Runs <paramref name="work"/> in one transaction and returns its count. A failure rolls
        /// everything back, goes to OnDBError and to <paramref name="err"/>, and returns 0; on success
        /// <paramref name="err"/> gets an empty text only when <paramref name="reportSuccess"/> is set.
        /// </summary>
        internal static int Run(Func<SqliteTransaction, int> work, Action<string> err, bool reportSuccess = false)
        {
            int count;
            try
            {
                using (var connection = new SqliteConnection(ConnectionString(DatabaseFile)))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        count = work(transaction);
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                OnDBError?.Invoke(ex.Message);
                err?.Invoke(ex.Message);
                return 0;
            }
            if (reportSuccess)
            {
                err?.Invoke(string.Empty);
            }
            return count;
        }

        /// <summary>
        /// A command of the transaction with its values bound as parameters.
        /// </summary>
        internal static SqliteCommand Command(SqliteTransaction transaction, string sql, Dictionary<string, object> values)
        {
            var command = transaction.Connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            AddValues(command, values);
            return command;
        }

        private static void AddValues(SqliteCommand command, Dictionary<string, object> values)
        {
            if (values == null)
            {
                return;
            }
            foreach (var value in values)
            {
                command.Parameters.AddWithValue(value.Key, value.Value ?? DBNull.Value);
            }
        }

        private static string ConnectionString(string file)
        {
            return new SqliteConnectionStringBuilder { DataSource = file }.ToString();
        }
    }
}
