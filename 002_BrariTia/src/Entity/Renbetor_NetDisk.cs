using System.Collections.Generic;
using BrariTia.ClientEnum;

namespace BrariTia.Entity
{
    /// <summary>
    /// Internal and empty. The disk types used elsewhere follow in this file.
    /// </summary>
    class UpDownFileEntity
    {

    }

    /// <summary>
    /// Copy request whose direction is chosen by UpOrDown, as described below. folderID starts at
    /// zero and FileList starts empty, never null unless assigned.
    /// </summary>
    public class CopyFileInfo
    {
        /// <summary>
        /// 上传为0，既云端复制到本地；下载为1，既本地复制到云端
        /// </summary>
        public int UpOrDown { get; set; }
        /// <summary>
        /// folder id
        /// </summary>
        public int folderID { get; set; } = 0;
        /// <summary>
        /// 上传文件要保存的目标路径
        /// </summary>
        public UploadTargetEnum UploadTarget { get; set; }
        /// <summary>
        /// 视图类型
        /// </summary>
        public int viewType { get; set; }
        /// <summary>
        /// 上传或选择的文件列表
        /// </summary>
        public List<string> FileList { get; set; } = new List<string>();
        /// <summary>
        /// IP地址
        /// </summary>
        public string ip { get; set; } = string.Empty;
        /// <summary>
        /// WorkID/STORE/ID
        /// </summary>
        public string key { get; set; } = string.Empty;
        /// <summary>
        /// 节点路径
        /// </summary>
        public string nodePath { get; set; } = string.Empty;
    }

    /// <summary>
    /// 文件上传实体
    /// </summary>
    public class UploadEntity
    {
    }

    /// <summary>
    /// 文件列表上传页的数据体
    /// </summary>
    public class UploadInfo
    {
        /// <summary>
        /// 本地计算机信息
        /// </summary>
        public List<LocalDiskInfo> Clients { get; set;} = new List<LocalDiskInfo>();
        public List<FolderTree> FolderList { get; set; } = new List<FolderTree>();
        /// <summary>
        /// Each entry pairs a key with an ip, using the same names as the key and ip of
        /// CopyFileInfo.
        /// </summary>
        public List<IpAddress> IpAddresses { get; set; } = new List<IpAddress>();
        /// <summary>
        /// 云端已同步存储信息
        /// </summary>
        public List<int> CloudDiskInfo { get; set; } = new List<int>();
    }

    /// <summary>
    /// 上传页信息
    /// </summary>
    public class ShowClientInfo
    {
        public string Type { get; set;} = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Key { get; set; } = string.Empty;
        public string Ip { get; set; } = string.Empty;
        public string Used { get; set; } = string.Empty;
        public string Total { get; set; } = string.Empty;
        /// <summary>
        /// Percent is numeric, while Used and Total are kept as text.
        /// </summary>
        public decimal Percent { get; set; }
        public bool IsLink { get; set; }
        public string ShowDiskInfo { get; set; } = string.Empty;
        public string ShowDiskInfoSelect { get; set; } = string.Empty;

    }

    /// <summary>
    /// Both strings default to empty, so neither is null unless assigned.
    /// </summary>
    public class IpAddress
    {
        public string key { get; set; } = string.Empty;
        public string ip { get; set; } = string.Empty;
    }

    /// <summary>
    /// 网络盘_上传文件_本地磁盘_反馈信息
    /// </summary>
    public class LocalDiskInfo
    {
        /// <summary>
        /// 磁盘ID
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 是否绑定磁盘Y/N
        /// </summary>
        public bool isbind { get; set; }
        /// <summary>
        /// 是否在线Y/N
        /// </summary>
        public bool connect { get; set; }
        /// <summary>
        /// 计算机绑定用户
        /// </summary>
        public int userid { get; set; }
        /// <summary>
        /// 计算机绑定用户
        /// </summary>
        public string key { get; set; } = string.Empty;

        /// <summary>
        /// 磁盘名称
        /// </summary>
        public string name { get; set; } = string.Empty;
        /// <summary>
        /// 计算机绑定用户
        /// </summary>
        public string useridsec { get; set; } = string.Empty;
    }
}
