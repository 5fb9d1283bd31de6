/*
 * Holds the single shared AppModel instance, exposed as Current.
 */
namespace BrariTia.ShootScreen.Models
{
    /// <summary>
    /// 截图控件共用的数据上下文
    /// </summary>
    public class AppModel
    {
        public static AppModel Current { get; } = new AppModel();
    }
}
