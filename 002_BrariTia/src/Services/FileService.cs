/*
 * Stores the client's upload and download list in a SQLite table and maps its rows to FilesInfo.
 * InitTable has to create the table first. AddFile inserts a row and returns its id, and the
 * update and delete methods change rows by that id. Every read goes through Query. Times are
 * stored as fixed-width text, so sorting by createtime as text gives time order.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Helper;

namespace BrariTia.Services
{
    /// <summary>
    /// 上传、下载列表（renbetor.db 的 UpDownFiles 表），一行一个文件
    /// </summary>
    public class FileService
    {
        /// <summary>
        /// "if not exists" makes it safe to run on every start; the other methods need the table to
        /// exist.
        /// </summary>
        public static void InitTable()
        {
            SQLiteHelper.ExecuteNonQuery(@"create table if not exists UpDownFiles (
                id INTEGER not null primary key autoincrement UNIQUE,
                upOrDown int,
                fileType int,
                uploadTarget int,
                fileStatus int,
                fileName text,
                filePath text,
                fileSize int,
                exSize int,
                uploadParam text,
                errormsg text,
                createtime text,
                md5 text,
                url text
            )");
        }

        /// <summary>
        /// 添加一行，返回其 id
        /// </summary>
        public static int AddFile(FilesInfo info)
        {
            // The insert and last_insert_rowid run in one command on one connection, so the scalar
            // is the id of the row just added.
            return Convert.ToInt32(SQLiteHelper.ExecuteScalar(@"insert into UpDownFiles(upOrDown,fileType,uploadTarget,fileStatus,fileName,filePath,fileSize,exSize,uploadParam,errormsg,createtime,md5,url)
                values(@upOrDown,@fileType,@uploadTarget,@fileStatus,@fileName,@filePath,@fileSize,@exSize,@uploadParam,@errormsg,@createtime,@md5,@url);
                select last_insert_rowid();",
                new SQLiteParameter("@upOrDown", info.upOrDown),
                new SQLiteParameter("@fileType", (int)info.fileType),
                new SQLiteParameter("@uploadTarget", (int)info.uploadTarget),
                new SQLiteParameter("@fileStatus", (int)info.fileStatus),
                new SQLiteParameter("@fileName", info.fileName),
                new SQLiteParameter("@filePath", info.filePath),
                new SQLiteParameter("@fileSize", info.fileSize),
                new SQLiteParameter("@exSize", info.exSize),
                new SQLiteParameter("@uploadParam", info.uploadParam),
                new SQLiteParameter("@errormsg", info.errormsg),
                new SQLiteParameter("@createtime", info.createtime.ToString("yyyy-MM-dd HH:mm:ss.fff")),
                new SQLiteParameter("@md5", info.md5),
                new SQLiteParameter("@url", info.url)));
        }

        public static FilesInfo GetFile(int id)
        {
            List<FilesInfo> list = Query("select * from UpDownFiles where id=@id", new SQLiteParameter("@id", id));
            // Returns null when no row has that id.
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// 列表中的文件（已删除的除外），最新的在前，最多 count 条
        /// </summary>
        public static List<FilesInfo> GetFileList(int upOrDown, int count)
        {
            // Ties on createtime are broken by id, newest first. Rows marked Delete stay in the
            // table but are hidden here. In SQLite a negative LIMIT means no limit, so count -1
            // returns every row.
            return Query("select * from UpDownFiles where upOrDown=@upOrDown and fileStatus!=@delete order by createtime desc, id desc limit @count",
                new SQLiteParameter("@upOrDown", upOrDown),
                new SQLiteParameter("@delete", (int)FileStatus.Delete),
                new SQLiteParameter("@count", count));
        }

        /// <summary>
        /// 等待或进行中的上传，先加入的在前
        /// </summary>
        public static List<FilesInfo> GetQueuedUploads()
        {
            // upOrDown 1 selects uploads. Both waiting and running rows are returned, in the order
            // they were added.
            return Query("select * from UpDownFiles where upOrDown=1 and fileStatus in (@none,@runing) order by id",
                new SQLiteParameter("@none", (object)(int)FileStatus.None),
                new SQLiteParameter("@runing", (int)FileStatus.Runing));
        }

        public static void UpdateFileStatus(int id, FileStatus status, string msg)
        {
            // A null message is stored as an empty string, so errormsg is never null from this
            // update.
            SQLiteHelper.ExecuteNonQuery("update UpDownFiles set fileStatus=@fileStatus,errormsg=@errormsg where id=@id",
                new SQLiteParameter("@fileStatus", (int)status),
                new SQLiteParameter("@errormsg", msg ?? string.Empty),
                new SQLiteParameter("@id", id));
        }

        public static void UpdateProgress(int id, long exSize)
        {
            SQLiteHelper.ExecuteNonQuery("update UpDownFiles set exSize=@exSize where id=@id",
                new SQLiteParameter("@exSize", exSize),
                new SQLiteParameter("@id", id));
        }

        public static void UpdateResult(int id, string url)
        {
            SQLiteHelper.ExecuteNonQuery("update UpDownFiles set url=@url where id=@id",
                new SQLiteParameter("@url", url ?? string.Empty),
                new SQLiteParameter("@id", id));
        }

        /// <summary>
        /// Removes the row for good, unlike status Delete, which only hides it from GetFileList.
        /// </summary>
        public static void DeleteFile(int id)
        {
            SQLiteHelper.ExecuteNonQuery("delete from UpDownFiles where id=@id", new SQLiteParameter("@id", id));
        }

        private static List<FilesInfo> Query(string sql, params SQLiteParameter[] pms)
        {
            List<FilesInfo> list = new List<FilesInfo>();
            SQLiteDataReader reader = SQLiteHelper.ExcuteReader(sql, pms);
            // A null reader gives an empty list instead of an exception.
            if (reader == null)
                return list;
            using (reader)
            {
                while (reader.Read())
                {
                    // Convert.ToString turns a NULL column into an empty string, but
                    // Convert.ToInt32 and ToInt64 throw on NULL, so the numeric columns must be
                    // filled, as AddFile does.
                    list.Add(new FilesInfo
                    {
                        id = Convert.ToInt32(reader["id"]),
                        upOrDown = Convert.ToInt32(reader["upOrDown"]),
                        fileType = (FileType)Convert.ToInt32(reader["fileType"]),
                        uploadTarget = (UploadTargetEnum)Convert.ToInt32(reader["uploadTarget"]),
                        fileStatus = (FileStatus)Convert.ToInt32(reader["fileStatus"]),
                        fileName = Convert.ToString(reader["fileName"]),
                        filePath = Convert.ToString(reader["filePath"]),
                        fileSize = Convert.ToInt64(reader["fileSize"]),
                        exSize = Convert.ToInt64(reader["exSize"]),
                        uploadParam = Convert.ToString(reader["uploadParam"]),
                        errormsg = Convert.ToString(reader["errormsg"]),
                        createtime = DateTime.Parse(Convert.ToString(reader["createtime"])),
                        md5 = Convert.ToString(reader["md5"]),
                        url = Convert.ToString(reader["url"])
                    });
                }
            }
            return list;
        }
    }
}
