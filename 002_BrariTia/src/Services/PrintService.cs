/*
 * Keeps a per-company, per-user print queue in a local SQLite table named PrintList and returns
 * its rows as PrintInfo objects. InitTable must run before the other methods, because every query
 * assumes the table exists. AddPrintInfo appends jobs, and the autoincrement PrintListID they
 * receive sets the queue order that every read sorts on. Single jobs change status through
 * UpdatePrintStatus, and PausePrintList and ContinuePrintList move a user's waiting or paused jobs
 * as a group. GetPrintCountInfo and GetPrintPreCount summarise the queue, and the list reads turn
 * rows into objects through SetInfo.
 */
using BrariTia.Base;
using BrariTia.Entity;
using BrariTia.Helper;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace BrariTia.Services
{
    internal class PrintService
    {
        /// <summary>
        /// Because of "if not exists", repeated calls at startup do nothing once the table is
        /// there, and an existing table with different columns is left unchanged.
        /// </summary>
        public static void InitTable()
        {
            string createTable = @"create table if not exists PrintList (
                PrintListID INTEGER not null primary key autoincrement UNIQUE,
                CompanyID int,
                UserID int,
                TableID int,
                IndexID int,
                IndexTitle text,
                ClassID int,
                ViewName varchar(50),
                PrintTemplateID int,
                PrintStatus int,
                FailReason text,
                CreateTime text
            )";
            SQLiteHelper.ExecuteNonQuery(createTable);
        }

        /// <summary>
        /// Returns one page of a company's and user's jobs in PrintListID order; the optional where
        /// text is added in parentheses as an extra SQL condition, so it must be valid SQLite
        /// against the PrintList columns.
        /// </summary>
        public static List<PrintInfo> GetPrintList(int companyID, int userID, int pageSize, int pageIndex, string where = "")
        {
            var res = new List<PrintInfo>();

            // Out-of-range paging falls back to 10 rows and page 1, which keeps the offset
            // computed below from going negative.
            if (pageSize <= 0)
            {
                pageSize = 10;
            }

            if(pageIndex < 1)
            {
                pageIndex = 1;
            }

            string sql = string.Format(@"select * from PrintList where CompanyID={0} and UserID={1}", companyID, userID);
            if (!string.IsNullOrEmpty(where))
            {
                sql += " and (" + where + ")";
            }
            // The offset is pageSize * (pageIndex - 1); with pageSize 10 and pageIndex 3 the query
            // skips 20 rows and returns rows 21 to 30.
            sql += string.Format(" order by PrintListID asc limit {0} offset {1}", pageSize, (pageSize * (pageIndex - 1)));

            using var reader = SQLiteHelper.ExcuteReader(sql);
            // A null or empty reader leaves the list empty, so callers get an empty list rather
            // than null.
            if (reader != null && reader.HasRows)
            {
                while (reader.Read())
                {
                    res.Add(SetInfo(reader));
                }
                reader.Close();
            }

            return res;
        }

        /// <summary>
        /// Works like GetPrintList with no paging and no extra filter, so it loads every job of the
        /// company and user in one call.
        /// </summary>
        public static List<PrintInfo> GetAllPrintList(int companyID, int userID)
        {
            var res = new List<PrintInfo>();

            string sql = string.Format(@"select * from PrintList where CompanyID={0} and UserID={1} order by PrintListID asc", companyID, userID);
            using var reader = SQLiteHelper.ExcuteReader(sql);
            if (reader != null && reader.HasRows)
            {
                while (reader.Read())
                {
                    res.Add(SetInfo(reader));
                }
                reader.Close();
            }

            return res;
        }

        /// <summary>
        /// 获取打印计数
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="userID"></param>
        /// <param name="totalCount">打印总数</param>
        /// <param name="waitingCount">待打印数</param>
        /// <param name="printingCount">打印中数</param>
        /// <param name="failCount">打印失败数</param>
        /// <param name="successCount">打印成功数</param>
        public static void GetPrintCountInfo(int companyID, int userID, out int totalCount, out int waitingCount, out int printingCount, out int failCount, out int successCount, out int pauseCount)
        {
            totalCount = 0;
            waitingCount = 0;
            printingCount = 0;
            failCount = 0;
            successCount = 0;
            pauseCount = 0;
            // Grouping by PrintStatus gives one row per status that occurs, each with its count;
            // statuses with no jobs produce no row and keep the zero set above.
            string sql = string.Format(@"select PrintStatus, count(1) PrintStatusCount from PrintList where CompanyID={0} and UserID={1} group by PrintStatus", companyID, userID);
            using var reader = SQLiteHelper.ExcuteReader(sql);
            if (reader != null && reader.HasRows)
            {
                while (reader.Read())
                {
                    PrintStatusEnum printStatus = (PrintStatusEnum)ConType.ToInt32(reader["PrintStatus"]);
                    // Status values outside the five listed cases are skipped, so they are also
                    // left out of totalCount.
                    switch (printStatus)
                    {
                        case PrintStatusEnum.Waiting:
                            waitingCount = ConType.ToInt32(reader["PrintStatusCount"]);
                            break;
                        case PrintStatusEnum.Printing:
                            printingCount = ConType.ToInt32(reader["PrintStatusCount"]);
                            break;
                        case PrintStatusEnum.Fail:
                            failCount = ConType.ToInt32(reader["PrintStatusCount"]);
                            break;
                        case PrintStatusEnum.Success:
                            successCount = ConType.ToInt32(reader["PrintStatusCount"]);
                            break;
                        case PrintStatusEnum.Pause:
                            pauseCount = ConType.ToInt32(reader["PrintStatusCount"]);
                            break;
                    }
                }
                reader.Close();
            }

            // The total is the sum of the five counts rather than a separate count; for example 3
            // waiting, 1 failed and 2 succeeded give 6.
            totalCount = waitingCount + printingCount + failCount + successCount + pauseCount;
        }

        /// <summary>
        /// 获取当前打印任务及之前的任务总数
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="userID"></param>
        /// <param name="curPrintListID"></param>
        /// <returns></returns>
        public static int GetPrintPreCount(int companyID, int userID, int curPrintListID)
        {
            // Counts this company's and user's jobs whose PrintListID is at or below the given
            // one, whatever their status; with IDs 5, 7 and 9 and curPrintListID 7 the result is
            // 2, the job's place in the queue.
            return ConType.ToInt32(SQLiteHelper.ExecuteScalar(string.Format(@"select count(1) from PrintList where CompanyID={0} and UserID={1} and PrintListID <= {2}", companyID, userID, curPrintListID)));
        }

        /// <summary>
        /// Maps the current reader row to a PrintInfo by column name, so the names must match those
        /// created in InitTable; PrintStatus is cast from the stored integer without a range check.
        /// </summary>
        private static PrintInfo SetInfo(System.Data.SQLite.SQLiteDataReader dr)
        {
            var info = new PrintInfo()
            {
                PrintListID = ConType.ToInt32(dr["PrintListID"]),
                CompanyID = ConType.ToInt32(dr["CompanyID"]),
                UserID = ConType.ToInt32(dr["UserID"]),
                TableID = ConType.ToInt32(dr["TableID"]),
                IndexID = ConType.ToInt32(dr["IndexID"]),
                IndexTitle = ConType.ToStr(dr["IndexTitle"]),
                ClassID = ConType.ToInt32(dr["ClassID"]),
                ViewName = ConType.ToStr(dr["ViewName"]),
                PrintTemplateID = ConType.ToInt32(dr["PrintTemplateID"]),
                PrintStatus = (PrintStatusEnum)ConType.ToInt32(dr["PrintStatus"]),
                FailReason = ConType.ToStr(dr["FailReason"]),
                CreateTime = ConType.ToDateTime(dr["CreateTime"])
            };

            return info;
        }

        /// <summary>
        /// Inserts a job with bound parameters; PrintListID is left out so SQLite assigns the next
        /// autoincrement value, which puts the job at the end of the queue order.
        /// </summary>
        public static void AddPrintInfo(PrintInfo model)
        {
            string addSql = @"insert into PrintList(CompanyID,UserID,TableID,IndexID,IndexTitle,ClassID,ViewName,PrintTemplateID,PrintStatus,FailReason,CreateTime)
            VALUES (@CompanyID,@UserID,@TableID,@IndexID,@IndexTitle,@ClassID,@ViewName,@PrintTemplateID,@PrintStatus,@FailReason,@CreateTime);";
            // PrintStatus is stored as its integer value, which matches the cast back in SetInfo
            // and the integer comparisons in the pause and continue queries.
            var par = new List<System.Data.SQLite.SQLiteParameter>()
            {
                new System.Data.SQLite.SQLiteParameter("@CompanyID", model.CompanyID),
                new System.Data.SQLite.SQLiteParameter("@UserID", model.UserID),
                new System.Data.SQLite.SQLiteParameter("@TableID", model.TableID),
                new System.Data.SQLite.SQLiteParameter("@IndexID", model.IndexID),
                new System.Data.SQLite.SQLiteParameter("@IndexTitle", model.IndexTitle),
                new System.Data.SQLite.SQLiteParameter("@ClassID", model.ClassID),
                new System.Data.SQLite.SQLiteParameter("@ViewName", model.ViewName),
                new System.Data.SQLite.SQLiteParameter("@PrintTemplateID", model.PrintTemplateID),
                new System.Data.SQLite.SQLiteParameter("@PrintStatus", ConType.ToInt32(model.PrintStatus)),
                new System.Data.SQLite.SQLiteParameter("@FailReason", model.FailReason),
                new System.Data.SQLite.SQLiteParameter("@CreateTime", model.CreateTime)
            };

            SQLiteHelper.ExecuteNonQuery(addSql, par.ToArray());
        }

        public static void UpdatePrintStatus(int printListID, PrintStatusEnum printStatus, string failReason = "")
        {
            string updateSql = string.Format(@"update PrintList set PrintStatus = {0}", ConType.ToInt32(printStatus));

            // FailReason is written only for the Fail status; any other status keeps whatever
            // reason the row already held.
            if(printStatus == PrintStatusEnum.Fail)
            {
                updateSql += ", FailReason = @failReason";
            }

            updateSql += string.Format(" where printListID={0}", printListID);

            // The failReason parameter is bound on every call, and only the statement built for
            // Fail refers to it.
            SQLiteHelper.ExecuteNonQuery(updateSql, new List<System.Data.SQLite.SQLiteParameter>()
            {
                new System.Data.SQLite.SQLiteParameter("@failReason", failReason),
            }.ToArray());
        }

        /// <summary>
        /// Deletes every job of the company and user, whatever its status.
        /// </summary>
        public static void ClearPrintList(int companyID, int userID)
        {
            string sql = string.Format(@"delete from PrintList where CompanyID={0} and UserID={1}", companyID, userID);
            SQLiteHelper.ExecuteNonQuery(sql);
        }

        public static void PausePrintList(int companyID, int userID)
        {
            // Only Waiting jobs become Pause; jobs that are Printing, Fail or Success keep their
            // status.
            string sql = string.Format(@"update PrintList set PrintStatus = {0} where CompanyID={1} and UserID={2} and PrintStatus = {3}", ConType.ToInt32(PrintStatusEnum.Pause), companyID, userID, ConType.ToInt32(PrintStatusEnum.Waiting));
            SQLiteHelper.ExecuteNonQuery(sql);
        }

        public static void ContinuePrintList(int companyID, int userID)
        {
            // Reverses PausePrintList: only Pause jobs go back to Waiting, and they keep their
            // PrintListID and so their place in the queue.
            string sql = string.Format(@"update PrintList set PrintStatus = {0} where CompanyID={1} and UserID={2} and PrintStatus = {3}", ConType.ToInt32(PrintStatusEnum.Waiting), companyID, userID, ConType.ToInt32(PrintStatusEnum.Pause));
            SQLiteHelper.ExecuteNonQuery(sql);
        }
    }
}
