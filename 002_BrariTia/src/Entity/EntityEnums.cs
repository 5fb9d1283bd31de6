/*
 * Enums for upload targets, print states and file kinds; the stored ones keep fixed numbers.
 */
namespace BrariTia.Entity
{
    /// <summary>
    /// 上传目标
    /// </summary>
    public enum UploadTargetEnum
    {
        Cloud = 0,
        Local = 1,
    }

    /// <summary>
    /// 打印状态（存于 PrintList.PrintStatus，数字不可更改）
    /// </summary>
    public enum PrintStatusEnum
    {
        Waiting = 0,
        Printing = 1,
        Fail = 2,
        Success = 3,
        Pause = 4,
    }

    /// <summary>
    /// 文件类别（存于 files.fileType，数字不可更改）
    /// </summary>
    public enum FileTypeEnum
    {
        None = 0,
        CallRecord = 1,
    }

    /// <summary>
    /// 上传/下载列表中的文件类别
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Not the same as FileTypeEnum: this enum tells a file from a folder in the list, while
        /// FileTypeEnum is the category stored in files.fileType.
        /// </summary>
        File = 0,
        Folder = 1,
    }

    public class IndexMenuInfo
    {
    }

    public class SecondMenuInfo
    {
    }

    public class UserStateItemInfo
    {
    }

    public class FastSearcFieldModel
    {
    }
}
