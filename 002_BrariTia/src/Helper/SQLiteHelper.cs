/*
 * Runs SQL against one local SQLite file through three static entry points: commands without
 * results, single values and row readers, each with optional bound parameters. Failures are caught
 * and not thrown. Non-queries log the exception to a file, scalars give an empty string and
 * readers give null, so callers must check results rather than catch exceptions.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace BrariTia.Helper
{
    /// <summary>
    /// Each call opens its own connection to renbetor.db in the application base directory. One
    /// shared lock runs calls from all threads one at a time.
    /// </summary>
    public static class SQLiteHelper
    {

        #region SQLite

        /// <summary>
        /// Built once when the class is first used, so every call targets the same file in the
        /// application base directory.
        /// </summary>
        private static string conStr = @"Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "renbetor.db";
        /// <summary>
        /// Held for the whole of ExecuteNonQuery and ExecuteScalar, but in ExcuteReader only until
        /// the reader is returned, not while the caller reads rows.
        /// </summary>
        private static object lockObj = new object();
        //操作非数据查询
        public static void ExecuteNonQuery(string sql, params SQLiteParameter[] pms)
        {
            lock (lockObj)
            {
                try
                {
                    using (SQLiteConnection con = new SQLiteConnection(conStr))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
                        {
                            if (pms != null)
                            {
                                // An explicit null argument skips binding; when no parameters are
                                // passed the array is empty and AddRange adds nothing.
                                cmd.Parameters.AddRange(pms);
                            }
                            try
                            {
                                con.Open();
                            }
                            catch
                            {
                                // A failed open is rethrown to the outer catch, so it is handled
                                // the same way as a failed statement.
                                throw;
                            }
                            cmd.ExecuteNonQuery();
                            con.Close();
                            con.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, from opening the file to bad SQL, is written to errlog.txt,
                    // replacing that file's earlier contents, and the caller gets no signal.
                    File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errlog.txt"), e.ToString());
                }
            }
        }

        //操作查询的是 0行0列
        public static object ExecuteScalar(string sql, params SQLiteParameter[] pms)
        {
            lock (lockObj)
            {
                try
                {
                    using (SQLiteConnection con = new SQLiteConnection(conStr))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
                        {
                            if (pms != null)
                            {
                                cmd.Parameters.AddRange(pms);
                            }
                            try
                            {
                                con.Open();
                            }
                            catch
                            {
                                throw;
                            }
                            // Holds the first column of the first row, or null when the query
                            // yields no rows.
                            object obj = cmd.ExecuteScalar();
                            con.Close();
                            con.Dispose();
                            return obj;
                        }
                    }
                }
                catch (Exception)
                {
                    // On any exception the caller gets an empty string, so "" must be treated as
                    // an error result.
                    return "";
                }
            }
        }

        //查询 数据集
        public static SQLiteDataReader ExcuteReader(string sql, params SQLiteParameter[] pms)
        {
            lock (lockObj)
            {
                try
                {
                    // Not in a using block, because the connection must stay open after this
                    // method returns so the reader can still fetch rows.
                    SQLiteConnection con = new SQLiteConnection(conStr);
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
                    {
                        if (pms != null)
                        {
                            cmd.Parameters.AddRange(pms);
                        }
                        try
                        {
                            con.Open();
                            // CloseConnection ties the connection to the reader, so the caller
                            // must close or dispose the reader to release the file.
                            return cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                        }
                        catch
                        {
                            // No reader exists on this path to close the connection, so it is
                            // released here before rethrowing.
                            con.Close();
                            con.Dispose();
                            throw;
                        }
                    }
                }
                catch (Exception)
                {
                    // Null on any failure, so callers must check it before reading.
                    return null;
                }
            }
        }

        #endregion
    }
}
