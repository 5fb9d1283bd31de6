namespace BrariTia.Entity
{
    /// <summary>
    /// No property has an initializer, so all three stay null until set.
    /// </summary>
    public class BTDevInfo
    {
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DevName { get; set; }

        /// <summary>
        /// 设备MAC地址
        /// </summary>
        public string DevMac { get; set; }

        /// <summary>
        /// 主手机号
        /// </summary>
        public string MainPhone { get; set; }
    }
}
