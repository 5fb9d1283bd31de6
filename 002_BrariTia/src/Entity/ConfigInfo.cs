/*
 * Holds configuration as nested plain objects. ConfigInfo always starts with a new
 * UpLoadConfigInfo, whose SelectUploadTargetInfo stays null until it is assigned. ClientInfo is a
 * simple record with an id, name, key, ip and a delete flag.
 */
namespace BrariTia.Entity
{
    public class ConfigInfo
    {
        /// <summary>
        /// 上传文件配置
        /// </summary>
        public UpLoadConfigInfo UpLoadConfig { get; set; } = new UpLoadConfigInfo();
    }

    public class UpLoadConfigInfo
    {
        /// <summary>
        /// 上传对应接收端
        /// </summary>
        public ClientInfo SelectUploadTargetInfo { get; set; }
    }

    public class ClientInfo
    {
        public int id { get; set; }
        public string name { get; set; } = string.Empty;
        public string key { get; set; } = string.Empty;
        public string ip { get; set; } = string.Empty;
        public bool isdelete { get; set; }
    }
}
