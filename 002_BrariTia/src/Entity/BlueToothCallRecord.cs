/*
 * Holds one Bluetooth call as it progresses: its status, pid and followid, the number, the
 * recording path, the dialing mode, four timestamps and the duration in seconds. createtime is set
 * to the local time when the object is constructed. callStartTime, callConnTime and callEndTime
 * start at 1900-1-1 and keep that date until code assigns a real time.
 */
using System;

namespace BrariTia.Entity
{
    public class BlueToothCallRecord
    {
        /// <summary>
        /// Starts at the zero value of CallStatus until assigned.
        /// </summary>
        public BrariTia.ClientEnum.CallStatus status { get; set; }

        public int pid { get; set; }

        public int followid { get; set; }

        /// <summary>
        /// tel starts empty rather than null.
        /// </summary>
        public string tel { get; set; } = string.Empty;

        /// <summary>
        /// 录音地址
        /// </summary>
        public string recordPath { get; set; } = string.Empty;

        /// <summary>
        /// 拨打方式
        /// </summary>
        public BrariTia.ClientEnum.CallOutMode callOutMode { get; set; }

        /// <summary>
        /// 呼出时间（系统拨电开始）
        /// </summary>
        public DateTime createtime { get; set; } = DateTime.Now;

        /// <summary>
        /// 通话开始时间（系统播报）
        /// </summary>
        public DateTime callStartTime { get; set; } = Convert.ToDateTime("1900-1-1");

        /// <summary>
        /// 通话接通时间（监听到蓝牙状态为3）
        /// </summary>
        public DateTime callConnTime { get; set; } = Convert.ToDateTime("1900-1-1");

        /// <summary>
        /// 通话结束时间（系统读取蓝牙通话记录拿到的结束时间）
        /// </summary>
        public DateTime callEndTime { get; set; } = Convert.ToDateTime("1900-1-1");

        /// <summary>
        /// 通话状态信息（记录日志，方便排查问题）
        /// </summary>
        public string callInfo { get; set; } = string.Empty;

        /// <summary>
        /// 通话时长(秒)
        /// </summary>
        public int callTime { get; set; }

        /// <summary>
        /// 蓝牙已拨电话的手机联系人ID
        /// </summary>
        public int isMobileCall { get; set; }
    }
}
