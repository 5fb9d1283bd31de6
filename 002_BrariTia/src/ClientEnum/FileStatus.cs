namespace BrariTia.ClientEnum
{
    /// <summary>
    /// Download state of a file; the gaps in the numbers keep paused and deleted apart from
    /// progress values.
    /// </summary>
    public enum FileStatus
    {
        //错误
        Error = -1,
        //未知
        None = 0,
        //下载中
        Runing = 1,
        //文件错误
        FileNoMix = 5,

        //等待手机上传
        WaitMobileUpload = 7,

        //下载完成
        Down = 10,
        //已暂停
        Pause = 100,
        //已删除
        Delete = 101
    }
}
