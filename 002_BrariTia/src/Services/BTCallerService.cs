/*
 * Keeps Bluetooth call records and their recording-file rows in two SQLite tables and moves both
 * through status changes. A call row is inserted with a recording path built from the current date
 * and its pid, and UpdateCallStatus later stamps the connect time, end time and duration.
 * AddRecordFile copies that path into a files row whose refid is the pid. GetToBeExecFileList
 * picks file rows that are due for work, and UpdateFileStatus records each attempt's outcome and
 * time. ClearCallRecord and ClearFileRecord prune finished or old rows, and InitTable must run
 * first so both tables exist.
 */
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Helper;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace BrariTia.Services
{
    /// <summary>
    /// Holds no fields; every method is static and shares state only through the two tables,
    /// reached via SQLiteHelper.
    /// </summary>
    public class BTCallerService
    {
        /// <summary>
        /// 通话记录与录音文件的表
        /// </summary>
        public static void InitTable()
        {
            // pid is not autoincrement, so the caller supplies it and a second insert with the
            // same pid breaks the primary key. isMobileCall defaults to 0, and InsertRecord relies
            // on that because it never sets the column.
            SQLiteHelper.ExecuteNonQuery(@"create table if not exists BlueToothCallRecord (
                pid int not null primary key,
                followid int,
                status int,
                tel text,
                recordPath text,
                callOutMode int,
                createtime datetime,
                callInfo text,
                callTime int,
                callStartTime datetime,
                callConnTime datetime,
                callEndTime datetime,
                isMobileCall int default 0
            )");
            // refid holds the pid of a BlueToothCallRecord row, as AddRecordFile writes it and
            // GetMobileFileHistory joins on it. No foreign key is declared, so deleting a call
            // does not remove its file rows.
            SQLiteHelper.ExecuteNonQuery(@"create table if not exists files (
                fileid INTEGER not null primary key autoincrement UNIQUE,
                fileType int,
                refid int,
                fileName text,
                filePath text,
                createtime datetime,
                uploadtime datetime,
                uploadFilePath text,
                uploadstatus int,
                uploadmsg text
            )");
        }

        public static void InsertRecord(BlueToothCallRecord blueToothCallRecord)
        {
            // The record's own recordPath and callTime are ignored. callTime is written as 0, and
            // the path is rebuilt from today's date and the pid. For example, pid 42 gives
            // Record/<today as yyyyMMdd>/42-over.mp3. AddRecordFile later copies this stored path.
            SQLiteHelper.ExecuteNonQuery(@"insert into BlueToothCallRecord(pid,followid,status,tel,recordPath,callOutMode,createtime,callInfo,callTime,callStartTime,callConnTime,callEndTime)
                            values(@pid,@followid,@status,@tel,@recordPath,@callOutMode,@createtime,@callInfo,0,@callStartTime,@callConnTime,@callEndTime)",
                            new List<SQLiteParameter>() {
                                    new SQLiteParameter("@pid", blueToothCallRecord.pid),
                                    new SQLiteParameter("@followid", blueToothCallRecord.followid),
                                    new SQLiteParameter("@status", Convert.ToInt32(blueToothCallRecord.status)),
                                    new SQLiteParameter("@tel", blueToothCallRecord.tel),
                                    new SQLiteParameter("@recordPath", $@"Record/{DateTime.Now.ToString("yyyyMMdd")}/{blueToothCallRecord.pid}-over.mp3"),
                                    new SQLiteParameter("@callOutMode", Convert.ToInt32(blueToothCallRecord.callOutMode)),
                                    new SQLiteParameter("@createtime", blueToothCallRecord.createtime),
                                    new SQLiteParameter("@callInfo", blueToothCallRecord.callInfo),
                                    new SQLiteParameter("@callStartTime", blueToothCallRecord.callStartTime),
                                    new SQLiteParameter("@callConnTime", blueToothCallRecord.callConnTime),
                                    new SQLiteParameter("@callEndTime", blueToothCallRecord.callEndTime),


                            }.ToArray()
                          );
        }

        /// <summary>
        /// Returns null when no row matches or when any column fails to parse. Otherwise it returns
        /// the single row for the pid, whose times come back as 'yyyy-MM-dd HH:mm:ss' text via
        /// strftime so DateTime.Parse sees one fixed layout.
        /// </summary>
        public static BlueToothCallRecord GetModel(int pid)
        {
            BlueToothCallRecord model = null;
            using SQLiteDataReader reader = SQLiteHelper.ExcuteReader(@"select pid,followid,status,tel,recordPath,callOutMode,callInfo,callTime
                        ,strftime('%Y-%m-%d %H:%M:%S',createtime) createtime
                        ,strftime('%Y-%m-%d %H:%M:%S',callStartTime) callStartTime
                        ,strftime('%Y-%m-%d %H:%M:%S',callConnTime) callConnTime
                        ,strftime('%Y-%m-%d %H:%M:%S',callEndTime) callEndTime
                        ,isMobileCall
                        from BlueToothCallRecord where pid=@pid",
                     new List<SQLiteParameter>() {
                                                new SQLiteParameter("@pid", pid),
                     }.ToArray()
                   );

            if (reader != null && reader.HasRows)
            {
                while (reader.Read())
                {
                    // A NULL time column formats to an empty string, which makes DateTime.Parse
                    // throw. The exception is caught, so the caller gets null instead of an
                    // exception.
                    try
                    {
                        model = new BlueToothCallRecord()
                        {
                            pid = int.Parse($@"{reader["pid"]}"),
                            followid = int.Parse($@"{reader["followid"]}"),
                            status = (CallStatus)int.Parse($@"{reader["status"]}"),
                            tel = $@"{reader["tel"]}",
                            recordPath = $@"{reader["recordPath"]}",
                            callOutMode = (CallOutMode)int.Parse($@"{reader["callOutMode"]}"),
                            createtime = DateTime.Parse($@"{reader["createtime"]}"),
                            callInfo = $@"{reader["callInfo"]}",
                            callTime = int.Parse($@"{reader["callTime"]}"),
                            callStartTime = DateTime.Parse($@"{reader["callStartTime"]}"),
                            callConnTime = DateTime.Parse($@"{reader["callConnTime"]}"),
                            callEndTime = DateTime.Parse($@"{reader["callEndTime"]}"),
                            isMobileCall = int.Parse($@"{reader["isMobileCall"]}")
                        };
                    }
                    catch (Exception ex)
                    {
                        AccessHelper.WriteLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":" + ex.ToString() + "\r\n");
                        // The second log line writes the four raw time values, to show which one
                        // could not be parsed.
                        AccessHelper.WriteLog($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}:createtime:{reader["createtime"]},callStartTime:{reader["callStartTime"]},callConnTime:{reader["callConnTime"]},callEndTime:{reader["callEndTime"]}, \r\n");
                    }
                    // The break sits outside the try, so only the first row is read even when
                    // parsing fails. pid is the primary key, so at most one row can match anyway.
                    break;
                }
                reader.Close();
            }


            return model;
        }

        /// <summary>
        /// Sets the isMobileCall flag. GetMobileFileHistory only lists calls whose flag is 1, so
        /// this decides whether a call's recording shows up there.
        /// </summary>
        public static void SwitchCallMode(int pid, int isMobileCall)
        {
            string cmdText = string.Empty;
            List<SQLiteParameter> list = new List<SQLiteParameter>() {
                                new SQLiteParameter("@pid", pid),
                                new SQLiteParameter("@isMobileCall", isMobileCall),
                            };
            cmdText = "update BlueToothCallRecord set isMobileCall=@isMobileCall where pid=@pid";

            if (!string.IsNullOrEmpty(cmdText))
            {
                SQLiteHelper.ExecuteNonQuery(cmdText,
                   list.ToArray());
            }
        }
        /// <summary>
        /// Only the four statuses in the switch write anything. Any other status leaves cmdText
        /// empty, and the row is left as it was. callTime is used only for CallEnd.
        /// </summary>
        public static void UpdateCallStatus(int pid, CallStatus callStatus, DateTime dt, int callTime = 0)
        {
            string cmdText = string.Empty;
            List<SQLiteParameter> list = new List<SQLiteParameter>() {
                                new SQLiteParameter("@pid", pid),
                                new SQLiteParameter("@status", Convert.ToInt32(callStatus)),

                            };
            switch (callStatus)
            {
                case CallStatus.CallConn:
                    // Records when the call connected. A row left in CallConn for more than a day
                    // is removed by ClearCallRecord.
                    cmdText = "update BlueToothCallRecord set callConnTime=@callConnTime,status=@status where pid=@pid";
                    list.Add(new SQLiteParameter("@callConnTime", dt));
                    break;
                case CallStatus.CallEnd:
                    // Stores the end time and the duration in one statement. ClearCallRecord later
                    // deletes RecordUpload rows whose callTime is still 0, so passing 0 here marks
                    // the call as having no talk time.
                    cmdText = "update BlueToothCallRecord set callEndTime=@callEndTime,status=@status,callTime=@callTime where pid=@pid";
                    list.Add(new SQLiteParameter("@callEndTime", dt));
                    list.Add(new SQLiteParameter("@callTime", callTime));
                    break;
                // RecordUpload and RecordFileUpload change only the status. ClearCallRecord
                // deletes every RecordFileUpload row on its next run.
                case CallStatus.RecordUpload:
                    cmdText = "update BlueToothCallRecord set status=@status where pid=@pid";
                    break;
                case CallStatus.RecordFileUpload:
                    cmdText = "update BlueToothCallRecord set status=@status where pid=@pid";
                    break;
            }

            if (!string.IsNullOrEmpty(cmdText))
            {
                SQLiteHelper.ExecuteNonQuery(cmdText,
                   list.ToArray());
            }
        }

        public static void DelRecord(int pid)
        {
            // pid is an int, so putting it straight into the SQL needs no quoting. Rows in files
            // with this refid stay.
            SQLiteHelper.ExecuteNonQuery($@"delete from BlueToothCallRecord where pid={pid};", new SQLiteParameter[0]);
        }


        public static void ClearCallRecord()
        {

            // Deletes a call row if any one condition holds: it is in RecordFileUpload; it is in
            // RecordUpload with callTime 0; it is in CallConn or None and was created over a day
            // ago; or it was created over ten days ago, whatever its status. For example, a None
            // row created 25 hours before the run goes, while one created 23 hours before stays.
            string cmdText = $@"delete from BlueToothCallRecord where 
                        (status={Convert.ToInt32(CallStatus.RecordFileUpload)})
                        or (status={Convert.ToInt32(CallStatus.RecordUpload)} and callTime=0)
                        or (status in ({Convert.ToInt32(CallStatus.CallConn)},{Convert.ToInt32(CallStatus.None)}) and createtime<'{ DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss")}')
                        or (createtime<'{ DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss")}')";

            SQLiteHelper.ExecuteNonQuery(cmdText, null);
        }

        /// <summary>
        /// The filePath argument is stored in uploadFilePath, and the files.filePath column gets
        /// the call's recordPath. fileName is rebuilt from the pid and matches the last part of
        /// that path.
        /// </summary>
        public static void AddRecordFile(int pid, string filePath)
        {

            // INSERT ... SELECT adds a file row only when a call record with this pid exists;
            // otherwise nothing is inserted. The path is the one stored with the call at insert, even
            // when the recording ends after midnight. uploadtime starts
            // at 1900-1-1 so the 5-minute retry checks pass at once, and uploadstatus starts at 0.
            SQLiteHelper.ExecuteNonQuery($@"insert into files(fileType,refid,fileName,filePath,createtime,uploadtime,uploadFilePath,uploadstatus,uploadmsg)
                            select {Convert.ToInt32(FileTypeEnum.CallRecord)},pid,'{pid}-over.mp3',recordPath,@createtime,@uploadtime,@uploadFilePath,0,@uploadmsg FROM BlueToothCallRecord where pid=@pid",
                          new List<SQLiteParameter>() {
                                    new SQLiteParameter("@pid", pid) ,
                                    new SQLiteParameter("@createtime", DateTime.Now),
                                    new SQLiteParameter("@uploadtime", Convert.ToDateTime("1900-1-1")),
                                    new SQLiteParameter("@uploadFilePath", filePath ?? string.Empty),
                                    new SQLiteParameter("@uploadmsg", string.Empty),
                                    }.ToArray()
                          );
        }

        public static void UpdateRecordFilesUploadStatus(int pid, int status, string msg = "")
        {
            // Updates every file row of the call, found by refid, and skips rows already at the
            // target status. Repeating a call with the same status therefore keeps the earlier
            // message instead of overwriting it.
            SQLiteHelper.ExecuteNonQuery($@"update files set uploadstatus={status},uploadmsg=@uploadmsg where refid={pid} and uploadstatus!={status};",
                          new List<SQLiteParameter>() {
                                    new SQLiteParameter("@uploadmsg", msg ?? string.Empty),
                                    }.ToArray()
                          );
        }

        /// <summary>
        /// Returns null when no row has this fileid. Otherwise it returns the row read, which is
        /// unique because fileid is the key. createtime and uploadtime are not copied into the
        /// model.
        /// </summary>
        public static Files GetFileModel(int fileid)
        {
            Files model = new Files();
            using SQLiteDataReader reader = SQLiteHelper.ExcuteReader($@"select * from Files WHERE fileid={fileid}", null);
            if (reader != null && reader.HasRows)
            {
                while (reader.Read())
                {
                    model = new Files()
                    {
                        fileid = int.Parse($@"{reader["fileid"]}"),
                        fileType = (FileTypeEnum)int.Parse($@"{reader["fileType"]}"),
                        refid = int.Parse($@"{reader["refid"]}"),
                        fileName = $@"{reader["fileName"]}",
                        filePath = $@"{reader["filePath"]}",
                        uploadstatus = (ClientEnum.FileStatus)int.Parse($@"{reader["uploadstatus"]}"),
                        uploadFilePath = $@"{reader["uploadFilePath"]}",
                        uploadmsg = $@"{reader["uploadmsg"]}",
                    };
                }
                reader.Close();
                return model;
            }

            return null;
        }
        public static List<Files> GetToBeExecFileList(int topCount)
        {
            List<Files> models = new List<Files>();
            // Three cases are due. A None row qualifies once it is over 3 seconds old. A FileNoMix
            // row qualifies if it was created within the last hour and last tried over 5 minutes
            // ago. An Error row qualifies if its message contains the given phrase and it was last
            // tried over 5 minutes ago. At 12:00:00, a FileNoMix row created at 11:30 and tried at
            // 11:56 waits until after 12:01. Oldest rows come first.
            string cmdText = $@"select * from Files 
                        where (
                                    (uploadstatus = {Convert.ToInt32(FileStatus.None)} and createtime<'{DateTime.Now.AddSeconds(-3).ToString("yyyy-MM-dd HH:mm:ss")}') 
                                    OR 
                                    (uploadstatus = {Convert.ToInt32(FileStatus.FileNoMix)} and createtime>='{DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss")}' and uploadtime<'{DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss")}')
                                    OR 
                                    (uploadstatus = {Convert.ToInt32(FileStatus.Error)} and uploadmsg like '%正由另一进程使用%' and uploadtime<'{DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss")}')
                                )
                        order by createtime asc ";
            // A topCount of 0 or less adds no limit, so every due row is returned.
            if (topCount > 0)
            {
                cmdText += $@" limit {topCount}";
            }

            using SQLiteDataReader reader = SQLiteHelper.ExcuteReader(cmdText, null);
            if (reader != null && reader.HasRows)
            {
                while (reader.Read())
                {
                    models.Add(new Files()
                    {
                        fileid = int.Parse($@"{reader["fileid"]}"),
                        fileType = (FileTypeEnum)int.Parse($@"{reader["fileType"]}"),
                        refid = int.Parse($@"{reader["refid"]}"),
                        fileName = $@"{reader["fileName"]}",
                        filePath = $@"{reader["filePath"]}",
                        uploadstatus = (FileStatus)int.Parse($@"{reader["uploadstatus"]}"),
                        uploadFilePath = $@"{reader["uploadFilePath"]}",
                        uploadmsg = $@"{reader["uploadmsg"]}",
                    });
                }
                reader.Close();
            }
            return models;
        }

        /// <summary>
        /// Every branch stamps uploadtime with now. This restarts the 5-minute wait that
        /// GetToBeExecFileList applies to FileNoMix and Error rows. Statuses outside the switch,
        /// such as None, write nothing.
        /// </summary>
        public static void UpdateFileStatus(int fileid, FileStatus fileStatus, string errorMsg = "")
        {
            string cmdText = string.Empty;
            List<SQLiteParameter> list = new List<SQLiteParameter>() {
                                        new SQLiteParameter("@fileid", fileid),
                                        new SQLiteParameter("@uploadstatus", Convert.ToInt32(fileStatus)),
                                        new SQLiteParameter("@uploadtime", DateTime.Now )                                    };
            switch (fileStatus)
            {
                case FileStatus.Error:
                    cmdText = "update files set uploadstatus=@uploadstatus,uploadtime=@uploadtime,uploadmsg=@uploadmsg where fileid=@fileid";
                    // Keeps at most 2000 characters. A 2500-character message is stored as its
                    // first 2000.
                    list.Add(new SQLiteParameter("@uploadmsg", errorMsg.Length > 2000 ? errorMsg.Substring(0, 2000) : errorMsg));
                    break;
                case FileStatus.Runing:
                case FileStatus.FileNoMix:
                case FileStatus.WaitMobileUpload:
                case FileStatus.Down:
                    // These statuses save only the status and the time, so any earlier uploadmsg
                    // stays. An Error row that moves to Runing therefore still carries its old
                    // message.
                    cmdText = "update files set uploadstatus=@uploadstatus,uploadtime=@uploadtime where fileid=@fileid";
                    break;
            }

            if (!string.IsNullOrEmpty(cmdText))
            {
                SQLiteHelper.ExecuteNonQuery(cmdText,
                   list.ToArray());
            }
        }


        public static void ClearFileRecord()
        {
            // Removes file rows that reached Down, plus any row created over ten days ago,
            // matching the ten-day cutoff in ClearCallRecord.
            string cmdText = $@"delete from Files where 
                        (uploadstatus={Convert.ToInt32(FileStatus.Down)})
                        or (createtime<'{ DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss")}')";
            SQLiteHelper.ExecuteNonQuery(cmdText, null);
        }

        /// <summary>
        /// Returns anonymous objects, typed dynamic, for calls marked as mobile calls (isMobileCall
        /// 1) that had talk time (callTime above 0). Each call's CallRecord file must still be in
        /// None or WaitMobileUpload. Times are returned as formatted strings, not DateTime.
        /// </summary>
        public static List<dynamic> GetMobileFileHistory(int pid)
        {
            List<dynamic> models = new List<dynamic>();
            string cmdText = $@"SELECT A.pid,B.fileid,a.tel, B.uploadFilePath
                        ,strftime('%Y-%m-%d %H:%M:%S',A.callStartTime) callStartTime
                        ,strftime('%Y-%m-%d %H:%M:%S',A.callConnTime) callConnTime
                        ,strftime('%Y-%m-%d %H:%M:%S',A.callEndTime) callEndTime 
                        FROM
                        BlueToothCallRecord A
                        INNER JOIN
                        Files B ON A.pid=B.refid AND B.fileType={Convert.ToInt32(FileTypeEnum.CallRecord)}
                        WHERE (1=1) 
                        AND A.callTime>0 
                        AND A.isMobileCall=1 
                        AND uploadstatus in ({Convert.ToInt32(ClientEnum.FileStatus.None)},{Convert.ToInt32(ClientEnum.FileStatus.WaitMobileUpload)})
                        order by A.createtime asc ";
            if (pid > 0)
            {
                // The (1=1) text acts as a slot for the pid filter. For example, pid 42 turns it
                // into A.pid=42. A pid of 0 or less leaves it in place, which lists every matching
                // call, oldest first.
                cmdText = cmdText.Replace("(1=1)", $@"A.pid={pid}");
            }

            using SQLiteDataReader reader = SQLiteHelper.ExcuteReader(cmdText, null);
            if (reader != null && reader.HasRows)
            {
                while (reader.Read())
                {
                    models.Add(new
                    {
                        pid = int.Parse($@"{reader["pid"]}"),
                        fileid = int.Parse($@"{reader["fileid"]}"),
                        tel = $@"{reader["tel"]}",
                        uploadFilePath = $@"{reader["uploadFilePath"]}",
                        callStartTime = $@"{reader["callStartTime"]}",
                        callConnTime = $@"{reader["callConnTime"]}",
                        callEndTime = $@"{reader["callEndTime"]}",
                    });
                }
                reader.Close();
            }
            return models;
        }
    }
}
